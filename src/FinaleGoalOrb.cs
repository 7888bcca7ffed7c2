/*
 * Floating, spinning finale goal: when a collider on the Player layer enters its trigger, it
 * grants achievements, marks the level completed, saves, stops the clock and finale timer, unlocks
 * the cursor, and can fire a memory-shard story event chosen by the FinalChoiceGoHome dialogue
 * variable. Start caches the scene references that the trigger, PlayCredits and GoToHub use, so
 * those need Start to have run first. The choice read at trigger time is kept in choseToAscend and
 * later passed to the scrolling credits.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class FinaleGoalOrb : MonoBehaviour
{
    private Vector3 originalLocalPosition;

    [SerializeField]
    private FinaleTimer finaleTimer;

    [SerializeField]
    bool playFinaleComic;

    [SerializeField]
    bool IsStoryTrigger;

    private LevelManager levelManager;

    private LevelLoader levelLoader;

    private LevelMapCanvas levelMapCanvas;

    private Crumbling crumbling;

    private bool choseToAscend;

    [Header("ACHIEVEMENTS")]
    [SerializeField]
    bool GotObliviousAchievement;


    void Start()
    {
        //Steamworks: Achievements
        GotObliviousAchievement = Singleton<SteamWorksObjectScript>.Instance?.GetAchievement("OBLIVIOUS") ?? false;

        originalLocalPosition = transform.localPosition;
        // Passing true includes inactive objects, so the timer is found even when its object is
        // disabled; the other lookups find only active objects.
        finaleTimer = FindObjectOfType<FinaleTimer>(true);
        levelManager = FindObjectOfType<LevelManager>();
        levelLoader = FindObjectOfType<LevelLoader>();
        levelMapCanvas = FindObjectOfType<LevelMapCanvas>();
        crumbling = FindObjectOfType<Crumbling>();
    }

    void Update()
    {
        // Bobs along the up axis with amplitude 0.25 and a period of about 6.28 seconds, for
        // example an offset of +0.25 when Time.time is about 1.57.
        transform.localPosition = originalLocalPosition + transform.up * Mathf.Sin(Time.time * 1f) * 0.25f;
        // Requires at least one child; that child turns 30 degrees per second about each axis,
        // independent of frame rate.
        transform.GetChild(0).localRotation *= Quaternion.Euler(30 * Time.deltaTime, 30 * Time.deltaTime, 30 * Time.deltaTime);
    }


    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            //Steamworks: Achievements
            Singleton<SteamWorksObjectScript>.Instance?.SetAchievement("ACT_THREE");

            // The cached flag stops the achievement from being set again on later entries.
            if (!GotObliviousAchievement && IsOblivious())
            {
                Singleton<SteamWorksObjectScript>.Instance?.SetAchievement("OBLIVIOUS");
                GotObliviousAchievement = true;
            }

            crumbling.enabled = false;

            Singleton<GameManager>.Instance.SetLevelCompleted("unassigned");

            Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.25f, true);

            Singleton<GlobalInputManager>.Instance.EndClock();

            Cursor.lockState = CursorLockMode.None;
            Singleton<GameManager>.Instance.inGame = false;

            finaleTimer.Complete();

            if (playFinaleComic)
            {
                // Shard argument is 6 when FinalChoiceGoHome is true and 7 otherwise.
                StoryEvents.current.MemoryShardTrigger(DialogueLua.GetVariable("FinalChoiceGoHome", false) ? 6 : 7, null);
                other.gameObject.GetComponent<Player>().creditsPlaying = true;
                // Only set when playFinaleComic is on; otherwise it stays false, and PlayCredits
                // passes false.
                choseToAscend = !DialogueLua.GetVariable("FinalChoiceGoHome", false);
            }

        }
    }


    private bool IsOblivious()
    {
        var npcValues = NPCManager.current.storyDataToSave;

        // Each check compares the saved story string at a fixed index and returns false at the
        // first mismatch; indices 8 and 9 are not checked.
        if (npcValues[0] != "false") { return false; }
        if (npcValues[1] != "false") { return false; }
        if (npcValues[2] != "false") { return false; }
        if (npcValues[3] != "2") { return false; }
        if (npcValues[4] != "false") { return false; }
        if (npcValues[5] != "false") { return false; }
        if (npcValues[6] != "false") { return false; }
        if (npcValues[7] != "false") { return false; }
        if (npcValues[10] != "2") { return false; }
        if (npcValues[11] != "0") { return false; }
        if (npcValues[12] != "0") { return false; }
        if (npcValues[13] != "0") { return false; }
        if (npcValues[14] != "") { return false; }

        return true;
    }


    private void CompleteLevel()
    {
        if (IsStoryTrigger)
            FindObjectOfType<NPCEvents>().GetComponent<NPCEvents>().LevelEndTriggered(Singleton<GameManager>.Instance.currentLevelTag);

        // Only built-in levels set the special-orb flag; custom and editor levels log instead.
        if (!Singleton<GameManager>.Instance.isCustomLevel && !Singleton<GameManager>.Instance.isLevelEditor)
        {
            levelManager.isSpecialOrbRef = true;
        }
        else
        {
            Debug.Log("No Level Manager Found");
        }

        Player thePlayer = FindObjectOfType<Player>();

        thePlayer.rb.useGravity = false;
        thePlayer.ResetMeshColliderSize(0);

        Singleton<GameManager>.Instance.SwitchOn = false;
        Singleton<GameManager>.Instance.inHubLevel = false;

    }

    public void PlayCredits()
    {
        levelMapCanvas.OpenScrollingCredits(choseToAscend);
        finaleTimer.gameObject.SetActive(false);
    }

    public void GoToHub()
    {
        // Clearing levelLoaded first means a repeated call skips this exit block.
        if (levelLoader != null && levelLoader.levelLoaded == true)
        {
            levelLoader.levelLoaded = false;

            Debug.Log("forceBiomeCheck True 2");
            levelManager.forceBiomeCheck = true;
            levelManager.ExitLevel();

            Singleton<GameManager>.Instance.inHub = true;
            Singleton<GameManager>.Instance.inHubLevel = false;

            if (Singleton<GameManager>.Instance.inLevel)
            {
                Singleton<GameManager>.Instance.HubfirstLoaded = true;
            }

            Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.25f, false);
        }

        // This save runs whether or not the exit block above ran.
        Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.25f, true);

        levelMapCanvas.CloseFinaleTimer();

    }


}
