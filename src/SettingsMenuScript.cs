/*
 * Drives a settings panel used both in game and in the main menu. It keeps graphics, control,
 * audio and debug options in fields, mirrors them onto toggle sprites, sliders and a resolution
 * dropdown, and persists them through SaveSystem as a SettingsData snapshot. Awake loads saved
 * settings, or resets to defaults and saves, before wiring input and showing the first tab; each
 * toggle or slider handler edits fields and raises DetectedUnsavedChanges, while ApplyChanges
 * pushes the fields to Screen, QualitySettings, Application and the cameras. Back either shows a
 * save prompt when changes are pending or closes the panel and resumes play, and QuerySaveChanges
 * resolves that prompt by saving or reloading. The scene with build index 1 is handled as the main
 * menu, where the save and load buttons are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Implements IPointerEnterHandler so that hovering over tab buttons moves the EventSystem
/// selection; see OnPointerEnter.
/// </summary>
public class SettingsMenuScript : MonoBehaviour, IPointerEnterHandler
{
    // Settings
    bool isFullScreen;
    public bool inMainMenu = false;
    
    // Configurable Vars
    [Header("CONFIG")]
    [SerializeField] int selected;
    [SerializeField] int[] SubMenuselected;
    [SerializeField] Vector2 MenuItemSelected;
    [SerializeField] GameObject SettingsButtonForMainMenu;
    [SerializeField] GameObject[] Menus;
    [SerializeField] GnomonicCameraScript InGameCamera;
    [SerializeField] GameObject Buttons;
    [SerializeField] Color ButtonUnselected;
    [SerializeField] Color ButtonSelected;
    [SerializeField] PlayerInput Input;
    [SerializeField] InputSystemUIInputModule UIInput;
    /// <summary>
    /// Every option handler and ResetChanges raise this flag. Save, QuerySaveChanges and a
    /// successful load in TryInitializeSettings clear it. Back reads it to decide between showing
    /// the save prompt and closing.
    /// </summary>
    [SerializeField] bool DetectedUnsavedChanges;

    [SerializeField] GameObject LanguagesMenu;
    [SerializeField] GameObject LobbyButton;
    [SerializeField] GameObject SaveButton;
    [SerializeField] GameObject LoadButton;
    [SerializeField] GameObject BackButton;
    [SerializeField] GameObject MainMenuButton;
    [SerializeField] GameObject LanguageMenuButton;

    [SerializeField] GameObject ChangeOnDown;
    /// <summary>
    /// Container whose children get their up and down navigation rewritten by
    /// ReAssignButtonNavigation while it is active in the hierarchy.
    /// </summary>
    [SerializeField] GameObject ChangeOnDownSaveLoadLobby;
    /// <summary>
    /// Candidates for the down target of every child of Buttons. ReAssignButtonNavigation assigns
    /// each active entry in turn, so the last active entry in list order ends up as the target.
    /// </summary>
    [SerializeField] List<GameObject> SelectableObjects;
    /// <summary>
    /// Candidates for the up target of the ChangeOnDownSaveLoadLobby children; as with
    /// SelectableObjects, the last active matching entry wins.
    /// </summary>
    [SerializeField] List<GameObject> SelectableObjectsForSaveLoadExitLevel;

    /// <summary>
    /// Selection seen by the previous hover-sound check in Update. It is updated only when the new
    /// selection is a child of transform child 1, so the hover sound plays once per move among
    /// those children.
    /// </summary>
    private GameObject lastSelected;

    InputActions Actions;
    InputAction Cancel;

    EventSystem eventSystem;
    public GraphicRaycaster RaycastCheck;

    TMP_InputField currentInputField;

    private LocaleSelector localeSelector;

    /// <summary>
    /// Filled afresh by FindAndUnfreezeRigidbodies each time it runs.
    /// </summary>
    private Rigidbody[] AllRigidbodies;

    private HubMinimap hubMinimap;

    private LevelMapCanvas levelMapCanvas;

    private List<Image> languageFlags = new List<Image>();

    //Vars to edit from the UI

    [Header("GENERAL MENU CONFIG")]
    [SerializeField] bool isDebugEnabled;
    [SerializeField] bool RunInBackground;
    [SerializeField] GameObject DebugButton;
    private Image DebugButton_Image;
    [SerializeField] GameObject RunInBackgroundButton;
    [SerializeField] private Image RunInBackgroundButton_Image;
    
    /// <summary>
    /// Only stored and saved here. Load hands it to a SpeedrunClock if one exists, and ResetChanges
    /// sets it to 0.
    /// </summary>
    [SerializeField] int speedrunClockMode;

    [Header("GRAPHICS CONFIG")]
    [SerializeField] Sprite FullScreenOn;
    [SerializeField] Sprite FullScreenOff;
    [SerializeField] GameObject FullScreenButton;
    private Image FullScreenButton_Image;
    [SerializeField] GameObject ScreenTiltButton;
    private Image ScreenTiltButton_Image;
    [SerializeField] GameObject VSyncButton;
    private Image VSyncButton_Image;
    [SerializeField] TMP_Dropdown ResOption;
    [SerializeField] TMP_InputField CustomHeight, CustomWidth;
    /// <summary>
    /// Index into the resolution dropdown. In ApplyChanges, 0 to 4 pick fixed sizes, 5 uses the
    /// custom Width and Height, and any other value falls back to 2560x1440.
    /// </summary>
    int ResOptionChoice;
    /// <summary>
    /// Custom resolution typed into CustomWidth and CustomHeight; ApplyChanges uses it only when it
    /// is larger than 854x480 in both dimensions.
    /// </summary>
    int Width, Height;
    bool isTiltEnabled;
    bool isVSyncEnabled;

    [Header("CONTROLS CONFIG")]
    [SerializeField] Slider MouseSlider;
    [SerializeField] Slider ControllerSlider;
    [SerializeField] float MouseControlSensitivity;
    [SerializeField] float ControllerSensitivity;

    [Header("AUDIO CONFIG")]
    [SerializeField] AudioManager Audio;
    [SerializeField] Slider MasterVolumeSlider;
    [SerializeField] Slider AmbientVolumeSlider;
    [SerializeField] Slider SFXVolumeSlider;
    [Header("AUDIO")]
    [SerializeField] 
    private Transform audioSourceTransform;
    /// <summary>
    /// When audioSourceTransform is unset, Awake points both sources at the same AudioSource on the
    /// parent, so hover and click sounds play through one component.
    /// </summary>
    private AudioSource hoverSource;
    private AudioSource clickSource;
    
    void Awake()
    {
        // Runs first because it caches the toggle Image references that the sprite lines below
        // dereference, and loads or defaults the flags they read.
        TryInitializeSettings();
        

        FullScreenButton_Image.sprite = isFullScreen ? FullScreenOn : FullScreenOff;
        ScreenTiltButton_Image.sprite = isTiltEnabled ? FullScreenOn : FullScreenOff;
        DebugButton_Image.sprite = isDebugEnabled ? FullScreenOn : FullScreenOff;
        RunInBackgroundButton_Image.sprite = RunInBackground ? FullScreenOn : FullScreenOff;
        VSyncButton_Image.sprite = isVSyncEnabled ? FullScreenOn : FullScreenOff;


        //Get input action from UI
        eventSystem = EventSystem.current;
        // The raycaster used for manual hover checks comes from whichever of these canvases
        // exists; Canvas is tried first.
        GameObject canvas = GameObject.Find("Canvas") ?? GameObject.Find("LevelMapCanvas");
        RaycastCheck = canvas.GetComponent<GraphicRaycaster>();

        Actions = new InputActions();
                // Update polls Cancel each frame; the same action also drives ExitInputField
                // through the performed subscription made in OnEnable.
                Cancel = Actions.SettingsMenu.Cancel;

        // The array is sized by the child count of transform child 0, but only the first six slots
        // are filled. Any later slot stays null, which is why the loops over Menus use a
        // null-conditional SetActive.
        Menus = new GameObject[transform.GetChild(0).childCount];
        Menus[0] = transform.GetChild(0).GetChild(0).gameObject;
        Menus[1] = transform.GetChild(0).GetChild(1).gameObject;
        Menus[2] = transform.GetChild(0).GetChild(2).gameObject;
        Menus[3] = transform.GetChild(0).GetChild(3).gameObject;
        Menus[4] = transform.GetChild(0).GetChild(4).gameObject;
        Menus[5] = transform.GetChild(0).GetChild(5).gameObject;

        foreach (GameObject Menu in Menus)
        {
            Menu?.SetActive(false);
        }
        
        // The source of the OnActionPerformed subscriptions depends on whether a PlayerInput
        // exists, and OnDisable repeats the same null check so it detaches from the same actions.
        // Any performed action then re-runs ReAssignButtonNavigation.
        Input = FindObjectOfType<PlayerInput>();
        if (Input == null)
        {
            // No PlayerInput → subscribe directly to all actions
            foreach (InputAction action in Actions)
            {
                action.performed += OnActionPerformed;
            }
        }
        else
        {
            // PlayerInput found → subscribe via that PlayerInput's actions
            foreach (InputAction action in Input.actions)
            {
                action.performed += OnActionPerformed;
            }
        }
        // Pushes the loaded or default settings to the screen, cameras and other systems before
        // the first tab is shown.
        ApplyChanges();
        selected = 0;
        DisplayTargetMenu(selected);
        // Seeds hover tracking so Update plays no hover sound for the selection that was already
        // current.
        lastSelected = EventSystem.current.currentSelectedGameObject;

        if(audioSourceTransform == null)
        {
            this.hoverSource = transform.parent.GetComponent<AudioSource>();
            this.clickSource = transform.parent.GetComponent<AudioSource>();
        }
        else
        {
            // Expects at least two AudioSource components on audioSourceTransform: the first plays
            // hover sounds and the second plays click sounds.
            this.hoverSource = audioSourceTransform.GetComponents<AudioSource>()[0];
            this.clickSource = audioSourceTransform.GetComponents<AudioSource>()[1];
        }
        
        // Collects every Image under child 1 of LanguagesMenu, including nested ones.
        languageFlags = LanguagesMenu.transform.GetChild(1).GetComponentsInChildren<Image>().ToList();
    }
    
    /// <summary>
    /// A settings file in persistentDataPath means saved settings are restored and the panel starts
    /// with no pending changes. Without the file, ResetChanges applies the defaults and writes
    /// them. References are set up first because both branches touch the cached toggle images.
    /// </summary>
    public void TryInitializeSettings()
    {
        SetupReferences();

        string path = Application.persistentDataPath + "/Settings.save";
        if (System.IO.File.Exists(path))
        {
            Load();
            DetectedUnsavedChanges = false;
        }
        else
        {
            ResetChanges();
        }
    }

    /// <summary>
    /// Re-finds the scene objects and caches the Image on child 1 of each toggle button, which
    /// shows the on or off sprite. The true argument lets the minimap lookup also find an inactive
    /// HubMinimap. Called from TryInitializeSettings and again on every ApplyChanges.
    /// </summary>
    public void SetupReferences()
    {
        InGameCamera = FindObjectOfType<GnomonicCameraScript>();
        hubMinimap = FindObjectOfType<HubMinimap>(true);
        levelMapCanvas = FindObjectOfType<LevelMapCanvas>();
        localeSelector = GetComponent<LocaleSelector>();

        DebugButton_Image = DebugButton.transform.GetChild(1).GetComponent<Image>();
        RunInBackgroundButton_Image = RunInBackgroundButton.transform.GetChild(1).GetComponent<Image>();
        FullScreenButton_Image = FullScreenButton.transform.GetChild(1).GetComponent<Image>();
        ScreenTiltButton_Image = ScreenTiltButton.transform.GetChild(1).GetComponent<Image>();
        VSyncButton_Image = VSyncButton.transform.GetChild(1).GetComponent<Image>();
    }
    
    /// <summary>
    /// Each opening plays the click sound, enables the settings action map and hooks cancel to
    /// ExitInputField. It then lays out the Save, Load and Lobby buttons for the current context.
    /// </summary>
    void OnEnable()
    {
        PlayClickSFX();
        Actions.SettingsMenu.Enable();
        Actions.SettingsMenu.Cancel.performed += ExitInputField;

        LanguageMenuButton.SetActive(true);

       // Opening the panel cancels any pending minimap teleport and enlarges the minimap; Back
       // shrinks it again.
       if(hubMinimap != null){
            hubMinimap.CancelTeleport(-1);
            hubMinimap.LerpLarge();
            
        }
        
        // Outside the main-menu scene, the save, load and main-menu buttons are shown; while in
        // the hub, the lobby button is hidden.
        if(SceneManager.GetActiveScene().buildIndex != 1)
        {
            SaveButton.SetActive(true);
            LoadButton.SetActive(true);
            MainMenuButton.SetActive(true);
            if (GameManager.Instance.inHub)
            {
                LobbyButton.SetActive(false);
            }
        }
        else
        {
            SaveButton.SetActive(false);
            LoadButton.SetActive(false);
        }
        
        // There are three layouts. Inside an active level that is not a pre-hub level, Lobby sits
        // between Save at -200 and Load at 200, and both link to it sideways. With a Level object
        // but no current level asset, Lobby is hidden and Save and Load move to -100 and 100,
        // linking to each other. With no Level object outside the main menu, the same two-button
        // layout is forced.
        if(GameObject.Find("Level"))
        {
            if(GameManager.Instance.currentLevelSO != null)
            {
                if(GameObject.Find("Level").activeSelf && !GameManager.Instance.currentLevelSO.IsPreHubLevel)
                {
                    LobbyButton.SetActive(true);
                    SaveButton.GetComponent<RectTransform>().localPosition = new Vector3(-200f, 0f);
                    // Navigation is a struct, so the copy is edited and then written back to the
                    // Button for the change to take effect.
                    Navigation SaveButtonNav = SaveButton.GetComponent<Button>().navigation;
                    SaveButtonNav.selectOnRight = LobbyButton.GetComponent<Button>();
                    LoadButton.GetComponent<RectTransform>().localPosition = new Vector3(200f, 0f,0f);
                    Navigation LoadButtonNav = LoadButton.GetComponent<Button>().navigation;
                    LoadButtonNav.selectOnLeft = LobbyButton.GetComponent<Button>();
                    SaveButton.GetComponent<Button>().navigation = SaveButtonNav;
                    LoadButton.GetComponent<Button>().navigation = LoadButtonNav;
                }
            }
            else
            {
                LobbyButton.SetActive(false);
                SaveButton.GetComponent<RectTransform>().localPosition = new Vector3(-100f, 0f, 0f);
                LoadButton.GetComponent<RectTransform>().localPosition = new Vector3(100f, 0f, 0f);
                Navigation SaveButtonNav = SaveButton.GetComponent<Button>().navigation;
                SaveButtonNav.selectOnRight = LoadButton.GetComponent<Button>();
                Navigation LoadButtonNav = LoadButton.GetComponent<Button>().navigation;
                LoadButtonNav.selectOnLeft = SaveButton.GetComponent<Button>();
                SaveButton.GetComponent<Button>().navigation = SaveButtonNav;
                LoadButton.GetComponent<Button>().navigation = LoadButtonNav;
            }
        }
        else if(SceneManager.GetActiveScene().buildIndex != 1)
        {
            LobbyButton.SetActive(false);
            SaveButton.SetActive(true);
            LoadButton.SetActive(true);
            SaveButton.GetComponent<RectTransform>().localPosition = new Vector3(-100f, 0f, 0f);
            LoadButton.GetComponent<RectTransform>().localPosition = new Vector3(100f, 0f, 0f);
            Navigation SaveButtonNav = SaveButton.GetComponent<Button>().navigation;
            SaveButtonNav.selectOnRight = LoadButton.GetComponent<Button>();
            Navigation LoadButtonNav = LoadButton.GetComponent<Button>().navigation;
            LoadButtonNav.selectOnLeft = SaveButton.GetComponent<Button>();
            SaveButton.GetComponent<Button>().navigation = SaveButtonNav;
            LoadButton.GetComponent<Button>().navigation = LoadButtonNav;
        }
        
        if(GameObject.Find("Scene Transition Out") != null){
            GameObject.Find("Scene Transition Out").SetActive(false);
        }
        
        
    }

    /// <summary>
    /// Undoes OnEnable's cancel hook and the OnActionPerformed subscriptions made in Awake.
    /// ResetGame also calls it directly before reloading the scene.
    /// </summary>
    void OnDisable()
    {
        Actions.SettingsMenu.Disable();
        Actions.SettingsMenu.Cancel.performed -= ExitInputField;

        if (Input == null)
        {
            // We subscribed directly to the input actions
            foreach (InputAction action in Actions)
            {
                action.performed -= OnActionPerformed;
            }
        }
        else
        {
            // We subscribed through PlayerInput actions
            foreach (InputAction action in Input.actions)
            {
                action.performed -= OnActionPerformed;
            }
        }
    }

    private void ExitInputField(InputAction.CallbackContext ctx) // stops continuous writing in input fields
    {
        // Only a focused field is deactivated, so a cancel outside text entry leaves the fields
        // alone.
        if (currentInputField != null && currentInputField.isFocused)
        {
            currentInputField.DeactivateInputField();
        }
    }

    /// <summary>
    /// Moves the selection to the hovered element's parent when that parent is a direct child of
    /// transform child 1. This happens only while RaycastCheck is enabled, which Update does once
    /// the active device is a keyboard or mouse.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(RaycastCheck.enabled){
            GameObject go = eventData.pointerEnter;
            for(int i= 0; i < transform.GetChild(1).childCount; i++)
            {
                // Uses the pointer target's parent; the hovered graphic itself is never selected.
                if(go.transform.parent.gameObject == transform.GetChild(1).GetChild(i).gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(go.transform.parent.gameObject);
                    return;
                }
            }
        }
            
            
    }

    private void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        ReAssignButtonNavigation();
    }
    
    /// <summary>
    /// Runs only while the panel is active. Each child of Buttons gets its down target set from
    /// SelectableObjects. If the save/load/lobby row is active, each of its children then gets an
    /// up target from SelectableObjectsForSaveLoadExitLevel and a down target from a Buttons child.
    /// Because the assignments repeat inside the loops, the last matching pair wins.
    /// </summary>
    private void ReAssignButtonNavigation()
    {
        if (gameObject != null && gameObject.activeInHierarchy)
        {
            for (int i = 0; i < Buttons.transform.childCount; i++)
            {
                foreach (GameObject SelObj in SelectableObjects)
                {
                    if (SelObj.activeInHierarchy)
                    {
                        Navigation nav = Buttons.transform.GetChild(i).GetComponent<Selectable>().navigation;
                        nav.selectOnDown = SelObj.GetComponent<Selectable>();
                        Buttons.transform.GetChild(i).GetComponent<Selectable>().navigation = nav;
                    }
                }
            }
            if (ChangeOnDownSaveLoadLobby.activeInHierarchy)
            {
                for(int i = 0; i < ChangeOnDownSaveLoadLobby.transform.childCount; i ++)
                {
                    foreach(GameObject SelObj in SelectableObjectsForSaveLoadExitLevel)
                    {
                        for (int j = 0; j < Buttons.transform.childCount; j++)
                        {
                            // Only Buttons children whose image color, as a hex string, differs
                            // from the fixed value here are taken as down targets, and only
                            // together with an active up-target candidate.
                            if (Unity.VisualScripting.XColor.ToHexString(Buttons.transform.GetChild(j).GetComponent<Image>().color) != "A523F8A4" && SelObj.activeInHierarchy)
                            {
                                Navigation nav = ChangeOnDownSaveLoadLobby.transform.GetChild(i).GetComponent<Selectable>().navigation;
                                nav.selectOnUp = SelObj.GetComponent<Selectable>();
                                nav.selectOnDown = Buttons.transform.GetChild(j).GetComponent<Selectable>();
                                ChangeOnDownSaveLoadLobby.transform.GetChild(i).GetComponent<Selectable>().navigation = nav;
                            }
                        }
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// With pending changes, it hides every tab, shows the save prompt (child 6 of child 0) and
    /// keeps the panel open; QuerySaveChanges later clears the flag and calls Back again. Without
    /// pending changes, it unpauses NPCs, restores player input and the in-game flag, resets to the
    /// first tab, clears paused and deactivates the panel. The minimap shrink, rigidbody unfreeze
    /// and cursor refresh at the end run in both cases.
    /// </summary>
    public void Back()
    {
        // Reverts any language that was previewed but not confirmed.
        localeSelector.UndoTempChangeLocaleInstant();
        foreach (GameObject Menu in Menus)
        {
            Menu?.SetActive(false);
        }
        if (DetectedUnsavedChanges)
        {
            transform.GetChild(0).GetChild(6).gameObject.SetActive(true); // Makes the Prompt to save unsaved changes visible
            EventSystem.current.SetSelectedGameObject(transform.GetChild(1).GetChild(0).gameObject);
            selected = 0;
            ReAssignButtonNavigation();
        }
        else
        {
            selected = 0;
            foreach(NPCInteract npc in FindObjectsByType(typeof(NPCInteract), FindObjectsSortMode.None))
            {
                npc.GetComponent<NPCInteract>().IsPaused = false;
            }

            if (SceneManager.GetActiveScene().buildIndex == 1)
            {
                // In the main-menu scene, MainMenuScript.OnEnable is invoked directly to restore
                // that menu.
                GameObject.Find("Canvas").GetComponent<MainMenuScript>().OnEnable();
            }
            else
            {
                GameManager.Instance.inGame = true;
                FindObjectOfType<Player>()?.EnableInputs();
                FindObjectOfType<PlayerLevelMap>()?.EnableInputs();
            }
            transform.parent.GetChild(0).gameObject.SetActive(true);
            transform.GetChild(0).GetChild(4).gameObject.SetActive(true);
            
            GameManager.Instance.inGame = true;
            FindObjectOfType<Player>()?.EnableInputs();
            FindObjectOfType<PlayerLevelMap>()?.EnableInputs();
            FindObjectOfType<GnomonicCameraScript>()?.TemporaryFreeze(true);

            // Resets tab visibility and highlights to tab 0 so the panel reopens on it.
            DisplayTargetMenu(selected);
            GameManager.Instance.paused = false;
            gameObject.SetActive(false);

            if(SceneManager.GetActiveScene().buildIndex == 1){
                EventSystem.current.SetSelectedGameObject(SettingsButtonForMainMenu);
            }
        }

        if(hubMinimap != null){
            hubMinimap.CancelTeleport(-1);
            hubMinimap.LerpSmall();
            
        }

        FindAndUnfreezeRigidbodies();
        GameManager.Instance.RefreshCursorState();

        
    }
    
    /// <summary>
    /// Makes every Rigidbody in the scene non-kinematic, except those carrying an ObjectScript
    /// whose isInteractible is false.
    /// </summary>
    private void FindAndUnfreezeRigidbodies()
    {
       AllRigidbodies = FindObjectsOfType<Rigidbody>();

        foreach (var rb in AllRigidbodies)
        {
            ObjectScript os = rb.GetComponent<ObjectScript>();

            // Reset if ObjectScript is missing OR isInteractible is true
            if (os == null || os.isInteractible)
            {
                rb.isKinematic = false;
            }
        }
    }

    /// <summary>
    /// Shows only Menus[Target] and clears all tab highlights. When the language menu is not
    /// showing, it restores save and load outside the main menu, hides the save prompt, shows child
    /// 5 and highlights Buttons child Target + 1, so tab 0 maps to Buttons child 1. With the
    /// language menu open, it hides save and load and selects the back button. Navigation is then
    /// rebuilt for the new layout.
    /// </summary>
    public void DisplayTargetMenu(int Target)
    {

        for (int i = 0; i < Menus.Length; i++)
        {
            Menus[i]?.SetActive(i == Target);
        }
        for(int i = 0; i < Buttons.transform.childCount; i++){
            Buttons.transform.GetChild(i).GetComponent<Image>().color = ButtonUnselected;
        }
        
        if(!LanguagesMenu.activeInHierarchy)
        {
            if(SceneManager.GetActiveScene().buildIndex != 1)
            {
                SaveButton.SetActive(true);
                LoadButton.SetActive(true);
            }
            
            transform.GetChild(0).GetChild(6).gameObject.SetActive(false);
            transform.GetChild(0).GetChild(5).gameObject.SetActive(true);
            Buttons.transform.GetChild(Target + 1).GetComponent<Image>().color = ButtonSelected;
            
        }
        else
        {
            SaveButton.SetActive(false);
            LoadButton.SetActive(false);
            EventSystem.current.SetSelectedGameObject(BackButton);
        }
        ReAssignButtonNavigation();
    }

    void Update()
    {

        // Keeps inGame false while the panel is active. The expression is inGame AND not active,
        // so it can clear the flag but never set it.
        GameManager.Instance.inGame = !gameObject.activeSelf && GameManager.Instance.inGame;

        GameObject current = EventSystem.current.currentSelectedGameObject;
        if(current == null)
        {
            // An empty selection is replaced by the first child of transform child 1, so keyboard
            // and gamepad users always have a focused element.
            EventSystem.current.SetSelectedGameObject(transform.GetChild(1).GetChild(0).gameObject);
            current = EventSystem.current.currentSelectedGameObject;
        }

        if (current != lastSelected)
        {
            if (current.transform.parent == transform.GetChild(1))
            {
                PlayHoverSFX();
                lastSelected = EventSystem.current.currentSelectedGameObject;
            }
        }

        // Kept for ExitInputField and the cancel check below; it is null when the selection is not
        // a TMP input field.
        currentInputField = current?.GetComponent<TMP_InputField>() != null ? current.GetComponent<TMP_InputField>() : null;

        

        // While a TMP input field is selected, cancel only deactivates it; with any other
        // selection, cancel runs Back and closes or prompts.
        if (Cancel.WasPerformedThisFrame())
        {
            // Exit the UI InputField instantly
            if (currentInputField != null)
            {
                currentInputField.DeactivateInputField();
            }
            else
            {
                Back();
            }
            
        }

        // Workaround for menu buttons not being active for keyboard/mouse users until input has been performed
        if(GameManager.Instance.newActiveDevice is Keyboard || GameManager.Instance.newActiveDevice is Mouse)
        {
            ManualMouseOverUIElementsCheck();

            // Enabling the raycaster also lets OnPointerEnter act on hover events.
            RaycastCheck.enabled = true;
        }
    }

    /// <summary>
    /// Raycasts the current mouse position through the canvas raycaster. If the topmost hit's
    /// parent is one of the first five children (indices 0 to 4) of transform child 1, it selects
    /// that parent; later children are not checked here.
    /// </summary>
    private void ManualMouseOverUIElementsCheck()
    {
        PointerEventData pointerData = new PointerEventData(eventSystem);
        pointerData.position = Mouse.current.position.ReadValue();

        List<RaycastResult> results = new List<RaycastResult>();
        RaycastCheck.Raycast(pointerData, results);

        if (results.Count > 0)
        {
            GameObject hovered = results[0].gameObject;
            for (int i = 0; i <= 4; i++)
            {
                if (transform.GetChild(1).GetChild(i).gameObject == hovered.transform.parent.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(hovered.transform.parent.gameObject);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Only flips the flag and the sprite. The debug state reaches the player, cameras and
    /// GameManager when ApplyChanges runs ApplyDebugChanges.
    /// </summary>
    public void ToggleDebugControls()
    {
        isDebugEnabled = !isDebugEnabled;
        if (isDebugEnabled)
        {
            DebugButton_Image.sprite = FullScreenOn;
        }
        else
        {
            DebugButton_Image.sprite = FullScreenOff;
        }
        DetectedUnsavedChanges = true;
    }

    /// <summary>
    /// Unlike most toggles, this one takes effect immediately through Application.runInBackground
    /// as well as being stored.
    /// </summary>
    public void ToggleRunInBackground()
    {
        RunInBackground = !RunInBackground;
        Application.runInBackground = RunInBackground;
        if (RunInBackground)
        {
            RunInBackgroundButton_Image.sprite = FullScreenOn;
        }
        else
        {
            RunInBackgroundButton_Image.sprite = FullScreenOff;
        }
        DetectedUnsavedChanges = true;
    }

    
    /// <summary>
    /// Restores the defaults to fields, widgets and AudioManager, then applies and saves them, so
    /// DetectedUnsavedChanges ends false even though it is raised first. The custom size uses the
    /// display height and a 16:9 width capped at the display width. For example, 2560x1440 gives
    /// 2560x1440, 1920x1200 gives 2133 capped to 1920, and 3440x1440 gives 2560x1440.
    /// </summary>
    public void ResetChanges()
    {
        DetectedUnsavedChanges = true;
        ResOption.value = 5;
        ResOptionChoice = 5;
        Height = Display.main.systemHeight;
        Width = Mathf.Min((Display.main.systemHeight*16/9), Display.main.systemWidth);
        CustomHeight.text = Height.ToString();
        CustomWidth.text = Width.ToString();
        isFullScreen = true;
        isDebugEnabled = false;
        isTiltEnabled = false;
        RunInBackground = false;
        isVSyncEnabled = true;
        speedrunClockMode = 0;
        // The run-in-background sprite is not set here; ApplyChanges below sets it from
        // RunInBackground.
        DebugButton_Image.sprite = FullScreenOff;
        FullScreenButton_Image.sprite = FullScreenOn;
        ScreenTiltButton_Image.sprite = FullScreenOff;
        VSyncButton_Image.sprite = FullScreenOn;
        Screen.SetResolution(Width, Height, true);
        // Mouse sensitivity defaults to one twelfth of the slider maximum and controller
        // sensitivity to half of it; a slider maximum of 12 gives 1 and 6.
        MouseControlSensitivity = MouseSlider.maxValue/12f;
        MouseSlider.value = MouseSlider.maxValue / 12f;
        ControllerSensitivity = ControllerSlider.maxValue/2f;
        ControllerSlider.value = ControllerSlider.maxValue / 2f;
        UpdateCameraSettings();
        MasterVolumeSlider.value = 0.7f;
        AudioManager.Instance.masterVolume = 0.7f;
        AmbientVolumeSlider.value = 0.7f;
        AudioManager.Instance.backgroundVolume = 0.7f;
        SFXVolumeSlider.value = 0.7f;
        AudioManager.Instance.SFXVolume = 0.7f;
        ApplyChanges();
        Save();
    }
    
    /// <summary>
    /// Deletes the game save at SaveSystem.path if it exists, detaches input handlers through
    /// OnDisable, destroys GameManager.Instance and loads scene 1 asynchronously. Settings are not
    /// touched.
    /// </summary>
    public void ResetGame()
    {
        string path = SaveSystem.path; // Get the path to the save file
        if (System.IO.File.Exists(path))
        {
            System.IO.File.Delete(path); // Delete the file
        }
        OnDisable();
        Destroy(GameManager.Instance);
        SceneManager.LoadSceneAsync(1);
    }

    /// <summary>
    /// Destroys GameManager.Instance immediately and clears the timer-loaded flag. It then unloads
    /// scene 2, frees unused assets and forces a garbage collection before loading scene 1.
    /// </summary>
    public void QuitToMain()
    {
        DestroyImmediate(GameManager.Instance);
        GlobalInputManager.Instance.timerWasLoaded = false;
        SceneManager.UnloadSceneAsync(2);
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        SceneManager.LoadSceneAsync(1);
    }
    
    /// <summary>
    /// Applies at once: a value of 1 syncs to every vertical blank, and 0 turns syncing off.
    /// </summary>
    public void ToggleVSync()
    {
        isVSyncEnabled = !isVSyncEnabled;
        QualitySettings.vSyncCount = isVSyncEnabled ? 1 : 0;
        VSyncButton_Image.sprite = isVSyncEnabled ? FullScreenOn : FullScreenOff;
        DetectedUnsavedChanges = true;
    }
    
    /// <summary>
    /// Only custom option 5 is applied immediately, and only when the stored size exceeds 854x480.
    /// Preset sizes wait for ApplyChanges, which Save runs.
    /// </summary>
    public void ChangeResOption()
    {
        ResOptionChoice = ResOption.value;
        if(Width > 854 && Height > 480 && ResOptionChoice == 5)
        {
            Screen.SetResolution(Width, Height, isFullScreen);
        }
        DetectedUnsavedChanges = true;
    }
    public void SetCustomResWidth()
    {
        Width = int.TryParse(CustomWidth.text, out int n) ? n : Width;
        // The custom width is applied only while it is smaller than the current screen width,
        // above 854 and option 5 is chosen; a non-numeric entry keeps the previous Width.
        if(Width < Screen.width && Width > 854 && ResOptionChoice == 5)
        {
            Screen.SetResolution(Width, Height, isFullScreen);
        }
        DetectedUnsavedChanges = true;
    }
    public void SetCustomResHeight()
    {
        Height = int.TryParse(CustomHeight.text, out int n) ? n : Height;
        // The custom height is applied only while it is smaller than the current screen height,
        // above 480 and option 5 is chosen; a non-numeric entry keeps the previous Height.
        if(Height < Screen.height && Height > 480 && ResOptionChoice == 5)
        {
            Screen.SetResolution(Width, Height, isFullScreen);
        }
        DetectedUnsavedChanges = true;
    }
    /// <summary>
    /// The new mode is stored and shown but takes effect only with the next SetResolution call, for
    /// example in ApplyChanges.
    /// </summary>
    public void SetFullscreen()
    {
        isFullScreen = !isFullScreen;
        FullScreenButton_Image.sprite = isFullScreen ? FullScreenOn : FullScreenOff;
        DetectedUnsavedChanges = true;
    }
    public void setScreenTilt()
    {
        isTiltEnabled = !isTiltEnabled;
        ScreenTiltButton_Image.sprite = isTiltEnabled ? FullScreenOn : FullScreenOff;
        DetectedUnsavedChanges = true;
    }
    /// <summary>
    /// Sets tilt to a given state instead of toggling it; the null check lets it run when the tilt
    /// image is not cached.
    /// </summary>
    public void setStateScreenTilt(bool state)
    {
        isTiltEnabled = state;
        if(ScreenTiltButton_Image != null)
        {
            ScreenTiltButton_Image.sprite = isTiltEnabled ? FullScreenOn : FullScreenOff;
        }
        DetectedUnsavedChanges = true;
    }
    /// <summary>
    /// Only stored here; the cameras receive the value in UpdateCameraSettings, through
    /// ApplyChanges or Load.
    /// </summary>
    public void SetMouseSensitivityValue()
    {
        MouseControlSensitivity = MouseSlider.value;
        DetectedUnsavedChanges = true;
    }
    public void SetControllerSensitivityValue()
    {
        ControllerSensitivity = ControllerSlider.value;
        DetectedUnsavedChanges = true;
    }
    /// <summary>
    /// Volume changes reach AudioManager at once. Save reads the slider values, not AudioManager.
    /// </summary>
    public void ChangeMasterVolume()
    {
        AudioManager.Instance.masterVolume = MasterVolumeSlider.value;
        DetectedUnsavedChanges = true;
    }
    public void ChangeAmbientVolume()
    {
        AudioManager.Instance.backgroundVolume = AmbientVolumeSlider.value;
        DetectedUnsavedChanges = true;
    }
    public void ChangeSFXVolume()
    {
        AudioManager.Instance.SFXVolume = SFXVolumeSlider.value;
        DetectedUnsavedChanges = true;
    }
    
    /// <summary>
    /// Pushes the stored fields to the engine. For example, choice 2 sets 1920x1080 in the current
    /// fullscreen mode; choice 5 with 1000x600 applies that size, while 800x600 changes nothing
    /// because the width is not above 854. It then updates the cameras, Standby volume, vSync and
    /// run-in-background, refreshes references and the run-in-background sprite, and spreads the
    /// debug flag.
    /// </summary>
    public void ApplyChanges()
    {
        switch (ResOptionChoice)
        {
            case (0):
                Screen.SetResolution(3840, 2160, isFullScreen);
                break;
            case (1):
                Screen.SetResolution(2560, 1440, isFullScreen);
                break;
            case (2):
                Screen.SetResolution(1920, 1080, isFullScreen);
                break;
            case (3):
                Screen.SetResolution(1280, 720, isFullScreen);
                break;
            case (4):
                Screen.SetResolution(854, 480, isFullScreen);
                break;
            case (5):
                if(Width > 854 && Height > 480)
                {
                    Screen.SetResolution(Width, Height, isFullScreen);
                }
                break;
            default:
                Screen.SetResolution(2560, 1440, isFullScreen);
                break;
        }
        UpdateCameraSettings();
        FindObjectOfType<Standby>()?.ChangeVolume();

        // Update tilt setting on the active camera
        GnomonicCameraScript gameCam = FindObjectOfType<GnomonicCameraScript>();
        GnomonicCameraScriptLevelMap mapCam = FindObjectOfType<GnomonicCameraScriptLevelMap>();

        // The gameplay camera takes priority here; the map camera is set only when no gameplay
        // camera exists, although UpdateCameraSettings above already set both.
        if (gameCam != null)
        {
            gameCam.isTiltEnabled = isTiltEnabled;
        }
        else if (mapCam != null)
        {
            mapCam.cameraTilt = isTiltEnabled;
        }

        QualitySettings.vSyncCount = isVSyncEnabled ? 1 : 0;

        Application.runInBackground = RunInBackground;

        SetupReferences();

        RunInBackgroundButton_Image.sprite = RunInBackground ? FullScreenOn : FullScreenOff;

        ApplyDebugChanges();
    }
    
    /// <summary>
    /// Each target is optional except GameManager.Instance, which always receives the flag.
    /// </summary>
    private void ApplyDebugChanges()
    {
        FindObjectOfType<Player>()?.UpdateDebugToggle(isDebugEnabled);
        FindObjectOfType<PlayerLevelMap>()?.UpdateDebugToggle(isDebugEnabled);
        FindObjectOfType<GnomonicCameraScriptLevelMap>()?.UpdateDebugToggle(isDebugEnabled);
        FindObjectOfType<PlaneManager>()?.UpdateDebugToggle(isDebugEnabled);
        FindObjectOfType<GoalOrb>()?.UpdateDebugToggle(isDebugEnabled);
        GameManager.Instance.UpdateDebugToggle(isDebugEnabled);
    }

    /// <summary>
    /// Stops any finale countdown, freezes the main camera, resets level state through StateManager
    /// and marks the game as in the hub. The song change, fade and delayed exit run only when both
    /// a LevelManager and a LevelLoader are found. Otherwise an error is logged and the hub flags
    /// stay changed.
    /// </summary>
    public void GoToLobby()
    {
        GnomonicCameraScript mainCamera = FindObjectOfType<GnomonicCameraScript>();
        LevelManager levelExitScene = FindObjectOfType<LevelManager>();
        LevelLoader levelExitLevel = FindObjectOfType<LevelLoader>();
        
        FindObjectOfType<FinaleTimer>()?.StopCountdown();

        mainCamera?.TemporaryFreeze(true);
        FindObjectOfType<StateManager>().ResetBoolForLevel();
        GameManager.Instance.inHub = true;
        GameManager.Instance.inLevel = false;
        GameManager.Instance.inHubLevel = false;
        GameManager.Instance.SwitchOn = false;

        if (levelExitScene != null && levelExitLevel != null)
        {
            levelExitScene.ChangeSongAccordingToLevelsCompleted();
            levelExitLevel.levelLoaded = false;
            levelExitScene.SceneFadeOutAndInCoroutine(false);
            levelExitScene.ExitLevelDelay(0.5f);
        }
        else
        {
            Debug.LogError("LevelManager of LevelLoader is null");
        }
    }
    
    /// <summary>
    /// Resolves the save prompt: saving writes and applies the current fields, while discarding
    /// reloads them through Load. The flag is cleared before Back so that Back closes the panel
    /// instead of showing the prompt again.
    /// </summary>
    public void QuerySaveChanges(bool doesSave)
    {
        if (doesSave)
        {
            Save();
        }
        else
        {
            Load();
        }
        DetectedUnsavedChanges = false;
        Back();
    }

    public void SaveGame()
    {
        GameManager.Instance.CreateSaveFile();
    }

    /// <summary>
    /// Inside a level, it sets GameManager.firstLoaded and runs Player.Start again. Elsewhere it
    /// loads the save file, closes the level map's finale timer and clears the map player's
    /// colliding portals. The panel closes either way.
    /// </summary>
    public void LoadGame()
    {
        if(GameManager.Instance.inLevel)
        {
            GameManager.Instance.firstLoaded = true;
            FindObjectOfType<Player>().Start();
        }
        else{
            GameManager.Instance.LoadSaveFile();
            levelMapCanvas.CloseFinaleTimer();
            FindObjectOfType<PlayerLevelMap>(true).collidingPortals.Clear();
        }
        
        Back();
    }
    
    /// <summary>
    /// Volumes are taken from the sliders, which the volume handlers keep in step with
    /// AudioManager. After writing, it applies the settings and clears the pending-change flag.
    /// </summary>
    public void Save()
    {
        SaveSystem.SaveSettings(new SettingsData
        {
            CustomHeight = Height,
            CustomWidth = Width,
            ResSelection = ResOptionChoice,
            IsFullScreen = isFullScreen,
            IsTiltEnabled = isTiltEnabled,
            RunInBackground = RunInBackground,
            MouseSensitivity = MouseControlSensitivity,
            ControllerSensitivity = ControllerSensitivity,
            MasterVolume = MasterVolumeSlider.value,
            AmbientVolume = AmbientVolumeSlider.value,
            SFXVolume = SFXVolumeSlider.value,
            IsDebugEnabled = isDebugEnabled,
            SpeedrunClockMode = speedrunClockMode,
            IsVSyncEnabled = isVSyncEnabled,
        });
        ApplyChanges();
        DetectedUnsavedChanges = false;
    }

    /// <summary>
    /// With no saved data, it falls back to ResetChanges, which saves the defaults. Either way it
    /// refreshes the toggle sprites (skipping any not yet cached), vSync, run-in-background,
    /// sliders, the speedrun clock, cameras and audio. On the loaded path, resolution and
    /// fullscreen are only stored; ApplyChanges applies them.
    /// </summary>
    public void Load()
    {
        SettingsData data = SaveSystem.LoadSettings();
        if(data != null)
        {
            ResOption.value  = data.ResSelection;
            ResOptionChoice = data.ResSelection;
            Height = data.CustomHeight;
            CustomHeight.text = Height.ToString();
            Width = data.CustomWidth;
            CustomWidth.text = Width.ToString();
            isFullScreen = data.IsFullScreen;
            isTiltEnabled = data.IsTiltEnabled;
            isDebugEnabled = data.IsDebugEnabled;
            RunInBackground = data.RunInBackground;
            MouseControlSensitivity = data.MouseSensitivity;
            ControllerSensitivity = data.ControllerSensitivity;
            MasterVolumeSlider.value = data.MasterVolume;
            AmbientVolumeSlider.value = data.AmbientVolume;
            SFXVolumeSlider.value = data.SFXVolume;
            speedrunClockMode = data.SpeedrunClockMode;
            isVSyncEnabled = data.IsVSyncEnabled;
        }
        else
        {
            ResetChanges();
        }
        if(FullScreenButton_Image != null)
        {
            FullScreenButton_Image.sprite = isFullScreen ? FullScreenOn : FullScreenOff;
        }
        if(ScreenTiltButton_Image != null)
        {
            ScreenTiltButton_Image.sprite = isTiltEnabled ? FullScreenOn : FullScreenOff;
        }
        if(DebugButton_Image != null)
        {
            DebugButton_Image.sprite = isDebugEnabled ? FullScreenOn : FullScreenOff;
        }
        if(RunInBackgroundButton_Image != null)
        {
            RunInBackgroundButton_Image.sprite = RunInBackground ? FullScreenOn : FullScreenOff;
        }
        
        if(VSyncButton_Image != null)
        {
            VSyncButton_Image.sprite = isVSyncEnabled ? FullScreenOn : FullScreenOff;
        }
        
        QualitySettings.vSyncCount = isVSyncEnabled ? 1 : 0;
        Application.runInBackground = RunInBackground;

        // Sets the sliders from the sensitivities; on the reset path they receive the same values
        // ResetChanges already set.
        MouseSlider.value = MouseControlSensitivity;
        ControllerSlider.value = ControllerSensitivity;
        FindObjectOfType<SpeedrunClock>()?.PrepSetClockMode(speedrunClockMode);
        UpdateCameraSettings();
        // AudioManager reads back the slider values, so any clamping to the slider range also
        // applies to the volumes.
        AudioManager.Instance.masterVolume = MasterVolumeSlider.value;
        AudioManager.Instance.backgroundVolume = AmbientVolumeSlider.value;
        AudioManager.Instance.SFXVolume = SFXVolumeSlider.value;
        FindObjectOfType<Standby>()?.ChangeVolume();
    }

    /// <summary>
    /// Re-finds both camera types on each call and updates whichever exist, so it works in gameplay
    /// and level-map scenes alike.
    /// </summary>
    private void UpdateCameraSettings()
    {
        InGameCamera = FindObjectOfType<GnomonicCameraScript>();
        if (InGameCamera != null)
        {
            InGameCamera.mouseSensitivity = MouseControlSensitivity;
            InGameCamera.controllerSensitivity = ControllerSensitivity;
            InGameCamera.isTiltEnabled = isTiltEnabled;
        }

        GnomonicCameraScriptLevelMap mapCamera = FindObjectOfType<GnomonicCameraScriptLevelMap>();
        if (mapCamera != null)
        {
            mapCamera.mouseSensitivity = MouseControlSensitivity;
            mapCamera.controllerSensitivity = ControllerSensitivity;
            mapCamera.cameraTilt = isTiltEnabled;
        }
    }

    /// <summary>
    /// Volume is re-read from AudioManager on every play, so an SFX volume change applies to the
    /// next sound.
    /// </summary>
    public void PlayHoverSFX()
    {
        this.hoverSource.volume = AudioManager.Instance.GetSFXMultipliedVolume();
        this.hoverSource.Play();
    }
    public void PlayClickSFX()
    {
        this.clickSource.volume = AudioManager.Instance.GetSFXMultipliedVolume();
        this.clickSource.Play();
    }
}
