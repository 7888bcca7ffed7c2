using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays music stems on several sources and applies a low-pass filter on request.
/// </summary>
public class StemPlayer : MonoBehaviour
{
    //an object that plays high quality sounds
    [SerializeField]
    private AudioLowPassFilter audioLPF;
    [SerializeField]
    private List<AudioSource> additionalStemSources;

    void Start()
    {
        Singleton<AudioManager>.Instance.AssignStemPlayer(this);
    }

    #region ChangeClip Functions

    //for any high quality clip use this function
    public int GetStemSourcesCount()
    {
        return additionalStemSources.Count;
    }

    //used to change clips on specific children
    public void ChangeClip(int sourceID, AudioClip clipToAssign)
    {
        // sourceID must be a valid index into additionalStemSources; the new clip starts from the
        // beginning right away.
        additionalStemSources[sourceID].clip = clipToAssign;
        additionalStemSources[sourceID].Play();
    }

    #endregion

    #region Stem Volume, Impact, and Dialogue Function

    /// <summary>
    /// stemVolumes needs at least as many entries as there are stem sources, matched by index.
    /// </summary>
    public void UpdateVolumes(float multipliedVolume, List<float> stemVolumes)
    {
        for (int i = 0; i < additionalStemSources.Count; i++)
        {
            additionalStemSources[i].volume = multipliedVolume * stemVolumes[i];
        }
    }

    public void ToggleLowPass(bool state)
    {
        // 600 Hz gives a muffled sound, while 22000 Hz lets nearly the whole audible range
        // through.
        audioLPF.cutoffFrequency = state == true ? 600 : 22000; //22000 is the default lpf and true means lower cutoff frequency
    }

    #endregion
}
