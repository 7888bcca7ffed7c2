/*
 * Holds Inspector-set references for a song list and three stem audio sources with their clips;
 * Start and Update do nothing.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    AudioLowPassFilter audioLPF;

    public AudioClip[] songClips;
    public AudioSource stem1Source;
    public AudioSource stem2Source;
    public AudioSource stem3Source;
    public AudioClip stem1Clip;
    public AudioClip stem2Clip;
    public AudioClip stem3Clip;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
