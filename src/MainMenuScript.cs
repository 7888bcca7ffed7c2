/*
 * Drives the title menu: it finds which save slots exist, sends New Game and Continue either to a
 * slot picker or straight into play, and starts gameplay by loading scene build index 2. Awake
 * builds the slot paths and dims missing slots. OnEnable focuses the first menu entry, and Start
 * records that focus so Update plays the hover sound only on later selection changes. Mouse
 * hovering becomes EventSystem selection through the pointer handler and a per-frame raycast, both
 * gated by the mouse check in Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;
using System.IO.Compression;

public class MainMenuScript : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    [Header("CONFIG")]
    [SerializeField] private GameObject NewGameButton, Continue_Button;
    [SerializeField] private GameObject NewGameSelection, ContinueSelection, MainMenuSelection;
    [SerializeField] private PlayerInput input;

    /// <summary>
    /// When true, New Game and Continue open a three-slot picker; when false they go straight to
    /// loading the gameplay scene.
    /// </summary>
    [SerializeField] private bool IsUsingMultipleSaves;

    [SerializeField] private GameObject startOptions;
    /// <summary>
    /// First Button under startOptions; it is assigned in NewGameSave before
    /// UpdateSelectedModeOnKeepOffButton reads it.
    /// </summary>
    private Button KeepOffButton;
    [SerializeField] private GameObject loadingScreen;

    [SerializeField] private SettingsMenuScript settingsMenuScript;

    GraphicRaycaster RaycastCheck;
    private GameObject lastSelected;
    UnityEngine.EventSystems.EventSystem eventSystem;
    InputActions Actions;

    //saves
    string[] paths;

    [Header("AUDIO")]
    private AudioSource hoverSource;
    private AudioSource clickSource;

    private string saveVersion;

    private void Awake()
    {
        RaycastCheck = GetComponent<GraphicRaycaster>();
        eventSystem = UnityEngine.EventSystems.EventSystem.current;
        Actions = new InputActions();

        // Set the value of saveVersion depending on the game version (Main if release, Beta Test if Beta Test)
        if (Application.version.IndexOf("beta", System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // The version number contains "beta," indicating it's a beta version; Set saveVersion to "Beta Test"
            saveVersion = "Beta Test";
        }
        else
        {
            // The version number does not contain "beta," indicating it's a regular version; Set saveVersion to "Main"
            saveVersion = "Main";
        }

        // Slot files follow Save_<version>_<n>.save, so with a version string like 1.0-beta the
        // first slot is persistentDataPath/Save_Beta Test_1.save and beta and release saves stay
        // apart. NewGameSave builds the same names, so both must change together.
        paths = new string[] { Application.persistentDataPath + "/Save_" + saveVersion + "_1" + ".save",
        Application.persistentDataPath + "/Save_" + saveVersion + "_2" + ".save",
        Application.persistentDataPath + "/Save_" + saveVersion + "_3" + ".save" };

        if (IsUsingMultipleSaves == true)
        {
            // Slot i maps to child i + 1 of ContinueSelection, so child 0 is not a slot button;
            // e.g. a missing Save_Main_2.save disables child 2 and dims it to alpha 100 of 255.
            for (int i = 0; i < paths.Length; i++)
            {
                if (!File.Exists(paths[i]))
                {
                    //do not allow for them to load for save #1-3 if they don't have a save
                    ContinueSelection.transform.GetChild(i + 1).GetComponent<Button>().interactable = false;
                    //Give visual that the save is unavaible
                    ContinueSelection.transform.GetChild(i + 1).GetComponent<Image>().color = new Color32(255, 255, 255, 100);
                }
            }
        }

        // Relies on component order: the first AudioSource is the hover sound and the second is
        // the click sound; fewer than two throws IndexOutOfRangeException.
        hoverSource = GetComponents<AudioSource>()[0];
        clickSource = GetComponents<AudioSource>()[1];
    }

    private void Start()
    {
        Singleton<AudioManager>.Instance.ChangeSong(0, 0, 0, false);
        Singleton<AudioManager>.Instance.ToggleLowPass(false);
        // OnEnable runs before Start and has already selected the first menu entry, so recording
        // it here keeps Update from playing the hover sound for that initial selection.
        lastSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;


    }

    //So that I can call this from a Unity Event
    public void SaveSettings()
    {
        // Writes defaults: the display's native resolution, fullscreen with VSync, 0.7 for each
        // volume and fixed sensitivities.
        SaveSystem.SaveSettings(new SettingsData { CustomHeight = Display.main.systemHeight, CustomWidth = Display.main.systemWidth, ResSelection = 5, IsFullScreen = true, IsTiltEnabled = false, RunInBackground = false, MouseSensitivity = 6.25f, ControllerSensitivity = 50, MasterVolume = 0.7f, AmbientVolume = 0.7f, SFXVolume = 0.7f, IsDebugEnabled = false, SpeedrunClockMode = 0, IsVSyncEnabled = true});
    }

    //Mouse
    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Update enables RaycastCheck only while the active device is a mouse, so otherwise
        // hovering is ignored.
        if (RaycastCheck.enabled == true)
        {
            GameObject newSelected = eventData.pointerEnter;
            // The hovered graphic's parent is compared with each entry under child 0, the panel
            // ToggleSettings swaps with the settings menu; a match becomes the EventSystem
            // selection, which Update then turns into a hover sound.
            for (int i = 0; i < transform.GetChild(0).childCount; i++)
            {
                if (newSelected.transform.parent.gameObject == transform.GetChild(0).GetChild(i).gameObject)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(newSelected.transform.parent.gameObject);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Required by IPointerExitHandler; leaving a button keeps the current selection.
    /// </summary>
    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData) { }

    public void OnEnable()
    {
        // Actions is created in Awake, which runs before OnEnable, so it is set here; the first
        // entry under child 0 gets focus each time the menu is shown.
        Actions.UIMainMenu.Enable();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(transform.GetChild(0).GetChild(0).gameObject);

        Singleton<GameManager>.Instance.inHub = false;
    }
    public void OnDisable()
    {
        Actions.UIMainMenu.Disable();
    }

    /*
     * Options Button Abilities
    */

    public void NewGame()
    {
        PlayClickSFX();
        // With slots, only the picker is shown here; the chosen slot's files are removed later in
        // NewGameSave.
        if (IsUsingMultipleSaves == true)
        {
            MainMenuSelection.SetActive(false);
            NewGameSelection.SetActive(true);
            // If settings do not exist, save them now so we can make edits during a new game (otherwise they will not exist for loading until the first settings change)
            if(!File.Exists(Application.persistentDataPath + "/Settings.save"))
            {
                SaveSettings();
            }
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(NewGameSelection.transform.GetChild(0).gameObject);
            return;
        }
        //if the game is using mulitple saves set to false, this code will run
        string path = SaveSystem.path;
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        if (File.Exists(SaveSystem.pathTime))
        {
            File.Delete(SaveSystem.pathTime);
        }
        Singleton<GlobalInputManager>.Instance.clockEnded = false;
        Singleton<GlobalInputManager>.Instance.timerWasLoaded = false;

        // Destroys the current GameManager's object before the gameplay scene loads;
        // StoryEvents.current can be null here, hence the check.
        Destroy(Singleton<GameManager>.Instance.gameObject);
        if (StoryEvents.current != null)
        {
            StoryEvents.current.textsGathered.Clear();
        }

        NewGameButton.GetComponent<Button>().interactable = false;
        Continue_Button.GetComponent<Button>().interactable = false;

        SceneManager.LoadSceneAsync(2);
    }
    public void NewGameSave(int SaveNumber)
    {

        PlayClickSFX();
        // Same naming as the paths built in Awake: slot 2 on a release build gives
        // Save_Main_2.save and SaveTime_Main_2.save under persistentDataPath.
        string path = Application.persistentDataPath + "/Save_" + saveVersion + "_" + SaveNumber.ToString() + ".save";

        string path2 = Application.persistentDataPath + "/SaveTime_" + saveVersion + "_" + SaveNumber.ToString() + ".save";

        // The chosen slot is stored on GlobalInputManager and timerWasLoaded cleared before the
        // slot's old files are deleted.
        Singleton<GlobalInputManager>.Instance.SaveNumber = SaveNumber;
        Singleton<GlobalInputManager>.Instance.timerWasLoaded = false;
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        if (File.Exists(path2))
        {
            File.Delete(path2);
        }

        Destroy(Singleton<GameManager>.Instance.gameObject);
        if (StoryEvents.current != null)
        {
            StoryEvents.current.textsGathered.Clear();
        }

        // Locks every picker entry so a second choice can't run while the start options are shown.
        for (int i = 0; i < NewGameSelection.transform.childCount; i++)
        {
            NewGameSelection.transform.GetChild(i).GetComponent<Button>().interactable = false;

        }
        startOptions.SetActive(true);

        KeepOffButton = startOptions.GetComponentInChildren<Button>();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(KeepOffButton.gameObject);
        // Focus is set at once, then after 0.1 s Selectable.OnSelect is called directly so the
        // button shows its selected state after startOptions has become active.
        Invoke(nameof(UpdateSelectedModeOnKeepOffButton), 0.1f);
    }

    void UpdateSelectedModeOnKeepOffButton()
    {
        KeepOffButton.OnSelect(null);
    }
    public void StartLoadingScreen()
    {
        loadingScreen.SetActive(true);
    }

    public void NewGameStart()
    {

        // Follows NewGameSave: the start options are locked, scene build index 1 is unloaded,
        // unused assets are released and gameplay scene 2 is loaded.
        Button[] allButtons = startOptions.transform.GetComponentsInChildren<Button>();
        foreach(Button button in allButtons){
            button.interactable = false;
        }

        SceneManager.UnloadSceneAsync(1);
        Resources.UnloadUnusedAssets();
        
      

        SceneManager.LoadSceneAsync(2);
    }

    public void Continue()
    {
        PlayClickSFX();
        if (IsUsingMultipleSaves == true)
        {
            MainMenuSelection.SetActive(false);
            ContinueSelection.SetActive(true);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ContinueSelection.transform.GetChild(0).gameObject);
            return;
        }
        //if the game is using mulitple saves set to false, this code will run
        Destroy(Singleton<GameManager>.Instance.gameObject);
        NewGameButton.GetComponent<Button>().interactable = false;
        Continue_Button.GetComponent<Button>().interactable = false;
        SceneManager.LoadSceneAsync(2);
    }

    public void ContinueFromSave(int Number)
    {

        PlayClickSFX();
        Destroy(Singleton<GameManager>.Instance.gameObject);
        // Disables every picker entry, including the non-slot child 0, so no second choice can
        // start another load.
        for (int i = 0; i < ContinueSelection.transform.childCount; i++)
        {
            ContinueSelection.transform.GetChild(i).GetComponent<Button>().interactable = false;
        }

        // Number is stored as given; it is meant to match the n in the Save_<version>_<n>.save
        // names.
        Singleton<GlobalInputManager>.Instance.SaveNumber = Number;
        Singleton<GlobalInputManager>.Instance.timerWasLoaded = false;

        SceneManager.UnloadSceneAsync(1);
        Resources.UnloadUnusedAssets();

        SceneManager.LoadSceneAsync(2);

    }

    public void ReturnToMainMenu(bool isFromNewGame)
    {
        MainMenuSelection.SetActive(true);
        ContinueSelection.SetActive(false);
        NewGameSelection.SetActive(false);

        // Puts focus back on the button that opened the picker, so controller navigation resumes
        // there.
        if (isFromNewGame)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(NewGameButton.gameObject);
            return;

        }
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Continue_Button.gameObject);
    }

    public void ToggleSettings()
    {
        PlayClickSFX();
        // Order matters: the menu action map is turned off before the settings map is enabled, and
        // child 1 must be active before GameObject.Find, which only finds active objects and
        // returns null when no General object exists.
        Actions.UIMainMenu.Disable();
        transform.GetChild(0).gameObject.SetActive(!transform.GetChild(0).gameObject.activeSelf);
        transform.GetChild(1).gameObject.SetActive(!transform.GetChild(1).gameObject.activeSelf);
        Actions.SettingsMenu.Enable();
        transform.GetChild(1).GetComponent<SettingsMenuScript>().DisplayTargetMenu(0);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(GameObject.Find("General"));
    }

    public void Quit()
    {
        PlayClickSFX();
        Application.Quit();
    }

    // Update is called once per frame
    private void Update()
    {
        // Any change of selection, by mouse or navigation, plays the hover sound once and is then
        // remembered.
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != lastSelected)
        {
            PlayHoverSFX();
            lastSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        }

        // The raycaster is toggled every frame from the device GameManager reports, which also
        // gates OnPointerEnter.
        if (Singleton<GameManager>.Instance.newActiveDevice is Mouse)
        {
            ManualMouseOverUIElementsCheck();
            RaycastCheck.enabled = true;
        }
        else
        {
            RaycastCheck.enabled = false;
        }


    }

    
    void ManualMouseOverUIElementsCheck()
    {
     

        // creating and configuring pointer data instance
        var pointerEventData = new UnityEngine.EventSystems.PointerEventData(eventSystem);
       
        // Reads the mouse position directly from the Input System, so selection follows the mouse
        // on every frame it is in use.
        pointerEventData.position = Mouse.current.position.ReadValue();

        // creating a list of results that shape would hold

        List<UnityEngine.EventSystems.RaycastResult> raycastResultList = new List<UnityEngine.EventSystems.RaycastResult>();
        RaycastCheck.Raycast(pointerEventData, raycastResultList);

        if(raycastResultList.Count > 0){
            // Takes the first hit, which GraphicRaycaster returns frontmost first, and selects its
            // parent if that parent is one of the first four entries under child 0.
            GameObject newSelected = raycastResultList[0].gameObject; 
            for(int i = 0; i <= 3; i++){
                if(newSelected.transform.parent.gameObject == transform.GetChild(0).GetChild(i).gameObject){
                     UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(newSelected.transform.parent.gameObject);
                     return;
                }
            }  

        }
    }

    public void PlayHoverSFX()
    {
        // Volume is read from AudioManager at each play, so a changed SFX setting applies to the
        // next sound.
        hoverSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        hoverSource.Play();
    }

    public void PlayClickSFX()
    {
        clickSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        clickSource.Play();
    }

    // Open Discord link when triggered
    public void Discord() {
        Application.OpenURL("https://discord.gg/exampleinvite");
    }
}
