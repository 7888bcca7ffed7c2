/*
 * Holds the player's settings, serialized as JSON by SaveSystem.SaveSettings and read back through
 * LoadThis.
 */
using Unity.VisualScripting;
using UnityEngine;

[System.Serializable]
public class SettingsData
{
    public bool IsFullScreen;
    public bool IsTiltEnabled;
    public float MouseSensitivity;
    public float ControllerSensitivity;
    public float MasterVolume;
    public float AmbientVolume;
    public float SFXVolume;
    public int ResSelection;
    public int CustomWidth;
    public int CustomHeight;
    /// <summary>
    /// Left out of the saved JSON when false, so it comes back as the default false on load.
    /// </summary>
    public bool IsDebugEnabled;
    public bool RunInBackground;
    public int SpeedrunClockMode;
    public bool IsVSyncEnabled;


    /// <summary>
    /// Copies every field from the settings file into this instance and returns the loaded object.
    /// When the file is missing or fails to parse, null is returned and the current values stay as
    /// they were.
    /// </summary>
    public SettingsData LoadThis()
    {
        SettingsData settingsData = SaveSystem.LoadSettings();
        if (settingsData != null)
        {
            ResSelection = settingsData.ResSelection;
            CustomWidth = settingsData.CustomWidth;
            CustomHeight = settingsData.CustomHeight;
            IsFullScreen = settingsData.IsFullScreen;
            IsTiltEnabled = settingsData.IsTiltEnabled;
            MouseSensitivity = settingsData.MouseSensitivity;
            ControllerSensitivity = settingsData.ControllerSensitivity;
            MasterVolume = settingsData.MasterVolume;
            AmbientVolume = settingsData.AmbientVolume;
            SFXVolume = settingsData.SFXVolume;
            IsDebugEnabled = settingsData.IsDebugEnabled;
            RunInBackground = settingsData.RunInBackground;
            SpeedrunClockMode = settingsData.SpeedrunClockMode;
            IsVSyncEnabled = settingsData.IsVSyncEnabled;
        }
        return settingsData;
    }
}
