using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scales each child AudioSource every frame by the global SFX volume, keeping the volume each
/// source had at Awake as its base level.
/// </summary>
public class SoundEffects : MonoBehaviour
{
    //all audio components are assigned through playing this script
    public AudioSource[] audioSources;
    public List<float> startingVolumes;

    private void Awake()
    {
        //get audio sources in a sound effects object
        audioSources = GetComponentsInChildren<AudioSource>();

        for (int i = 0; i < audioSources.Length; i++)
        {
            // Index i here must match audioSources[i]; sources added after Awake have no base
            // volume and are not scaled.
            startingVolumes.Add(audioSources[i].volume);
        }
    }

    void Update()
    {
        //assign volume based on parent sfx
        float MultipliedVolume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();

        for (int i = 0; i < audioSources.Length; i++)
        {
            audioSources[i].volume = startingVolumes[i] * MultipliedVolume;
        }
    }
}
