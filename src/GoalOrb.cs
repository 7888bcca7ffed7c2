/*
 * Level exit marker. When the Player layer enters its trigger, or the debug skip action is
 * pressed, it plays the win sound, records completion, turns off the player's gravity and then
 * routes either to the hub or to the next level. Routing goes through LevelManager and LevelLoader
 * when a loader exists, and through a direct scene load otherwise. Show and Hide toggle its
 * collider and both meshes, and the camera script reads showing to decide when to hide it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class GoalOrb : MonoBehaviour
{
    [SerializeField] private bool goToHub = true;
    [SerializeField] private string sceneToHub = "Tilemap (Level Design)";

    private Vector3 originalLocalPosition;
    private LevelManager levelManager;
    private LevelLoader levelLoader;
    private InputActions Actions;
    private InputAction SkipScene;
    private InputAction ResetScene;

    public bool isDebugEnabled;
    public bool showing = true;
    [SerializeField] private bool isSpecialOrb;
    [SerializeField] private bool IsStoryTrigger;

    [SerializeField] private BoxCollider boxCollider;
    [SerializeField] private MeshRenderer meshR1;
    [SerializeField] private MeshRenderer meshR2;

    private AudioSource winAudioSource;

    private void Awake() 
    {
        // The win sound is the second audio source of the scene's SoundEffects.
        winAudioSource = FindObjectOfType<SoundEffects>().audioSources[1];
        Actions = new InputActions();
        SkipScene = Actions.Gameplay.SkipScene;

        // Debug skipping follows the saved settings and is off when none exist.
        if (SaveSystem.LoadSettings() != null)
        {
            SettingsData data = SaveSystem.LoadSettings();
            isDebugEnabled = data.IsDebugEnabled;
        }
        else
        {
            isDebugEnabled = false;
        }
    }

    private void Start()
    {
        originalLocalPosition = transform.localPosition;
        levelManager = FindObjectOfType<LevelManager>();
        levelLoader = FindObjectOfType<LevelLoader>();
    }
    public void OnEnable()
    {
        Actions.Gameplay.Enable();
    }
    public void OnDisable()
    {
        Actions.Gameplay.Disable();
    }

    private void Update() 
    {
        // Generic Level Specific
        if (!GameManager.Instance.isCustomLevel) {
            // Bobs 0.25 units along its up axis on a sine with a period of 2π seconds, and spins
            // the first child 30 degrees per second on each axis.
            transform.localPosition = originalLocalPosition + transform.up * Mathf.Sin(Time.time) * 0.25f;
            transform.GetChild(0).localRotation *= Quaternion.Euler(30 * Time.deltaTime, 30 * Time.deltaTime, 30 * Time.deltaTime);
        }

        if (isDebugEnabled)
        {
            if (SkipScene.WasPressedThisFrame()) {
                OrbTriggered();
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // The check compares layers by name, so any object on the Player layer counts.
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            GameManager.Instance.inGame = false;
            // Unity defers Destroy until after the current frame's update, so OrbTriggered below
            // still runs on this object.
            Destroy(transform.gameObject);

            OrbTriggered();
        }
    }

    private void OrbTriggered() {
        if (IsStoryTrigger)
        {
            // Story orbs report the current level tag to NPCEvents.
            FindObjectOfType<NPCEvents>().GetComponent<NPCEvents>().LevelEndTriggered(GameManager.Instance.currentLevelTag);
        }

        winAudioSource.Play();

        GameManager.Instance.SetLevelCompleted("unassigned");
        
        // Generic Level
        if ((!GameManager.Instance.isCustomLevel) && !GameManager.Instance.isLevelEditor) {
            levelManager.isSpecialOrbRef = isSpecialOrb;
        } else {
            Debug.Log("No Level Manager Found");
        }

        // Do things reguardless of level type
        Player player = FindObjectOfType<Player>();
        player.rb.useGravity = false;
        player.ResetMeshColliderSize(0);
        GameManager.Instance.SwitchOn = false;
        GameManager.Instance.inHubLevel = false;

        if (goToHub) {
            if (levelLoader != null)
            {
                // Acting only while levelLoaded is true, and setting it false at once, makes a
                // second trigger during the same exit do nothing in this branch.
                if (levelLoader.levelLoaded)
                {
                    FindObjectOfType<StateManager>().SetInTransition(true);
                    levelLoader.levelLoaded = false;
                    levelManager.SceneFadeOutAndInCoroutine(isSpecialOrb);
                    Debug.Log("forceBiomeCheck True 2");
                    levelManager.forceBiomeCheck = true;
                    if (GameManager.Instance.inLevel)
                    {
                        SteamWorksObjectScript.Instance?.SetAchievement("TEMPLE_RUN");
                        GameManager.Instance.HubfirstLoaded = true;
                    }
                    // The exit runs after 0.5 s and the save after 0.25 s.
                    levelManager.ExitLevelDelay(0.5f);
                    GameManager.Instance.CreateSaveFileWithDelay(0.25f, false);
                }
            }
            else
            {
                // Without a loader, the named hub scene is loaded directly.
                SceneManager.LoadSceneAsync(sceneToHub);
            }

        } else {
            // Next Level
            if (levelLoader != null) {
                levelManager.isSpecialOrbRef = isSpecialOrb;
            } else {
                Debug.Log("No Level Manager Found");
            }

            // Do things reguardless of level type
            player.rb.useGravity = false;
            player.ResetMeshColliderSize(0);
            GameManager.Instance.SwitchOn = false;
            GameManager.Instance.inHubLevel = false;

            // Generic Level
            if (levelLoader != null)
            {
                if (levelLoader.levelLoaded)
                {
                    levelLoader.levelLoaded = false;
                    levelManager.SceneFadeOutAndInCoroutine(isSpecialOrb);

                    // The next level is scheduled only if the game manager accepts a next pre-hub
                    // level; loading is finished and play resumes either way.
                    if (GameManager.Instance.TrySetNextPrehubLevel(true))
                    {
                        levelLoader.NextLevelDelay(0.5f);
                    }

                    FindObjectOfType<StateManager>().FinishLoading();
                    
                    GameManager.Instance.inGame = true;
                }
            }
            else
            {
                // Without a loader, the next scene in build order loads, wrapping to the first:
                // from index 4 of 5 scenes, index 0 loads.
                SceneManager.LoadSceneAsync((SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings);
            }

            GameManager.Instance.CreateSaveFileWithDelay(0.25f, false);
        }

    }

    public void UpdateDebugToggle(bool DebugToggle)
    {
        isDebugEnabled = DebugToggle;
    }

    public void Show() {
        showing = true;
        boxCollider.enabled = true;
        meshR1.enabled = true;
        meshR2.enabled = true;

        Debug.Log("Showing goal orb");
    }
    /// <summary>
    /// Turning off the collider as well means a hidden orb can't be touched.
    /// </summary>
    public void Hide() {
        showing = false;
        boxCollider.enabled = false;
        meshR1.enabled = false;
        meshR2.enabled = false;

        Debug.Log("Hiding goal orb");
    }
}
