using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Lives across scenes: the save slot, the device that performed the last action, and the
/// speedrun timer with its section times, saved per slot.
/// </summary>
public class GlobalInputManager : Singleton<GlobalInputManager>
{
    public int SaveNumber;
    // Cleared when a slot is chosen; the slot's times are then loaded once on the next frame.
    public bool timerWasLoaded;
    public bool clockEnded;

    private InputActions actions;
    private InputDevice lastActiveDevice;
    // The clock of the current scene, looked up again once a scene load has destroyed it.
    private SpeedrunClock currentSpeedrunClock;

    private bool clockRunning;
    private float overallTime;
    private float sectionTime;
    private List<float> sectionTimes = new List<float>();

    protected override void Awake()
    {
        actions = new InputActions();
        foreach (var action in actions)
        {
            action.performed += ctx => lastActiveDevice = ctx.control.device;
        }
        base.Awake();
    }

    private void OnEnable()
    {
        actions.Enable();
    }

    private void OnDisable()
    {
        actions.Disable();
    }

    public InputDevice GetDevice()
    {
        return lastActiveDevice;
    }

    private void Update()
    {
        if (!timerWasLoaded)
        {
            LoadTime();
        }

        SpeedrunClock speedrunClock = GetSpeedrunClock();
        // A clock that appears with a new scene is told once that the times are ready.
        if (speedrunClock != null && !speedrunClock.TDLoaded)
        {
            speedrunClock.SetClockEnded(clockEnded);
            speedrunClock.TDLoaded = true;
        }

        if (clockRunning && !clockEnded)
        {
            overallTime += Time.deltaTime;
            sectionTime += Time.deltaTime;
            speedrunClock?.UpdateDisplayTime(overallTime, sectionTime);
        }
    }

    private SpeedrunClock GetSpeedrunClock()
    {
        if (currentSpeedrunClock == null)
        {
            currentSpeedrunClock = FindObjectOfType<SpeedrunClock>(true);
        }
        return currentSpeedrunClock;
    }

    private void LoadTime()
    {
        SaveSystem.TimeData timeData = SaveSystem.LoadTime();
        overallTime = timeData != null ? timeData.overallTime : 0f;
        sectionTimes = timeData != null ? timeData.sectionTimes : new List<float>();
        clockEnded = timeData != null && timeData.clockEnded;
        sectionTime = 0f;
        clockRunning = false;
        timerWasLoaded = true;
    }

    public void ClockStart()
    {
        clockRunning = true;
    }

    public void EndCurrentSectionAndStartNewOne()
    {
        sectionTimes.Add(sectionTime);
        sectionTime = 0f;
    }

    public void EndClock()
    {
        clockEnded = true;
        clockRunning = false;
        GetSpeedrunClock()?.EndClock();
        SaveTime();
    }

    public void SaveTime()
    {
        SaveSystem.SaveTime(overallTime, sectionTimes, clockEnded);
    }
}
