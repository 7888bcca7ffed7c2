using UnityEngine;

/// <summary>
/// Tracks the one hint that currently owns the screen and decides whether another may take over.
/// </summary>
public class HintsMessageManager : Singleton<HintsMessageManager>
{
    [SerializeField] CustomHintScript currentHint;

    void Start()
    {

    }

    public void SetCurrentHint(CustomHintScript newHint)
    {
        currentHint = newHint;
    }

    public CustomHintScript GetCurrentHint()
    {
        return currentHint;
    }

    /// <summary>
    /// Returns true only when a different, active hint of equal or higher priority is showing;
    /// otherwise newHint becomes current, and the previous one is fast-deactivated.
    /// </summary>
    public bool isHigherPriorityHintPlaying(CustomHintScript newHint)
    {
        //case that the current hint is null,
        // aka there's no singular hint playing
        // play the hint
        if (currentHint == null)
        {
            SetCurrentHint(newHint);
            return false;
        }
        //case that the current hint is lower priority
        // turn off the current hint
        // play the newHint
        // set the current hint as the newHint so that when 
        // the newHint is turned off it won't boot the previous hint
        else if (newHint.GetHintPriorityLevel() > currentHint.GetHintPriorityLevel() || !currentHint.HintActive || currentHint == newHint)
        {
            // Runs even when currentHint == newHint, so a hint re-activating itself first gets a
            // FastDeactivate trigger, which ActivateHint then resets.
            currentHint.FastDeativateHint();
            currentHint = newHint;

            return false;
        }
        //currentHint is a higer priority level
        //don't play the newHint
        //return true so that the newHint checks if it can be played again
        return true;
    }
}
