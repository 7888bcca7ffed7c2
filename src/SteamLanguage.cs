/*
 * Converts the Steam client's UI language name into a numeric language index.
 */
using Steamworks;
using UnityEngine;

public class SteamLanguage : Singleton<SteamLanguage> {
    private string steam_uiLanguage;

    protected override void Awake() {
        base.Awake();
    }

    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }

    public int GetSteamLanguageCode() {
        // Queries Steam on every call; the field only holds the latest answer.
        steam_uiLanguage = SteamUtils.GetSteamUILanguage();


        switch (steam_uiLanguage) {
            case ("english"):
                return 0;
            case ("german"):
                return 1;
            case ("french"):
                return 2;
            case ("italian"):
                return 3;
            case ("korean"):
                return 4;
            case ("spanish"):
                return 5;
            // latam shares index 5 with spanish.
            case ("latam"):
                return 5;
            case ("schinese"):
                return 6;
            case ("tchinese"):
                return 7;
            case ("russian"):
                return 8;
            case ("thai"):
                return 9;
            case ("japanese"):
                return 10;
            case ("arabic"):
                return 11;
            case ("portuguese"):
                return 12;
            // brazilian shares index 12 with portuguese.
            case ("brazilian"):
                return 12;
            default:
                // Any unlisted language falls back to 0, the same as english.
                return 0;
        }
    }
}
