/*
 * While enabled, holds the target frame rate and time scale at the serialized values, re-applying
 * them each frame if other code changes them. On disable, it restores −1 and 1.
 */
using UnityEngine;

public class FrameRateSetter : MonoBehaviour
{
    [SerializeField] private int targetFrameRate = -1;
    [SerializeField] private float targetTimeMultiplier = 1;

    private void OnEnable()
    {
        Application.targetFrameRate = targetFrameRate;
        Time.timeScale = targetTimeMultiplier;

    }

    private void OnDisable()
    {
        Application.targetFrameRate = -1;
        Time.timeScale = 1;
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Application.targetFrameRate != targetFrameRate)
        {
            Application.targetFrameRate = targetFrameRate;
        }

        if(Time.timeScale != targetTimeMultiplier)
        {
            Time.timeScale = targetTimeMultiplier;
        }
    }
}
