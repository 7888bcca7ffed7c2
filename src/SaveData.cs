/*
 * Holds the game's save state as a serializable class that SaveSystem turns into JSON and back.
 * SaveThis writes the whole object. LoadThis reads the file, copies a subset of fields into this
 * instance and returns the loaded object, or null.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

[System.Serializable]
public class SaveData {
    public float[] PlayerPos;
    /// <summary>
    /// Starts as a three-element array; the other arrays and lists stay null until assigned or
    /// loaded.
    /// </summary>
    public float[] PlayerLevelMapPos = new float[3];
    public float RotationAngle;
    public bool isVertical;
    public bool isPrehubInitialized;
    public string Leveltag;
    public int PrehubLevelsLeft;
    public int RotationFromNormal;
    public List<LevelInfo.LevelData> Levels;
    public bool inPrehub;
    public string LevelName;
    public bool inHubLevel;
    public int RotationAngleInLevel;

    public List<int> comicIndices;
    public List<int> textsIndicies;
    public bool isSwitchToggled;
    public bool turquoiseOn;
    public bool isSwitchToggledInLevel;
    public bool turquoiseOnInLevel;
    public List<string> storyData;
    public string PlayerPlane;
    public bool isGnomonic;

    public int currenthubIndex;
    public List<float> EndPositionsX;
    public List<float> EndPositionsY;
    public int HubsReached;

    public void SaveThis() {
        SaveSystem.Save(this);
    }
    /// <summary>
    /// PlayerPos, RotationFromNormal, RotationAngleInLevel, PlayerPlane, isGnomonic and
    /// currenthubIndex are not copied here, so callers that need them must read the returned
    /// object. When the file is missing or fails to parse, null is returned and this instance is
    /// left unchanged.
    /// </summary>
    public SaveData LoadThis() {
        SaveData saveData = SaveSystem.Load();
        if (saveData != null) {
            PlayerLevelMapPos = saveData.PlayerLevelMapPos;
            RotationAngle = saveData.RotationAngle;
            isVertical = saveData.isVertical;
            isPrehubInitialized = saveData.isPrehubInitialized;
            Leveltag = saveData.Leveltag;
            PrehubLevelsLeft = saveData.PrehubLevelsLeft;
            Levels = saveData.Levels;
            inPrehub = saveData.inPrehub;
            LevelName = saveData.LevelName;
            inHubLevel = saveData.inHubLevel;
            comicIndices = saveData.comicIndices;
            textsIndicies = saveData.textsIndicies;
            isSwitchToggled = saveData.isSwitchToggled;
            isSwitchToggledInLevel = saveData.isSwitchToggledInLevel;
            turquoiseOn = saveData.turquoiseOn;
            turquoiseOnInLevel = saveData.turquoiseOnInLevel;
            storyData = saveData.storyData;
            EndPositionsX = saveData.EndPositionsX;
            EndPositionsY = saveData.EndPositionsY;
            HubsReached = saveData.HubsReached;
        }
        return saveData;
    }
}
