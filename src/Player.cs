/*
 * Controls a character that lives on a plane, using the PlaneManager's gravityVector and
 * rightVector for every direction. It walks, jumps with coyote time and a jump buffer, grabs
 * blocks, slides on ice, rotates gravity when pushed into the plane's boundary walls, and records
 * and rewinds its motion when debug is on. Update reads input into flags and counters (jumpHeld,
 * JumpBufferCounter, CoyoteTimeCounter, tryGrabbingInFixedUpdate) and does non-ice walking.
 * FixedUpdate consumes those flags to jump, grab, detect ice and drive slides. A grab parents the
 * block to the player and adds copies of its mesh colliders to the player, and Release undoes
 * both. The collision callbacks keep collidingWalls, which the wall checks need before gravity can
 * rotate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using UnityEngine.UI;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine.EventSystems;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Needs on the same object a Rigidbody, RoundedBoxMesh, MeshCollider, SphereCollider and at least
/// two AudioSources, an Animator and SpriteRenderer on child 0, and a PlaneManager on the
/// great-grandparent.
/// </summary>
public class Player : MonoBehaviour
{
    [Header("MOVEMENT")]
    public float moveSpeed = 0.5f;

    /// <summary>
    /// Impulse applied against gravity by Jump, after the velocity component along gravity has been
    /// removed.
    /// </summary>
    public float jumpForce = 2f;

    private GnomonicCameraScript gnomonicCameraScript;
    /// <summary>
    /// Distance for the box casts (half extents 0.022) along gravity for ground and against gravity
    /// for the ceiling.
    /// </summary>
    public float groundCheckLength = 0.003f; //0.003

    private LevelManager levelManager;

    [HideInInspector] public Rigidbody rb;

    private List<CustomHintScript> Allhints; 

    [Header("EPIC")]
    public bool IceSlide;
   
    /// <summary>
    /// While true, FixedUpdate turns gravity off and overwrites the velocity with slideMotionVel on
    /// each physics step.
    /// </summary>
    public bool sliding = false;
    public enum SlideMotionDir { Left, Right, Up };
    public SlideMotionDir slideMotionDir;

    private Vector3 slideStartPosition;

    /// <summary>
    /// Velocity set on each physics step of a slide, 2 * moveSpeed along rightVector or against
    /// gravity; zeroed when the slide ends so the player stops moving.
    /// </summary>
    private Vector3 slideMotionVel = Vector3.zero;

    public enum SlideLockedDir { X, Y, Z };

    /// <summary>
    /// The single world axis that SlideLock snaps to the 0.05 grid on each sliding step, which
    /// keeps the slide on one row or column.
    /// </summary>
    private SlideLockedDir slideLockedDir;

    /// <summary>
    /// Set by the trigger callbacks for objects whose parent name starts with EntranceIndicator;
    /// InteractPressed reads it.
    /// </summary>
    private bool isOnLevelEntrance;

    public bool IsInputEnabled = true;
    /// <summary>
    /// The flag that Update checks before reading any input; EnableInputs sets it and OnDisable
    /// clears it.
    /// </summary>
    public bool inputsEnabled = true;

    /// <summary>
    /// When inputs are disabled and this is set, MoveValue becomes (forceMoveValue, 0), so -1 walks
    /// left and 1 walks right.
    /// </summary>
    public bool forceMove = false;
    public int forceMoveValue;

    /// <summary>
    /// Set by Reposition; for 0.1 s afterwards FixedUpdate will not clear IceSlide. The initial -5
    /// keeps that grace period from applying at startup.
    /// </summary>
    private float lastMoveToNewPlaneTime = -5.0f;
    [Header("THRESHOLDS")]
    private float iceSlideEndTime;
    [SerializeField] private float iceSlideDelayThreshold;
    [SerializeField] private float iceSlideGravityDelayThreshold;
    /// <summary>
    /// Set by GravityChangeStopIceSliding; Update waits iceSlideGravityDelayThreshold after it
    /// before starting a slide from input.
    /// </summary>
    private float lastGravityChangeTime = -1.0f;

    /// <summary>
    /// Created in Awake. Its Gameplay map is enabled in OnEnable and disabled in OnDisable, and
    /// Update switches it on and off with the dialogue state.
    /// </summary>
    public InputActions Actions;

    public InputAction JumpAction;

    public InputAction GrabAction;

    public InputAction RewindAction;

    public InputAction DialogueActivateAction;

    public InputAction OpenStoryMenuAction;

    public InputAction UpSlideAction;

    /// <summary>
    /// Latched on the press and release edges in Update so later code sees a held state; OnDisable
    /// clears both so a release missed while disabled cannot leave them stuck.
    /// </summary>
    bool jumpHeld;
    bool upslideHeld;

    /// <summary>
    /// Only x is read, as left/right intent; forced movement also writes only x.
    /// </summary>
    private Vector2 MoveValue;

    private LayerMask floorLayer;


    

    
    /// <summary>
    /// Separate clocks for Record, BrotherRecord and Rewind, so each sampler keeps its own
    /// interval.
    /// </summary>
    private float LastRecordedTime = 0.1f;
    private float BrotherLastRecordedTime = 0.1f;
    private float RWLastRecordedTime;

    private RoundedBoxMesh roundedBoxMesh;

    private MeshCollider meshCollider;

    private SphereCollider sphereCollider;

    /// <summary>
    /// Plane boundary objects (bottom floor, walls, ceiling) currently touched, without duplicates;
    /// the wall checks run only while this list is non-empty.
    /// </summary>
    private List<GameObject> collidingWalls = new List<GameObject>();

    /// <summary>
    /// Ray length for grabbing and for both wall checks.
    /// </summary>
    [SerializeField] private float grabLength;
    public bool isGrabbing = false;
    public bool isGrabButtonHeld = false;

    /// <summary>
    /// True when the hands are hidden during an ice slide but the block is still attached; when the
    /// slide ends, the code that clears sliding calls Release.
    /// </summary>
    public bool pseudoReleased = false;

    /// <summary>
    /// Computed in Update and consumed in FixedUpdate, so the grab raycast and reparenting happen
    /// on a physics step; it is recomputed each frame, so letting go of the button cancels a
    /// pending grab.
    /// </summary>
    private bool tryGrabbingInFixedUpdate;

    /// <summary>
    /// Facing direction at the moment of the grab, kept separately from isLookingRight because
    /// walking can change the facing while the block is held.
    /// </summary>
    private bool grabDirectionIsRight;

    /// <summary>
    /// Set by a successful TryGrabbing and dereferenced by Release and GetAllIceCastStartPositions,
    /// so those must run only while a block is held.
    /// </summary>
    private Transform grabbedBlockTransform;

    /// <summary>
    /// Sitting starts once sitThreshold seconds (10) pass since this time; it is updated by
    /// horizontal movement and by releasing jump, up slide or grab.
    /// </summary>
    private float lastInputTime = 10.0f;
    private const float sitThreshold = 10f;

    [Header("COYOTE")]
    [SerializeField] private float CoyoteTimer = 0.25f;
    /// <summary>
    /// Set to CoyoteTimer while grounded and counted down in the air; a jump is allowed while it is
    /// positive, for example up to 0.25 s after walking off a ledge.
    /// </summary>
    private float CoyoteTimeCounter = 0;

    private float CoyoteForce = 0;

    [Header("JUMP BUFFER/ GRABBING")]
    [SerializeField] private float jumpBufferTime = 0.1f;
    /// <summary>
    /// jumpsleft is refilled to maxJumps on the ground and decremented by Jump; JumpBufferCounter
    /// holds a jump press for jumpBufferTime so a press just before landing still jumps.
    /// </summary>
    [SerializeField] private int maxJumps = 1;
    private int jumpsleft;
    private float JumpBufferCounter;

    private bool isLookingRight;

    [SerializeField] private GameObject PiloRightHand;

    [SerializeField] private GameObject PiloLeftHand;

    /// <summary>
    /// Seconds between rewind samples; Rewind plays them back at 0.7 times this spacing.
    /// </summary>
    private readonly float RecordInterval = 0.07f;

    [Header("REWIND")]
    List<Vector3> positions;
    private List<PlaneManager.ShapedPlane> planes;
    private List<bool> Wasfunctioncalled;
    private List<bool> WasGravityCalled;
    private List<int> directions;
    private string path;

    [SerializeField] bool isRewinding = false;
    [SerializeField] bool isDebugEnabled = false;
    public PlaneManager planeManager;

    /// <summary>
    /// Written by the ground box cast in Update, which runs only off ice, so on ice it keeps its
    /// last value.
    /// </summary>
    [SerializeField] bool isGrounded;
    [SerializeField] bool isFinale;
    [SerializeField] BrotherFollow brotherFollow;
    [Header("FINALE-BROTHER")]
    private Vector3 lastPhysFramePos = Vector3.zero;
    /// <summary>
    /// Keeps the last known clip name when the Animator reports no clip.
    /// </summary>
    private string currentClipName = "Idle";

    [Header("AUDIO")]
    AudioSource sfxSource;
    AudioSource sfxSource2;

    /// <summary>
    /// Walk sounds are spaced at least walkSFXInterval (0.3 s) apart.
    /// </summary>
    private float lastWalkSFXTime = -1f;
    private readonly float walkSFXInterval = 0.3f;

    public AudioClip JumpSFX;

    public AudioClip WalkSFX;

    public AudioClip GrabSFX;

    public AudioClip ReleaseSFX;

    /// <summary>
    /// Needs at least three clips: PlayCollectSFX picks index 0, 1 or 2 from the collect type.
    /// </summary>
    public List<AudioClip> CollectSFXs;

    [Header("ANIMATION")]
    private Animator anim;
    private SpriteRenderer spriteRenderer;

    private float jumpTime;

    /// <summary>
    /// MeshColliders added to the player for the held block; ReturnColliders destroys them and
    /// clears the list.
    /// </summary>
    private List<MeshCollider> CopiedColliders = new List<MeshCollider>();
    /// <summary>
    /// Afterimage prefab spawned every 0.05 s while sliding.
    /// </summary>
    public GameObject Shadow;

    /// <summary>
    /// Last portal exit for the portals achievement; entering a different portal pair within
    /// portalTimeFrame (0.65 s) of it grants the achievement.
    /// </summary>
    private float endPortalTime = -10;
    private PortalObjectScript endPortal;
    private const float portalTimeFrame = 0.65f;
    [Header("ACHIEVEMENTS")]
    [SerializeField] private bool GotPortalsAchievement;

    private float lastShadowCreated;

    /// <summary>
    /// Times of the most recent ceiling hits, at most requiredHits (5); the OW achievement fires
    /// when five hits span no more than hitTimeLimit (0.3 s).
    /// </summary>
    private List<float> recentHits = new List<float>();
    [SerializeField] private bool GotOwAchievement;
    const int requiredHits = 5;
    const float hitTimeLimit = 0.3f;

    [SerializeField] GameObject storyMenuObject;

    /// <summary>
    /// Ceiling contact from the previous physics step, so a head hit is counted only on the step
    /// contact begins.
    /// </summary>
    [SerializeField] private bool isCeilinged = false;

    public bool comicPlaying = false;
    [HideInInspector] public bool creditsPlaying = false;

    [SerializeField] private ActivateHintsOnCollision switchModeHint;

    /// <summary>
    /// Counts down with each wall-triggered gravity rotation; the current hint is turned off when
    /// it reaches exactly zero, and later rotations take it below zero without turning it off
    /// again.
    /// </summary>
    [SerializeField] int deactivateGravityHint;

    void Awake()
    {
        MoveValue = Vector2.zero;

        Actions = new InputActions();

        JumpAction = Actions.Gameplay.Jump;

        UpSlideAction = Actions.Gameplay.UpSlide;

        GrabAction = Actions.Gameplay.Grabbing;

        RewindAction = Actions.Gameplay.Rewind;

        DialogueActivateAction = Actions.Gameplay.DialogueActivate;

        OpenStoryMenuAction = Actions.Gameplay.OpenStoryMenu;

        // The held flag follows the button's performed and canceled callbacks, which fire only
        // while the Gameplay map is enabled.
        Actions.Gameplay.Grabbing.performed += ctx => { isGrabButtonHeld = true; };

        Actions.Gameplay.Grabbing.canceled += ctx => { isGrabButtonHeld = false; };

        // Rewind runs while the button is held; Update checks the flag only when debug is enabled.
        Actions.Gameplay.Rewind.performed += ctx => { isRewinding = true; };
        Actions.Gameplay.Rewind.canceled += ctx => { isRewinding = false; };

        path = (Application.persistentDataPath + "/Save.save");

        positions = new List<Vector3>();

        planes = new List<PlaneManager.ShapedPlane>();
        Wasfunctioncalled = new List<bool>();

        WasGravityCalled = new List<bool>();
        directions = new List<int>();

        // Child 0 carries the sprite and animator; Update rotates this child so the sprite stays
        // upright relative to gravity.
        anim = transform.GetChild(0).GetComponent<Animator>();
        spriteRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();


        jumpsleft = maxJumps;

        CoyoteForce = jumpForce;

        sphereCollider = GetComponent<SphereCollider>();

        brotherFollow = FindObjectOfType<BrotherFollow>();

        // When no settings file exists, debug tools stay off.
        if (System.IO.File.Exists(Application.persistentDataPath + "/Settings.save"))
        {
            //If the save file exists and has values, load those values
            SettingsData data = SaveSystem.LoadSettings();
            
            isDebugEnabled = data.IsDebugEnabled;
        }
        else
        {
            isDebugEnabled = false;
        }
    }

    public void Start()
    {
        sfxSource = GetComponent<AudioSource>();
        // Throws if the object has fewer than two AudioSources.
        sfxSource2 = GetComponents<AudioSource>()[1];

        rb = GetComponent<Rigidbody>();
        roundedBoxMesh = GetComponent<RoundedBoxMesh>();
        // The collider mesh is built at normal size before the MeshCollider reference is taken.
        roundedBoxMesh.CreateMeshCollider(roundedBoxMesh.CreateRoundedBoxMesh(roundedBoxMesh.boxNormalSize, 0, 0));
        meshCollider = GetComponent<MeshCollider>();
        gnomonicCameraScript = FindObjectOfType<GnomonicCameraScript>();

        // The PlaneManager comes from three levels up, so the player must stay at that depth in
        // the hierarchy.
        planeManager = transform.parent.parent.parent.GetComponent<PlaneManager>();

        levelManager = FindObjectOfType<LevelManager>();

        floorLayer = 1 << LayerMask.NameToLayer("Floor");

        
        // The save file is loaded only on the first Start after firstLoaded is set, and the flag
        // is then cleared so later scene loads skip it.
        if (GameManager.Instance.firstLoaded)
        {
            if (SaveSystem.Load() != null)
            {
                //If the save file exists and has values, load those values
                GameManager.Instance.LoadSaveFile();
            }
            
            GameManager.Instance.firstLoaded = false;
        }

        

        // The idle timer starts at spawn, so sitting begins sitThreshold seconds after load with
        // no input.
        lastInputTime = Time.time;
    }
    public void OnEnable()
    {
        // Without a Steamworks instance both flags are false, so achievement tracking stays
        // active.
        GotPortalsAchievement = SteamWorksObjectScript.Instance?.GetAchievement("PORTALS") ?? false;
        GotOwAchievement = SteamWorksObjectScript.Instance?.GetAchievement("OW") ?? false;
        EnableInputs();
    }
    public void EnableInputs()
    {
        Actions.Gameplay.Enable();
        inputsEnabled = true;
    }
    /// <summary>
    /// Collect also calls this directly while the component stays enabled, which clears
    /// inputsEnabled and the held flags.
    /// </summary>
    public void OnDisable()
    {
        Actions.Gameplay.Disable();
        inputsEnabled = false;
        isGrabButtonHeld = false;
        jumpHeld = false;
        upslideHeld = false;
    }

    // Update is called once per frame
    void Update()
    {


        // This runs every frame, so after Collect calls OnDisable the Gameplay map is enabled
        // again once no conversation is active, but inputsEnabled stays false until EnableInputs
        // runs.
        if (DialogueManager.IsConversationActive)//fix for errors where toggle input is disabled when conversation is active
        {
            Actions.Gameplay.Disable();
        }
        else if (!DialogueManager.IsConversationActive)
        {
            Actions.Gameplay.Enable();
        }



        // Outside gameplay, or during a comic or credits, only the sit check and the orientation
        // updates at the end of Update run.
        if (GameManager.Instance.inGame && !comicPlaying && !creditsPlaying)
        {




            // Input is also ignored during a scene transition; a missing LevelManager does not
            // block it.
            if (!levelManager || !levelManager.sceneTransitioning)
            {
                if (inputsEnabled)
                    MoveValue = Actions.Gameplay.Movement.ReadValue<Vector2>();
                else if (forceMove)
                    MoveValue = Vector2.right * forceMoveValue;
                else
                    MoveValue = Vector2.zero; 

                if(Mathf.Abs(MoveValue.x) > 0.001f)//do not reset the lastInput if input is released
                {
                    lastInputTime = Time.time;
                    if (anim.GetBool("Sit"))
                    {
                        anim.SetBool("Sit", false);
                    }
                }

                // Presses set jumpHeld and end sitting, but only releases refresh lastInputTime.
                if(inputsEnabled && JumpAction.WasPressedThisFrame())
                {
                    jumpHeld = true;

                    if (anim.GetBool("Sit"))
                    {
                        anim.SetBool("Sit", false);
                    }
                }
                if(inputsEnabled && JumpAction.WasReleasedThisFrame())
                {
                    jumpHeld = false;
                    lastInputTime = Time.time;
                }



                if (inputsEnabled && UpSlideAction.WasPressedThisFrame())
                {
                    upslideHeld = true;

                    if (anim.GetBool("Sit"))
                    {
                        anim.SetBool("Sit", false);
                    }
                }
                if (inputsEnabled && UpSlideAction.WasReleasedThisFrame())
                {
                    upslideHeld = false;
                    lastInputTime = Time.time;
                }

              

                // Normal walking. Velocity along rightVector is replaced each frame instead of
                // accelerated, so the player stops as soon as the stick is released.
                if (!IceSlide)
                {
                    anim.SetFloat("X_Input", 0);

                    // Keeps only the gravity component, e.g. velocity (0.3, -1, 0) with gravity
                    // (0, -1, 0) becomes (0, -1, 0).
                    rb.velocity = Vector3.Project(rb.velocity, planeManager.gravityVector);

                    if (MoveValue.x < 0)
                    {
                        isLookingRight = false;
                        
                        rb.velocity = Vector3.Project(rb.velocity, planeManager.gravityVector) - moveSpeed * planeManager.rightVector;
                        anim.SetFloat("X_Input", -1);

                        
                        spriteRenderer.flipX = false;
                        

                        // Pushing into a boundary wall can rotate gravity, but not in gnomonic
                        // view or while holding a block.
                        if (collidingWalls.Count > 0 && !gnomonicCameraScript.gnomonic && !isGrabbing)
                            WallCheckHorizontal();
                    }

                    if (MoveValue.x > 0)
                    {
                        isLookingRight = true;
                        
                        rb.velocity = Vector3.Project(rb.velocity, planeManager.gravityVector) + moveSpeed * planeManager.rightVector;
                        anim.SetFloat("X_Input", 1); 

                        
                        spriteRenderer.flipX = true;
                        
                        if (collidingWalls.Count > 0 && !gnomonicCameraScript.gnomonic && !isGrabbing)
                            WallCheckHorizontal();
                        
                    }

                    

                    // Box cast along gravity with half extents 0.022 over groundCheckLength,
                    // ignoring triggers.
                    isGrounded = Physics.BoxCast(transform.position, new Vector3(0.022f, 0.022f, 0.022f), planeManager.gravityVector, Quaternion.identity, groundCheckLength, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                    if (isGrounded)
                    {

                        CoyoteTimeCounter = CoyoteTimer;
                        // jumpsleft is below maxJumps only after Jump ran, so landing from a jump
                        // plays a louder step (2.5x) while walking off a ledge does not.
                        if (jumpsleft != maxJumps)
                        {
                            PlayWalkSFX(2.5f); // landing effect
                            lastWalkSFXTime = Time.time;
                        }
                            jumpsleft = maxJumps;

                        // CoyoteTimeCounter was just set positive, so this runs whenever a
                        // buffered jump is pending and restores the normal collider size before
                        // FixedUpdate jumps.
                        if(CoyoteTimeCounter > 0 && JumpBufferCounter > 0)
                        {
                            ResetMeshColliderSize(0f);
                        }

                        // play walk SFX
                        if (Mathf.Abs(MoveValue.x) > 0.01f && Time.time - lastWalkSFXTime > walkSFXInterval)
                        {
                            // Example: last step at 1.0 s and now 1.6 s gives 0.3 s past the
                            // interval, which is over 0.2, so the first step after a pause plays
                            // at 1.5x volume.
                            float timeElapsedSinceLastWalk = Time.time - lastWalkSFXTime - walkSFXInterval; // counts time after the threshold
                            float walkSFXMultiplier = timeElapsedSinceLastWalk > 0.2f ? 1.5f : 1f;
                            PlayWalkSFX(walkSFXMultiplier);
                            lastWalkSFXTime = Time.time;
                        }
                    }
                    else
                    {
                        CoyoteTimeCounter -= Time.deltaTime;
                    }


                    

                    // No jump is buffered while grabbing. Example: pressing 0.08 s before landing
                    // with a 0.1 s buffer still jumps on the first grounded physics step.
                    if (inputsEnabled && JumpAction.WasPressedThisFrame() && !isGrabbing)
                    {
                        JumpBufferCounter = jumpBufferTime;
                    }
                    else
                    {
                        JumpBufferCounter -= Time.deltaTime;
                    }

                    // Releasing jump in the air gives up the rest of the coyote window; on the
                    // ground it is set again on the next frame.
                    if (inputsEnabled && JumpAction.WasReleasedThisFrame())
                    {
                        CoyoteTimeCounter = 0;
                    }
                }
                else if (sliding)
                {
                    // The afterimage is scaled while still a child of the player, then moved under
                    // the plane with its world transform kept, so it stays where it was spawned.
                    if(Time.time - lastShadowCreated > 0.05f)
                    {
                        lastShadowCreated = Time.time;
                        GameObject shadow = Instantiate(Shadow, transform.position, transform.GetChild(0).rotation, transform);
                        shadow.GetComponent<SpriteRenderer>().flipX = spriteRenderer.flipX;
                        shadow.transform.localScale = Vector3.one;
                        shadow.transform.parent = planeManager.transform;
                    }
                }
                else if(Time.time - iceSlideEndTime > iceSlideDelayThreshold && Time.time - lastGravityChangeTime > iceSlideGravityDelayThreshold)
                {
                    // Reached only on ice, when not sliding and both delays have passed, so a
                    // slide does not restart at once against the obstacle that stopped it or right
                    // after gravity turned.
                    if (MoveValue.x < 0)
                    {
                        isLookingRight = false;

                        slideMotionDir = SlideMotionDir.Left;
                        sliding = true;
                        slideStartPosition = transform.position;
                        // Sideways slides lock the gravity axis, and up slides lock the
                        // right axis, in both cases the axis across the motion.
                        slideLockedDir = TranslateLockedVector(planeManager.gravityVector);

                        // The collider is rebuilt at size 0.4 for the slide; FixedUpdate rebuilds
                        // it at normal size once sliding ends.
                        ResetMeshColliderSize(0.4f);
                        anim.SetFloat("X_Input", -1);
                        spriteRenderer.flipX = false;
                    }

                    if (MoveValue.x > 0)
                    {
                        isLookingRight = true;

                        slideMotionDir = SlideMotionDir.Right;
                        sliding = true;
                        slideStartPosition = transform.position;
                        slideLockedDir = TranslateLockedVector(planeManager.gravityVector);

                        ResetMeshColliderSize(0.4f);
                        anim.SetFloat("X_Input", 1);
                        spriteRenderer.flipX = true;
                    }

                    // With no horizontal input, holding jump or up slide starts an up slide
                    // against gravity.
                    if(MoveValue.x == 0)
                    {
                        if (jumpHeld || upslideHeld)
                        {
                            slideMotionDir = SlideMotionDir.Up;
                            sliding = true;
                            slideStartPosition = transform.position;
                            slideLockedDir = TranslateLockedVector(planeManager.rightVector);

                            ResetMeshColliderSize(0.4f);

                            anim.SetBool("Jump", true);
                            anim.SetBool("Flip", false);
                        }
                    }
                }

                if(inputsEnabled && DialogueActivateAction.WasPerformedThisFrame())
                {
                    InteractPressed();
                }

                // The request is refreshed every frame from the held state, and a grab already in
                // progress suppresses it.
                tryGrabbingInFixedUpdate = isGrabButtonHeld && !isGrabbing;

                if (inputsEnabled && GrabAction.WasPressedThisFrame())
                {
                    if (anim.GetBool("Sit"))
                    {
                        anim.SetBool("Sit", false);
                    }
                }

                // During an ice slide, letting go of grab while facing along the slide only hides
                // the grab visuals and keeps the block attached; the block is fully released when
                // the slide ends. In every other case it is released at once.
                if (inputsEnabled && GrabAction.WasReleasedThisFrame())
                {
                    lastInputTime = Time.time;
                    if (isGrabbing)
                    {
                        if (IceSlide && sliding)
                        {
                            if (!SlideDirectionSameAsGrabDirection())
                            {
                                Release();
                                Debug.LogWarning("Release()");
                            }
                            else if (!pseudoReleased)
                            {
                                PseudoRelease();
                                Debug.LogWarning("PseudoRelease()");
                            }
                        }
                        else
                            Release();
                    }
                }

                // In the finale, each frame sends the companion the player's state and lets it
                // move.
                if (isFinale)
                {
                    BrotherRecord();
                    BrotherFollowPilo();
                }

                // Rewinding plays back while the button is held and recording runs otherwise; the
                // collider is off during rewind so the jumps between recorded positions do not
                // collide.
                if (isDebugEnabled)
                {
                    if (isRewinding)
                    {
                        Rewind();
                    }   
                    else
                    {
                        Record();
                    }

                    if(RewindAction.WasPressedThisFrame())
                    {
                        meshCollider.enabled = false;
                    }
                    if (RewindAction.WasReleasedThisFrame())
                    {
                        meshCollider.enabled = true;
                    }
                    
                    // PageUp and PageDown change the hub level only when the LevelManager accepts
                    // the change, then fade out and load after 0.5 s.
                    if(Input.GetKeyDown(KeyCode.PageUp) && levelManager.TrySetPrevHubLevel(GameManager.Instance.currentLevelSO))
                    {
                        
                        levelManager.SceneFadeOutAndInCoroutine(isSpecialOrb: false);
                        FindObjectOfType<LevelLoader>().NextLevelDelay(0.5f);
                        GameManager.Instance.inGame = true; //set true here for switching scenes

                    }
                    if (Input.GetKeyDown(KeyCode.PageDown) && levelManager.TrySetNextHubLevel(GameManager.Instance.currentLevelSO))
                    {
                        
                        levelManager.SceneFadeOutAndInCoroutine(isSpecialOrb: false);
                        FindObjectOfType<LevelLoader>().NextLevelDelay(0.5f);
                        GameManager.Instance.inGame = true;//set true here for switching scenes

                    }
                }

            }
        }
        
        

        if(inputsEnabled)
        {
            SitAnimations();
        }

        // Local z is zeroed every frame to keep the player on the plane, and the sprite faces
        // along gravity × right with its up axis against gravity.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
        transform.GetChild(0).rotation = Quaternion.LookRotation(Vector3.Cross(planeManager.gravityVector, planeManager.rightVector).normalized, -planeManager.gravityVector);
    }

    /// <summary>
    /// Keeps a sliding window of the last five hit times. Example: hits at 1.00, 1.05, 1.10, 1.20
    /// and 1.28 s span 0.28 s, which is within 0.3 s, so the achievement is set; a sixth hit drops
    /// the oldest entry.
    /// </summary>
    void RegisterHeadHit()
    {
        if (GotOwAchievement) return;

        float now = Time.time;
        recentHits.Add(now);

        if (recentHits.Count > requiredHits)
        {
            recentHits.RemoveAt(0);
        }

        if (recentHits.Count == requiredHits)
        {
            float timeDiff = recentHits[^1] - recentHits[0];
            if (timeDiff <= hitTimeLimit)
            {
                SteamWorksObjectScript.Instance?.SetAchievement("OW");
                GotOwAchievement = true;
            }
        }
    }

    /// <summary>
    /// Leaves the level only while standing on an entrance and after the LevelLoader reports the
    /// level loaded; clearing levelLoaded stops repeat presses during the fade from starting a
    /// second exit, and making the body kinematic freezes the player.
    /// </summary>
    void InteractPressed()
    {
        if(isOnLevelEntrance)
        {
            LevelLoader levelLoader = FindObjectOfType<LevelLoader>();
            if (levelLoader != null && levelLoader.levelLoaded == true)
            {
                sliding = false;
                rb.isKinematic = true;
                levelLoader.levelLoaded = false;
                levelManager.SceneFadeOutAndInCoroutine(isSpecialOrb: false);
                if(GameManager.Instance.inLevel)
                    GameManager.Instance.HubfirstLoaded = true;

                levelManager.ExitLevelDelay(0.5f);
            }
        }
    }

    /// <summary>
    /// Starts sitting after 10 s without horizontal input or a release of jump, up slide or grab,
    /// provided none of those buttons is held; it clears the jump, flip and walk parameters.
    /// </summary>
    void SitAnimations()
    {
        if(!anim.GetBool("Sit") && !jumpHeld && !upslideHeld && !isGrabButtonHeld && Time.time - lastInputTime > sitThreshold)
        {
            anim.SetBool("Sit", true);
            anim.SetBool("Jump", false);
            anim.SetBool("Flip", false);
            anim.SetFloat("X_Input", 0);
        }
    }

    /// <summary>
    /// Uses Unity's Vector3 equality, which allows only tiny differences, so it is true when the
    /// slide runs exactly along the grab direction; a zero slide velocity normalizes to zero and
    /// gives false.
    /// </summary>
    bool SlideDirectionSameAsGrabDirection()
    {
        Vector3 grabDir = planeManager.rightVector * (grabDirectionIsRight ? 1 : -1);

        if (slideMotionVel.normalized == grabDir)
            return true;

        return false;
    }

    /// <summary>
    /// Checks the block's own slide velocity against the grab direction, and only while the player
    /// is sliding on ice; in every other case it returns false.
    /// </summary>
    private bool GrabDirectionSameAsObjSlideDirection(ObjectScript grabbedObject)
    {
        if (IceSlide && sliding)
        {
            Vector3 grabDir = planeManager.rightVector * (grabDirectionIsRight ? 1 : -1);

            if (grabbedObject.GetSlideMotionVel().normalized == grabDir)
                return true;

            return false;
        }

        return false;
    }
    
    

    /// <summary>
    /// Snaps just the locked axis to the grid and leaves the other two coordinates as they are.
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
    /// Cells are 0.05 wide with centers offset by 0.025. Example: 0.07 gives (0.045 / 0.05) = 0.9,
    /// rounded to 1, so 0.075; with snapToFarGrid, 0.07 is below 0.075, so the result is 0.025.
    /// </summary>
    float SnapToGrid(float value, bool snapToFarGrid = false)
    {
        float gridSize = 0.05f;
        float correction = 0.025f;

        float snappedValue = Mathf.Round((value - correction) / gridSize) * gridSize + correction; //snap to closest tile grid

        if (!snapToFarGrid)
            return snappedValue;

        return snappedValue + (value > snappedValue ? gridSize : -gridSize); // snap to the other side of the closest grid
    }

    /// <summary>
    /// Picks the axis with the largest magnitude; X wins only when strictly larger than both
    /// others, and a tie between Y and Z goes to Z. Example: gravity (0, -1, 0) gives Y.
    /// </summary>
    SlideLockedDir TranslateLockedVector(Vector3 vectorToTranslate)
    {
        if (Mathf.Abs(vectorToTranslate.x) > Mathf.Abs(vectorToTranslate.y) && Mathf.Abs(vectorToTranslate.x) > Mathf.Abs(vectorToTranslate.z))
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


    

    public void UpdateDebugToggle(bool DebugToggle)
    {
        isDebugEnabled = DebugToggle;
    }

    public void ResetMeshColliderSize(float boxSize = 0f)
    {
        // The collider's mesh is rebuilt at the given size; 0 means the normal size.
        if (boxSize == 0f) { boxSize = roundedBoxMesh.boxNormalSize; }
        meshCollider.sharedMesh = roundedBoxMesh.CreateRoundedBoxMesh(boxSize, 0f, 0f);
    }

    /// <summary>
    /// Called from FixedUpdate while moving against gravity. The ray goes up from a point shifted
    /// forward by half the extrusion, and the hit counts only if it is the ceiling the player is
    /// touching.
    /// </summary>
    void WallCheckVertical()
    {
        Vector3 adjustedPos = transform.position + transform.forward * roundedBoxMesh.extrusionHeight / 2f * 0.05f;
        RaycastHit hit;
        Vector3 dir = -planeManager.gravityVector;

        if (Physics.Raycast(adjustedPos, dir, out hit, grabLength, LayerMask.GetMask("Floor")))
        {
            GameObject hitObj = hit.collider.gameObject;
            if (collidingWalls.Contains(hitObj))
            {

                if (hitObj == planeManager.ceiling)
                {
                    GravityChangeStopIceSliding();

                    // Touching the ceiling rotates gravity by edge 2, while walls use 1 and -1.
                    planeManager.RotateGravityEdge(2);

                    deactivateGravityHint--;

                    if (deactivateGravityHint == 0)
                    {
                        Singleton<HintsMessageManager>.Instance.GetCurrentHint().DeactivateHint();
                        Singleton<HintsMessageManager>.Instance.GetCurrentHint().SetHintInactive();
                    }

                }
            }
        }
    }

    /// <summary>
    /// Casts toward the facing side; touching the right wall rotates gravity by edge 1 and the left
    /// wall by -1.
    /// </summary>
    void WallCheckHorizontal()
    {
        Vector3 adjustedPos = transform.position + transform.forward * roundedBoxMesh.extrusionHeight / 2f * 0.05f;
        RaycastHit hit;
        Vector3 dir = isLookingRight ? planeManager.rightVector : -planeManager.rightVector;
        if (Physics.Raycast(adjustedPos, dir, out hit, grabLength, LayerMask.GetMask("Floor")))
        {

            GameObject hitObj = hit.collider.gameObject;

            if (collidingWalls.Contains(hitObj))
            {
                if (hitObj == planeManager.rightWall || hitObj == planeManager.leftWall)
                {
                    GravityChangeStopIceSliding();

                    if (hitObj == planeManager.rightWall)
                    {
                        planeManager.RotateGravityEdge(1);
                    }
                    else
                    {
                        planeManager.RotateGravityEdge(-1);
                    }



                    deactivateGravityHint--;
                    if (deactivateGravityHint == 0)
                    {
                        Singleton<HintsMessageManager>.Instance.GetCurrentHint().DeactivateHint();
                        Singleton<HintsMessageManager>.Instance.GetCurrentHint().SetHintInactive();
                    }

                }
            }
        }
    }

    /// <summary>
    /// The timestamp is taken even when not sliding, so the slide-start delay after a gravity
    /// change always applies; a pseudo-released block is fully released before the slide state is
    /// cleared.
    /// </summary>
    public void GravityChangeStopIceSliding()
    {
        lastGravityChangeTime = Time.time;

        if (sliding)
        {
            sliding = false;

            if (pseudoReleased)
                Release();

            slideMotionVel = Vector3.zero; // to ensure MC doesn't move after sliding is false
            rb.velocity = Vector3.zero;

            anim.SetBool("Jump", false);
            anim.SetBool("Flip", false);
            anim.SetFloat("X_Input", 0);
        }   
    }

    /// <summary>
    /// Swaps which hand is shown while grabbing, which assumes exactly one hand is active.
    /// </summary>
    public void UpdateGrabbingDirection()
    {
        if (isGrabbing)
        {
            PiloRightHand.SetActive(!PiloRightHand.activeSelf);
            PiloLeftHand.SetActive(!PiloLeftHand.activeSelf);
        }
    }

    /// <summary>
    /// Casts along the facing on the Objects layer; the hit must have an ObjectScript that is
    /// interactible and not sliding the way the player faces. Returns true after the block is
    /// attached, which lets FixedUpdate skip the stop check on that step.
    /// </summary>
    private bool TryGrabbing()//bool stops it from calling release() before trygrabbing
    {
        grabDirectionIsRight = isLookingRight;

        RaycastHit hit;
        Vector3 adjustedPos = transform.position + transform.forward * roundedBoxMesh.extrusionHeight / 2f * 0.05f;
        Vector3 dir = isLookingRight ? planeManager.rightVector : -planeManager.rightVector;
        if (Physics.Raycast(adjustedPos, dir, out hit, grabLength, LayerMask.GetMask("Objects")))
        {
            if (hit.transform.GetComponent<ObjectScript>().isInteractible && !GrabDirectionSameAsObjSlideDirection(hit.collider.GetComponent<ObjectScript>()))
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
                // While holding, the player moves to the Objects layer; Release puts it back on
                // Player.
                gameObject.layer = LayerMask.NameToLayer("Objects");
                Debug.DrawRay(adjustedPos, dir * hit.distance, Color.yellow);


                grabbedBlockTransform = hit.collider.transform;

                // Parenting makes the block move with the player, and the kinematic body stops its
                // own physics.
                grabbedBlockTransform.SetParent(transform);
                hit.collider.GetComponent<Rigidbody>().isKinematic = true;
                hit.transform.GetComponent<ObjectScript>().ChangeToHeldSprite();

                float sizeDir;
                if(Vector3.Dot(planeManager.rightVector, grabbedBlockTransform.right) < 0.01f && Vector3.Dot(planeManager.rightVector, grabbedBlockTransform.right) > -0.01f) //the block is facing the right or left
                {
                    sizeDir = 0.025f;
                }
                else //the block is facing the top or bottom
                {
                    sizeDir = 0.025f;
                }


                // Both branches set 0.025, so this is 0.05 along the grab side, e.g. 0.05 *
                // rightVector when grabbing to the right; it is passed on divided by 0.05.
                Vector3 colliderVectorOffset =  (((sizeDir + 0.025f) )* ((grabDirectionIsRight) ? 1 : -1f)) * planeManager.rightVector; ;

                MeshCollider hitMeshCollider = (MeshCollider)hit.collider;

                // The block's own colliders become triggers and the player carries convex copies,
                // so the player's Rigidbody collides with the world using the block's shape.
                CopyAndDisableColliders(hit.collider.gameObject, colliderVectorOffset/0.05f, GetCenter(hitMeshCollider.sharedMesh.vertices));
                // Component of (player − block mesh center) along gravity, used to put the block
                // level with the player.
                Vector3 ownGravClosestPoint = Vector3.Dot(transform.position - hit.collider.transform.TransformPoint(GetCenter(hitMeshCollider.sharedMesh.vertices)), planeManager.gravityVector) * planeManager.gravityVector;

                // Pulls the block toward the player by hit.distance − 0.025, e.g. a hit at 0.04 to
                // the right moves it 0.015 along −right, plus the level correction.
                Vector3 dirOffset = (hit.distance - 0.025f) * ((grabDirectionIsRight) ? -1f : 1f) * planeManager.rightVector + ownGravClosestPoint;

                hit.collider.transform.position += dirOffset;

                


                //check for grabbing objects in the air
                if (!isGrounded)
                {
                    // In the air, the player moves along gravity to the block's transform level
                    // instead of the block dropping to the player.
                    float offsetY = Vector3.Dot(hit.collider.transform.position - transform.position, planeManager.gravityVector);
                    transform.position += offsetY * planeManager.gravityVector;
                }
                
                
                

                return true;
            }
        }
        else
        {
            Debug.DrawRay(adjustedPos, dir * 1f, Color.green);
        }

        return false;
    }

    /// <summary>
    /// Average of the vertices; an empty array divides by zero and gives NaN components.
    /// </summary>
    Vector3 GetCenter(Vector3[] vertices)
    {
        return vertices.Aggregate(Vector3.zero, (acc, v) => acc + v) / vertices.Length;
    }

    /// <summary>
    /// Undoes TryGrabbing: hides the hands, restores the layer, colliders, sprite and physics, and
    /// returns the block to the player's parent. It needs grabbedBlockTransform to be set.
    /// </summary>
    public void Release()
    {
        PiloRightHand.SetActive(false);
        PiloLeftHand.SetActive(false);

        gameObject.layer = LayerMask.NameToLayer("Player");
        ReturnColliders(grabbedBlockTransform.gameObject);
        grabbedBlockTransform.GetComponent<ObjectScript>().ChangeToOriginalSprite();
        grabbedBlockTransform.GetComponent<Rigidbody>().isKinematic = false;
        grabbedBlockTransform.SetParent(transform.parent);
        PlayReleaseSFX();

        isGrabbing = false;
        pseudoReleased = false;
    }

    public void PseudoRelease()//to disabled grabbing visuals while grabbing a block on the MC
    {
        PiloRightHand.SetActive(false);
        PiloLeftHand.SetActive(false);


        // Restores the normal sprite on every child on the Objects layer, while isGrabbing stays
        // true and the block stays attached.
        var count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.layer == LayerMask.NameToLayer("Objects"))
            {
                child.GetComponent<ObjectScript>().ChangeToOriginalSprite();
            }
        }

        pseudoReleased = true;
    }

    /// <summary>
    /// Adds one convex MeshCollider to the player for each MeshCollider on the block, each on a
    /// shifted copy of the block's mesh, and sets the block's own collider to a trigger.
    /// </summary>
    void CopyAndDisableColliders(GameObject target, Vector3 colliderVectorToOffset, Vector3 rayCastedColCenter)
    {
        foreach (var item in target.GetComponents<MeshCollider>())
        {
            CopiedColliders.Add(this.gameObject.AddComponent<MeshCollider>());
            CopiedColliders[CopiedColliders.Count - 1].convex = true;
            CopiedColliders[CopiedColliders.Count - 1].sharedMesh = item.sharedMesh;
            OffsetCollider(CopiedColliders[CopiedColliders.Count - 1], colliderVectorToOffset, rayCastedColCenter);
            item.isTrigger = true;
        }
    }

    void OffsetCollider(MeshCollider copiedCollider, Vector3 colliderVectorToOffset, Vector2 rayCastedColCenter)
    {
        // The world offset is turned into player-local space, scaled by 0.05, and the raycast
        // collider center is subtracted; every vertex is then shifted by this amount.
        Vector3 offset = transform.InverseTransformVector(colliderVectorToOffset) * 0.05f - (Vector3)rayCastedColCenter;
        // The mesh is cloned first, so the block's shared mesh is not changed.
        Mesh mesh = Instantiate(copiedCollider.sharedMesh);
        Vector3[] vertices = mesh.vertices;
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] += offset;
        }
        mesh.vertices = vertices;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        copiedCollider.sharedMesh = mesh;
    }

    /// <summary>
    /// Turns every collider on the block back into a solid collider, then destroys all copies on
    /// the player and empties the list.
    /// </summary>
    void ReturnColliders(GameObject target)
    {
        foreach (var item in target.GetComponents<Collider>())
        {
            item.isTrigger = false;
        }

        foreach (var item in CopiedColliders)
        {
            Destroy(item);
        }
        CopiedColliders.Clear();
    }

    /// <summary>
    /// Releases any held block first, zeroes coyote time and uses up a jump; the animation picks
    /// Jump or Flip with equal chance, since Random.Range(0, 2) returns 0 or 1.
    /// </summary>
    void Jump()
    {
        PlayJumpSFX(); // jump effect
        ResetMeshColliderSize(0.97f);
        if (isGrabbing)
        {
            Release();
        }
        CoyoteTimeCounter = 0;
        jumpsleft--;

        // Removes the velocity along gravity so each jump gets the same impulse from rest, e.g.
        // (0.2, -0.5, 0) with gravity (0, -1, 0) becomes (0.2, 0, 0).
        GetComponent<Rigidbody>().velocity -= Vector3.Dot(GetComponent<Rigidbody>().velocity, planeManager.gravityVector) * planeManager.gravityVector;
        GetComponent<Rigidbody>().AddForce(-planeManager.gravityVector * jumpForce, ForceMode.Impulse);
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            anim.SetBool("Jump", true);
            anim.SetBool("Flip", false);
        }
        else
        {
            anim.SetBool("Flip", true);
            anim.SetBool("Jump", false);
        }
    }

    void BrotherRecord()
    {
        // Sends the companion a state sample at most every 0.005 s, on its own clock so that
        // Record keeps its interval.
        if (Time.time - BrotherLastRecordedTime >= 0.005f)
        {
            BrotherLastRecordedTime = Time.time;

            // With no clip playing, the companion receives the previous clip name.
            var clip = anim.GetCurrentAnimatorClipInfo(0);
            if (clip.Length > 0)
                currentClipName = clip[0].clip.name;

            brotherFollow.AssignInfo(transform.position, spriteRenderer.transform.localRotation, isGrounded, spriteRenderer.flipX, currentClipName, transform.parent);


        }
    }

    void BrotherFollowPilo()
    {
        brotherFollow.Follow();
    }

    void BrotherChaseUntilGrounded(bool idle)
    {
        brotherFollow.ChaseUntilGrounded(idle);
    }

    /// <summary>
    /// Each RecordInterval (0.07 s) stores a position and both PlaneManager flags; a stored plane
    /// or gravity direction is followed by a flag reset, so each event is recorded once.
    /// </summary>
    void Record()
    {
        // Leaving rewind hands the body back to physics.
        if (rb.isKinematic)
            rb.isKinematic = false;

        if (positions.Count <= 500)
        {
            if (Time.time - LastRecordedTime >= RecordInterval)
            {
                LastRecordedTime = Time.time;

                positions.Add(transform.position);

                Wasfunctioncalled.Add(planeManager.isBoolActive());
                WasGravityCalled.Add(planeManager.isGravBoolActive());
                //if function was called, save that plane
                if (planeManager.isBoolActive())
                {
                    planes.Add(planeManager.GetShapedPlane());
                    planeManager.ResetBool();
                }

                //if the gravity function was called, save that direction
                if (planeManager.isGravBoolActive())
                {
                    // Directions other than 2 are stored negated and 2 is stored as is; Rewind
                    // passes the stored value directly to RewindGravity.
                    if(planeManager.GetDir() != 2)
                        directions.Add(-planeManager.GetDir());
                    else
                        directions.Add(planeManager.GetDir());
                    planeManager.ResetGravityBool();
                }

            }
        }
        else
        {
            positions.RemoveAt(0);
        }

    }

    /// <summary>
    /// Pops the newest sample every 0.049 s (0.07 × 0.7), so playback runs faster than recording,
    /// and undoes the plane or gravity change stored with that sample.
    /// </summary>
    void Rewind()
    {
        if (Time.time - RWLastRecordedTime >= RecordInterval * 0.7f)
        {
            if (positions.Count > 0)
            {
                rb.isKinematic = true;
                transform.position = positions[positions.Count - 1];
                positions.RemoveAt(positions.Count - 1);

                if (Wasfunctioncalled[Wasfunctioncalled.Count - 1])
                {
                    planeManager.RewindtoOldPlane(planes[planes.Count - 1]);
                    planes.RemoveAt(planes.Count - 1);
                }
                if (WasGravityCalled[WasGravityCalled.Count - 1])
                {
                    planeManager.RewindGravity(directions[directions.Count - 1]);
                    directions.RemoveAt(directions.Count - 1);
                }
                WasGravityCalled.RemoveAt(WasGravityCalled.Count - 1);
                Wasfunctioncalled.RemoveAt(Wasfunctioncalled.Count - 1);

            }

            RWLastRecordedTime = Time.time;

        }
    }

    



private void FixedUpdate()
    {
        // The same box cast as the ground check, but against gravity; a head hit counts only when
        // contact begins.
        bool ceilinged = Physics.BoxCast(transform.position, new Vector3(0.022f, 0.022f, 0.022f), -planeManager.gravityVector, Quaternion.identity, groundCheckLength, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        if (!isCeilinged & ceilinged)
            RegisterHeadHit();
        isCeilinged = ceilinged;

        if (isFinale)
        {
            // An unchanged position since the last physics step makes the companion chase until
            // grounded, passing true when the current clip is Idle.
            if (transform.position == lastPhysFramePos)
            {
                BrotherChaseUntilGrounded(anim.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Idle");
            }
            lastPhysFramePos = transform.position;
        }

        // This is where the buffered jump fires: a pending press, remaining coyote time and a jump
        // left are all needed, and the buffer is cleared so it fires once.
        if (CoyoteTimeCounter > 0 && JumpBufferCounter > 0 && jumpsleft > 0)
        {
            JumpBufferCounter = 0;
            jumpTime = Time.time;
            Jump();
        }
        else
        {

            // Jump and flip animations are cleared once grounded and 0.15 s past the jump, so the
            // ground check right after takeoff does not end them early.
            if (Time.time - jumpTime > 0.15f && isGrounded)
            {
                if (anim.GetBool("Jump") || anim.GetBool("Flip"))
                {
                    anim.SetBool("Jump", false);
                    anim.SetBool("Flip", false);
                }
            }
        }

        if (tryGrabbingInFixedUpdate && !isGrabbing)
                TryGrabbing();
  

        // The ceiling check runs only while moving against gravity faster than 0.01.
        if (Vector3.Dot(rb.velocity, planeManager.gravityVector.normalized) < -0.01f)
            if (collidingWalls.Count > 0 && !gnomonicCameraScript.gnomonic && !isGrabbing)
                WallCheckVertical();



        // Ice is detected by a box cast 0.05 forward into the plane on the Ice layer.
        bool ice = Physics.BoxCast(transform.position, new Vector3(0.022f, 0.022f, 0.022f), transform.forward, Quaternion.identity, 0.05f, LayerMask.GetMask("Ice"));
        // Entering ice takes effect at once; leaving ice is ignored for 0.1 s after Reposition so
        // the plane change does not drop an ice state.
        if (IceSlide != ice && (ice || Time.time - lastMoveToNewPlaneTime > 0.1f))
        {
            IceSlide = ice;

            if (!IceSlide)
            {
                rb.useGravity = true;
                sliding = false;

                if (pseudoReleased)
                    Release();

                

            }
            // Chooses a slide from the current velocity. With no ice one cell against gravity, or
            // with horizontal speed dominant, it slides sideways if the next cell that way is ice
            // and otherwise drops IceSlide; otherwise it slides up when moving up faster than
            // 0.01. Example: right 0.5 and up 0.2 slides right.
            if (IceSlide && !sliding)
            {
                float projRight = Vector3.Dot(rb.velocity, planeManager.rightVector);
                float projGravity = Vector3.Dot(rb.velocity, -planeManager.gravityVector);

                var col = Physics.Raycast(transform.position - planeManager.gravityVector * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice"));

                if (!col || Mathf.Abs(projRight) > Mathf.Abs(projGravity))
                {
                    if (projRight > 0.01f)
                    {
                        if (Physics.Raycast(transform.position + planeManager.rightVector * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice")))
                        {
                            isLookingRight = true;

                            slideMotionDir = SlideMotionDir.Right;
                            sliding = true;
                            slideStartPosition = transform.position;
                            slideLockedDir = TranslateLockedVector(planeManager.gravityVector);

                            ResetMeshColliderSize(0.4f);
                            anim.SetFloat("X_Input", 1);
                            spriteRenderer.flipX = true;
                        }
                        else
                        {
                            IceSlide = false;
                        }
                        //else hit ice which is not actually ice
                    }
                    else if (projRight < -0.01f)
                    {
                        if (Physics.Raycast(transform.position - planeManager.rightVector * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice")))
                        {
                            isLookingRight = false;

                            slideMotionDir = SlideMotionDir.Left;
                            sliding = true;
                            slideStartPosition = transform.position;
                            slideLockedDir = TranslateLockedVector(planeManager.gravityVector);

                            ResetMeshColliderSize(0.4f);
                            anim.SetFloat("X_Input", -1);
                            spriteRenderer.flipX = false;
                        }
                        else
                        {
                            IceSlide = false;
                        }
                        //else hit ice which is not actually ice
                    }
                    else
                    {
                        IceSlide = false;
                    }


                }
                else
                {
                    if (projGravity > 0.01f)//sliding up
                    {
                        slideMotionDir = SlideMotionDir.Up;
                        sliding = true;
                        slideStartPosition = transform.position;
                        slideLockedDir = TranslateLockedVector(planeManager.rightVector);

                        ResetMeshColliderSize(0.4f);

                        anim.SetBool("Jump", true);
                        anim.SetBool("Flip", false);
                    }
                }

            }
        }

        // Gravity is off while sliding and the velocity is set directly; a held grab button tries
        // to grab first, and the stop check runs only when no grab happened.
        if (sliding)
        {
            rb.useGravity = false;
            
            

            

            if (slideMotionDir == SlideMotionDir.Left)
            {
                // With the default moveSpeed of 0.5 this is 1 unit per second.
                slideMotionVel = -moveSpeed * 2 * planeManager.rightVector;
            }
            else if (slideMotionDir == SlideMotionDir.Right)
            {
                slideMotionVel = moveSpeed * 2 * planeManager.rightVector;
            }
            else if (slideMotionDir == SlideMotionDir.Up)
            {
                slideMotionVel = -moveSpeed * 2 * planeManager.gravityVector;
            }


            if (slideMotionVel != Vector3.zero)
            {
                if(!rb.isKinematic)
                    rb.velocity = slideMotionVel;

                if (isGrabButtonHeld && !isGrabbing)
                {
                    if (!TryGrabbing())
                        StopSlidingIfStopped();
                }
                else
                    StopSlidingIfStopped();
            }

            // The locked axis is snapped on every sliding step so physics drift cannot move the
            // player off its row.
            transform.position = SlideLock(transform.position, slideLockedDir);
        }
        else
        {
            // The collider mesh is rebuilt at normal size on every physics step that is not
            // sliding.
            rb.useGravity = true;
            ResetMeshColliderSize(roundedBoxMesh.boxNormalSize);
        }

        // The side wall check runs while moving along rightVector faster than 0.01 in either
        // direction.
        if((Vector3.Dot(rb.velocity, planeManager.rightVector) > 0.01f || Vector3.Dot(rb.velocity, planeManager.rightVector) < -0.01f))
            if (collidingWalls.Count > 0 && !gnomonicCameraScript.gnomonic && !isGrabbing)
                WallCheckHorizontal();

        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);

    }

    /// <summary>
    /// Casts 0.035 along the slide from the player's front point, or from each leading cell of a
    /// held block, and stops the slide on any hit. Returns true if the slide stopped.
    /// </summary>
    bool StopSlidingIfStopped()
    {
        List<Vector3> allCastPositions;
        if (!isGrabbing)
            allCastPositions = new List<Vector3> { transform.position + transform.forward * roundedBoxMesh.extrusionHeight / 2f * 0.05f};
        else
        {
            allCastPositions = GetAllIceCastStartPositions();
        }

        bool move = false;
        bool switchedToNew = false;

        // Without a block, ObjectBoundary and OffPlaneObjects are ignored; with a block, the
        // default layers are used.
        int layerMask = isGrabbing ? Physics.DefaultRaycastLayers : ~LayerMask.GetMask("ObjectBoundary", "OffPlaneObjects") ;
        foreach (Vector3 pos in allCastPositions)
        {
            
            if(Physics.Raycast(pos, slideMotionVel.normalized, out RaycastHit hit, 0.035f, layerMask, QueryTriggerInteraction.Ignore))
            {
                ObjectScript obj = hit.collider.GetComponent<ObjectScript>();
                if(obj != null)
                {
                    // The transfer call comes first so every hit object gets the momentum, even
                    // after an earlier one returned true.
                    switchedToNew = obj.TryTransferIceMomentum(rb.velocity) || switchedToNew;
                }
                
                move = true;
            }
            else if (gnomonicCameraScript.gnomonic && !isGrabbing)
            {
                if (Physics.Raycast(pos, slideMotionVel.normalized, 0.05f, LayerMask.GetMask("EdgeBlockExtension")))
                {
                    move = true;
                    switchedToNew = true;
                }  
            }
        }

        if (move)//not a type of ice collider
        {
            iceSlideEndTime = Time.time;
            anim.SetBool("Jump", false);
            anim.SetBool("Flip", false);
            anim.SetFloat("X_Input", 0);
            sliding = false;
            slideMotionVel = Vector3.zero;

            if (pseudoReleased)
                Release();


            // After a momentum transfer or an edge stop, all three axes are snapped to the grid
            // and the velocity is zeroed.
            if (switchedToNew)
            {
                transform.position = new Vector3(SnapToGrid(transform.position.x), SnapToGrid(transform.position.y), SnapToGrid(transform.position.z));
                rb.velocity = Vector3.zero;
            }


            return true;
        }

        return false;
    }

    List<Vector3> GetAllIceCastStartPositions()
    {
        List<Vector2Int> castStartPosXYs = new List<Vector2Int>();
        Vector3 startPosVisualCenter = grabbedBlockTransform.localPosition;
        Vector2Int startPosInt = new Vector2Int(Mathf.RoundToInt(startPosVisualCenter.x), Mathf.RoundToInt(startPosVisualCenter.y));

        // Block cells are keyed by rounded local x, y, and the block's own negated rounded
        // position is added as one more cell.
        List<Vector2Int> cubesXYkey = grabbedBlockTransform.GetComponent<ObjectScript>().AllObjectChildrenLocalPos.Select(v => new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y))).ToList();
        cubesXYkey.Add(-startPosInt);

        //scenario: get all positions on the holding object bounds that can raycast to a mc slidepos (facedir (object sliding dir up) dot player icc dir 

        Vector3 objectLocalSlideDir = grabbedBlockTransform.InverseTransformDirection(slideMotionVel);
        Vector3 objectLocalSlideDirNormalized = objectLocalSlideDir.normalized;
        // Keeps only cells with no neighbour in the slide direction. Example: cells (0,0), (1,0),
        // (0,1) sliding +x keep (1,0) and (0,1). A diagonal direction passes neither test and
        // gives an empty list, so no stop is detected.
        if(Mathf.Abs(objectLocalSlideDirNormalized.x) > 0.9f) //left, right
        {
            foreach (Vector2Int pos in cubesXYkey)
            {   
                if (!cubesXYkey.Contains(new Vector2Int(pos.x + (int)Mathf.Sign(objectLocalSlideDirNormalized.x), pos.y))) //if the block won't have an adjacent block
                    castStartPosXYs.Add(pos); //then this block is part of the temporary bounds
            }
        }
        else if (Mathf.Abs(objectLocalSlideDirNormalized.y) > 0.9f) //up, down
        {
            foreach (Vector2Int pos in cubesXYkey)
            {
                if (!cubesXYkey.Contains(new Vector2Int(pos.x, pos.y + (int)Mathf.Sign(objectLocalSlideDirNormalized.y))))
                    castStartPosXYs.Add(pos);
            }
        }

        // Cell positions go back to world space through the block transform and are pushed forward
        // by half the extrusion, like the single-cast point.
        return castStartPosXYs.Select(localPos => grabbedBlockTransform.TransformPoint(new Vector3(localPos.x, localPos.y, 0)) + transform.forward * roundedBoxMesh.extrusionHeight / 2f * 0.05f).ToList();
    }

    /// <summary>
    /// Grants the achievement when a portal is entered within 0.65 s of leaving a portal from a
    /// different pair, e.g. an exit at 10.0 s and an entry at 10.5 s.
    /// </summary>
    public void SetStartPortal(PortalObjectScript portalObjectScript, float startPTime)
    {
        if (!GotPortalsAchievement && endPortal != null && endPortal != portalObjectScript && endPortal.Connected != portalObjectScript && endPortal != portalObjectScript.Connected && endPortal.Connected != portalObjectScript.Connected && startPTime - endPortalTime < portalTimeFrame)
        {
            SteamWorksObjectScript.Instance?.SetAchievement("PORTALS");
            GotPortalsAchievement = true;
        }
    }

    public void SetEndPortal(PortalObjectScript portalObjectScript, float portalTime)
    {
        // The last exit stops being tracked once the achievement is owned.
        if (!GotPortalsAchievement)
        {
            endPortal = portalObjectScript;
            endPortalTime = portalTime;
        }
    }

    public void ToggleInputAndRefreshAnimVariables(bool isEnabled)
    {
        if (isEnabled)
        {
            IsInputEnabled = true;
        }
        else
        {
            // Disabling also clears the walk and jump animation parameters so the sprite does not
            // stay in mid-animation.
            IsInputEnabled = false;
            anim.SetFloat("X_Input", 0);
            anim.SetBool("Jump", false);
            anim.SetBool("Flip", false);
        }
    }

    public void ClearCollidingWalls()
    {
        collidingWalls.Clear();
    }

    private void OnCollisionEnter(Collision coll)
    {
        GameObject collObj = coll.gameObject;
        // Only the plane's four boundary objects are tracked, each at most once.
        if (collObj == planeManager.bottomFloor || collObj == planeManager.rightWall || collObj == planeManager.leftWall || collObj == planeManager.ceiling)
        {
            if (!collidingWalls.Contains(collObj))
                collidingWalls.Add(collObj);
        }
    }

    private void OnCollisionExit(Collision coll)
    {
        GameObject collObj = coll.gameObject;
        if (collidingWalls.Contains(collObj))
            collidingWalls.Remove(collObj);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Every trigger the player touches must have a parent, since its name is read directly.
        if (other.transform.parent.gameObject.name.StartsWith("EntranceIndicator"))
        {
            isOnLevelEntrance = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.transform.parent.gameObject.name.StartsWith("EntranceIndicator"))
        {
            isOnLevelEntrance = false;
        }
    }

    /// <summary>
    /// Prepares the player after a plane change: starts the ice grace timer, thaws active sibling
    /// objects on the OffPlaneObjects layer, nudges the player inward, keeps only velocity along
    /// gravity, and with a nonzero direction starts a slide on ice.
    /// </summary>
    public void Reposition(int direction = 0)
    {
        lastMoveToNewPlaneTime = Time.time;

        for (int i = 0; i < transform.parent.childCount; i++)
        {
            Transform sibling = transform.parent.GetChild(i);
            if (sibling.gameObject.layer == LayerMask.NameToLayer("OffPlaneObjects") && sibling.gameObject.activeSelf)
            {
                sibling.GetComponent<ObjectScript>().Thaw(true);
            }
        }

        // Moves 0.001 toward the origin along rightVector, e.g. a dot of -2 adds 0.001 *
        // rightVector.
        if (Vector3.Dot(transform.position, planeManager.rightVector) < 0)
            transform.position += planeManager.rightVector * 0.001f;
        else
            transform.position -= planeManager.rightVector * 0.001f;

        if (!sliding)
        {
            // Pulls local x and y 0.1 toward zero, e.g. (1.3, -0.4) becomes (1.2, -0.3); a
            // coordinate of exactly 0 becomes -0.1.
            transform.localPosition = new Vector3(transform.localPosition.x + (transform.localPosition.x < 0 ? 0.1f : -0.1f), transform.localPosition.y + (transform.localPosition.y < 0 ? 0.1f : -0.1f), 0f);
        }

        rb.velocity = Vector3.Dot(rb.velocity, planeManager.gravityVector) * planeManager.gravityVector;

        if (direction != 0)
        {
            // Without a hit the collider stays null; this can set IceSlide but never clears it.
            Physics.BoxCast(transform.position, new Vector3(0.022f, 0.022f, 0.022f), transform.forward, out RaycastHit hit, Quaternion.identity, 0.05f, LayerMask.GetMask("Ice"));
            if (hit.collider != null)
                IceSlide = true;

            // Direction 1 starts a right slide and -1 a left slide; any other value starts none.
            if (IceSlide && !sliding)
            {
                if (direction == 1)
                {
                    isLookingRight = true;

                    slideMotionDir = SlideMotionDir.Right;
                    sliding = true;
                    slideStartPosition = transform.position;
                    slideLockedDir = TranslateLockedVector(planeManager.gravityVector);

                    ResetMeshColliderSize(0.4f);
                    anim.SetFloat("X_Input", 1);
                    spriteRenderer.flipX = true;
                }
                else if (direction == -1)
                {
                    isLookingRight = false;

                    slideMotionDir = SlideMotionDir.Left;
                    sliding = true;
                    slideStartPosition = transform.position;
                    slideLockedDir = TranslateLockedVector(planeManager.gravityVector);

                    ResetMeshColliderSize(0.4f);
                    anim.SetFloat("X_Input", -1);
                    spriteRenderer.flipX = false;
                }
            }
        }
    }

    public void StrangerSurprised(Transform strangerTransform)
    {
        // flipX true faces right, as in walking, so the player turns toward the stranger.
        if (strangerTransform.localPosition.x < transform.localPosition.x)
            spriteRenderer.flipX = false;
        else
            spriteRenderer.flipX = true;

        anim.SetBool("Cutscene", true);
        anim.SetBool("Stranger", true);
    }

    public void EndStrangerSurprised()
    {
        anim.SetBool("Cutscene", false);
        anim.SetBool("Stranger", false);
    }

    /// <summary>
    /// Starts the collect cutscene animation and sound, then calls OnDisable, which stops gameplay
    /// input while the component stays enabled; types below 3 also notify the level map, which must
    /// then exist.
    /// </summary>
    public void Collect(int collectType)
    {
        if (anim != null)
        {
            anim.SetBool("Cutscene", true);
            anim.SetBool("Collecting", true);
            anim.SetInteger("CollectID", collectType);
            PlayCollectSFX(collectType);
        }

        OnDisable();

        if (collectType < 3)
            FindObjectOfType<LevelMapCanvas>().OpenTabNotif();
    }

    public void CallHint()
    {
        if (switchModeHint != null)
            switchModeHint.SwitchModes(true);
    }

    public void PlayJumpSFX()
    {
        sfxSource.pitch = 1f;
        // Each jump gets a random pitch between 0.7 and 1.3.
        sfxSource.pitch = UnityEngine.Random.Range(0.7f, 1.3f);
        sfxSource.clip = JumpSFX;
        sfxSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource.Play();
    }

    public void PlayWalkSFX(float multiplier)
    {
        sfxSource.pitch = UnityEngine.Random.Range(0.8f, 1.5f);
        sfxSource.clip = WalkSFX;
        // Volume is the SFX volume times a random 0.5 to 1.2 times the multiplier, e.g. 2.5 for
        // landing.
        sfxSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume() * UnityEngine.Random.Range(0.5f, 1.2f) * multiplier;
        sfxSource.Play();
    }

    public void PlayGrabSFX()
    {
        sfxSource2.pitch = 1f;
        sfxSource2.clip = GrabSFX;
        sfxSource2.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource2.Play();
    }

    public void PlayReleaseSFX()
    {
        sfxSource2.pitch = 1f;
        sfxSource2.clip = ReleaseSFX;
        sfxSource2.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource2.Play();
    }

    public void PlayCollectSFX(int collectType)
    {
        sfxSource2.pitch = 1f;

        // Type 0 uses clip 0, type 3 uses clip 2, and every other type uses clip 1.
        if (collectType == 0)
            sfxSource2.clip = CollectSFXs[0];
        else if (collectType != 3)
            sfxSource2.clip = CollectSFXs[1];
        else
            sfxSource2.clip = CollectSFXs[2];

        sfxSource2.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource2.Play();
    }

    /// <summary>
    /// World position as x, y, z.
    /// </summary>
    public float[] Save()
    {
        return new float[] { transform.position.x, transform.position.y, transform.position.z };
    }
}
