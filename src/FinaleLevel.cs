/*
 * On start, changes the song, plays one random crumble clip at a level scaled by the audio
 * settings, and starts the scene's Crumbling effect.
 */
using System.Collections.Generic;
using UnityEngine;

public class FinaleLevel : MonoBehaviour
{ 
    [SerializeField]
    int additionalStemAmount;

    [SerializeField]
    AudioSource audioSource;

    [SerializeField]
    List<AudioClip> crumbleClips;

    Crumbling crumbling;

    void Start()
    {
        Singleton<AudioManager>.Instance.ChangeSong(22, 3, additionalStemAmount, true);

        audioSource.volume = Mathf.Max(Singleton<AudioManager>.Instance.GetSFXMultipliedVolume(), Singleton<AudioManager>.Instance.GetBackgroundMultipliedVolume()) * 0.8f;
        // Integer Random.Range excludes 4, so the list needs at least four clips.
        audioSource.clip = crumbleClips[Random.Range(0,4)];
        audioSource.Play();

        crumbling = FindObjectOfType<Crumbling>();
        crumbling.Crumble(false);
    }

    void Update()
    {
        
    }

    
}
