/*
 * Spawns the current level's prefab and optional skybox, sets post-processing for it, and tears
 * them down again. OnEnable does the first load from GameManager's current level. Restart and
 * next-level run through Invoke calls that name the target method, and a save file is applied half
 * a second after it is requested. After each successful load the camera script is rebound,
 * GameManager's Player is looked up again, and levelLoaded is set.
 */
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine;


public class LevelLoader : MonoBehaviour
{
    [Header("LEVEL LOADING")]
    public bool levelLoaded = false;
    private GameObject spawnedLevelObject;
    private GameObject spawnedSkybox;
    public GnomonicCameraScript gnomonicCameraScript;
    private LevelManager levelManager;
    private LevelMapCanvas levelMapCanvas;

    

    

    [SerializeField] private Volume globalVolume;

    

    ChromaticAberration ChromaticAberration;
    Vignette Vignette;
    SplitToning SplitToning;


    private void Awake()
    {
        levelManager = FindObjectOfType<LevelManager>();
        levelMapCanvas = FindObjectOfType<LevelMapCanvas>();
    }

    private void OnEnable()
    {

        // Cleared first so that a failed load leaves it false.
        levelLoaded = false;
        if (LoadLevel(Singleton<GameManager>.Instance.currentLevelSO))
        {
            gnomonicCameraScript.AssignLevelReferences();
            Singleton<GameManager>.Instance.Player = FindObjectOfType<Player>();
            levelLoaded = true;
            Singleton<AudioManager>.Instance.ToggleLowPass(false);
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Spawns the level object and, optionally, the skybox for the given level.
    /// </summary>
    private bool LoadLevel(LevelSO currentLevelSO, bool spawnSkyboxFlag = true)
    {
        // inHub and the name text are updated before the null check, so they change even when
        // there is no level to load.
        Singleton<GameManager>.Instance.inHub = false;
        levelMapCanvas.UpdateLevelNameText(currentLevelSO);
        if (currentLevelSO == null)
        {
            return false;
        }

        // Destroys the previous level object so that only one level exists under the parent.
        if (spawnedLevelObject != null)
        {
            Destroy(spawnedLevelObject);
            spawnedLevelObject = null;
        }

        spawnedLevelObject = Instantiate(currentLevelSO.levelObject, Vector3.zero, Quaternion.identity, transform.parent);
        FindObjectOfType<LevelMapCanvas>().ActivateDisplayLevelName();


        // RestartLevel passes false and keeps the skybox already in place; OnEnable and NextLevel
        // spawn a new one.
        if (spawnSkyboxFlag)
        {
            spawnedSkybox = null;
            // skyboxID indexes both floatingPrefabs and skyboxMaterials, so the two arrays must
            // stay aligned and be long enough.
            spawnedSkybox = Instantiate(levelManager.floatingPrefabs[currentLevelSO.skyboxID], Vector3.zero, Quaternion.identity, transform.parent);
            RenderSettings.skybox = levelManager.skyboxMaterials[currentLevelSO.skyboxID];
        }


        ChromaticAberration = null;

        // Chromatic aberration is switched on at 0.18 only for skybox index 9 and switched off for
        // every other level, so it never carries over between levels.
        if (currentLevelSO.skyboxID == 9)
        {
            if (globalVolume.profile.TryGet(out ChromaticAberration))
            {
                ChromaticAberration.active = true;
                ChromaticAberration.intensity.value = 0.18f;
            }
        }
        else
        {
            if (globalVolume.profile.TryGet(out ChromaticAberration))
            {
                ChromaticAberration.active = false;
                ChromaticAberration.intensity.value = 0f;
            }
        }



        

        Resources.UnloadUnusedAssets();

        return true;
    }

    public void RemoveLevel()
    {
        Destroy(spawnedLevelObject);
        Destroy(spawnedSkybox);
        spawnedLevelObject = null;
        spawnedSkybox = null;
        // These are hidden rather than destroyed, which also covers skybox objects not held in
        // spawnedSkybox.
        SkyboxScript[] skyboxes = Object.FindObjectsOfType<SkyboxScript>();
        foreach(SkyboxScript skybox in skyboxes)
        {
            skybox.gameObject.SetActive(false);
        }

        ChromaticAberration = null;
        if (globalVolume.profile.TryGet(out ChromaticAberration))
        {
            ChromaticAberration.active = false;
            ChromaticAberration.intensity.value = 0f;
        }

        Vignette = null;
        if (globalVolume.profile.TryGet(out Vignette))
        {
            Vignette.active = false;
        }

        SplitToning = null;
        if (globalVolume.profile.TryGet(out SplitToning))
        {
            SplitToning.active = false;
        }

        Resources.UnloadUnusedAssets();

        
        
    }

    /// <summary>
    /// The fade starts at once and the reload follows after delay seconds; the string must match
    /// the RestartLevel method name.
    /// </summary>
    public void RestartLevelDelay(float delay = 0)
    {
        levelManager.SceneFadeOutAndInCoroutine(false);
        Invoke("RestartLevel", delay);
    }

    public void NextLevelDelay(float delay = 0)
    {
        // NextLevel loads GameManager's currentLevelSO, so the caller must set it before the delay
        // runs out.
        Invoke("NextLevel", delay);
    }

    public void LoadLevelFromSaveFile()
    {

        // ApplySaveDataChanges reads Player and PlaneManager from the scene, so a level must
        // already be loaded when the 0.5-second delay ends.
        Invoke("ApplySaveDataChanges",0.5f);
    }

    void ApplySaveDataChanges()
    {
        SaveData data = SaveSystem.Load();

        Player player = Singleton<GameManager>.Instance.Player;


        PlaneManager planeManager = FindObjectOfType<PlaneManager>();


        // PlayerPos holds x, y and z at indices 0 to 2.
        player.transform.position = new Vector3(data.PlayerPos[0], data.PlayerPos[1], data.PlayerPos[2]);
        planeManager.RotateGravityEdge(data.RotationAngleInLevel);

        planeManager.SetPlaneByName(data.PlayerPlane);

        FindObjectOfType<GnomonicCameraScript>().SetGnomonic(data.isGnomonic);

        player.GetComponent<MeshCollider>().enabled = true;



        Debug.LogWarning(data.PlayerPos[0] + ", " + data.PlayerPos[1] + ", " + data.PlayerPos[2]);
        
        // Re-enables colliders whose parent is named Blocks and whose great-grandparent carries
        // the saved plane's name, which are that plane's block colliders.
        foreach(MeshCollider mc in FindObjectsOfType<MeshCollider>())
        {
            if(mc.transform.parent.parent.parent.name == data.PlayerPlane && mc.transform.parent.name == "Blocks")
            {

                mc.enabled = true;
            }
        }
    }

    /// <summary>
    /// Reloads the same level without a new skybox and restarts the level music. It skips
    /// RemoveLevel and relies on LoadLevel to destroy the old level object.
    /// </summary>
    private void RestartLevel()
    {

        

        if (LoadLevel(Singleton<GameManager>.Instance.currentLevelSO, false))
        {
            gnomonicCameraScript.AssignLevelReferences();
            Singleton<GameManager>.Instance.Player = FindObjectOfType<Player>();
            levelLoaded = true;
            levelManager.EnterLevelMusic();
        }
    }

    private void NextLevel()
    {
        // Clears the previous level and its effects and resets SwitchOn before loading, so switch
        // state does not carry into the next level.
        RemoveLevel();
        Singleton<GameManager>.Instance.SwitchOn = false;
        if (LoadLevel(Singleton<GameManager>.Instance.currentLevelSO))
        {
            gnomonicCameraScript.AssignLevelReferences();
            Singleton<GameManager>.Instance.Player = FindObjectOfType<Player>();
            levelLoaded = true;
        }
    }
}
