/*
 * Holds the game's mode flags (hub, prehub level, hub level, custom level, editor), per-level
 * progress in levelDatas, the queue of unplayed prehub levels, and the player's last hub position
 * and quarter-turn rotation. Each frame, Update checks debug keys, the hold-to-restart input and
 * cursor visibility, and records the player position unless a scene transition is running.
 * CreateSaveFile gathers this state, plus values from StateManager, StoryEvents and NPCManager,
 * into a SaveData. LoadSaveFile reads it back and takes a prehub-level, hub-level or lobby path
 * depending on the saved flags. Level tags built by GetLevelTags are the keys linking hubs, save
 * data and the completion counters.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;
using TMPro;
using typography;

[System.Serializable]

public class GameManager : Singleton<GameManager>
{
    public bool testtt;

    public bool isCustomLevel;
    public bool isLevelEditor;

    /// <summary>
    /// Set to true by AssignHubInfo each time hub position and orientation are handed in.
    /// </summary>
    public bool newHubSavedInfo;
    private bool _inHub;
    /// <summary>
    /// Set by SetLevelCompleted and cleared again by SetLevelVisited, so it reflects whichever of
    /// the two ran last.
    /// </summary>
    public bool levelCompleted;
    /// <summary>
    /// Previous frame's inHub value, used in Update to detect the false-to-true edge when the
    /// player enters the hub.
    /// </summary>
    bool lastInHub;

    /// <summary>
    /// Copied into and out of SaveData unchanged.
    /// </summary>
    public int HubsReached = 1;
    public int hubID;
    public Vector3 playerLevelMapPos;
    public Vector3 playerPos;

    public Vector3 playerLevelGravityVector;
    public Vector3 playerLevelRightVector;
    /// <summary>
    /// Hub orientation counted in quarter turns, 0 to 3; rotationAngle is the same value in
    /// degrees, so 3 gives 270.
    /// </summary>
    public int RotationsFromNormal;
    public float rotationAngle;

    public bool paused;

    /// <summary>
    /// Update only starts a restart when this is true.
    /// </summary>
    public bool inGame = true;
    [Tooltip("For prehub levels")]
    public bool inLevel;
    [Tooltip("For non prehub levels")]
    public bool inHubLevel;

    public bool isDebugEnabled = false;

    public bool vertical;
    public bool HubfirstLoaded;
    public bool firstLoaded = true;

    public bool SwitchOn;
    public bool GravitySwitched;

    public string MoveCameraInfo = "and look around with";
    public string ToggleControl = string.Empty;
    public string LookAround = string.Empty;

    /// <summary>
    /// Not read or written by this class's own methods.
    /// </summary>
    public List<bool> BoundaryOpened = new List<bool>();

    #region var declarations

    /// <summary>
    /// Set by AssignLevelManager or LoadSaveFile; while null, Update still records player positions
    /// because its guard treats null as "no transition running".
    /// </summary>
    LevelManager LM;
    public Player Player;
    PlayerLevelMap InHubPlayer;
    GnomonicCameraScriptLevelMap InHubCamera;
    public GnomonicCameraScript InLevelCamera;
    private InputActions Actions;
    /// <summary>
    /// True while the gnomonic look input is held; RefreshCursorState hides the cursor for as long
    /// as it stays set.
    /// </summary>
    bool MMDetection;

    private InputAction SkipScene;
    private InputAction ResetScene;

    /// <summary>
    /// Last device seen by OnActionPerformed; UpdateActiveDevice runs only when a different device
    /// triggers an action.
    /// </summary>
    private InputDevice lastActiveDevice;
    public InputDevice newActiveDevice;

    public ListOfSpriteAssets Sprites;

    #region CursorFields

    [Header("Cursor")]
    public float cursorIdleTime = 5f;
    public float cursorMovementThreshold = 0.2f;

    #endregion

    #endregion

    public int boundariesOpenedDebugMode = -1;

    #region level
    public List<LevelInfo.LevelData> levelDatas = new List<LevelInfo.LevelData>();
    public LevelSO currentLevelSO;

    /// <summary>
    /// Tag in the GetLevelTags format, for example "1-2C"; used as the default by SetLevelCompleted
    /// and SetLevelSecretCompleted.
    /// </summary>
    public string currentLevelTag = "";
    public List<Hub> SavedHubs;

    /// <summary>
    /// Fixed at five slots; PopulatePrehubLevelDatas copies the prehub list into it by index, and
    /// FindLevelByName falls back to slot 0.
    /// </summary>
    public LevelSO[] SavedPrehubLevels = new LevelSO[5];
    /// <summary>
    /// Treated as a queue: the first element is the current prehub level, and its Count is what the
    /// save file records as levels left.
    /// </summary>
    public List<LevelSO> unplayedPrehubLevels = new List<LevelSO>();
    #endregion

    /// <summary>
    /// Cached in Start and by RefreshBoundariesVariable; LoadDataForLobby iterates this array, so
    /// it has to be filled before a lobby load.
    /// </summary>
    BoundaryBlocks[] boundaries;

    public bool prehubLevelsInitialized = false;
    public bool isInFinaleLevel = false;

    public LevelSO FinaleLevelSO;

    public LevelSO testSO;

    /// <summary>
    /// Besides storing the flag, the setter changes physics: outside the hub, collisions between
    /// the Player and OffPlaneObjects layers are ignored, and inside the hub they are restored. The
    /// layer change is skipped while this component is disabled, so only the flag changes then.
    /// </summary>
    public bool inHub
    {
        get => _inHub;
        set
        {
            _inHub = value;
            if (enabled)
            {
                var playerLayer = LayerMask.NameToLayer("Player");
                var offPlaneLayer = LayerMask.NameToLayer("OffPlaneObjects");
                Physics.IgnoreLayerCollision(playerLayer, offPlaneLayer, !_inHub);
            }
        }
    }

    protected override void Awake()
    {
        // The action asset is created here rather than in OnEnable, because OnEnable enables
        // Actions.Gameplay and Unity runs Awake first.
        Actions = new InputActions();
        SkipScene = Actions.Gameplay.SkipScene;
        ResetScene = Actions.Gameplay.ReloadScene;
        Actions.Gameplay.GnomonicLookingHeld.performed += ctx => MMDetection = true;
        // When the look input is released, the mouse is warped to the centre of the screen, so the
        // visible cursor reappears in a fixed place instead of where the pointer drifted.
        Actions.Gameplay.GnomonicLookingHeld.canceled += ctx =>
        {
            MMDetection = false;
            if (Mouse.current != null)
            {
                Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
                Mouse.current.WarpCursorPosition(screenCenter);
            }
        };
        base.Awake();

        // Every action in the asset reports to OnActionPerformed, so any input, not only gameplay
        // moves, can switch the active device.
        foreach (var action in Actions)
        {
            action.performed += OnActionPerformed;

        }
    }

    void Start()
    {
        lastInHub = false;
        // Player may stay null when no object tagged Player exists; Update then simply skips
        // recording playerPos.
        Player=GameObject.FindWithTag("Player")?.GetComponent<Player>(); 
        boundaries = UnityEngine.Object.FindObjectsOfType<BoundaryBlocks>();

        // The debug flag comes from stored settings; with no settings file it is false, which
        // disables the key shortcuts in Update.
        if (SaveSystem.LoadSettings() != null)
        {
            var data = SaveSystem.LoadSettings();
            isDebugEnabled = data.IsDebugEnabled;
        }
        else
        {
            isDebugEnabled = false;
        }

        // Hub player and camera may not exist in this scene yet; Update looks them up again while
        // inHub is true.
        InHubPlayer = UnityEngine.Object.FindObjectOfType<PlayerLevelMap>();
        InHubCamera = UnityEngine.Object.FindObjectOfType<GnomonicCameraScriptLevelMap>();
    }

    #region scene

    /// <summary>
    /// Scene name picks the mode: "CustomLevelTest" sets isCustomLevel, "LevelEditorTest" sets
    /// isLevelEditor, and anything else clears both. The building manager's actions are disabled in
    /// every case except the editor scene, which returns early and leaves them as they are.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "CustomLevelTest")
        {
            isCustomLevel = true;
            isLevelEditor = false;
            Singleton<BuildingManager>.Instance.DisableActions();
            return;
        }
        else if (scene.name == "LevelEditorTest")
        {
            isLevelEditor = true;
            isCustomLevel = false;
            return;
        }
        else
        {
            isCustomLevel = false;
            isLevelEditor = false;
            Singleton<BuildingManager>.Instance.DisableActions();
        }
    }

    /// <summary>
    /// Called after boundary objects are created or replaced, so LoadDataForLobby refreshes the
    /// current set.
    /// </summary>
    public void RefreshBoundariesVariable()
    {
        boundaries = UnityEngine.Object.FindObjectsOfType<BoundaryBlocks>();
    }

    #endregion
    #region debugging



    void OnApplicationFocus(bool focus)
    {
        // cursor disabling 
        // if app loses focus while in a level, open and select the pause menu
        if (!focus && SceneManager.GetActiveScene().buildIndex == 2)
        {
            UnityEngine.Object.FindObjectOfType<UICamera>(true)?.ApplicationOutOfFocus();
        }
    }
    #endregion

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps OnSceneLoaded from running while this
    /// component is disabled.
    /// </summary>
    public void OnEnable()
    {
        Actions.Gameplay.Enable();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    public void OnDisable()
    {
        Actions.Gameplay.Disable();
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }



    /// <summary>
    /// Fires for every performed action; the comparison keeps UpdateActiveDevice from running on
    /// each key press from the same device.
    /// </summary>
    private void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        newActiveDevice = ctx.control.device;

        if (lastActiveDevice != newActiveDevice)
        {
            UpdateActiveDevice(newActiveDevice);
        }
    }

    void UpdateActiveDevice(InputDevice newActiveDevice)
    {
        lastActiveDevice = newActiveDevice;
        // Only a switch to a gamepad moves the mouse, sending it to the screen origin; switching
        // back to keyboard or mouse leaves it where it is.
        if (lastActiveDevice is Gamepad)
        {
            // Detected a change: Controller -> Keyboard or Keyboard -> Controller
            Mouse.current?.WarpCursorPosition(Vector2.zero);
        }
    }

    /// <summary>
    /// Kept between frames because the restart is judged on release, using the press time stored in
    /// RestartUI.
    /// </summary>
    private RestartUI restartUI;
    private bool restartHeld;

    float cursorTimeSinceLastMoved;
    
    void Update()
    {
        if (isDebugEnabled)
        {
            // Debug shortcuts: Equals marks every level completed, visited and secret-completed;
            // Semicolon loads build index 5; Period loads build index 1.
            if (Input.GetKeyDown(KeyCode.Equals)) { DebugSetAllLevelsCompleted(); }
            if (Input.GetKeyDown(KeyCode.Semicolon))
            {
                Debug.Log("changing scene");
                SceneManager.LoadScene(5);
            }
                
            if (Input.GetKeyDown(KeyCode.Period)) { SceneManager.LoadScene(1); }
        }

        // Hub-entry detection is skipped in custom levels and the editor, so lastInHub is not
        // updated there either.
        if (!isCustomLevel&&!isLevelEditor)
        {
            // NPCManager is notified once per entry, on the frame inHub goes from false to true,
            // not on every frame spent in the hub.
            if (lastInHub != inHub && inHub)
            {
                NPCManager.current.PlayerEnteredHub();
            }

            lastInHub = inHub;
        }

        // A press starts the restart UI only in a prehub or hub level, and only when no comic is
        // playing; restartHeld records that a press was accepted.
        if (ResetScene.WasPressedThisFrame() && inGame)
        {
            if (inLevel || inHubLevel)
            {
                if (!FindObjectOfType<Player>().comicPlaying)
                {
                    restartUI = FindObjectOfType<RestartUI>();
                    restartUI.RestartPressed(inHubLevel);
                    restartHeld = true;
                }
            }

        }

        if (ResetScene.WasReleasedThisFrame())
        {
            if (restartHeld && restartUI != null)
            {
                restartUI.RestartReleased();

                // The hold length picks the action when the key is released. For example, held 1.2
                // s restarts the level, held 2.0 s does nothing, and held 3.0 s in a hub level
                // returns to the lobby. The 0.8 to 1.5 s window applies in any level; the 2.6 to 4
                // s window applies only when inHubLevel is true.
                if ((inLevel || inHubLevel) && Time.time - restartUI.heldStartTime >= 0.8f && Time.time - restartUI.heldStartTime < 1.5f)
                {
                    FindObjectOfType<StateManager>().ResetBoolForLevel();

                    var LevelLoader = FindObjectOfType<LevelLoader>();
                    if (LevelLoader != null)
                    {
                        // levelLoaded is cleared before the delayed restart, so a second release
                        // in the same window does not schedule another restart.
                        if (LevelLoader.levelLoaded)
                        {
                            LevelLoader.levelLoaded = false;
                            LevelLoader.RestartLevelDelay(0.5f);
                            FindObjectOfType<LevelMapCanvas>().SetNotInLevel();
                            inGame = true;
                        }
                    }

                    restartUI.ResetStates();
                }
                else if (inHubLevel && (Time.time - restartUI.heldStartTime >= 2.6f) && (Time.time - restartUI.heldStartTime < 4f))
                {
                    // The settings script is built with new rather than found in the scene, and
                    // only its GoToLobby is used; the save then records the state at the time of
                    // leaving.
                    SettingsMenuScript settingsMenuScript = new SettingsMenuScript();
                    settingsMenuScript.GoToLobby();
                    CreateSaveFile();
                    restartUI.ResetStates();
                    inGame = true;
                }
            }

            // Cleared on every release, including releases outside both windows, so the next press
            // starts fresh.
            restartHeld = false;
        }

        RefreshCursorState();

        // Positions are not recorded during a scene transition; the last recorded values stay in
        // place until the new scene's objects exist.
        if (LM == null || !LM.sceneTransitioning)
        {
            if (inHub)
            {
                if (InHubPlayer == null)
                {
                    InHubPlayer = UnityEngine.Object.FindObjectOfType<PlayerLevelMap>();
                }

                if (InHubCamera == null)
                {
                    InHubCamera = UnityEngine.Object.FindObjectOfType<GnomonicCameraScriptLevelMap>();
                }

                // Hub position and rotation are captured each frame so that a save taken later,
                // for example from the hub, uses the most recent values.
                if (InHubPlayer && InHubCamera && inHub)
                {
                    playerLevelMapPos = InHubPlayer.transform.position;
                    // The angle is rounded to the nearest quarter turn, so 269.99997° gives 3 and
                    // 359.9° gives 0.
                    RotationsFromNormal = Mathf.RoundToInt(InHubPlayer.transform.GetChild(0).transform.eulerAngles.z / 90) % 4;
                    // Degrees from quarter turns, so 2 gives 180.
                    rotationAngle = RotationsFromNormal * 90;
                }
            }
            else
            {
                if (Player != null)
                {
                    playerPos = Player.transform.position;
                }
            }
        }
    }

    public void RefreshCursorState()
    {
        // Cursor is visible whilst moving it, invisible if its still for long enough
        if (!MMDetection)
        {
            float moveX = Input.GetAxis("Mouse X");
            float moveY = Input.GetAxis("Mouse Y");
            
            // If the cursor moved at all
            if (Mathf.Abs(moveX) > cursorMovementThreshold || Mathf.Abs(moveY) > cursorMovementThreshold)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                cursorTimeSinceLastMoved = 0f;
            }
            else
            {
                // Accumulate idle time
                cursorTimeSinceLastMoved += Time.deltaTime;
                
                // When long enough time is idle, hide cursor
                if (cursorTimeSinceLastMoved >= cursorIdleTime)
                {
                    Cursor.visible = false;
                }
            }
        }
        else
        {
            // Immediately hide whilst mm
            Cursor.visible = false;
            // The timer is set to the idle limit so that, once the look input is released, the
            // cursor stays hidden until the mouse really moves.
            cursorTimeSinceLastMoved = cursorIdleTime;
        }
        
        // If the active device is a gamepad hide the cursor
        // Else (keyboard/mouse) reset lock so the cursor can be used
        if (newActiveDevice is Gamepad)
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
    }

    /// <summary>
    /// Closes the restart prompt without acting on it; nothing happens when no restart press was
    /// accepted.
    /// </summary>
    public void CloseRestartUI()
    {
        if (restartHeld)
        {
            if (restartUI != null)
            {
                restartUI.RestartReleased();
            }

            restartHeld = false;
        }

    }

    /// <summary>
    /// Invoke calls the methods by name, so renaming CreateSaveFile or CreateSaveFile_ForceInHub
    /// requires changing these strings as well. Exactly one of the two is scheduled.
    /// </summary>
    public void CreateSaveFileWithDelay(float time = 0.25f, bool forceInHub = false)
    {
        if (!forceInHub)
        {
            Invoke("CreateSaveFile", time);
        }

        if (forceInHub)
        {
            Invoke("CreateSaveFile_ForceInHub", time);
        }
    }

    public void CreateSaveFile()
    {
        Debug.LogWarning("Saving");
        SaveData data = new SaveData();
        data.inPrehub = inLevel;
        data.inHubLevel = inHubLevel;
        data.PrehubLevelsLeft = unplayedPrehubLevels.Count;
        data.Levels = levelDatas;
        data.currenthubIndex = hubID;
        data.isSwitchToggled = SwitchOn;
        data.HubsReached = HubsReached;

        // StateManager returns the flags as an array: element 1 replaces the SwitchOn value
        // written just above, and element 2 becomes turquoiseOn. Element 0 is not used here.
        bool[] switchandgravitybools = UnityEngine.Object.FindObjectOfType<StateManager>().GetSwitchAndGravityBooleans();
        data.isSwitchToggled = switchandgravitybools[1];
        data.turquoiseOn = switchandgravitybools[2];
        
        if (StoryEvents.current != null)
        {
            data.comicIndices = StoryEvents.current.shownComics;
            data.textsIndicies = StoryEvents.current.textsGathered;
        }
        
        // NPCManager is asked to build its story data first, and the result is then copied from
        // its storyDataToSave field.
        if (NPCManager.current != null)
        {
            NPCManager.current.getStoryDataToSave();
            data.storyData = NPCManager.current.storyDataToSave;
        }
        else { Debug.Log("NPCManagerNotFound"); }

        // Loaded before the branches below because both helper methods read the finale's name when
        // isInFinaleLevel is set.
        if (FinaleLevelSO == null)
        {
            FinaleLevelSO = Resources.Load<LevelSO>("LevelPrefabs/Finale/Finale - 1");
        }

        // In a prehub level only the level name is saved; in a hub level both writers run, and the
        // hub writer sets LevelName last; in the lobby only hub data is saved.
        if (inLevel)
        {
            SavePlayerPropertiesInAnyLevel(data);
        }
        else if (inHubLevel)
        {
            SavePlayerPropertiesInAnyLevel(data);
            SavePlayerPropertiesInLevelHub(data);
        }
        else
        {
            SavePlayerPropertiesInLevelHub(data);
        }
        
        SaveSystem.Save(data);
        
        // Save time to the savefile *after* the level is actually saved.
        Singleton<GlobalInputManager>.Instance.SaveTime();
        
        // Prompt the garbage collector to clean up map backgrounds and other previous objects from a previous level.
        GC.Collect();
    }

    /// <summary>
    /// Same as CreateSaveFile, except both level flags in the save are false, so LoadSaveFile takes
    /// the lobby path. The player-property branches below still follow the live inLevel and
    /// inHubLevel values.
    /// </summary>
    private void CreateSaveFile_ForceInHub()
    {
        Debug.LogWarning("Saving Force In Hub");
        SaveData data = new SaveData();
        data.inPrehub = false;
        data.inHubLevel = false;
        data.PrehubLevelsLeft = unplayedPrehubLevels.Count;
        data.Levels = levelDatas;
        data.currenthubIndex = hubID;
        data.isSwitchToggled = SwitchOn;
        data.HubsReached = HubsReached;

        bool[] switchandgravitybools = UnityEngine.Object.FindObjectOfType<StateManager>().GetSwitchAndGravityBooleans();
        data.isSwitchToggled = switchandgravitybools[1];
        data.turquoiseOn = switchandgravitybools[2];

        if (StoryEvents.current != null)
        {
            data.comicIndices = StoryEvents.current.shownComics;
            data.textsIndicies = StoryEvents.current.textsGathered;
        }

        if (NPCManager.current != null)
        {
            NPCManager.current.getStoryDataToSave();
            data.storyData = NPCManager.current.storyDataToSave;
        }
        else { Debug.Log("NPCManagerNotFound"); }

        if (FinaleLevelSO == null)
        {
            FinaleLevelSO = Resources.Load<LevelSO>("LevelPrefabs/Finale/Finale - 1");
        }

        if (inLevel)
        {
            SavePlayerPropertiesInAnyLevel(data);
        }
        else if (inHubLevel)
        {
            SavePlayerPropertiesInAnyLevel(data);
            SavePlayerPropertiesInLevelHub(data);
        }
        else
        {
            SavePlayerPropertiesInLevelHub(data);
        }

        SaveSystem.Save(data);

        // Save time to the savefile *after* the level is actually saved.
        Singleton<GlobalInputManager>.Instance.SaveTime();

        // Prompt the garbage collector to clean up map backgrounds and other previous objects from a previous level.
        GC.Collect();
    }


    /// <summary>
    /// Writes the level name, the finale's name when isInFinaleLevel is set, and the remaining
    /// prehub count into the given SaveData and returns that same object.
    /// </summary>
    SaveData SavePlayerPropertiesInAnyLevel(SaveData SD)
    {
        if (isInFinaleLevel)
        {
            SD.LevelName = FinaleLevelSO.name;
        }
        else
        {
            SD.LevelName = currentLevelSO.name;
        }
        

        SD.PrehubLevelsLeft = unplayedPrehubLevels.Count;
        return SD;
    }

    /// <summary>
    /// The position is stored as a three-element float array. A zero vector stands for "no position
    /// recorded" and is replaced by the default hub start; the field itself is updated, so the
    /// default stays in memory as well. End positions come from StateManager, with axis 0 for X and
    /// axis 1 for Y.
    /// </summary>
    SaveData SavePlayerPropertiesInLevelHub(SaveData SD)
    {
        var playerLevelMapPostemp = new Single[3];
        if (playerLevelMapPos == Vector3.zero)
        {

            playerLevelMapPos = new Vector3(-1.3727f, -0.2715f, 0);
        }
        playerLevelMapPostemp[0] = playerLevelMapPos[0];
        playerLevelMapPostemp[1] = playerLevelMapPos[1];
        playerLevelMapPostemp[2] = playerLevelMapPos[2];

        SD.PlayerLevelMapPos = playerLevelMapPostemp;
        SD.RotationFromNormal = RotationsFromNormal;
        SD.RotationAngle = rotationAngle;

        SD.isPrehubInitialized = prehubLevelsInitialized;

        SD.PrehubLevelsLeft = unplayedPrehubLevels.Count;

        // The finale name is used only in a hub level; otherwise currentLevelSO is used, so it
        // must be set whenever this runs.
        if(inHubLevel&&isInFinaleLevel)
        {
            SD.LevelName = FinaleLevelSO.name;
        }
        else
        {
            SD.LevelName = currentLevelSO.name;
        }


        SD.Leveltag = currentLevelTag;

        SD.EndPositionsX = FindObjectOfType<StateManager>().GetPositions(0);
        SD.EndPositionsY = FindObjectOfType<StateManager>().GetPositions(1);

        return SD;
    }

    #region save
    /// <summary>
    /// Runs only outside custom levels and the editor, and does nothing when no save exists. Story
    /// and NPC state are restored first. Then levelDatas is reset, replaced and replayed through
    /// SetLevelInfos. That replay sets currentLevelTag to each visited tag in turn, which is why
    /// the lobby path reads the saved tag back afterwards.
    /// </summary>
    public void LoadSaveFile()
    {
        if (!isCustomLevel&&!isLevelEditor)
        {
            LM = FindObjectOfType<LevelManager>();

            SaveData data = SaveSystem.Load();

            if (data != null)
            {
                StoryEvents.current.shownComics = data.comicIndices;
                StoryEvents.current.textsGathered = data.textsIndicies;

                NPCManager.current.storyDataToSave = data.storyData;
                NPCManager.current.setVariablesFromLoad();

                hubID = data.currenthubIndex;
                HubsReached = data.HubsReached;
                ResetlevelStatus();
                if (data.Levels != null) { levelDatas = data.Levels; }
                SetLevelInfos();
                SwitchOn = data.isSwitchToggled;

                // find diff between saved and all prehub levels and this gives Amount of completed so load them as completed
                for (int a = unplayedPrehubLevels.Count; a > data.PrehubLevelsLeft; a--)
                {
                    unplayedPrehubLevels.RemoveAt(0);
                }

                FindObjectOfType<StateManager>().SetBooleanValues(data);

                if (data.inPrehub)
                {
                    LoadDataForAnyLevel(data);
                }
                else if (data.inHubLevel)
                {
                    LM.ChangeSongAccordingToLevelsCompleted();
                    LoadDataForLobby(data);
                    LoadDataForAnyLevel(data);
                }
                else
                {
                    LM.ChangeSongAccordingToLevelsCompleted();
                    // Lobby path: the level is left first, then the saved position is loaded and
                    // applied to the hub player.
                    LM.ExitLevel(false);
                    LoadDataForLobby(data);
                    ApplyLoadedLobbyDataFromSaveFile();
                }
            }
        }
    }

    void LoadDataForAnyLevel(SaveData SD)
    {
       
        // The name is resolved through FindLevelByName, which falls back to the first prehub level
        // when the name is not found.
        currentLevelSO = FindLevelByName(SD.LevelName);

        // must be not in a level so the load can know this from 'inside'
        if(!inLevel||!inHubLevel)
        {
            LM.EnterLevel();
        }

        // The level is loaded with no delay, and StateManager's per-level flags are then reset.
        FindObjectOfType<LevelLoader>().NextLevelDelay(0f);
        FindObjectOfType<StateManager>().ResetBoolForLevel();
    }

    void LoadDataForLobby(SaveData SD)
    {
       
        // Uses the cached boundaries array; each boundary refreshes its state and updates it with
        // true.
        foreach (BoundaryBlocks b in boundaries)
        {
            b.RefreshState();
            b.UpdateStates(true);
        }

        // Same zero-vector default as in SavePlayerPropertiesInLevelHub, so a save without a
        // recorded position still places the player at the hub start.
        playerLevelMapPos = new Vector3(SD.PlayerLevelMapPos[0], SD.PlayerLevelMapPos[1], SD.PlayerLevelMapPos[2]);

        if (playerLevelMapPos == Vector3.zero)
        {
            playerLevelMapPos = new Vector3(-1.3727f, -0.2715f, 0);
        }
        StoryEvents.current.InitTextPickups(SD);
        rotationAngle = SD.RotationAngle;
        RotationsFromNormal = SD.RotationFromNormal;
        currentLevelTag = SD.Leveltag;
    }

    /// <summary>
    /// Needs a PlayerLevelMap in the scene. The hub is activated with the saved hubID only if it is
    /// not active yet. Then position, quarter-turn rotation and end positions are applied, with the
    /// end positions read again from the save file.
    /// </summary>
    public void ApplyLoadedLobbyDataFromSaveFile()
    {
        InHubPlayer = UnityEngine.Object.FindObjectOfType<PlayerLevelMap>();
        if(!InHubPlayer.hubActivated)
        {
            InHubPlayer.ActivateHub(hubID, false);
        }        
        
        InHubCamera = UnityEngine.Object.FindObjectOfType<GnomonicCameraScriptLevelMap>();

        InHubPlayer.transform.position = playerLevelMapPos;

        InHubPlayer.LoadRotation(RotationsFromNormal);

        FindObjectOfType<StateManager>().SetPositions(SaveSystem.Load().EndPositionsX, SaveSystem.Load().EndPositionsY);

    }

    #region prehublevel



    /// <summary>
    /// Prehub levels are searched first, then every level of every plane of every hub in SavedHubs.
    /// The first match by name wins, and with no match the first prehub level is returned.
    /// </summary>
    public LevelSO FindLevelByName(string Name)
    {
        foreach (var pl in SavedPrehubLevels)
        {
            if (pl.name == Name)
            {
                return pl;
            }
        }

        foreach(var h in SavedHubs)
        {
            foreach(var p in h.GetPlanes())
            {
                foreach(var l in p.GetLevels())
                {
                    if (l.name == Name)
                    {
                        return l;
                    }
                }
            }
        }

       

        return SavedPrehubLevels[0];
    }

    #endregion
    #region debug saving
    /// <summary>
    /// Debug snapshot. When a Player exists, it records the in-level world position, current plane,
    /// gnomonic flag and rotation. Otherwise it records the hub position and recomputes the
    /// quarter-turn count from the hub player. The data is then written with SaveThis, not
    /// SaveSystem.Save.
    /// </summary>
    public void DebugFunctionSaveThis()
    {
        SaveData data = new SaveData();
        var playerLevelMapPostemp = new Single[3];
        var wPosition = new Single[3];
        data.Levels = levelDatas;

        if (FindObjectOfType<Player>())
        {
            Player p = FindObjectOfType<Player>();
            PlaneManager pm = FindObjectOfType<PlaneManager>();
            GnomonicCameraScript gc = FindObjectOfType<GnomonicCameraScript>();
            data.PrehubLevelsLeft = unplayedPrehubLevels.Count;
            wPosition[0] = p.transform.position.x;
            wPosition[1] = p.transform.position.y;
            wPosition[2] = p.transform.position.z;
            data.PlayerPlane = pm.currentPlane.plane.name;
            data.isGnomonic = gc.gnomonic;
            // Uses the same rounding to quarter turns as the hub rotation.
            data.RotationAngleInLevel = Mathf.RoundToInt(p.transform.GetChild(0).transform.eulerAngles.z / 90) % 4;
            data.PlayerPos = wPosition;
            data.LevelName = currentLevelSO.name;
            Debug.Log(data.LevelName);
        }
        else
        {
            playerLevelMapPostemp[0] = playerLevelMapPos[0];
            playerLevelMapPostemp[1] = playerLevelMapPos[1];
            playerLevelMapPostemp[2] = playerLevelMapPos[2];
            data.PlayerLevelMapPos = playerLevelMapPostemp;
            RotationsFromNormal = Mathf.RoundToInt(FindObjectOfType<PlayerLevelMap>().transform.GetChild(0).eulerAngles.z / 90) % 4;
            data.RotationFromNormal = RotationsFromNormal;
            data.RotationAngle = rotationAngle;

            data.isPrehubInitialized = prehubLevelsInitialized;

            data.PrehubLevelsLeft = unplayedPrehubLevels.Count;


            data.Leveltag = currentLevelTag;
        }
        data.SaveThis();
    }



    /// <summary>
    /// Debug counterpart of the snapshot: with a hub player present it restores the hub position
    /// and rotation, including the camera's rotation. Otherwise it resolves the saved level and
    /// asks LevelLoader to load it. Boundaries are queried fresh here instead of using the cached
    /// field.
    /// </summary>
    public void DebugFunctionLoadData()
    {

        SaveData data = SaveSystem.Load();
        //-------- initializing values
        ResetlevelStatus();
        levelDatas = data.Levels;
        SetLevelInfos();


        if (FindObjectOfType<PlayerLevelMap>())
        {
            PlayerLevelMap pl = FindObjectOfType<PlayerLevelMap>();
            GnomonicCameraScriptLevelMap gc = FindObjectOfType<GnomonicCameraScriptLevelMap>();
            var boundaries = FindObjectsOfType<BoundaryBlocks>();
            foreach (BoundaryBlocks b in boundaries)
            {
                b.RefreshState();
                b.UpdateStates(true);
            }
            playerLevelMapPos = new Vector3(data.PlayerLevelMapPos[0], data.PlayerLevelMapPos[1], data.PlayerLevelMapPos[2]);
            rotationAngle = data.RotationAngle;
            RotationsFromNormal = data.RotationFromNormal;
            currentLevelTag = data.Leveltag;

            pl.transform.position = playerLevelMapPos;
            pl.LoadRotation(RotationsFromNormal);
            gc.LoadRotation(RotationsFromNormal);
        }
        else
        {
            currentLevelSO = FindLevelByName(data.LevelName);
            FindObjectOfType<LevelLoader>().LoadLevelFromSaveFile();
        }
    }
    #endregion
    #endregion

    #region level

    /// <summary>
    /// Builds one tag per level as hub number, dash, plane number, then a letter for the level, all
    /// counted from 1 or A. For example, hub index 0, plane index 1 and level index 2 give "1-2C".
    /// The tags follow hub, plane and level order.
    /// </summary>
    private List<string> GetLevelTags(List<Hub> hubs)
    {
        List<string> levelTags = new List<string>();

        for (int i = 0; i < hubs.Count; i++)
        {
            for (int j = 0; j < hubs[i].planes.Count; j++)
            {
                for (int k = 0; k < hubs[i].planes[j].levels.Count; k++)
                {
                    levelTags.Add((i + 1) + "-" + (j + 1) + ((char)('A' + k)).ToString());
                }
            }
        }
        return levelTags;
    }

    /// <summary>
    /// Linear search by tag that returns null when the tag is missing; callers that use the result
    /// directly depend on PopulateLevelDatas having added the tag.
    /// </summary>
    private LevelInfo.LevelData LookupLevelData(string levelTag)
    {
        foreach (LevelInfo.LevelData levelData in levelDatas)
            if (levelData.levelTag == levelTag)
                return levelData;
        return null;
    }

    #region debug functions

    void DebugSetAllLevelsCompleted()
    {
        foreach (LevelInfo.LevelData levelData in levelDatas)
        {
            SetLevelCompleted(levelData.levelTag);
            SetLevelVisited(levelData.levelTag);
            SetLevelSecretCompleted(levelData.levelTag);
        }
    }

    #endregion

    /// <summary>
    /// Clears the completed, visited and secret flags of every entry and sets inHub, which also
    /// restores player collisions with off-plane objects. Ruin portals are deactivated and
    /// reactivated so their enable logic runs again against the cleared data.
    /// </summary>
    void ResetlevelStatus()
    {
        foreach (LevelInfo.LevelData levelData in levelDatas)
        {
            inHub = true;
            LevelInfo.LevelData level = LookupLevelData(levelData.levelTag);

            if (level != null)
            {
                level.completed = false;
                level.visited = false;
                level.secretCompleted = false;
            }

            RuinLevelPortal[] ruinLevelPortals = UnityEngine.Object.FindObjectsOfType<RuinLevelPortal>();
            foreach (RuinLevelPortal ruinLevelPortal in ruinLevelPortals)
            {
                if (ruinLevelPortal != null)
                {
                    ruinLevelPortal.gameObject.SetActive(false);
                    ruinLevelPortal.gameObject.SetActive(true);
                }
            }

        }
    }

    /// <summary>
    /// Replays the stored flags through the setter methods rather than only keeping them, so the
    /// setters' side effects also happen, such as updating currentLevelTag and inHub. The portal
    /// component toggle afterwards reruns their OnDisable and OnEnable.
    /// </summary>
    private void SetLevelInfos()
    {
        foreach (LevelInfo.LevelData levelData in levelDatas)
        {
            if (levelData.completed)
            {
                SetLevelCompleted(levelData.levelTag);
            }
            if (levelData.visited)
            {
                SetLevelVisited(levelData.levelTag);
            }
            if (levelData.secretCompleted)
            {
                SetLevelSecretCompleted(levelData.levelTag);
            }
        }

        //refreshling ruin level portal enabling for loading
        {
            RuinLevelPortal[] ruinLevelPortals = UnityEngine.Object.FindObjectsOfType<RuinLevelPortal>();
            foreach (RuinLevelPortal ruinLevelPortal in ruinLevelPortals)
            {
                if (ruinLevelPortal != null)
                {
                    ruinLevelPortal.enabled = false;
                    ruinLevelPortal.enabled = true;
                }
            }
        }
    }
    public void UpdateDebugToggle(bool DebugToggle)
    {
        isDebugEnabled=DebugToggle;
    }

    #endregion

    #region HUB
    /// <summary>
    /// A hubID of -1, the default, keeps the current hub and updates only position, orientation
    /// vectors and angle.
    /// </summary>
    public void AssignHubInfo(Vector3 playerLevelMapPos, Vector3 playerLevelGravityVector, Vector3 playerLevelRightVector, float rotationAngle, int hubID = -1)
    {
        newHubSavedInfo = true;

        if (hubID != -1) { this.hubID = hubID; }
        this.playerLevelMapPos = playerLevelMapPos;
        this.playerLevelGravityVector = playerLevelGravityVector;
        this.playerLevelRightVector = playerLevelRightVector;
        this.rotationAngle = rotationAngle;
    }

    /// <summary>
    /// Only tags missing from levelDatas are added, so calling this again with the same hubs keeps
    /// existing progress and creates no duplicates.
    /// </summary>
    public void PopulateLevelDatas(List<Hub> hubs)
    {
        List<string> levelTags = GetLevelTags(hubs);
        foreach (string levelTag in levelTags)
            if (LookupLevelData(levelTag) == null)
                levelDatas.Add(new LevelInfo.LevelData(levelTag));
    }

    /// <summary>
    /// The tag must already be in levelDatas. Visiting also makes the tag current and clears
    /// levelCompleted.
    /// </summary>
    public void SetLevelVisited(string levelTag)
    {
        currentLevelTag = levelTag;
        LookupLevelData(levelTag).visited = true;
        levelCompleted = false;

    }
    /// <summary>
    /// In a custom level no progress is recorded and the editor scene is loaded instead. Otherwise,
    /// "unassigned" means the current tag, and an unknown tag is ignored without changing
    /// levelCompleted. inHub is set to true in every non-custom case.
    /// </summary>
    public void SetLevelCompleted(string levelTag = "unassigned")
    {
        if (!isCustomLevel)
        {
            inHub = true;
            if (levelTag == "unassigned") { levelTag = currentLevelTag; }
            LevelInfo.LevelData LD = LookupLevelData(levelTag);
            if (LD != null)
            {
                LD.completed = true;
                levelCompleted = true;

                

            }
        }
        else
        {
            SceneManager.LoadScene("LevelEditorTest");
        }
    }

    /// <summary>
    /// Like SetLevelCompleted, "unassigned" means currentLevelTag, but here the tag must exist
    /// because the lookup result is used directly.
    /// </summary>
    public void SetLevelSecretCompleted(string levelTag = "unassigned")
    {
        if (levelTag == "unassigned") { levelTag = currentLevelTag; }
        LookupLevelData(levelTag).secretCompleted = true;
    }


    #region prehubLvl
    /// <summary>
    /// One-shot: the initialized flag is set even for an empty list, so every later call returns
    /// false. The unplayed queue takes the given list object itself, so removals from the queue
    /// also appear in the caller's list.
    /// </summary>
    public bool PopulatePrehubLevelDatas(List<LevelSO> prehubLevels)
    {
        if (!prehubLevelsInitialized)
        {
            prehubLevelsInitialized = true;
            if (prehubLevels.Count > 0)
            {
                unplayedPrehubLevels = prehubLevels;
                SavedHubs = FindObjectOfType<LevelManager>().hubs;
                currentLevelSO = unplayedPrehubLevels[0];
                for (int a = 0; a < prehubLevels.Count; a++)
                {
                    SavedPrehubLevels[a] = prehubLevels[a];
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Assigns the given information as the next prehub level.
    /// Will only work if the prehub information has been initialized 
    /// by GameManager.PopulatePrehubLevelDatas
    /// </summary>
    /// <param name="removeAndIgnoreFirstLevel">Whether to remove the first level/the level being changed away from</param>
    /// <returns></returns>
    public bool TrySetNextPrehubLevel(bool removeAndIgnoreFirstLevel = false)
    {
        // The removal happens before the initialization check, so it still takes place even when
        // the method then returns false.
        if (removeAndIgnoreFirstLevel)
        {
            unplayedPrehubLevels.RemoveAt(0);
        }

        if (prehubLevelsInitialized && unplayedPrehubLevels.Count > 0)
        {

            currentLevelSO = unplayedPrehubLevels[0];
            return true;
        }
        return false;
    }



    #endregion

    #region generic levels func

    public int GetLevelsCompleted()
    {
        int levelsCompleted = 0;
        foreach (LevelInfo.LevelData levelData in levelDatas)
        {
            if (levelData.completed)
                levelsCompleted++;
        }
        return levelsCompleted;
    }


    /// <summary>
    /// Returns at the first incomplete level; an empty levelDatas therefore reaches the achievement
    /// call. The cast to object makes the null test a plain reference check.
    /// </summary>
    public void CheckIfAllLevelsCompleted()
    {
        // check if completed all levels
        foreach (LevelInfo.LevelData levelData in levelDatas)
        {
            if (!levelData.completed)
                return;
        }

        SteamWorksObjectScript steamworks = Singleton<SteamWorksObjectScript>.Instance;
        if ((object)steamworks == null)
            return;

        steamworks.SetAchievement("COMPLETIONIST");
    }

    /// <summary>
    /// Counts level tags that start with any of the given prefixes; a tag matching two prefixes is
    /// counted twice.
    /// </summary>
    public int GetLevelsAmountInBiome(List<string> planes)
    {
        int true_levelsAmount = 0;
        foreach (LevelInfo.LevelData levelData in levelDatas)
        {
            foreach (string plane in planes)
            {
                if (levelData.levelTag.StartsWith(plane))
                {
                    true_levelsAmount++;
                }
            }
        }
        return true_levelsAmount;
    }

    /// <summary>
    /// Same matching as GetLevelsAmountInBiome, limited to completed levels, so both counts use the
    /// same prefix rules.
    /// </summary>
    public int GetLevelsCompletedInBiome(List<string> planes)
    {
        int true_levelsCompleted = 0;
        foreach (LevelInfo.LevelData levelData in levelDatas)
        {
            if (levelData.completed)
            {
                foreach (string plane in planes)
                {
                    if (levelData.levelTag.StartsWith(plane))
                    {
                        true_levelsCompleted++;
                    }
                }
            }
        }
        return true_levelsCompleted;
    }

    /// <summary>
    /// Float ratio of completed to total matching levels. For example, prefix "1-1" with tags 1-1A,
    /// 1-1B and 1-1C, two of them completed, gives 2/3 ≈ 0.667. With no matching tags, 0f/0f gives
    /// NaN.
    /// </summary>
    public float GetPercentageCompleted(List<string> planes)
    {
        return (float)GetLevelsCompletedInBiome(planes) / (float)GetLevelsAmountInBiome(planes);
    }
    #endregion

    #endregion

    #region LM
    /// <summary>
    /// Gives Update's transition check and LoadSaveFile's music and level calls their LevelManager;
    /// LoadSaveFile also sets it itself by searching the scene.
    /// </summary>
    public void AssignLevelManager(LevelManager levelManager)
    {
        LM = levelManager;
    }
    #endregion

}
