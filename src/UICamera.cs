/*
 * Handles the pause, story-menu and cancel inputs each frame, and ignores them while a story comic
 * is open. ESC closes the story menu if it is open. Otherwise it leaves the settings menu and
 * resumes play. Failing both, it calls ApplicationOutOfFocus, which pauses the game: it sets
 * GameManager flags, opens settings, disables the player, freezes rigidbodies and the camera
 * script, and pauses NPCs. TAB opens the story menu during play, and TAB or cancel close it.
 * StoryMenuOpen is read from the StoryMenu object at the start of each frame.
 */
using Steamworks;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;

public class UICamera : MonoBehaviour
{
    public GameObject Canvas;
    [SerializeField] GameObject StoryMenu;

    public InputActions Actions;

    AudioSource sfxSource;

    InputAction PauseDetection;
    InputAction StoryMenuDetection;
    InputAction cancelButton;



    CustomHintScript[] FoundHints;
    bool StoryMenuOpen;

    Rigidbody[] AllRigidbodies;
    Transform canvasTransform;
    LevelMapCanvas levelMapCanvas;

    [SerializeField] Transform settingsTransform;

    private void Awake() {
        Actions = new InputActions();

        PauseDetection = Actions.Gameplay.PauseMenu;
        StoryMenuDetection = Actions.Gameplay.OpenStoryMenu;
        cancelButton = Actions.Gameplay.StopConversation;

        // Uses the object named Canvas if the scene has one, otherwise the one named
        // LevelMapCanvas.
        if (GameObject.Find("Canvas") != null) {
            canvasTransform = GameObject.Find("Canvas").transform;
        } else {
            canvasTransform = GameObject.Find("LevelMapCanvas").transform;
        }

        levelMapCanvas = FindObjectOfType<LevelMapCanvas>();
    }
    private void OnEnable() {
        Actions.Gameplay.Enable();
    }
    private void OnDisable() {
        Actions.Gameplay.Disable();
    }

    // Start is called before the first frame update
    void Start()
    {
        sfxSource = GetComponent<AudioSource>();

        // Settings is turned on and back off around activating Canvas's first child, so it ends
        // inactive while that child stays active.
        settingsTransform.gameObject.SetActive(true);
        Canvas.transform.GetChild(0).gameObject.SetActive(true);
        settingsTransform.gameObject.SetActive(false);

    }

    // Update is called once per frame
    void Update()
    {
        //pause detection
        if (StoryMenu != null && StoryMenu.activeInHierarchy) {
            // Read from the menu object each frame, so the state set in the branches below is
            // replaced on the next frame.
            StoryMenuOpen = true;
        } else {
            StoryMenuOpen = false;
        }

        // All of this input is skipped while a comic is open.
        if (StoryEvents.current == null || !StoryEvents.current.comicOpen) {

            //ESC
            if (PauseDetection.WasPerformedThisFrame()) {

                if (StoryMenuOpen) {

                    StoryEvents.current.CloseStoryMenu();

                } else if (settingsTransform.gameObject.activeSelf) {

                    // Leaving settings does nothing while a dialogue conversation is active.
                    if (!PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive) {
                        settingsTransform.GetComponent<SettingsMenuScript>().PlayClickSFX();
                        settingsTransform.GetComponent<SettingsMenuScript>().Back();

                        //we need to do this because when out of focus then re-ESC'ing this doesn't set to true, so two ESC's aren't needed to resume the game
                        if (SceneManager.GetActiveScene().buildIndex != 0)
                            Singleton<GameManager>.Instance.inGame = true;

                        if (FindObjectOfType<GnomonicCameraScript>()) {
                            // Called with active: true on resume; the pause path calls it with no
                            // arguments.
                            FindObjectOfType<GnomonicCameraScript>().TemporaryFreeze(active: true);
                        }

                        //NPC solution
                        UnityEngine.Object[] allNPCs = FindObjectsByType(typeof(NPCInteract), FindObjectsSortMode.None);

                        foreach (var NPC in allNPCs) {
                            // NPCs are unpaused only while Canvas's second child is inactive.
                            if (!Canvas.transform.GetChild(1).gameObject.activeSelf)
                                NPC.GetComponent<NPCInteract>().IsPaused = false;
                        }
                    }

                } else {
                    ApplicationOutOfFocus();
                }

                // Sets canvasTransform's first child to the opposite of the state of Canvas's
                // first child. When both refer to the same object, each ESC toggles it.
                canvasTransform.GetChild(0).gameObject.SetActive(!Canvas.transform.GetChild(0).gameObject.activeSelf);

                Singleton<GameManager>.Instance.CloseRestartUI();
            }

            //TAB
            else if (StoryMenuDetection.WasPressedThisFrame() && Singleton<GameManager>.Instance.inGame) {

                // Opening needs GameManager.inGame, so the story menu cannot be opened from the
                // pause menu.
                if (!StoryMenuOpen) {
                    // The outer check lets a scene without StoryEvents through; it has no story
                    // menu to open.
                    if (StoryEvents.current != null)
                        StoryEvents.current.OpenStoryMenu();

                    StoryMenuOpen = true;
                }
            } else if (StoryMenuDetection.WasPressedThisFrame() && StoryMenuOpen) {

                StoryEvents.current.CloseStoryMenu();

                StoryMenuOpen = false;
            }
            else if (cancelButton.WasPressedThisFrame() && StoryMenuOpen) {

                // The cancel action closes the story menu the same way TAB does.
                StoryEvents.current.CloseStoryMenu();

                StoryMenuOpen = false;
            }


        }

    }

    /// <summary>
    /// Public as well as used by ESC. It pauses nothing during a dialogue conversation or while the
    /// level map's scrolling credits are active.
    /// </summary>
    public void ApplicationOutOfFocus() {
        if (!PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive
            && !levelMapCanvas.IsScrollingCreditsActive()) {

            if (StoryEvents.current != null)
                StoryEvents.current.CloseStoryMenu(false);
            StoryMenuOpen = false;

            // inGame off and paused on are what the TAB branch and the ESC resume path read.
            Singleton<GameManager>.Instance.inGame = false;
            Singleton<GameManager>.Instance.paused = true;

            settingsTransform.gameObject.SetActive(true);
            // Puts the EventSystem selection on the first entry of settings, so keyboard and
            // gamepad navigation start there.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(settingsTransform.GetChild(1).GetChild(0).gameObject);

            if (FindObjectOfType<Player>()) {
                FindObjectOfType<Player>().OnDisable();
            }

            FindAndFreezeRigidbodies();

            if (FindObjectOfType<GnomonicCameraScript>()) {
                FindObjectOfType<GnomonicCameraScript>().TemporaryFreeze();
            }

            //NPC solution
            UnityEngine.Object[] allNPCs = FindObjectsByType(typeof(NPCInteract), FindObjectsSortMode.None);

            foreach (var NPC in allNPCs) {
                NPC.GetComponent<NPCInteract>().IsPaused = true;
                // Each NPC is paused and its dialogue is ended with false.
                NPC.GetComponent<NPCInteract>().EndDialogue(false);
            }
        }
    }

    /// <summary>
    /// Every rigidbody found is stopped and made kinematic, so physics no longer moves it; the
    /// array keeps the set that was frozen.
    /// </summary>
    void FindAndFreezeRigidbodies() {
        AllRigidbodies = FindObjectsOfType<Rigidbody>();

        foreach (Rigidbody rb in AllRigidbodies) {
            rb.velocity = Vector3.zero;
            rb.isKinematic = true;
        }
    }

}
