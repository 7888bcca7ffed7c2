/*
 * Reads and writes JSON files under Application.persistentDataPath for game saves, settings and
 * speedrun times. Save and time files are named per slot from GlobalInputManager's SaveNumber and
 * per build type from saveVersion, which the static constructor sets before any member is used;
 * the settings file is shared across slots. Load methods return null when a file is missing or
 * unreadable, and delete a file that fails to parse.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public static class SaveSystem
{
    private static string saveVersion;
    public static void Save(SaveData SD)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        string json = JsonUtility.ToJson(SD);
        File.WriteAllText(path, json);
    }

    public static SaveData Load()
    {
        try
        {
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                return JsonUtility.FromJson<SaveData>(json);
            }
            return null;
        }
        catch (System.ArgumentException)
        {
            // JsonUtility throws ArgumentException on malformed JSON; the unreadable file is
            // deleted, so later loads return null instead of failing again.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return null;
        }
    }


    private static string settingsPath
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, $"Settings.save");
        }
    }


    public static void SaveSettings(SettingsData SD)
    {
        if (File.Exists(settingsPath))
        {
            File.Delete(settingsPath);
        }
        // A false IsDebugEnabled entry is removed from the JSON, whether the comma comes before or
        // after it and with or without a space. On load a missing field keeps its default of
        // false, so only a true value is ever written out.
        string json = JsonUtility.ToJson(SD);

        // remove debug
        if (json.Contains("\"IsDebugEnabled\":false"))
        {
            json = json.Replace(", \"IsDebugEnabled\":false", "");
            json = json.Replace("\"IsDebugEnabled\":false, ", "");
            json = json.Replace(",\"IsDebugEnabled\":false", "");
            json = json.Replace("\"IsDebugEnabled\":false,", "");
        }

        File.WriteAllText(settingsPath, json);
    }

    public static SettingsData LoadSettings()
    {
        try
        {
            if (File.Exists(settingsPath))
            {
                string json = File.ReadAllText(settingsPath);
                return JsonUtility.FromJson<SettingsData>(json);
            }
            return null;
        }
        catch (System.ArgumentException)
        {
            if (File.Exists(settingsPath))
            {
                File.Delete(settingsPath);
            }
            return null;
        }
    }

    static SaveSystem()
    {
        GetSaveVersion();
    }

    private static void GetSaveVersion()
    {
        // Any version string containing beta, in any case, uses Beta Test file names, keeping beta
        // and main saves in separate files.
        if (Application.version.IndexOf("beta", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            saveVersion = "Beta Test";
            return;
        }
        saveVersion = "Main";
    }

    public static string path
    {
        get
        {
            // Needs the GlobalInputManager singleton; changing SaveNumber switches to a different
            // slot file.
            return Path.Combine(Application.persistentDataPath,
                $"Save_{saveVersion}_{Singleton<GlobalInputManager>.Instance.SaveNumber}.save");
        }
    }


    // time saving methods

    public static string pathTime
    {
        // Same slot and build naming as path, but for a separate file holding the speedrun times.
        get
        {
            return Path.Combine(Application.persistentDataPath,
                $"SaveTime_{saveVersion}_{Singleton<GlobalInputManager>.Instance.SaveNumber}.save");
        }
    }

    [System.Serializable]
    public class TimeData
    {
        public float overallTime;
        public List<float> sectionTimes;
        public bool clockEnded;

        public TimeData(float overall, List<float> sections, bool clockEnded = false)
        {
            overallTime = overall;
            // A null section list is replaced by an empty one, so the serialized data always
            // carries a list.
            sectionTimes = sections ?? new List<float>();
            this.clockEnded = clockEnded;
        }
    }

    /// <summary>
    /// Overwrites the file without deleting it first; any exception is logged and swallowed rather
    /// than thrown.
    /// </summary>
    public static void SaveTime(float overallTime, List<float> sectionTimes, bool clockEnded)
    {
        try
        {
            TimeData timeData = new TimeData(overallTime, sectionTimes, clockEnded);
            string json = JsonUtility.ToJson(timeData, false);
            File.WriteAllText(pathTime, json);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to save time: " + e);
        }
    }

    public static TimeData LoadTime()
    {
        try
        {
            if (File.Exists(pathTime))
            {
                string json = File.ReadAllText(pathTime);
                TimeData loaded = JsonUtility.FromJson<TimeData>(json);

                return loaded;
            }
        }
        catch (System.Exception e)
        {
            // Any failure while reading or parsing deletes the time file, so the next load returns
            // null.
            Debug.LogError("Failed to load time: " + e);


            if (File.Exists(pathTime))
            {
                File.Delete(pathTime);
            }
        }

        return null;
    }



}
