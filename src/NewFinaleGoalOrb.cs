/*
 * A floating, spinning finale goal orb: a Player-layer touch advances to levelSOLevel, or loads
 * the MainMenu scene when that is unset. Start caches the level current on arrival in
 * initiatorSOLevel before EnterLevelDelay replaces GameManager's currentLevelSO, so an optional
 * countdown gets the level being left. Advancing hides the orb's meshes and hands fading, delayed
 * loading and state reset to LevelManager, LevelLoader and StateManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NewFinaleGoalOrb : MonoBehaviour
{
    Vector3 originalLocalPosition;

    public LevelSO levelSOLevel;
    public LevelSO initiatorSOLevel;
    LevelManager levelManager;
    StateManager stateManager;

    MeshRenderer[] cubeMeshes;

    LevelLoader levelLoader;

    public bool shouldCountdown;
    public float countdownTime;

    public GameObject timer;

    LevelMapCanvas levelMapCanvas;

    private void Awake()
    {
        //Mark that the player is in the finale level
        //used to prevent player from taking damage from pits
        Singleton<GameManager>.Instance.isInFinaleLevel = true;

        levelMapCanvas = FindObjectOfType<LevelMapCanvas>();
    }
    void Start()
    {
        originalLocalPosition = transform.localPosition;

        //get scripts
        levelManager = FindObjectOfType<LevelManager>();
        stateManager = FindObjectOfType<StateManager>();
        levelLoader = FindObjectOfType<LevelLoader>();

        initiatorSOLevel = Singleton<GameManager>.Instance.currentLevelSO;
        

    }

    // Update is called once per frame
    void Update()
    {
        // Bobs ±0.25 units along its own up axis around the start position (period about 6.28 s),
        // while child 0 spins 30 degrees per second on each axis.
        transform.localPosition = originalLocalPosition + transform.up * Mathf.Sin(Time.time) * 0.25f;
        transform.GetChild(0).localRotation *= Quaternion.Euler(30 * Time.deltaTime, 30 * Time.deltaTime, 30 * Time.deltaTime);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            GoalOrbTriggered();
        }

    }
    
    public void GoalOrbTriggered()
    {
        //if there is a levelSO that is set, go to that level 
        if(levelSOLevel != null){

            // The countdown opens before loading starts, using countdownTime and the level cached
            // in Start.
            if(shouldCountdown){
                SpawnCountdown();
            }

            LoadScene();
            SwitchVisible(false);
        }
        //otherwise go to main menu
        else{
            //END OF THE GAME

            SceneManager.LoadSceneAsync("MainMenu");
        }
    }

    void SwitchVisible(bool bl)
    {

        // Renderers are looked up at call time, including any on this object; only the visuals
        // change.
        cubeMeshes = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer cube in cubeMeshes)
        {
            cube.enabled = bl;
        }
    }
    public void LoadScene()
    {
        EnterLevelDelay();
    }

    void EnterLevelDelay()
    {

        if(levelSOLevel != null){
            Singleton<GameManager>.Instance.currentLevelSO = levelSOLevel;
        }

        // LevelManager fades out and in, LevelLoader loads the next level after 0.5 s, then
        // StateManager's level flags, state and gravity blocks are refreshed.
        levelManager.SceneFadeOutAndInCoroutine(false);
        levelLoader.NextLevelDelay(0.5f);

        stateManager.ResetBoolForLevel();

        stateManager.UpdateState();
        stateManager.UpdateGravityBlocks();

       

        Singleton<GameManager>.Instance.inGame = true;

    }

    void SpawnCountdown(){

        levelMapCanvas.OpenFinaleTimer(countdownTime, initiatorSOLevel);

    }
}
