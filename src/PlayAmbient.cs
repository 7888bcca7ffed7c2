using UnityEngine;

public class PlayAmbient : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The arguments' meaning is defined by AudioManager.ChangeSong; the low-pass filter is
        // switched off afterwards.
        Singleton<AudioManager>.Instance.ChangeSong(9, 0, 0, false);
        Singleton<AudioManager>.Instance.ToggleLowPass(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
