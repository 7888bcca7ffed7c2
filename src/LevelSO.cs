using UnityEngine;

/// <summary>
/// Structure for the data unique to each level.
/// </summary>
/// 
[CreateAssetMenu(fileName = "NewLevel", menuName = "Scene Data/Level")]
[System.Serializable]
public class LevelSO : ScriptableObject
{
    public string levelDisplayName;
    public GameObject levelObject;
    public bool isCompleted;
    public int skyboxID;
    public bool UsesMoreThanOnePlane;
    public bool IsPreHubLevel;
    /// <summary>
    /// Read on the level map after this level is entered, to turn off the gnomonic camera there.
    /// </summary>
    public bool prevent3D;  // if true gnomonic camera wont work on levelmap scene after entering this levels
    /// <summary>
    /// Used when leaving this level to decide whether the hub biome is rebuilt.
    /// </summary>
    public bool refreshHubBiomeAfterExit;  // if true biome positives wont be used and run regeneration of biome manager script after exiting this level
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
