/*
 * Chooses the game's locale through Unity Localization and stores it as a language name in
 * Language.save under the persistent data path. On Start it reads that file, or the Steam client
 * UI language when the file is absent (writing it out), maps the name to a locale index and
 * applies it. ChangeLocale saves the choice, the temp methods preview a locale without saving, and
 * the undo methods return to savedLocaleID. Each call stops the previous SetLocale coroutine so
 * only the latest request lands.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LocaleSelector : MonoBehaviour
{
    string steam_uiLanguage;

    /// <summary>
    /// Index into AvailableLocales.Locales; only a saving SetLocale updates it.
    /// </summary>
    int savedLocaleID = 3; // default to english

    Coroutine currentCoroutine;

    public void ChangeLocale(int localeID)
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(SetLocale(localeID));
    }

    public void TempChangeLocale(int localeID)
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(SetLocale(localeID, false));
    }

    public void UndoTempChangeLocale()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(SetLocale(savedLocaleID, false));
    }

    public void UndoTempChangeLocaleInstant()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        // Applies at once without waiting for initialization, so localization must already be
        // initialized.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[savedLocaleID];
    }

    IEnumerator SetLocale(int _localeID, bool save = true)
    {
        // Waits for localization to initialize before indexing its locale list.
        yield return LocalizationSettings.InitializationOperation;
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[_localeID];
        if (save)
        {
            savedLocaleID = _localeID;
            string data = GetLanguageFromID(_localeID);
            // Stores the name rather than the index, using names that GetLanguageID parses.
            File.WriteAllText(Application.persistentDataPath + "/Language.save", data);
        }
    }

    public void AutoAssignSteamLanguage()
    {
        int locale = GetSteamLanguageCode();
        ChangeLocale(locale);
    }

    public int GetSteamLanguageCode()
    {
        string path = Application.persistentDataPath + "/Language.save";
        // A saved file wins over the Steam language; on the first run the Steam value is written
        // so later runs read the file.
        steam_uiLanguage = File.Exists(path) ? File.ReadAllText(path) : SteamUtils.GetSteamUILanguage();

        if (!File.Exists(path))
            File.WriteAllText(path, steam_uiLanguage);

        return GetLanguageID(steam_uiLanguage);
    }

    /// <summary>
    /// Inverse of GetLanguageID. IDs 9 and 11 save as "portuguese" and "spanish", so "brazilian"
    /// and "latam" read back as those, and unknown IDs save as "english".
    /// </summary>
    string GetLanguageFromID(int id)
    {
        switch (id)
        {
            case 0: return "arabic";
            case 1: return "schinese";
            case 2: return "tchinese";
            case 3: return "english";
            case 4: return "french";
            case 5: return "german";
            case 6: return "italian";
            case 7: return "japanese";
            case 8: return "korean";
            case 9: return "portuguese";
            case 10: return "russian";
            case 11: return "spanish";
            case 12: return "thai";
            default: return "english";
        }
    }

    int GetLanguageID(string language)
    {
        // Matching ignores case, and unknown names fall back to index 3.
        switch (language.ToLower())
        {
            case "arabic": return 0;
            case "schinese": return 1;
            case "tchinese": return 2;
            case "english": return 3;
            case "french": return 4;
            case "german": return 5;
            case "italian": return 6;
            case "japanese": return 7;
            case "korean": return 8;
            case "portuguese":
            case "brazilian": return 9;
            case "russian": return 10;
            case "spanish":
            case "latam": return 11;
            case "thai": return 12;
            default: return 3; // default to english
        }
    }

    private void Start()
    {
        AutoAssignSteamLanguage();
    }
}
