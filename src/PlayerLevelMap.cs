/*
 * Drives the player body on the hub map. Update turns input into sideways velocity along
 * rightVector and leaves the component along gravityVector to physics; FixedUpdate then applies
 * buffered jumps, grab attempts, ice detection and grid-locked ice slides. gravityVector and
 * rightVector are the shared orientation: gravity changes rewrite both, set Physics.gravity and
 * call PositionBorders, which finds the closest plane, measures the row of adjacent planes and
 * moves the four border walls and glows around it. In 2D view, running into a border turns gravity
 * toward it, so walls become floors. Grabbing parents a block under the player and copies its
 * colliders onto the player until Release. Timestamp windows award achievements, and ActivateHub
 * selects a hub's planes, skybox offset and start pose.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Needs a Rigidbody, RoundedBoxMesh, MeshCollider, MeshFilter and at least three AudioSources on
/// this object. Child 0 must carry the Animator and SpriteRenderer, and a child 1 must exist
/// because OnEnable sets its layer.
/// </summary>
public class PlayerLevelMap : MonoBehaviour
{
    /// <summary>
    /// Axis whose coordinate SlideLock snaps to the 0.05 grid during a slide. TranslateLockedVector
    /// picks it from the largest component of gravityVector for sideways slides and of rightVector
    /// for upward ones.
    /// </summary>
    public enum SlideLockedDir { X, Y, Z };
    /// <summary>
    /// Left and Right move along ∓/± rightVector and Up moves against gravityVector. FixedUpdate
    /// turns each into a velocity of twice moveSpeed.
    /// </summary>
    public enum SlideMotionDir { Left, Right, Up };

    /// <summary>
    /// Setting the property changes the global layer collision matrix only while the component is
    /// enabled. While disabled, the value is only stored, and OnEnable applies it through
    /// SetCollisionMatrixForOffPlaneObjects.
    /// </summary>
    private bool _viewMode3D= true;
    public bool viewMode3D
    {
        get => _viewMode3D;
        set
        {
            _viewMode3D = value;

            // Skipping this while disabled keeps the "no collision" state that OnDisable forces,
            // instead of letting a 3D value turn collision back on.
            if (enabled)
            {
                int playerLayerNum = LayerMask.NameToLayer("Player");
                int offPlaneLayerNum = LayerMask.NameToLayer("OffPlaneObjects");
                // In 3D the player collides with the other planes' objects, in 2D it does not.
                Physics.IgnoreLayerCollision(playerLayerNum, offPlaneLayerNum, !_viewMode3D);
            }
        }
    }

    /// <summary>
    /// Read by FixedUpdate as a 0.1 s grace period before IceSlide may switch off. Starting at -5
    /// means the grace period has already passed on the first physics step.
    /// </summary>
    float lastMoveToNewPlaneTime = -5f;

    [HideInInspector] public Rigidbody rb;

    /// <summary>
    /// Velocity written to the rigidbody on every physics step of a slide, and zero whenever no
    /// slide is running. Its direction is compared with the grab direction to choose between
    /// Release and PseudoRelease.
    /// </summary>
    Vector3 slideMotionVel = Vector3.zero;
    [Header("EPIC")]
    public bool IceSlide;

    public bool sliding;



    public SlideMotionDir slideMotionDir;


    Vector3 slideStartPosition = Vector3.zero;


    SlideLockedDir slideLockedDir;

    /// <summary>
    /// Set by InteractPressed when a portal scene starts loading and reset in OnEnable. While true,
    /// Update never asks FixedUpdate to attempt a grab.
    /// </summary>
    [SerializeField] bool enteringLevel = false;
    [SerializeField] StateManager SM;

    /// <summary>
    /// Used only when inputsEnabled is false. MoveValue then becomes right times forceMoveValue, so
    /// the sign of the value chooses the walk direction and its size scales the input.
    /// </summary>
    public bool forceMove;
    public int forceMoveValue;

    public bool IsInputEnabled = true;



    /// <summary>
    /// iceSlideEndTime is stamped whenever a slide stops. Update starts a new input-driven slide
    /// only after iceSlideDelayThreshold seconds have passed since then, and
    /// iceSlideGravityDelayThreshold seconds since the last gravity change.
    /// </summary>
    [Header("THRESHOLDS")]
    float iceSlideEndTime;
    [SerializeField] float iceSlideDelayThreshold;
    float lastGravityChangeTime = -1f;
    [SerializeField] float iceSlideGravityDelayThreshold;

    LayerMask floorLayer;
    RoundedBoxMesh roundedBoxMesh;
    MeshFilter meshFilter;
    MeshCollider meshCollider;
    [Header("MOVEMENT")]
    public float moveSpeed = 0.05f;
    public float jumpForce = 0.1f;
    public float groundCheckLength = 0.003f;
    /// <summary>
    /// Border objects the player currently touches, kept by OnCollisionEnter and OnCollisionExit.
    /// Update runs the input-driven horizontal wall check only while this list is non-empty.
    /// </summary>
    [SerializeField] List<GameObject> collidingWalls = new List<GameObject>();



    public InputActions Actions;
    public InputAction JumpAction;
    public InputAction GrabAction;
    public InputAction RewindAction;
    public InputAction DialogueActivateAction;
    public InputAction OpenStoryMenuAction;

    public InputAction UpSlideAction;

    /// <summary>
    /// Latched by press and release edges in Update. They start an upward ice slide and keep the
    /// sit animation from starting. Edges are read only while inputsEnabled is true, so a value set
    /// before input is turned off stays set.
    /// </summary>
    bool jumpHeld;
    bool upslideHeld;

    public bool inputsEnabled = true;


    Vector2 MoveValue = Vector2.zero;

    /// <summary>
    /// Time of the last input edge or horizontal input. SitAnimations compares it against
    /// sitThreshold, and OnEnable resets it so sitting is counted from the moment the map is
    /// re-entered.
    /// </summary>
    float lastInputTime = 10f;



    [Header("COYOTE")]
    [SerializeField] float CoyoteTimer = .25f;


    [Header("JUMP BUFFER/ GRABBING")]
    [SerializeField] float jumpBufferTime = .1f;
    [SerializeField] int maxJumps = 1;

    float lastWalkSFXTime = -1f;
    readonly float walkSFXInterval = 0.3f; // SFX interval in seconds

    public bool isDebugEnabled;
    [SerializeField] float grabLength;
    /// <summary>
    /// Written by the RotateCamera callbacks. In debug mode Update turns gravity by -90 or +90
    /// degrees depending on its sign, then zeroes it so one press gives one quarter-turn.
    /// </summary>
    [SerializeField] float LeftOrRight;
    public bool isGrabbing;
    public bool isGrabButtonHeld;
    public bool pseudoReleased;
    /// <summary>
    /// Update computes this flag and FixedUpdate consumes it, so the grab raycast and the block
    /// moves happen in the physics step rather than in the frame loop.
    /// </summary>
    bool tryGrabbingInFixedUpdate;
    bool grabDirectionIsRight;

    /// <summary>
    /// The block last grabbed, parented under the player while held. Release and
    /// GetAllIceCastStartPositions work through it.
    /// </summary>
    Transform grabbedBlockTransform;


    /// <summary>
    /// Each assignment in the class keeps rightVector equal to gravityVector turned +90 degrees
    /// about z. Examples are down with right, right with up, up with left, and left with down.
    /// Movement, jumping and the wall checks rely on that pairing.
    /// </summary>
    public Vector3 gravityVector = Vector3.down;
    public Vector3 rightVector = Vector3.right;

    /// <summary>
    /// Seconds without input before SitAnimations plays the sit pose.
    /// </summary>
    const float sitThreshold = 10f;


    /// <summary>
    /// Update refills CoyoteTimeCounter on ground and counts it down in the air. JumpBufferCounter
    /// is set on a jump press and counts down. FixedUpdate jumps only while both are positive and
    /// jumpsleft is above zero.
    /// </summary>
    float CoyoteTimeCounter;
    int jumpsleft;
    [SerializeField] float JumpBufferCounter;
    bool isLookingRight;
    [SerializeField] GameObject PiloRightHand;
    [SerializeField] GameObject PiloLeftHand;
    [Header("REWIND")]
    string path;



    /// <summary>
    /// Refreshed only in the walking branch of Update, so during ice slides it keeps its last
    /// value.
    /// </summary>
    [SerializeField] bool isGrounded;

    [Header("AUDIO")]
    AudioSource sfxSource;
    AudioSource sfxSource2;
    AudioSource sfxSource3;

    public AudioClip EdgeRotateClip;
    public AudioClip planeTransitionClip;

    public AudioClip JumpSFX;
    public AudioClip WalkSFX;
    public AudioClip GrabSFX;
    public AudioClip ReleaseSFX;
    public List<AudioClip> CollectSFXs;

    [Header("ANIMATION")]
    Animator anim;
    SpriteRenderer spriteRenderer;
    float jumpTime;
    /// <summary>
    /// MeshColliders added to the player as offset copies of a grabbed block's colliders.
    /// ReturnColliders destroys them and empties the list.
    /// </summary>
    List<MeshCollider> CopiedColliders = new List<MeshCollider>();

    public GameObject Shadow;
    /// <summary>
    /// Time the last slide afterimage was spawned. Update spawns at most one every 0.05 s.
    /// </summary>
    float lastShadowCreated;

    /// <summary>
    /// Physics.gravity is always written as gravityVector times this, so the pull has the same
    /// strength in each orientation. Physics.gravity is global and affects every rigidbody in the
    /// scene.
    /// </summary>
    const float gravityMagnitude = 5f;

    [HideInInspector] public GnomonicCameraScriptLevelMap gnomonicCameraScriptLevelMap;

    [Header("BORDER")]
    public GameObject TopBorderPrefab;
    public GameObject BottomBorderPrefab;
    public GameObject LeftBorderPrefab;
    public GameObject RightBorderPrefab;

    GameObject topBorderInstance;
    GameObject bottomBorderInstance;
    GameObject leftBorderInstance;
    GameObject rightBorderInstance;

    public GameObject closestGrid;
    public NPCInteract touchingNPC;
    /// <summary>
    /// Captured once in Awake. ActivateHub later deactivates the planes of other hubs but keeps
    /// them in this array, so the distance and adjacency scans still see them.
    /// </summary>
    GameObject[] grids;
    Vector3 gridPosition;

    /// <summary>
    /// gravityUpDown is true when gravity is vertical. negativeDirection and positiveDirection
    /// count the contiguous extra planes on each side of the closest one along the walking axis, as
    /// found by FindPlaneLength.
    /// </summary>
    public bool gravityUpDown = false;
    [SerializeField] int negativeDirection;
    [SerializeField] int positiveDirection;

    LevelManager levelManager;

    /// <summary>
    /// Latches to true the first time the loading filter is reported removed, so controls keep
    /// running even if that flag changes later.
    /// </summary>
    bool allLoaded;


    [Header("ACHIEVEMENTS")]
    List<ActionRecord> recentActions = new List<ActionRecord>();
    [SerializeField] bool GotBounceHouseAchievement = false;

    const float headBump_TimeLimit = 16f;
    const int headBump_RequiredSequenceLength = 10;

    [SerializeField] bool GotPortalsAchievement = false;
    /// <summary>
    /// SetEndPortal records the last portal left and when it was left. SetStartPortal checks the
    /// next entry against them within portalTimeFrame seconds.
    /// </summary>
    private PortalObjectScript endPortal;
    private float endPortalTime = -10f;  // Initialized to a very early time
    private const float portalTimeFrame = 0.65f;

    /// <summary>
    /// Timestamps of the most recent ceiling hits, trimmed to requiredHits entries by
    /// RegisterHeadHit.
    /// </summary>
    List<float> recentHits = new List<float>();  // Now storing just the timestamps of each hit
    const int requiredHits = 5;
    const float hitTimeLimit = 0.3f;
    [SerializeField] bool GotOwAchievement = false;
    /// <summary>
    /// Ceiling state from the previous physics step, used so that only a new contact counts as a
    /// hit.
    /// </summary>
    [SerializeField] bool isCeilinged;


    [Header("GLOWS")]
    public GameObject HubBoundaryGlow;
    /// <summary>
    /// Rebuilt in full by RefreshBoundaryGlows on each PositionBorders call.
    /// </summary>
    [HideInInspector] public List<GameObject> ActiveHubBoundaryGlows = new List<GameObject>();

    /// <summary>
    /// Nearest portal among those currently touched, recomputed each frame by GetClosestPortal. It
    /// is null when no portal is touched.
    /// </summary>
    RuinLevelPortal closestPortal;

    /// <summary>
    /// InteractPressed is ignored for 0.1 s after this time.
    /// </summary>
    public float timeEnteredHub;

    // Bool to check if beginning cutscene is playing
    public bool comicPlaying;

    #region PORTALS

    // ---------------------------------------
    // PORTALS
    // ---------------------------------------

    // Monitor the portal player is colliding with
    [Header("PORTALS")]
    [SerializeField] public List<RuinLevelPortal> collidingPortals = new List<RuinLevelPortal>();
    /// <summary>
    /// Scratch value shared by the trigger handlers. It holds whatever RuinLevelPortal the last
    /// trigger collider carried, or null.
    /// </summary>
    RuinLevelPortal collidingPortal;
    #endregion

    #region HUB LOGIC

    // ---------------------------------------
    // HUB LOGIC
    // ---------------------------------------
    [Header("HUB REFERENCES")]

    // Which hub is active
    public int currentHubIndex = 1;

    // Skybox offset for each hub
    [SerializeField] List<Vector3> hubOffsets;

    // Position Pilo should spawn at in each hub
    [SerializeField] List<Vector3> hubPiloStartPoints;

    // The beginning gravity vector each hub should be
    [SerializeField] List<Vector3> hubStartGravityVectors;
    #endregion

    #region REFERENCES
    // ---------------------------------------
    // ROTATING SKYBOX REFERENCE
    // ---------------------------------------
    [HideInInspector] public SkyboxScript skyboxScript;
    /// <summary>
    /// Collected once in Awake with FindObjectsOfType, which by default returns only active
    /// objects. Callers still check isActiveAndEnabled before using each one.
    /// </summary>
    ObjectScript[] AllObjectScripts;
    HubMinimap hubMinimap;
    #endregion

    /// <summary>
    /// Set by ActivateHub and never cleared in the code shown.
    /// </summary>
    [HideInInspector] public bool hubActivated = false;


    // ---------------------------------------
    // SAVE
    // ---------------------------------------

    bool InitiateLoading = true;


    /// <summary>
    /// Runs before OnEnable on the same object, so grids, levelManager and the camera reference are
    /// ready when OnEnable uses them.
    /// </summary>
    private void Awake()
    {
        sfxSource = GetComponent<AudioSource>();
        // Indexes 1 and 2 require at least three AudioSources; index 0 is also what GetComponent
        // returns.
        sfxSource2 = GetComponents<AudioSource>()[1];
        sfxSource3 = GetComponents<AudioSource>()[2];

        rb = GetComponent<Rigidbody>();

        roundedBoxMesh = GetComponent<RoundedBoxMesh>();
        // Builds the player's collider mesh at its normal size. ResetMeshColliderSize later swaps
        // meshCollider.sharedMesh for meshes from the same builder at other sizes.
        roundedBoxMesh.CreateMeshCollider(roundedBoxMesh.CreateRoundedBoxMesh(roundedBoxMesh.boxNormalSize, 0f, 0f));
        meshCollider = GetComponent<MeshCollider>();

        meshFilter = GetComponent<MeshFilter>();

        SM = FindObjectOfType<StateManager>();

        gnomonicCameraScriptLevelMap = FindObjectOfType<GnomonicCameraScriptLevelMap>();
        levelManager = FindObjectOfType<LevelManager>();
        skyboxScript = FindObjectOfType<SkyboxScript>();
        AllObjectScripts = FindObjectsOfType<ObjectScript>();

        hubMinimap = FindObjectOfType<HubMinimap>();

        grids = GameObject.FindGameObjectsWithTag("LevelMap");

        path = Application.persistentDataPath + "/Save.save";
       
        // Child 0 is the visual. Its rotation is set from the gravity pair each frame, read back
        // by RotateToTarget, and copied onto slide afterimages.
        anim = transform.GetChild(0).GetComponent<Animator>();
        spriteRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();

        // Restores the stored position, gravity pair and camera angle when the GameManager flag
        // says a hub state was saved. Physics.gravity and the borders follow in OnEnable.
        if (Singleton<GameManager>.Instance.newHubSavedInfo)
        {
            transform.position = Singleton<GameManager>.Instance.playerLevelMapPos;
            gravityVector = Singleton<GameManager>.Instance.playerLevelGravityVector;
            rightVector = Singleton<GameManager>.Instance.playerLevelRightVector;
            gnomonicCameraScriptLevelMap.currentRotationAngle = Singleton<GameManager>.Instance.rotationAngle;
            gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, gnomonicCameraScriptLevelMap.currentRotationAngle);
        }
        else
        {
            // Without saved info, the camera's target is set to its current rotation so it does
            // not turn on load.
            gnomonicCameraScriptLevelMap.gnomonicTargetRotation = gnomonicCameraScriptLevelMap.transform.rotation;
        }

        // Debug menu access
        if (SaveSystem.LoadSettings() != null)
            isDebugEnabled = SaveSystem.LoadSettings().IsDebugEnabled;
    }

    /// <summary>
    /// Runs on every enable. It reloads the achievement flags (false when
    /// SteamWorksObjectScript.Instance is null), builds a fresh input set, resets layers and
    /// physics to the current gravity pair, and places the player at the GameManager position.
    /// </summary>
    public void OnEnable()
    {
        GotBounceHouseAchievement = SteamWorksObjectScript.Instance?.GetAchievement("BOUNCE_HOUSE") ?? false;
        GotPortalsAchievement = SteamWorksObjectScript.Instance?.GetAchievement("PORTALS") ?? false;
        GotOwAchievement = SteamWorksObjectScript.Instance?.GetAchievement("OW") ?? false;

        // The last enable's set is let go, as each enable makes a new one.
        Actions?.Dispose();
        Actions = new InputActions();

        MoveValue = Vector2.zero;

        JumpAction = Actions.Gameplay.Jump;
        UpSlideAction = Actions.Gameplay.UpSlide;
        DialogueActivateAction = Actions.Gameplay.DialogueActivate;
        GrabAction = Actions.Gameplay.Grabbing;

        // The held-grab flag and the rotate value come from callbacks on this instance only. They
        // are bound again on each enable because the instance is replaced.
        Actions.Gameplay.Grabbing.performed += ctx => isGrabButtonHeld = true;
        Actions.Gameplay.Grabbing.canceled += ctx => isGrabButtonHeld = false;
        Actions.Gameplay.RotateCamera.performed += ctx => LeftOrRight = ctx.ReadValue<float>();
        Actions.Gameplay.RotateCamera.canceled += ctx => LeftOrRight = 0f;

        Actions.Gameplay.Enable();
        inputsEnabled = true;
        // Every plane gets its layers reverted before PositionBorders decides again which planes
        // to move to other layers for the current view.
        for (int i = 0; i < grids.Length; i++)
        {
            grids[i].GetComponent<HubPlane>().RevertLayersImmediate();
        }

        // Layer 7 is hard-coded for the body and its first two children. Release restores the body
        // through NameToLayer("Player") instead.
        gameObject.layer = 7;
        transform.GetChild(0).gameObject.layer = 7;
        transform.GetChild(1).gameObject.layer = 7;


        jumpsleft = maxJumps;
        // Applies the gravity pair restored in Awake or kept from before the disable.
        Physics.gravity = gravityVector * gravityMagnitude;
        RefreshClosestGrid(false); // to find wherever pilo was
        // RefreshClosestGrid has already updated closestGrid, so the call that PositionBorders
        // makes finds no change and plays no transition sound.
        PositionBorders();

        // Reset debug mode
        if (SaveSystem.LoadSettings() != null)
            UpdateDebugToggle(SaveSystem.LoadSettings().IsDebugEnabled);

        // Overwrites any position from Awake with the GameManager's stored map position on every
        // enable.
        transform.position = Singleton<GameManager>.Instance.playerLevelMapPos;
        Singleton<GameManager>.Instance.inLevel = false;
        if (!this.gameObject.activeInHierarchy)
        {
            InitiateLoading = true;
        }
        enteringLevel = false;
        lastInputTime = Time.time;
        if (anim.GetBool("Sit")) { anim.SetBool("Sit", false); }

        // Consumes a one-shot flag from LevelManager and takes the skybox reference from its
        // spawned skybox.
        if (levelManager.delayedPlmSkyboxRef)
        {
            levelManager.delayedPlmSkyboxRef = false;
            skyboxScript = levelManager.spawnedSkybox.GetComponent<SkyboxScript>();
        }

        // Reapplies the collision matrix for the current view, since OnDisable forced collision
        // off and the viewMode3D setter does nothing while disabled.
        if (viewMode3D)
        {

            SetCollisionMatrixForOffPlaneObjects(true);
        }
        else
        {

            SetCollisionMatrixForOffPlaneObjects(false);
        }

    }

    /// <summary>
    /// Turns input back on and reloads the debug setting from saved settings.
    /// </summary>
    public void EnableInputs()
    {
        Actions.Gameplay.Enable();
        inputsEnabled = true;
        if (SaveSystem.LoadSettings() != null)
            UpdateDebugToggle(SaveSystem.LoadSettings().IsDebugEnabled);
    }

    /// <summary>
    /// Writes the project-wide layer collision matrix, not a per-object setting. Passing true makes
    /// Player and OffPlaneObjects collide.
    /// </summary>
    public void SetCollisionMatrixForOffPlaneObjects(bool collidable)
    {
        int playerLayerNum = LayerMask.NameToLayer("Player");
        int offPlaneLayerNum = LayerMask.NameToLayer("OffPlaneObjects");
        Physics.IgnoreLayerCollision(playerLayerNum, offPlaneLayerNum, !collidable);
    }

    /// <summary>
    /// Collect also calls this directly, so input and off-plane collision can be switched off while
    /// the component stays enabled.
    /// </summary>
    public void OnDisable()
    {
        Actions.Gameplay.Disable();
        inputsEnabled = false;
        SetCollisionMatrixForOffPlaneObjects(false);
    }

    /// <summary>
    /// Builds a bitmask with only the Floor layer bit set. It runs the GameManager boundary refresh
    /// once, on the first hub load.
    /// </summary>
    void Start()
    {
        floorLayer = 1 << LayerMask.NameToLayer("Floor");

        if (Singleton<GameManager>.Instance.HubfirstLoaded)
        {
            Singleton<GameManager>.Instance.RefreshBoundariesVariable();
            Singleton<GameManager>.Instance.HubfirstLoaded = false;
        }
    }

    /// <summary>
    /// The once-only save load and the origin fallback come first. The control section then runs
    /// only in game, with no comic playing and no scene transition. Debug rotation and hub keys are
    /// handled at the end.
    /// </summary>
    void Update()
    {
        // The saved map position is read once, as x and y only, with z forced to 0. Nothing is
        // applied when no save exists.
        if (InitiateLoading)
        {
            SaveData save = SaveSystem.Load();

            if (save != null)
            {
                transform.position = new Vector3(save.PlayerLevelMapPos[0], save.PlayerLevelMapPos[1], 0);
            }

            // Positions the player at the correct location for start of game.
            InitiateLoading = false;
        }

        // A player sitting exactly at the origin is moved to a fixed fallback point on the map.
        if (transform.position == Vector3.zero)
        {
            transform.position = new Vector3(-1.3727f, -0.2715f, 0);
        }

        // The gameplay map is enabled on every frame without a conversation. Disabling it
        // elsewhere therefore lasts one frame at most, and inputsEnabled is the flag that keeps
        // input off.
        if (DialogueManager.IsConversationActive)
        {
            Actions.Gameplay.Disable();
        }
        else if (!DialogueManager.IsConversationActive)
        {
            Actions.Gameplay.Enable();
        }

        // ---------------------------------------
        // CONTROLS
        // ---------------------------------------

        if (Singleton<GameManager>.Instance.inGame && !comicPlaying && !levelManager.sceneTransitioning)
        {
            // Controls stay off until the loading filter has been removed once; after that
            // allLoaded keeps them on.
            if (allLoaded || levelManager.loadingFilterRemoved)
            {
                allLoaded = true;
                // Player input wins, then forced movement, then no movement.
                if (inputsEnabled)
                {
                    MoveValue = Actions.Gameplay.Movement.ReadValue<Vector2>();
                }
                else if (forceMove)
                {
                    MoveValue = Vector2.right * forceMoveValue;
                }
                else
                {
                    MoveValue = Vector2.zero;
                }
                // Any horizontal input counts as activity for the idle timer and ends sitting.
                if (MoveValue.x != 0f)
                {
                    lastInputTime = Time.time;
                    if (anim.GetBool("Sit")) { anim.SetBool("Sit", false); }
                }

                if (inputsEnabled && JumpAction.WasPressedThisFrame())
                {
                    jumpHeld = true;
                    if (anim.GetBool("Sit")) { anim.SetBool("Sit", false); }
                }
                if (inputsEnabled && JumpAction.WasReleasedThisFrame())
                {
                    jumpHeld = false;
                    lastInputTime = Time.time;
                }

                if (inputsEnabled && UpSlideAction.WasPressedThisFrame())
                {
                    upslideHeld = true;
                    if (anim.GetBool("Sit")) { anim.SetBool("Sit", false); }
                }
                if (inputsEnabled && UpSlideAction.WasReleasedThisFrame())
                {
                    upslideHeld = false;
                    lastInputTime = Time.time;
                }

                // The walking branch runs on ground without ice. Sliding is handled in the else
                // branch below and in FixedUpdate.
                if (IceSlide == false)
                {
                    anim.SetFloat("X_Input", 0f);

                    // Keeps only the velocity along gravity, so sideways speed is rebuilt from
                    // input each frame and stops at once without input. For example, with gravity
                    // down, (0.3,-1,0) becomes (0,-1,0), and a left input then gives
                    // (-moveSpeed,-1,0).
                    rb.velocity = Vector3.Project(rb.velocity, gravityVector);

                    if (MoveValue.x < 0)
                    {
                        isLookingRight = false;

                        rb.velocity = Vector3.Project(rb.velocity, gravityVector) - moveSpeed * rightVector;
                        anim.SetFloat("X_Input", -1f);
                        spriteRenderer.flipX = false;

                        // The horizontal wall check from input runs only while touching a border,
                        // in 2D view, and when not holding a block.
                        if (collidingWalls.Count > 0)
                        {
                            if (!viewMode3D && !isGrabbing)
                            {
                                WallCheckHorizontal();
                            }
                        }
                    }

                    if (MoveValue.x > 0)
                    {
                        isLookingRight = true;

                        rb.velocity = Vector3.Project(rb.velocity, gravityVector) + moveSpeed * rightVector;
                        anim.SetFloat("X_Input", +1f);
                        spriteRenderer.flipX = true;

                        if (collidingWalls.Count > 0)
                        {
                            if (
                             !viewMode3D
                              && !isGrabbing
                               )
                            {
                                WallCheckHorizontal();
                            }
                        }
                    }

                    // A 0.022 half-extent box swept groundCheckLength along gravity. Any
                    // non-trigger collider on the default raycast layers counts as ground.
                    isGrounded = Physics.BoxCast(transform.position,
                    new Vector3(0.022f, 0.022f, 0.022f),
                  gravityVector, Quaternion.identity,
                  groundCheckLength, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                    if (isGrounded)
                    {
                        CoyoteTimeCounter = CoyoteTimer;
                        // A jump was spent since the last ground contact, so this is a landing,
                        // and it plays a louder step at 2.5 times volume.
                        if (jumpsleft != maxJumps)
                        {
                            PlayWalkSFX(2.5f);
                            lastWalkSFXTime = Time.time;
                        }

                        jumpsleft = maxJumps;
                        // A buffered jump is about to fire in FixedUpdate, so the collider returns
                        // to its normal size first.
                        if (CoyoteTimeCounter > 0f && JumpBufferCounter > 0f)
                        {
                            ResetMeshColliderSize();
                        }

                        // Steps play at most every 0.3 s. If the gap went over that by more than
                        // 0.2 s, the first step is louder. For example, last step 0.6 s ago: 0.6 -
                        // 0.3 = 0.3 > 0.2, so the multiplier is 1.5.
                        if (Mathf.Abs(MoveValue.x) > 0.01f)
                        {
                            if (Time.time - lastWalkSFXTime > walkSFXInterval)
                            {
                                PlayWalkSFX(Time.time - lastWalkSFXTime - walkSFXInterval > 0.2f ? 1.5f : 1f);
                                lastWalkSFXTime = Time.time;
                            }
                        }
                    }
                    else
                    {
                        // The counter keeps falling below zero in the air. With CoyoteTimer at
                        // 0.25, a jump is still allowed for about 0.25 s after leaving ground.
                        CoyoteTimeCounter -= Time.deltaTime;
                    }



                    if (inputsEnabled
                        && DialogueActivateAction.WasPerformedThisFrame()
                        && Time.time - timeEnteredHub > 0.1f)
                    {

                        InteractPressed();
                    }

                    // A press, unless holding a block, opens a jumpBufferTime window. Otherwise
                    // the window shrinks by frame time, so a press just before landing still jumps
                    // once FixedUpdate sees ground.
                    if (inputsEnabled && JumpAction.WasPressedThisFrame() && !isGrabbing)
                    {
                        JumpBufferCounter = jumpBufferTime;
                    }
                    else
                    {
                        JumpBufferCounter -= Time.deltaTime;
                    }
                    // Releasing jump ends the coyote window, so a later buffered press cannot jump
                    // until ground is detected again.
                    if (inputsEnabled && JumpAction.WasReleasedThisFrame())
                    {
                        CoyoteTimeCounter = 0f;
                    }
                }
                else
                {
                    // While sliding, an afterimage is spawned every 0.05 s as a child of the
                    // player, with the visual's rotation and facing.
                    if (sliding)
                    {

                        if (Time.time - lastShadowCreated > 0.05f)
                        {
                            lastShadowCreated = Time.time;
                            var clonedShadow = Instantiate(Shadow, transform.position,
                                                                    transform.GetChild(0).rotation,
                                                                    parent: transform);

                            clonedShadow.GetComponent<SpriteRenderer>().flipX = spriteRenderer.flipX;
                            // Scale one relative to the player makes the afterimage as large as
                            // the body.
                            clonedShadow.transform.localScale = Vector3.one;
                        }
                    }
                    else if (Time.time - iceSlideEndTime > iceSlideDelayThreshold && Time.time - lastGravityChangeTime > iceSlideGravityDelayThreshold)
                    {
                        if (MoveValue.x < 0)
                        {
                            isLookingRight = false;
                            slideMotionDir = SlideMotionDir.Left;
                            sliding = true;
                            slideStartPosition = transform.position;
                            // A sideways slide locks the gravity axis, so the player's height on
                            // the grid stays fixed. For gravity (0,-1,0), TranslateLockedVector
                            // returns Y.
                            slideLockedDir = TranslateLockedVector(gravityVector);

                            // The collider shrinks to 0.4 for the slide and returns to normal size
                            // in FixedUpdate once sliding ends.
                            ResetMeshColliderSize(boxSize: .4f);

                            anim.SetFloat("X_Input", -1f);
                            spriteRenderer.flipX = false;
                        }
                        if (MoveValue.x > 0)
                        {
                            isLookingRight = true;
                            slideMotionDir = SlideMotionDir.Right;
                            sliding = true;
                            slideStartPosition = transform.position;
                            slideLockedDir = TranslateLockedVector(gravityVector);

                            ResetMeshColliderSize(boxSize: .4f);

                            anim.SetFloat("X_Input", +1f);
                            spriteRenderer.flipX = true;
                        }
                        // An upward slide needs jump or up-slide held with no horizontal input. It
                        // locks the rightVector axis instead.
                        if (MoveValue.x == 0)
                        {
                            if (jumpHeld || upslideHeld)
                            {
                                slideMotionDir = SlideMotionDir.Up;
                                sliding = true;
                                slideStartPosition = transform.position;
                                slideLockedDir = TranslateLockedVector(rightVector);

                                ResetMeshColliderSize(boxSize: .4f);

                                anim.SetBool("Jump", true);
                                anim.SetBool("Flip", false);
                            }
                        }
                    }
                }

                // A grab is requested whenever the button is held and nothing is held, so holding
                // the button while walking into a block grabs it on contact.
                tryGrabbingInFixedUpdate = isGrabButtonHeld && !isGrabbing && !enteringLevel;

                if (inputsEnabled && GrabAction.WasPressedThisFrame())
                {
                    if (anim.GetBool("Sit")) { anim.SetBool("Sit", false); }
                }
                // On release during a slide that moves the same way as the grab, only
                // PseudoRelease runs. The block stays attached until the slide stops, and then a
                // full Release follows. Any other case releases at once.
                if (inputsEnabled && GrabAction.WasReleasedThisFrame())
                {
                    lastInputTime = Time.time;
                    if (isGrabbing)
                    {
                        if (IceSlide && sliding)
                        {
                            if (SlideDirectionSameAsGrabDirection())
                            {
                                if (!pseudoReleased)
                                {
                                    PseudoRelease();
                                    Debug.LogWarning("PseudoRelease()");
                                }
                            }
                            else
                            {
                                Release();
                                Debug.LogWarning("Release()");
                            }
                        }
                        else
                        {
                            Release();
                        }
                    }
                }

                // Debug rotation turns both vectors by 90 degrees, negative for a negative value.
                // For example, with -90, gravity down becomes left and right becomes down.
                if (isDebugEnabled)
                {
                    if (LeftOrRight < 0f)
                    {
                        LeftOrRight = 0;
                        EdgeRotateMusic();
                        gravityVector = Quaternion.AngleAxis(-90, Vector3.forward) * gravityVector;
                        rightVector = Quaternion.AngleAxis(-90, Vector3.forward) * rightVector;

                        Physics.gravity = gravityVector * gravityMagnitude;
                        PositionBorders();

                        SM.ToggleGravitySwitches();

                    }

                    if (LeftOrRight > 0f)
                    {
                        LeftOrRight = 0;
                        EdgeRotateMusic();
                        gravityVector = Quaternion.AngleAxis(90, Vector3.forward) * gravityVector;
                        rightVector = Quaternion.AngleAxis(90, Vector3.forward) * rightVector;

                        Physics.gravity = gravityVector * gravityMagnitude;
                        PositionBorders();

                        SM.ToggleGravitySwitches();
                    }
                }
            }
        }


        // Always sit animation when idle
        if (inputsEnabled)
        {
            // Checked each frame while input is on, so sitting starts once sitThreshold seconds
            // pass with no input.
            SitAnimations();
        }

        // Smoothen out Pilo Movement
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);

        // Check if Pilo should rotate
        {
            // Faces the visual along gravity × right with -gravity as up. For gravity down and
            // right (1,0,0), the cross product is (0,0,1), giving the identity rotation.
            transform.GetChild(0).rotation = Quaternion.LookRotation(Vector3.Cross(gravityVector, rightVector).normalized, -gravityVector);
        }
        // Each frame recomputes the closest plane, which plays the transition sound and moves
        // borders when it changes, and the closest touched portal.
        RefreshClosestGrid();
        GetClosestPortal();

        // Debug keys: P raises the GameManager counter and refreshes every BoundaryBlocks. PageUp
        // and PageDown step currentHubIndex within 1 to hubOffsets.Count, and releasing the key
        // schedules a save after 0.25 s.
        if (isDebugEnabled)
        {
            // Disabling Object boundary renderers in debug mode
            if (Input.GetKeyDown(KeyCode.P))
            {
                Singleton<GameManager>.Instance.boundariesOpenedDebugMode++;
                foreach (BoundaryBlocks boundaryBlocks in FindObjectsOfType<BoundaryBlocks>())
                {
                    boundaryBlocks.RefreshState();
                }
            }

            // Decrement current HubIndex
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                if (currentHubIndex > 1)
                {
                    currentHubIndex--;
                    ActivateHub();
                }
            }
            else if (Input.GetKeyUp(KeyCode.PageUp))
            {
                Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.25f, false);
            }

            // Increment current HubIndex
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                if (currentHubIndex < hubOffsets.Count)
                {
                    currentHubIndex++;
                    ActivateHub();
                }
            }
            else if (Input.GetKeyUp(KeyCode.PageDown))
            {
                Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.25f, false);
            }
        }
    }

    /// <summary>
    /// Starts sitting only when not already sitting, no jump, up-slide or grab button is held, and
    /// the idle time exceeds sitThreshold. It also clears the other movement animation values.
    /// </summary>
    void SitAnimations()
    {
        if (!anim.GetBool("Sit")
            && !jumpHeld
            && !upslideHeld
            && !isGrabButtonHeld
            && Time.time - lastInputTime > sitThreshold)
        {
            anim.SetBool("Sit", true);
            anim.SetBool("Jump", false);
            anim.SetBool("Flip", false);
            anim.SetFloat("X_Input", 0f);
        }
    }

    /// <summary>
    /// Uses Unity's Vector3 equality, which tolerates tiny float error. An upward slide moves along
    /// -gravity, never ±rightVector, so it always returns false, and a release during an upward
    /// slide is a full Release.
    /// </summary>
    bool SlideDirectionSameAsGrabDirection()
    {
        Vector3 grabDirection = rightVector * (grabDirectionIsRight ? 1 : -1);
        if (slideMotionVel.normalized == grabDirection)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only while the player is ice sliding and the block's own slide velocity points in the
    /// grab direction. TryGrabbing refuses the grab in that case.
    /// </summary>
    bool GrabDirectionSameAsObjSlideDirection(ObjectScript grabbedObject)
    {
        if (IceSlide && sliding)
        {
            Vector3 grabDirection = rightVector * (grabDirectionIsRight ? 1 : -1);
            if (grabbedObject.GetSlideMotionVel().normalized == grabDirection)
            {
                return true;
            }
            return false;
        }
        return false;
    }


    /// <summary>
    /// Steps gravity a quarter-turn at a time from the visual's current angle to the target index.
    /// Each step plays the rotate sound, moves the borders and calls SM.ToggleGravitySwitches once.
    /// The camera angle fields are not changed here.
    /// </summary>
    public void RotateToTarget(int RotateTarget)
    {


        // eulerAngles.z lies in 0 to 360, and the cast truncates before integer division. For
        // example, 270 becomes 3, and a target of 1 then takes two -90 steps.
        int currentRotation = (int)transform.GetChild(0).eulerAngles.z / 90;
        if (currentRotation > RotateTarget)
        {
            for (int i = currentRotation; i > RotateTarget; i--)
            {
                EdgeRotateMusic();
                gravityVector = Quaternion.AngleAxis(-90, Vector3.forward) * gravityVector;
                rightVector = Quaternion.AngleAxis(-90, Vector3.forward) * rightVector;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();

                SM.ToggleGravitySwitches();
            }
        }
        else if (currentRotation < RotateTarget)
        {
            for (int i = currentRotation; i < RotateTarget; i++)
            {
                EdgeRotateMusic();
                gravityVector = Quaternion.AngleAxis(90, Vector3.forward) * gravityVector;
                rightVector = Quaternion.AngleAxis(90, Vector3.forward) * rightVector;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();

                SM.ToggleGravitySwitches();
            }
        }
    }

    /// <summary>
    /// Only the locked coordinate is snapped; the other two keep their physics values.
    /// </summary>
    Vector3 SlideLock(Vector3 position, SlideLockedDir slideLockedDir)
    {

        switch (slideLockedDir)
        {
            case SlideLockedDir.X:
                return new Vector3(SnapToGrid(position.x), position.y, position.z);

            case SlideLockedDir.Y:
                return new Vector3(position.x, SnapToGrid(position.y), position.z);

            case SlideLockedDir.Z:
                return new Vector3(position.x, position.y, SnapToGrid(position.z));

            default:
                return position;
        }
    }
    /// <summary>
    /// Snaps to centres of 0.05 cells offset by 0.025, that is, odd multiples of 0.025. For
    /// example, 0.06: (0.06 - 0.025)/0.05 = 0.7, which rounds to 1, giving 0.075. With
    /// snapToFarGrid, 0.06 &lt; 0.075, so the next centre down, 0.025, is returned.
    /// </summary>
    float SnapToGrid(float value, bool snapToFarGrid = false)
    {
        float cellSize = 0.05f;
        float gridOffset = 0.025f;

        float nearGrid = (Mathf.Round((value - gridOffset) / cellSize) * cellSize) + gridOffset;
        if (!snapToFarGrid)
            return nearGrid;

        float farGridOffset = value > nearGrid ? cellSize : -cellSize;
        float farGrid = nearGrid + farGridOffset;
        return farGrid;
    }

    /// <summary>
    /// Returns the axis with the largest absolute component. Ties go to the later axis. For
    /// (0,-1,0), x fails, then |y| = 1 &gt; |z| = 0 gives Y.
    /// </summary>
    SlideLockedDir TranslateLockedVector(Vector3 vectorToTranslate)
    {
        if (Mathf.Abs(vectorToTranslate.x) > Mathf.Abs(vectorToTranslate.y)
            && Mathf.Abs(vectorToTranslate.x) > Mathf.Abs(vectorToTranslate.z))
        {
            return SlideLockedDir.X;
        }
        else if (Mathf.Abs(vectorToTranslate.y) > Mathf.Abs(vectorToTranslate.z))
        {
            return SlideLockedDir.Y;
        }
        else
        {
            return SlideLockedDir.Z;
        }
    }

    /// <summary>
    /// Enters a portal only when no comic is open, no transition is running, the player is on the
    /// map, and the nearest touched portal's desired gravity axis equals the current gravityVector.
    /// </summary>
    void InteractPressed()
    {
        if (
            !StoryEvents.current.comicOpen
            && !levelManager.sceneTransitioning
            && collidingPortals.Count > 0
            && !Singleton<GameManager>.Instance.inLevel
            && closestPortal != null
            && closestPortal.GetAxis(closestPortal.desiredGrav) == gravityVector
         )
        {
            // Pilo should not be able to move during ruin loading screen
            rb.velocity = Vector3.zero;
            // Setting sceneTransitioning first stops the Update control section from running on
            // the following frames.
            levelManager.sceneTransitioning = true;
            enteringLevel = true;
            closestPortal.LoadScene();
            // A held block is released before the level loads so its colliders and layer are
            // restored.
            if (isGrabbing)
            {
                Release();
            }
        }
    }

    /// <summary>
    /// Calls MakeInteractable on each cached object that is active and enabled.
    /// </summary>
    public void MakeBlocksInteractable()
    {
        foreach (ObjectScript objectScript in AllObjectScripts)
        {
            if (objectScript.isActiveAndEnabled)
            {
                objectScript.MakeInteractable();
            }
        }
    }

    // Directly load PlayerLevelMap's orientation
    public void LoadRotation(int RotateAmount)
    {
        switch (RotateAmount)
        {
            case 0:
                GravityChangeStopIceSliding();
                gnomonicCameraScriptLevelMap.currentRotationAngle = 0;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 0);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.down;
                rightVector = Vector3.right;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();
                break;

            case 1:
                GravityChangeStopIceSliding();
                gnomonicCameraScriptLevelMap.currentRotationAngle = 90;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 90);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.right;
                rightVector = Vector3.up;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();
                break;

            case 2:
                GravityChangeStopIceSliding();
                gnomonicCameraScriptLevelMap.currentRotationAngle = 180;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 180);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.up;
                rightVector = Vector3.left;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();
                break;

            case 3:
                GravityChangeStopIceSliding();
                gnomonicCameraScriptLevelMap.currentRotationAngle = -90;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, -90);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.left;
                rightVector = Vector3.down;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();
                break;
        }
    }



    /// <summary>
    /// Stops recording once the achievement is held. It appends the action, trims the window, and
    /// awards BOUNCE_HOUSE when the last ten entries are all head-bump rotations spanning 16 s or
    /// less. For example, bumps at t = 0, 1, …, 9 span 9 s and qualify.
    /// </summary>
    void RegisterAction(ActionType action)
    {
        if (GotBounceHouseAchievement)
            return;

        float currentTime = Time.time;
        recentActions.Add(new ActionRecord(action, currentTime));
        // Removing after each add caps the list at ten, so once filled it holds exactly the latest
        // ten actions.
        if (recentActions.Count > headBump_RequiredSequenceLength)
        {
            recentActions.RemoveAt(0);
        }

        // The count test runs first, which guarantees IsAllHeadBumpsSequence a start index of zero
        // or more.
        if (recentActions.Count >= headBump_RequiredSequenceLength
            && !GotBounceHouseAchievement
            && IsAllHeadBumpsSequence(recentActions)
            && recentActions[recentActions.Count - 1].time - recentActions[recentActions.Count - headBump_RequiredSequenceLength].time <= headBump_TimeLimit)
        {
            SteamWorksObjectScript.Instance?.SetAchievement("BOUNCE_HOUSE");
            GotBounceHouseAchievement = true;
        }
    }

    /// <summary>
    /// Checks only the last headBump_RequiredSequenceLength entries; the caller must ensure the
    /// list has at least that many.
    /// </summary>
    bool IsAllHeadBumpsSequence(List<ActionRecord> actions)
    {
        for (int i = actions.Count - headBump_RequiredSequenceLength; i < actions.Count; i++)
        {
            if (actions[i].type != ActionType.RotateHeadBump)
            {
                return false;
            }
        }
        return true;
    }

    public void UpdateDebugToggle(bool isDebugenabled)
    {
        isDebugEnabled = isDebugenabled;
    }

    /// <summary>
    /// Picks the touched portal nearest in 3D distance. An empty list leaves closestPortal null.
    /// </summary>
    void GetClosestPortal()
    {

        float closestPortalDistance = Mathf.Infinity;
        RuinLevelPortal tempClosestPortal = null;
        foreach (RuinLevelPortal ruinLevelPortal in collidingPortals)
        {
            if (Vector3.Distance(transform.position, ruinLevelPortal.transform.position) < closestPortalDistance)
            {
                tempClosestPortal = ruinLevelPortal;
                closestPortalDistance = Vector3.Distance(transform.position, ruinLevelPortal.transform.position);
            }
        }
        closestPortal = tempClosestPortal;
    }

    /// <summary>
    /// Builds a new mesh on every call. Sizes used are 0.4 for slides and 0.97 at jump time;
    /// FixedUpdate passes the normal size on each non-sliding step.
    /// </summary>
    public void ResetMeshColliderSize(float boxSize = 0f)
    {
        // The collider's mesh is rebuilt at the given size; 0 means the normal size.
        if (boxSize == 0f) { boxSize = roundedBoxMesh.boxNormalSize; }
        meshCollider.sharedMesh = roundedBoxMesh.CreateRoundedBoxMesh(boxSize, 0f, 0f);
    }

    /// <summary>
    /// Called from FixedUpdate while moving against gravity in 2D view without a block. A ray from
    /// the body, pushed half the extrusion depth along forward, looks grabLength toward -gravity on
    /// the Default layer. A border found there becomes the new floor.
    /// </summary>
    void WallCheckVertical()
    {
        Vector3 checkStartPosition = transform.position + transform.forward *
                                        roundedBoxMesh.extrusionHeight / 2 * 0.05f;
        RaycastHit hit;
        Vector3 gravityDirection = -gravityVector;
        int MaskLoad = LayerMask.GetMask("Default");
        if (Physics.Raycast(checkStartPosition, gravityDirection, out hit, grabLength, MaskLoad))
        {
            GameObject hitObject = hit.collider.gameObject;
            // Each border sets its own gravity pair and camera angle. The angle test skips the
            // border that already matches, so contact does not turn gravity again on every step.
            if (hitObject.name.StartsWith("TopBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != 180)
            {
                GravityChangeStopIceSliding();
                EdgeRotateMusic();
                gnomonicCameraScriptLevelMap.currentRotationAngle = 180;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 180);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.up;
                rightVector = Vector3.left;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();

                SM.ToggleGravitySwitches();
                // Logged as a head-bump rotation, which builds toward the BOUNCE_HOUSE run;
                // horizontal turns log Rotate and break it.
                RegisterAction(ActionType.RotateHeadBump);
            }

            if (hitObject.name.StartsWith("BottomBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != 0)
            {
                GravityChangeStopIceSliding();
                EdgeRotateMusic();
                gnomonicCameraScriptLevelMap.currentRotationAngle = 0;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 0);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.down;
                rightVector = Vector3.right;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();

                SM.ToggleGravitySwitches();
                RegisterAction(ActionType.RotateHeadBump);
            }


            if (hitObject.name.StartsWith("LeftBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != -90)
            {
                GravityChangeStopIceSliding();
                EdgeRotateMusic();
                gnomonicCameraScriptLevelMap.currentRotationAngle = -90;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, -90);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.left;
                rightVector = Vector3.down;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();

                SM.ToggleGravitySwitches();
                RegisterAction(ActionType.RotateHeadBump);

            }

            if (hitObject.name.StartsWith("RightBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != 90)
            {
                GravityChangeStopIceSliding();
                EdgeRotateMusic();
                gnomonicCameraScriptLevelMap.currentRotationAngle = 90;
                gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 90);
                gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                gravityVector = Vector3.right;
                rightVector = Vector3.up;

                Physics.gravity = gravityVector * gravityMagnitude;
                PositionBorders();

                SM.ToggleGravitySwitches();
                RegisterAction(ActionType.RotateHeadBump);
            }

        }
    }

    /// <summary>
    /// Stamps the gravity-change time so input cannot start a slide until
    /// iceSlideGravityDelayThreshold has passed. A running slide is stopped, a pending
    /// pseudo-release is completed, and velocity and slide animations are cleared.
    /// </summary>
    public void GravityChangeStopIceSliding()
    {
        lastGravityChangeTime = Time.time;
        if (sliding)
        {
            sliding = false;
            if (pseudoReleased)
            {
                Release();
            }
            slideMotionVel = Vector3.zero;
            rb.velocity = Vector3.zero;
            anim.SetBool("Jump", false);
            anim.SetBool("Flip", false);
            anim.SetFloat("X_Input", 0f);
        }
    }

    /// <summary>
    /// Casts grabLength along the facing direction on the Default layer. It acts only on a border
    /// the player is touching, or on any border while on ice. A hit turns gravity toward that
    /// border and logs a Rotate action.
    /// </summary>
    void WallCheckHorizontal()
    {
        Vector3 checkStartPosition = transform.position;
        RaycastHit hit;
        // Uses the facing set by the caller, or by the input branch in Update, rather than the
        // actual velocity.
        Vector3 wallDirection = isLookingRight ? rightVector : -rightVector;
        int MaskLoad = LayerMask.GetMask("Default");

        if (Physics.Raycast(checkStartPosition, wallDirection, out hit, grabLength, MaskLoad))
        {
            GameObject hitObject = hit.collider.gameObject;
            bool hittingBorder = hitObject.name.StartsWith("TopBorder") || hitObject.name.StartsWith("BottomBorder") || hitObject.name.StartsWith("LeftBorder") || hitObject.name.StartsWith("RightBorder");

            if (collidingWalls.Contains(hitObject) || (IceSlide && hittingBorder))
            {
                if (hitObject.name.StartsWith("TopBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != 180)
                {
                    GravityChangeStopIceSliding();
                    EdgeRotateMusic();
                    gnomonicCameraScriptLevelMap.currentRotationAngle = 180;
                    gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 180);

                    gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                    gravityVector = Vector3.up;
                    rightVector = Vector3.left;

                    Physics.gravity = gravityVector * gravityMagnitude;
                    PositionBorders();

                    SM.ToggleGravitySwitches();
                    RegisterAction(ActionType.Rotate);
                }

                if (hitObject.name.StartsWith("BottomBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != 0)
                {
                    GravityChangeStopIceSliding();
                    EdgeRotateMusic();

                    gnomonicCameraScriptLevelMap.currentRotationAngle = 0;
                    gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 0);

                    gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                    gravityVector = Vector3.down;
                    rightVector = Vector3.right;

                    Physics.gravity = gravityVector * gravityMagnitude;
                    PositionBorders();

                    SM.ToggleGravitySwitches();
                    RegisterAction(ActionType.Rotate);
                }


                if (hitObject.name.StartsWith("LeftBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != -90)
                {
                    GravityChangeStopIceSliding();
                    EdgeRotateMusic();
                    gnomonicCameraScriptLevelMap.currentRotationAngle = -90;
                    gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, -90);

                    gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                    gravityVector = Vector3.left;
                    rightVector = Vector3.down;

                    Physics.gravity = gravityVector * gravityMagnitude;
                    PositionBorders();

                    SM.ToggleGravitySwitches();
                    RegisterAction(ActionType.Rotate);
                }

                if (hitObject.name.StartsWith("RightBorder") && gnomonicCameraScriptLevelMap.currentRotationAngle != 90)
                {
                    GravityChangeStopIceSliding();
                    EdgeRotateMusic();
                    gnomonicCameraScriptLevelMap.currentRotationAngle = 90;
                    gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 90);

                    gnomonicCameraScriptLevelMap.PrepareAngleRotation();
                    gravityVector = Vector3.right;
                    rightVector = Vector3.up;

                    Physics.gravity = gravityVector * gravityMagnitude;
                    PositionBorders();

                    SM.ToggleGravitySwitches();
                    RegisterAction(ActionType.Rotate);
                }
            }
        }
    }

    /// <summary>
    /// Zero horizontal input counts as facing left. While holding a block, the hand on the facing
    /// side is shown.
    /// </summary>
    public void UpdateGrabbingDirection()
    {
        if (MoveValue.x > 0f)
        {
            isLookingRight = true;
        }
        else
        {
            isLookingRight = false;
        }
        if (isGrabbing)
        {
            if (isLookingRight)
            {
                PiloRightHand.SetActive(true);
                PiloLeftHand.SetActive(false);
            }
            else
            {
                PiloRightHand.SetActive(false);
                PiloLeftHand.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Casts grabLength toward the facing side on the Objects layer, plus OffPlaneObjects in 3D
    /// view. On a hit with an interactible ObjectScript, the block is attached: parented,
    /// kinematic, colliders copied onto the player, and moved next to the body. It returns true
    /// only on success.
    /// </summary>
    bool TryGrabbing()
    {
        // The grab side is stored on every attempt, even one that fails.
        grabDirectionIsRight = isLookingRight;

        RaycastHit hit;
        Vector3 zOffset = new Vector3(0f, 0f, -0.01f);
        Vector3 origin = transform.position - zOffset;
        Vector3 direction = isLookingRight ? rightVector : -rightVector;
        int ObjectScriptMask = viewMode3D
            ? LayerMask.GetMask("Objects", "OffPlaneObjects")
            : LayerMask.GetMask("Objects");

        if (Physics.Raycast(origin, direction, out hit, grabLength, ObjectScriptMask))
        {
            // A block sliding away in the grab direction is not grabbed.
            if (hit.transform.GetComponent<ObjectScript>().isInteractible
                && !GrabDirectionSameAsObjSlideDirection(hit.collider.GetComponent<ObjectScript>()))
            {
                PlayGrabSFX();
                isGrabbing = true;
                pseudoReleased = false;
                if (grabDirectionIsRight)
                {
                    PiloRightHand.SetActive(true);
                    PiloLeftHand.SetActive(false);
                }
                else
                {
                    PiloRightHand.SetActive(false);
                    PiloLeftHand.SetActive(true);
                }
                // The body moves to the Objects layer while holding; Release restores Player.
                gameObject.layer = LayerMask.NameToLayer("Objects");
                Debug.DrawRay(origin, direction * hit.distance, Color.yellow);

                grabbedBlockTransform = hit.collider.transform;
                // Parenting makes the block follow the player's movement until Release.
                grabbedBlockTransform.SetParent(transform);

                // Kinematic so the physics solver stops moving the block while it is held.
                hit.collider.GetComponent<Rigidbody>().isKinematic = true;
                hit.transform.GetComponent<ObjectScript>().ChangeToHeldSprite();

                float rayCastedColCenter;
                if (Vector3.Dot(rightVector, grabbedBlockTransform.right) < 0.01f && Vector3.Dot(rightVector, grabbedBlockTransform.right) > -0.01f)
                    rayCastedColCenter = .025f;
                else
                    rayCastedColCenter = .025f;

                // The offset is (0.025 + 0.025) times ±1 along rightVector, then divided by 0.05
                // below. For example, grabbing right with rightVector (1,0,0) gives
                // (0.05,0,0)/0.05 = (1,0,0), which is added to the copied mesh vertices.
                Vector3 offsetOtherCollidersCloserToDir = (rayCastedColCenter + .025f) *
                    (grabDirectionIsRight ? 1 : -1) *
                    rightVector;

                CopyAndDisableColliders(hit.collider.gameObject, offsetOtherCollidersCloserToDir / 0.05f, GetCenter(((MeshCollider)hit.collider).sharedMesh.vertices));

                // The player-to-block-centre difference projected onto gravity; adding it puts the
                // block at the player's level along the gravity axis.
                Vector3 inLineRotationVector = Vector3.Dot(transform.position -
                        hit.collider.transform.TransformPoint(GetCenter(((MeshCollider)hit.collider).sharedMesh.vertices)), gravityVector) * gravityVector;
                // Pulls the block toward the player by hit.distance - 0.025 along the grab axis.
                // For example, grabbing right with a hit at 0.04 moves the block 0.015 along
                // -rightVector.
                Vector3 POSTcopyOffset = (hit.distance - .025f) *
                    (grabDirectionIsRight ? -1 : 1) *
                    rightVector + inLineRotationVector;

                hit.collider.transform.position += POSTcopyOffset;

                // In the air, the player is moved along gravity to the block's level instead, so
                // the pair stays aligned.
                if (!isGrounded)
                {
                    float gravityOffset = Vector3.Dot(hit.collider.transform.position - transform.position, gravityVector);
                    transform.position += gravityOffset * gravityVector;
                }
                return true;
            }
        }
        else
        {
            Debug.DrawRay(origin, direction * 1f, Color.green);
        }
        return false;
    }

    /// <summary>
    /// Mean of the mesh vertices in the mesh's local space. An empty array divides by zero and
    /// gives NaN components.
    /// </summary>
    Vector3 GetCenter(Vector3[] vertices)
    {
        Vector3 sum = vertices.Aggregate(Vector3.zero, (acc, v) => acc + v);
        return sum / vertices.Length;
    }

    /// <summary>
    /// Hides both hands and restores the Player layer. If a block is referenced, its trigger flags
    /// are restored, the copied colliders are destroyed, and its sprite, dynamics, closest grid and
    /// plane parent are reset. The release sound plays even when nothing was held.
    /// </summary>
    public void Release()
    {
        PiloRightHand.SetActive(false);
        PiloLeftHand.SetActive(false);

        gameObject.layer = LayerMask.NameToLayer("Player");
        if (grabbedBlockTransform)
        {
            ReturnColliders(grabbedBlockTransform.gameObject);
            grabbedBlockTransform.GetComponent<ObjectScript>().ChangeToOriginalSprite();
            grabbedBlockTransform.GetComponent<Rigidbody>().isKinematic = false;
            grabbedBlockTransform.GetComponent<ObjectScript>().RefreshClosestGrid();
            grabbedBlockTransform.GetComponent<ObjectScript>().SetPlaneParent();
        }
        PlayReleaseSFX();
        isGrabbing = false;
        pseudoReleased = false;
    }

    /// <summary>
    /// Visual only: the hands hide and held children on the Objects layer show their normal sprite.
    /// isGrabbing stays true and the block stays parented. The flag makes the next slide stop call
    /// Release.
    /// </summary>
    public void PseudoRelease()
    {
        PiloRightHand.SetActive(false);
        PiloLeftHand.SetActive(false);
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.layer == LayerMask.NameToLayer("Objects"))
            {
                transform.GetChild(i).GetComponent<ObjectScript>().ChangeToOriginalSprite();
            }
        }
        pseudoReleased = true;
    }

    /// <summary>
    /// Each MeshCollider on the block gets a convex copy on the player with shifted vertices. The
    /// block's own colliders become triggers meanwhile, so the player-side copies do the colliding.
    /// </summary>
    void CopyAndDisableColliders(GameObject target, Vector3 colliderVectorToOffset, Vector3 rayCastedColCenter)
    {
        foreach (MeshCollider collider in target.GetComponents<MeshCollider>())
        {
            CopiedColliders.Add(gameObject.AddComponent<MeshCollider>());
            CopiedColliders[CopiedColliders.Count - 1].convex = true;
            CopiedColliders[CopiedColliders.Count - 1].sharedMesh = collider.sharedMesh;

            OffsetCollider(CopiedColliders[CopiedColliders.Count - 1], colliderVectorToOffset);

            collider.isTrigger = true;
        }
    }
    /// <summary>
    /// The mesh is cloned with Instantiate before its vertices move, so the block's shared mesh is
    /// not modified. Bounds and normals are recalculated for the shifted copy.
    /// </summary>
    void OffsetCollider(MeshCollider copiedCollider, Vector3 colliderVectorToOffset)
    {
        transform.InverseTransformVector(colliderVectorToOffset);

        Mesh mesh = Instantiate(copiedCollider.sharedMesh);
        Vector3[] vertices = mesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] += colliderVectorToOffset;
        }
        mesh.vertices = vertices;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        copiedCollider.sharedMesh = mesh;
    }

    /// <summary>
    /// Clears isTrigger on every Collider of the block, not only MeshColliders. Destroy on the
    /// copies takes effect at the end of the frame.
    /// </summary>
    void ReturnColliders(GameObject target)
    {
        foreach (Collider collider in target.GetComponents<Collider>())
        {
            collider.isTrigger = false;
        }

        foreach (MeshCollider collider in CopiedColliders)
        {
            Destroy(collider);
        }
        CopiedColliders.Clear();
    }

    /// <summary>
    /// Releases any held block, spends a jump, ends the coyote window, and replaces the velocity
    /// along gravity with an impulse of jumpForce against it. One of two jump animations is chosen
    /// at random.
    /// </summary>
    void Jump()
    {
        PlayJumpSFX();

        ResetMeshColliderSize(boxSize: .97f);
        if (isGrabbing)
        {
            Release();
        }
        jumpsleft -= 1;
        CoyoteTimeCounter = 0f;
        // Removes the velocity component along gravity first so a fall does not eat into the jump.
        // For example, (0.05,-0.3,0) with gravity down becomes (0.05,0,0).
        GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity -
                                                                            Vector3.Dot(GetComponent<Rigidbody>().velocity,
                                                                                        gravityVector) * gravityVector;
        GetComponent<Rigidbody>().AddForce(-gravityVector * jumpForce, ForceMode.Impulse);

        // Random.Range with int bounds excludes the upper bound, so this is 0 or 1 with even odds.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            anim.SetBool("Jump", true);//force plays the same animation everytime if we use triggers
            anim.SetBool("Flip", false);
        }
        else
        {
            anim.SetBool("Flip", true);//force plays the same animation everytime if we use triggers
            anim.SetBool("Jump", false);
        }
    }

    /// <summary>
    /// Finds the plane nearest in x and y; on ties the first in the array wins. On a change it logs
    /// a Plane action, optionally plays the transition sound, changes biome when leaving a previous
    /// plane, and re-places the borders.
    /// </summary>
    public void RefreshClosestGrid(bool playMusic = true)
    {
        GameObject RefreshedClosestGrid = null;
        float distanceFromClosestGrid = float.MaxValue;

        foreach (GameObject grid in grids)
        {
            float distance = Vector2.Distance(transform.position, grid.transform.position);

            if (distance < distanceFromClosestGrid)
            {
                distanceFromClosestGrid = distance;
                RefreshedClosestGrid = grid;
            }
        }

        if (closestGrid != RefreshedClosestGrid)
        {
            RegisterAction(ActionType.Plane);
            if (playMusic)
                PlaneTransitionMusic();

            if (closestGrid != null)
            {
                // You are RETURNING to a PLANE
                levelManager.TryChangeBiome(closestGrid.name, RefreshedClosestGrid.name, true);
            }

            // closestGrid must be updated before PositionBorders, whose own RefreshClosestGrid
            // call would otherwise see the change again and recurse.
            closestGrid = RefreshedClosestGrid;
            gnomonicCameraScriptLevelMap.PrepareAngleRotation();
            PositionBorders();
        }
    }

    /// <summary>
    /// Rounds gravity to whole components. A vertical gravity sets gravityUpDown, a horizontal one
    /// clears it, and anything else keeps the previous value. It then measures the row of planes.
    /// </summary>
    void UpdateGridPositionAndGravityVerticality()
    {
        gridPosition = closestGrid.transform.position;

        int x = Mathf.RoundToInt(gravityVector.x);
        int y = Mathf.RoundToInt(gravityVector.y);

        if (x == -1 || x == 1)
        {
            gravityUpDown = false;
        }
        else if (y == -1 || y == 1)
        {
            gravityUpDown = true;
        }

        FindPlaneLength(gridPosition);
    }

    /// <summary>
    /// Counts planes at whole-unit steps on each side until a gap. With vertical gravity the walk
    /// axis is x, otherwise y. For example, planes at x = 0, 1, 2 with the closest at 0 give
    /// positive 2 and negative 0.
    /// </summary>
    void FindPlaneLength(Vector3 currentGrid)
    {
        positiveDirection = 0;
        negativeDirection = 0;

        Vector3 gridToCheckPositive = currentGrid;
        Vector3 gridToCheckNegative = currentGrid;

        if (gravityUpDown)
        {
            // Check positive side
            gridToCheckPositive.x += 1;
            while (CheckForGridAtPosition(gridToCheckPositive))
            {
                gridToCheckPositive.x += 1;
                positiveDirection += 1;
            }

            // Check negative side
            gridToCheckNegative.x -= 1;
            while (CheckForGridAtPosition(gridToCheckNegative))
            {
                gridToCheckNegative.x -= 1;
                negativeDirection += 1;
            }
        }
        else
        {
            // Check positive side
            gridToCheckPositive.y += 1;
            while (CheckForGridAtPosition(gridToCheckPositive))
            {
                gridToCheckPositive.y += 1;
                positiveDirection += 1;
            }

            // Check negative side
            gridToCheckNegative.y -= 1;
            while (CheckForGridAtPosition(gridToCheckNegative))
            {
                gridToCheckNegative.y -= 1;
                negativeDirection += 1;
            }
        }
    }

    /// <summary>
    /// Linear scan comparing positions with Unity's tolerant Vector3 equality; it includes planes
    /// deactivated by ActivateHub.
    /// </summary>
    bool CheckForGridAtPosition(Vector3 position)
    {
        foreach (GameObject grid in grids)
        {
            if (grid.transform.position == position)
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// Refreshes the closest plane and the row length. It sets plane layers for the view mode,
    /// creates the four borders once under the parent, places them 0.575 beyond the row, and
    /// rebuilds the glows.
    /// </summary>
    public void PositionBorders()
    {

        RefreshClosestGrid();

        UpdateGridPositionAndGravityVerticality();
        if (!viewMode3D)
        {


            // In 2D view the row counts are zeroed, so borders and glows enclose only the current
            // plane and the other planes get their layers changed.
            positiveDirection = 0;
            negativeDirection = 0;

            for (int i = 0; i < grids.Length; i++)
            {
                if (grids[i] != closestGrid)
                {

                    grids[i].GetComponent<HubPlane>().SetLayerRecursively(grids[i]);
                }
                else
                {

                    grids[i].GetComponent<HubPlane>().RevertLayersImmediate();


                }
            }

        }
        else
        {
            // In 3D view, each plane's layers are reverted on the delayed path.
            for (int i = 0; i < grids.Length; i++)
            {
                grids[i].GetComponent<HubPlane>().RevertLayersDelayed();

            }
        }


        if (topBorderInstance == null)
        {
            topBorderInstance = Instantiate(TopBorderPrefab, transform.parent);
            topBorderInstance.SetActive(true);
        }

        if (bottomBorderInstance == null)
        {
            bottomBorderInstance = Instantiate(BottomBorderPrefab, transform.parent);
            bottomBorderInstance.SetActive(true);
        }

        if (leftBorderInstance == null)
        {
            leftBorderInstance = Instantiate(LeftBorderPrefab, transform.parent);
            leftBorderInstance.SetActive(true);
        }

        if (rightBorderInstance == null)
        {
            rightBorderInstance = Instantiate(RightBorderPrefab, transform.parent);
            rightBorderInstance.SetActive(true);
        }

        // Borders on the walk axis move out by the row counts. For example, with gravity down, a
        // plane at (2,0) and positive 1: left 1.425, right 3.575, top 0.575, bottom -0.575.
        if (gravityUpDown)
        {
            topBorderInstance.transform.position = new Vector3(0, gridPosition.y + 0.575f, 0);
            bottomBorderInstance.transform.position = new Vector3(0, gridPosition.y - 0.575f, 0);
            leftBorderInstance.transform.position = new Vector3(gridPosition.x - 0.575f - negativeDirection, 0, 0);
            rightBorderInstance.transform.position = new Vector3(gridPosition.x + 0.575f + positiveDirection, 0, 0);
        }
        else
        {
            topBorderInstance.transform.position = new Vector3(0, gridPosition.y + 0.575f + positiveDirection, 0);
            bottomBorderInstance.transform.position = new Vector3(0, gridPosition.y - 0.575f - negativeDirection, 0);
            leftBorderInstance.transform.position = new Vector3(gridPosition.x - 0.575f, 0, 0);
            rightBorderInstance.transform.position = new Vector3(gridPosition.x + 0.575f, 0, 0);
        }

        RefreshBoundaryGlows();
    }

    /// <summary>
    /// The physics step: ceiling-hit detection, jump consumption, grab attempts, a vertical wall
    /// check, ice detection with slide start, slide movement and the horizontal wall check, in that
    /// order.
    /// </summary>
    void FixedUpdate()
    {
        // ---------------------------------------
        // CHECK IF GROUNDED
        // ---------------------------------------

        bool ceilinged = Physics.BoxCast(transform.position,
            new Vector3(0.022f, 0.022f, 0.022f),
            -gravityVector, Quaternion.identity,
            groundCheckLength, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        // Only a new ceiling contact counts as a hit, so staying pressed against a ceiling does
        // not register again.
        if (!isCeilinged && ceilinged)
        {
            RegisterHeadHit();
        }
        isCeilinged = ceilinged;



        // ---------------------------------------
        // JUMP
        // ---------------------------------------
        if (CoyoteTimeCounter > 0f
            && JumpBufferCounter > 0f && jumpsleft > 0)
        {
            // Zeroing the buffer makes one press produce one jump.
            JumpBufferCounter = 0f;
            jumpTime = Time.time;
            Jump();
        }
        else if (Time.time - jumpTime > 0.15f && isGrounded)
        {
            if (anim.GetBool("Jump") || anim.GetBool("Flip"))
            {
                anim.SetBool("Jump", false);
                anim.SetBool("Flip", false);
            }
        }

        // ---------------------------------------
        // GRABBING
        // --------------------------------------- 

        if (tryGrabbingInFixedUpdate && !isGrabbing)
        {
            TryGrabbing();
        }


        // A negative dot means velocity points against gravity, that is, moving up toward the
        // ceiling border.
        if (Vector3.Dot(rb.velocity, gravityVector.normalized) < -0.01f)
        {
            if (
                !viewMode3D
                && !isGrabbing
                )
            {
                WallCheckVertical();
            }
        }

        // ---------------------------------------
        // MOVEMENT - ICE SLIDING
        // ---------------------------------------

        // Check if touching ice
        bool PerpendicularTouchFloor = Physics.BoxCast(transform.position,
                                    new Vector3(0.022f, 0.022f, 0.022f),
                                     transform.forward,
                                     Quaternion.identity,
                                     .05f,
                                     LayerMask.GetMask("Ice", "OtherPlanesBG"));

        if (IceSlide != PerpendicularTouchFloor)
        {
            // Entering ice takes effect at once. Leaving it waits until 0.1 s after
            // lastMoveToNewPlaneTime.
            if (PerpendicularTouchFloor || Time.time - lastMoveToNewPlaneTime > 0.1f)
            {
                IceSlide = PerpendicularTouchFloor;

                if (IceSlide == false)
                {
                    rb.useGravity = true;
                    sliding = false;
                    if (pseudoReleased)
                    {
                        Release();
                    }

                    rb.mass = 1;
                }
                else
                {
                    // On ice the mass is set to 0, and it returns to 1 when leaving.
                    rb.mass = 0f;

                    if (sliding == false)
                    {
                        #region SLIDE

                        //Check velocity dot
                        float directionx = Vector3.Dot(rb.velocity, rightVector);
                        float directiony = Vector3.Dot(rb.velocity, -gravityVector);

                        // Looks for ice one step against gravity. With none there, or with
                        // sideways speed larger than upward speed, a sideways slide is chosen;
                        // otherwise an upward one. For example, velocity (0.05,0.2,0) with gravity
                        // down and ice above gives an upward slide.
                        if (Physics.Raycast(transform.position - gravityVector * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice", "OtherPlanesBG")) == false
                         || Mathf.Abs(directionx) > Mathf.Abs(directiony))
                        {
                            if (directionx > 0.01f)
                            {
                                // A sideways slide starts only if ice lies one 0.05 step ahead in
                                // the motion direction; otherwise IceSlide is cancelled and the
                                // mass returns to 1.
                                if (Physics.Raycast(transform.position + (rightVector) * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice", "OtherPlanesBG")))
                                {
                                    isLookingRight = true;
                                    slideMotionDir = SlideMotionDir.Right;
                                    sliding = true;
                                    slideStartPosition = transform.position;
                                    slideLockedDir = TranslateLockedVector(gravityVector);

                                    ResetMeshColliderSize(boxSize: .4f);

                                    anim.SetFloat("X_Input", +1f);
                                    spriteRenderer.flipX = true;
                                }
                                else
                                {
                                    IceSlide = false;
                                    rb.mass = 1;
                                }
                            }
                            else if (directionx < -0.01f)
                            {
                                if (Physics.Raycast(transform.position - (rightVector) * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice", "OtherPlanesBG")))
                                {
                                    isLookingRight = false;
                                    slideMotionDir = SlideMotionDir.Left;
                                    sliding = true;
                                    slideStartPosition = transform.position;
                                    slideLockedDir = TranslateLockedVector(gravityVector);

                                    ResetMeshColliderSize(boxSize: .4f);

                                    anim.SetFloat("X_Input", -1f);
                                    spriteRenderer.flipX = false;
                                }
                                else
                                {
                                    IceSlide = false;
                                    rb.mass = 1;
                                }
                            }
                            else
                            {
                                IceSlide = false;
                                rb.mass = 1;
                            }
                        }
                        else
                        {
                            // Upward speed of 0.01 or less starts nothing here; IceSlide stays
                            // true and input in Update may start a slide later.
                            if (directiony > 0.01f)
                            {
                                slideMotionDir = SlideMotionDir.Up;
                                sliding = true;
                                slideStartPosition = transform.position;
                                slideLockedDir = TranslateLockedVector(rightVector);

                                ResetMeshColliderSize(boxSize: .4f);

                                anim.SetBool("Jump", true);
                                anim.SetBool("Flip", false);
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        // During a slide gravity is off and the velocity is fixed at 2 × moveSpeed in the slide
        // direction. For example, moveSpeed 0.05 gives 0.1 units per second. Each step either
        // grabs a block ahead or checks for a stop, and the locked axis is snapped.
        if (sliding)
        {
            rb.useGravity = false;
            if (slideMotionDir == SlideMotionDir.Left)
            {
                slideMotionVel = -moveSpeed * 2f * rightVector;
            }
            else if (slideMotionDir == SlideMotionDir.Right)
            {
                slideMotionVel = moveSpeed * 2f * rightVector;
            }
            else if (slideMotionDir == SlideMotionDir.Up)
            {
                slideMotionVel = -moveSpeed * 2f * gravityVector;
            }

            if (slideMotionVel != Vector3.zero)
            {
                rb.velocity = slideMotionVel;
                if (isGrabButtonHeld && !isGrabbing)
                {

                    // A slide into a block while holding grab attaches the block; if no grab
                    // happens, the stop check runs instead.
                    if (!TryGrabbing())
                    {
                        StopSlidingIfStopped();
                    }
                }
                else
                {
                    StopSlidingIfStopped();
                }
            }

            transform.position = SlideLock(transform.position, slideLockedDir);
        }
        else
        {
            // Outside a slide, gravity and the normal collider size are restored on each step.
            rb.useGravity = true;
            ResetMeshColliderSize(roundedBoxMesh.boxNormalSize);
        }

        // Wall Check when sliding right/ left
        {

            // Sideways speed above 0.01 in either direction runs the horizontal wall check, which
            // casts along the facing direction.
            if (Vector3.Dot(rb.velocity, rightVector) > 0.01f || Vector3.Dot(rb.velocity, rightVector) < -0.01f)
            {
                if (
                !viewMode3D
                && !isGrabbing
                )
                {
                    WallCheckHorizontal();
                }
            }
        }

        // Smoothen out Pilo Movement
        {
            // Flattens z after the physics step as well as in Update, keeping the body on the map
            // plane.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
        }
    }

    /// <summary>
    /// Keeps the last five hit times and awards OW when they span 0.3 s or less. For example, hits
    /// at 0, 0.05, 0.1, 0.2 and 0.28 span 0.28 and qualify.
    /// </summary>
    void RegisterHeadHit()
    {
        if (GotOwAchievement) { return; }
        float currentTime = Time.time;
        recentHits.Add(currentTime);

        // Trim to only keep track of the required number of hits
        if (recentHits.Count > requiredHits)
        {
            recentHits.RemoveAt(0);
        }

        if (recentHits.Count == requiredHits && recentHits[recentHits.Count - 1] - recentHits[0] <= hitTimeLimit)
        {
            SteamWorksObjectScript.Instance?.SetAchievement("OW");
            GotOwAchievement = true;
        }
    }

    /// <summary>
    /// Casts 0.035 along the slide direction, from the body alone or from each leading edge of a
    /// held block. Any hit stops the slide; ObjectScript hits are offered the player's velocity. It
    /// returns whether the slide stopped.
    /// </summary>
    bool StopSlidingIfStopped() //In Fixed Update()
    {
        List<Vector3> allPossibleIceCastStartPositions;
        if (!isGrabbing)
        {

            allPossibleIceCastStartPositions = new List<Vector3>
        {
            transform.position + transform.forward *
                     roundedBoxMesh.extrusionHeight / 2 * 0.05f
        };
        }
        else
        {

            // Calculate based on still collider.
            allPossibleIceCastStartPositions = GetAllIceCastStartPositions();
        }

        bool shouldStop = false;
        bool shouldTransferMomentum = false;
        // Without a block, ObjectBoundary colliders are ignored; with one, the default raycast
        // layers are used.
        int layerIceRaycast = isGrabbing ? Physics.DefaultRaycastLayers
                                        : ~LayerMask.GetMask("ObjectBoundary");

        foreach (Vector3 allPossibleIceCastStartPosition in allPossibleIceCastStartPositions)
        {

            RaycastHit hit;
            if (Physics.Raycast(allPossibleIceCastStartPosition, slideMotionVel.normalized, out hit, 0.035f, layerIceRaycast, QueryTriggerInteraction.Ignore))
            {
                ObjectScript objectScript = hit.collider.GetComponent<ObjectScript>();
                if (objectScript != null)
                {

                    // The |= means the player snaps if any hit block accepts the momentum.
                    shouldTransferMomentum |= objectScript.TryTransferIceMomentum(rb.velocity);
                }

                shouldStop = true;
            }

        }

        if (shouldStop)
        {
            //Stop
            iceSlideEndTime = Time.time;
            anim.SetBool("Jump", false);
            anim.SetBool("Flip", false);
            anim.SetFloat("X_Input", 0f);
            sliding = false;
            slideMotionVel = Vector3.zero;

            if (pseudoReleased)
            {

                Release();
            }

            // After momentum goes to a block, the player snaps to cell centres on all three axes
            // and stops.
            if (shouldTransferMomentum)
            {
                // Orthogonal positions because they may be slightly off.  
                transform.position = new Vector3(SnapToGrid(transform.position.x),
                                                 SnapToGrid(transform.position.y),
                                                 SnapToGrid(transform.position.z));
                rb.velocity = Vector3.zero;

            }

            return true;
        }
        return false;
    }


    /// <summary>
    /// Rounds the held block's child positions to whole cells and adds the negated rounded block
    /// position. It keeps the cells with no neighbour one step ahead in the block's local slide
    /// direction, then converts them to world points pushed half the extrusion along forward.
    /// </summary>
    List<Vector3> GetAllIceCastStartPositions()
    {

        // Local positions with a listing of edge positions
        List<Vector2Int> EdgeLocalPositions = new List<Vector2Int>();
        Vector2Int RoundedGrabbedlocalPosition = new Vector2Int(Mathf.RoundToInt(grabbedBlockTransform.localPosition.x),
                                                                Mathf.RoundToInt(grabbedBlockTransform.localPosition.y));
        List<Vector2Int> CopiedGrabbedObjChildrenLocalPos = (from v in grabbedBlockTransform.GetComponent<ObjectScript>().AllObjectChildrenLocalPos
                                                             select new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y))).ToList();
        CopiedGrabbedObjChildrenLocalPos.Add(-RoundedGrabbedlocalPosition);

        // The slide direction is taken into the block's local axes. Only a component above 0.9 in
        // size selects an axis; a diagonal leaves the list empty, so no stop is detected.
        Vector3 iceVector = grabbedBlockTransform.InverseTransformDirection(slideMotionVel);
        Vector3 normalizedIceVector = iceVector.normalized;

        if (normalizedIceVector.x > 0.9f)
        {
            foreach (Vector2Int localPos in CopiedGrabbedObjChildrenLocalPos)
            {
                // A cell is a leading edge when no cell exists one step ahead. For example, cells
                // (0,0) and (1,0) sliding +x keep only (1,0).
                if (!CopiedGrabbedObjChildrenLocalPos.Contains(new Vector2Int(localPos.x + 1, localPos.y)))
                {
                    EdgeLocalPositions.Add(localPos);
                }
            }
        }
        else if (normalizedIceVector.x < -0.9f)
        {
            foreach (Vector2Int localPos in CopiedGrabbedObjChildrenLocalPos)
            {
                if (!CopiedGrabbedObjChildrenLocalPos.Contains(new Vector2Int(localPos.x - 1, localPos.y)))
                {
                    EdgeLocalPositions.Add(localPos);
                }
            }
        }
        else if (normalizedIceVector.y > 0.9f)
        {
            foreach (Vector2Int localPos in CopiedGrabbedObjChildrenLocalPos)
            {
                if (!CopiedGrabbedObjChildrenLocalPos.Contains(new Vector2Int(localPos.x, localPos.y + 1)))
                {
                    EdgeLocalPositions.Add(localPos);
                }
            }
        }
        else if (normalizedIceVector.y < -0.9f)
        {
            foreach (Vector2Int localPos in CopiedGrabbedObjChildrenLocalPos)
            {
                if (!CopiedGrabbedObjChildrenLocalPos.Contains(new Vector2Int(localPos.x, localPos.y - 1)))
                {
                    EdgeLocalPositions.Add(localPos);
                }
            }
        }

        // Convert local positions to world positions
        return (from localPos in EdgeLocalPositions
                select grabbedBlockTransform.TransformPoint(new Vector3(localPos.x, localPos.y, 0))
                        + transform.forward * roundedBoxMesh.extrusionHeight / 2 * 0.05f).ToList();

    }

    /// <summary>
    /// Touching a border ends any slide, stamps the slide end time, completes a pseudo-release and
    /// records the wall once. Touching a block on Objects or OffPlaneObjects calls its
    /// OffPlaneTouch.
    /// </summary>
    void OnCollisionEnter(Collision coll)
    {
        GameObject g = coll.gameObject;
        if (g.name.StartsWith("TopBorder") ||
            g.name.StartsWith("BottomBorder") ||
            g.name.StartsWith("LeftBorder") ||
            g.name.StartsWith("RightBorder"))
        {
            iceSlideEndTime = Time.time;

            if (sliding)
            {
                anim.SetBool("Jump", false);
                anim.SetBool("Flip", false);
                anim.SetFloat("X_Input", 0f);
            }
            sliding = false;
            if (pseudoReleased)
            {
                Release();
            }
            slideMotionVel = Vector3.zero;
            if (!collidingWalls.Contains(g))
            {
                collidingWalls.Add(g);
            }
        }
        else if (g.layer == LayerMask.NameToLayer("Objects")
            || g.layer == LayerMask.NameToLayer("OffPlaneObjects"))
        {
            // Assumes every object on those layers carries an ObjectScript.
            coll.gameObject.GetComponent<ObjectScript>().OffPlaneTouch();
        }
    }

    /// <summary>
    /// Leaving a border removes it from collidingWalls; leaving a block calls its OffPlaneUntouch.
    /// </summary>
    void OnCollisionExit(Collision coll)
    {
        GameObject g = coll.gameObject;

        if (g.name.StartsWith("TopBorder") ||
         g.name.StartsWith("BottomBorder") ||
         g.name.StartsWith("LeftBorder") ||
         g.name.StartsWith("RightBorder"))
        {
            if (collidingWalls.Contains(g))
            {
                collidingWalls.Remove(g);
            }
        }
        else if (g.layer == LayerMask.NameToLayer("Objects")
            || g.layer == LayerMask.NameToLayer("OffPlaneObjects"))
        {
            coll.gameObject.GetComponent<ObjectScript>().OffPlaneUntouch();
        }
    }


    /// <summary>
    /// Adds a touched portal once; colliders without RuinLevelPortal are ignored.
    /// </summary>
    void OnTriggerEnter(Collider coll)
    {
        collidingPortal = coll.gameObject.GetComponent<RuinLevelPortal>();
        if (collidingPortal != null && !collidingPortals.Contains(collidingPortal))
        {
            collidingPortals.Add(collidingPortal);
        }
    }

    void OnTriggerExit(Collider coll)
    {
        collidingPortal = coll.gameObject.GetComponent<RuinLevelPortal>();
        if (collidingPortal != null)
        {
            collidingPortals.Remove(collidingPortal);
        }
    }

    /// <summary>
    /// Awards PORTALS when a start portal is entered less than portalTimeFrame seconds after the
    /// recorded end portal. The two must be neither the same portal nor linked through Connected,
    /// so two separate portal pairs were chained.
    /// </summary>
    public void SetStartPortal(PortalObjectScript portalObjectScript, float startPTime)
    {
        if (GotPortalsAchievement == false && endPortal != null
            && endPortal != portalObjectScript
            && endPortal.Connected != portalObjectScript
            && endPortal != portalObjectScript.Connected
            && endPortal.Connected != portalObjectScript.Connected
            && startPTime - endPortalTime < portalTimeFrame)
        {
            SteamWorksObjectScript.Instance?.SetAchievement("PORTALS");
            GotPortalsAchievement = true;
        }
    }

    /// <summary>
    /// Records the exit portal and time only until the achievement is held.
    /// </summary>
    public void SetEndPortal(PortalObjectScript portalObjectScript, float portalTime)
    {
        if (!GotPortalsAchievement)
        {
            endPortal = portalObjectScript;
            endPortalTime = portalTime;
        }
    }

    /// <summary>
    /// Nudges the player 0.001 along rightVector toward the origin side. When not sliding, it also
    /// moves local x and y 0.1 toward zero, for example (0.3,-0.2) to (0.2,-0.1), and clears
    /// velocity.
    /// </summary>
    public void Reposition()
    {
        if (Vector3.Dot(transform.position, rightVector) < 0)
        {
            transform.position += rightVector * 0.001f;
        }
        else
        {
            transform.position -= rightVector * 0.001f;
        }
        if (!sliding)
        {
            transform.localPosition = new Vector3(transform.localPosition.x + (transform.localPosition.x < 0 ? 0.1f : -0.1f),
                                                 transform.localPosition.y + (transform.localPosition.y < 0 ? 0.1f : -0.1f),
                                                 0);

        }

        rb.velocity = Vector3.zero;
    }

    /// <summary>
    /// Sets the collect animation, turns input and off-plane collision off through OnDisable, and
    /// plays the clip for the type. Types below 3 also open the canvas notification.
    /// </summary>
    public void Collect(int collectType)
    {
        anim.SetBool("Cutscene", true);
        anim.SetBool("Collecting", true);
        anim.SetInteger("CollectID", collectType);
        OnDisable();
        PlayCollectSFX(collectType);
        if (collectType < 3)
            FindObjectOfType<LevelMapCanvas>().OpenTabNotif();
    }

    /// <summary>
    /// sfxSource carries jump and walk sounds, sfxSource2 rotation and plane sounds, and sfxSource3
    /// grab, release and collect sounds. A new clip on a source cuts off the one playing.
    /// </summary>
    public void PlayJumpSFX()
    {
        sfxSource.pitch = UnityEngine.Random.Range(0.7f, 1.3f);
        sfxSource.clip = JumpSFX;
        sfxSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource.Play();
    }

    public void PlayWalkSFX(float multiplier)
    {
        sfxSource.pitch = UnityEngine.Random.Range(0.8f, 1.5f);
        sfxSource.clip = WalkSFX;
        // Volume is the global SFX volume times a random 0.5 to 1.2 times the multiplier. For
        // example, 1.0 × 1.0 × 2.5 gives a landing step at 2.5.
        sfxSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume() * UnityEngine.Random.Range(0.5f, 1.2f) * multiplier;
        sfxSource.Play();
    }

    public void PlayGrabSFX()
    {
        sfxSource3.pitch = 1f;
        sfxSource3.clip = GrabSFX;
        sfxSource3.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource3.Play();
    }

    public void PlayReleaseSFX()
    {
        sfxSource3.pitch = 1f;
        sfxSource3.clip = ReleaseSFX;
        sfxSource3.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource3.Play();
    }

    /// <summary>
    /// Type 0 uses clip 0, type 3 uses clip 2, and every other type uses clip 1, so CollectSFXs
    /// needs at least three entries.
    /// </summary>
    public void PlayCollectSFX(int collectType)
    {
        sfxSource3.pitch = 1f;
        if (collectType == 0)
        {
            sfxSource3.clip = CollectSFXs[0];
        }
        else if (collectType == 3)
        {
            sfxSource3.clip = CollectSFXs[2];
        }
        else
        {
            sfxSource3.clip = CollectSFXs[1];
        }
        sfxSource3.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource3.Play();
    }

    public void EdgeRotateMusic()
    {
        sfxSource2.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource2.pitch = 1f;
        sfxSource2.clip = EdgeRotateClip;
        sfxSource2.Play();
    }

    public void PlaneTransitionMusic()
    {
        sfxSource2.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource2.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        sfxSource2.clip = planeTransitionClip;
        sfxSource2.Play();
    }

    private void DestroyBoundaryGlows()
    {
        foreach (var item in ActiveHubBoundaryGlows)
        {
            Destroy(item);
        }
        ActiveHubBoundaryGlows.Clear();
    }

    /// <summary>
    /// Rebuilds the glows: two end caps plus two per plane in the row. For example, vertical
    /// gravity with negative 0 and positive 1 gives 2 + 2 × 2 = 6. In 2D view they are flattened to
    /// 0.05 height.
    /// </summary>
    private void RefreshBoundaryGlows()
    {
        if (ActiveHubBoundaryGlows.Count > 0)
            DestroyBoundaryGlows();

        if (gravityUpDown)
        {

            ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x - 0.5f - negativeDirection, gridPosition.y, 0), Quaternion.Euler(0, 0, 90), transform.parent));
            ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x + 0.5f + positiveDirection, gridPosition.y, 0), Quaternion.Euler(0, 0, -90), transform.parent));

            for (int i = -negativeDirection; i < positiveDirection + 1; i++)
            {
                ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x + i, gridPosition.y + 0.5f, 0), Quaternion.Euler(0, 0, 0), transform.parent));
                ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x + i, gridPosition.y - 0.5f, 0), Quaternion.Euler(0, 0, 180), transform.parent));
            }
        }
        else
        {
            ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x, gridPosition.y + 0.5f + positiveDirection, 0), Quaternion.Euler(0, 0, 0), transform.parent));
            ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x, gridPosition.y - 0.5f - negativeDirection, 0), Quaternion.Euler(0, 0, 180), transform.parent));

            for (int i = -negativeDirection; i < positiveDirection + 1; i++)
            {
                ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x - .5f, gridPosition.y + i, 0), Quaternion.Euler(0, 0, 90), transform.parent));
                ActiveHubBoundaryGlows.Add(Instantiate(HubBoundaryGlow, new Vector3(gridPosition.x + .5f, gridPosition.y + i, 0), Quaternion.Euler(0, 0, -90), transform.parent));
            }
        }

        // In 2.5D (non 3D) need smaller boundary glow to show up behind the blocks.
        if (!viewMode3D)
        {
            foreach (var item in ActiveHubBoundaryGlows)
            {
                item.transform.localScale = new Vector3(item.transform.localScale.x, .05f, item.transform.localScale.z);
            }
        }
    }

    // Sets things up as if the vector was seen by the camera.
    private void ForceGravityVector(Vector3 gravVec)
    {
        if (gravVec == Vector3.down)
        {
            gnomonicCameraScriptLevelMap.currentRotationAngle = 0;
            gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 0);
            gravityVector = Vector3.down;
            rightVector = Vector3.right;
        }
        else if (gravVec == Vector3.up)
        {
            gnomonicCameraScriptLevelMap.currentRotationAngle = 180;
            gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 180);
            gravityVector = Vector3.up;
            rightVector = Vector3.left;
        }
        else if (gravVec == Vector3.right)
        {
            gnomonicCameraScriptLevelMap.currentRotationAngle = 90;
            gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, 90);
            gravityVector = Vector3.right;
            rightVector = Vector3.up;
        }
        else if (gravVec == Vector3.left)
        {
            gnomonicCameraScriptLevelMap.currentRotationAngle = -90;
            gnomonicCameraScriptLevelMap.gnomonicTargetRotation = Quaternion.Euler(0, 0, -90);
            gravityVector = Vector3.left;
            rightVector = Vector3.down;
        }

        gnomonicCameraScriptLevelMap.PrepareAngleRotation();
        Physics.gravity = gravityVector * gravityMagnitude;
        PositionBorders();
    }


    /// <summary>
    /// Kinds of entries in recentActions. Only an unbroken run of RotateHeadBump counts toward
    /// BOUNCE_HOUSE.
    /// </summary>
    enum ActionType
    {
        Plane,
        Rotate,
        RotateHeadBump
    }

    /// <summary>
    /// An action with the Time.time at which it happened.
    /// </summary>
    struct ActionRecord
    {
        public ActionType type;
        public float time;

        public ActionRecord(ActionType type, float time)
        {
            this.type = type;
            this.time = time;
        }
    }


    /// <summary>
    /// Starts the LevelManager fade and activates the hub right away, without waiting for the fade.
    /// </summary>
    public void ActivateHubWithTransition()
    {
        levelManager.SceneFadeOutAndInCoroutine(false);
        ActivateHub();
    }

    /// <summary>
    /// Waits 0.5 s before activating and saving; it must be started as a coroutine to run.
    /// </summary>
    IEnumerator ActivateHubDelayed()
    {
        yield return new WaitForSeconds(0.5f);
        ActivateHub();
        Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.25f, false);
    }

    /// <summary>
    /// A hubIndex of 0 or less keeps currentHubIndex. The lists are read at index - 1, so indexes
    /// start at 1 and must not exceed the list counts. It switches planes, skybox, optionally the
    /// start pose and gravity, resets objects, and saves after 0.25 s.
    /// </summary>
    public void ActivateHub(int hubIndex = -1, bool refreshPosAndRot = true)
    {
        hubActivated = true;
        // Cleared so a portal touched before the switch cannot be entered from the new position.
        collidingPortals.Clear();
        if (hubIndex > 0)
        {
            currentHubIndex = hubIndex;
        }
        else
        {
            hubIndex = currentHubIndex;
        }
        // Reaching a hub beyond HubsReached awards ACT_ONE for hub 2 or ACT_TWO for hub 3, raises
        // HubsReached and starts a new input section.
        if (hubIndex > Singleton<GameManager>.Instance.HubsReached)
        {
            if (hubIndex == 2) { SteamWorksObjectScript.Instance?.SetAchievement("ACT_ONE"); }
            if (hubIndex == 3) { SteamWorksObjectScript.Instance?.SetAchievement("ACT_TWO"); }
            Singleton<GameManager>.Instance.HubsReached = hubIndex;
            Singleton<GlobalInputManager>.Instance.EndCurrentSectionAndStartNewOne();
        }

        Singleton<GameManager>.Instance.levelCompleted = false;
        Singleton<GameManager>.Instance.hubID = currentHubIndex;

        foreach (GameObject grid in grids)
        {
            // Planes whose name starts with the hub number stay active; all others are
            // deactivated.
            if (grid.name.StartsWith(currentHubIndex.ToString()))
            {
                grid.SetActive(true);
            }
            else
            {
                grid.SetActive(false);
            }
        }

        if (skyboxScript == null)
        {
            skyboxScript = levelManager.spawnedSkybox.GetComponent<SkyboxScript>();
        }

        // Offset skybox
        skyboxScript.transform.localPosition = hubOffsets[hubIndex - 1];

        if (refreshPosAndRot)
        {
            // Set Pilo start position
            transform.localPosition = hubPiloStartPoints[hubIndex - 1];
            Singleton<GameManager>.Instance.playerLevelMapPos = transform.localPosition;

            ForceGravityVector(hubStartGravityVectors[hubIndex - 1]);
        }

        SM.ResetBoolForHubs();
        foreach (ObjectScript objectScript in AllObjectScripts)
        {
            if (objectScript.isActiveAndEnabled)
            {
                objectScript.Reset();
            }
        }

        Singleton<GameManager>.Instance.HubfirstLoaded = false;
        hubMinimap.CancelTeleport(currentHubIndex);
        Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.25f, false);
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Returns the array itself, not a copy, so changes made by callers affect this component's
    /// scans.
    /// </summary>
    public GameObject[] GetGrids()
    {
        return grids;
    }
}
