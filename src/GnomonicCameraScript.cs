/*
 * Drives an in-level camera rig that blends between an orthographic view and a custom "gnomonic"
 * perspective-style projection, keeping four child cameras on the same projection and size as the
 * main one. Update rebuilds the aspect-dependent matrices when the screen shape changes and
 * toggles the gameplay action map around dialogue. It then either holds the current projection or
 * lerps every matrix entry across a timed transition, while BlockProperties objects blend their
 * effects by the same fraction. Orientation comes from CalculateRotation, which aims at the
 * current plane with the up vector opposite gravity, unless the player is peeking with the mouse
 * or stick in gnomonic mode. Mode changes start both the matrix transition and a smoothed rotation
 * lerp; the rewind path sets the state directly and blocks manual switching until GetGnomonicState
 * clears it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Linq;
using Random = UnityEngine.Random;
using TMPro;
using UnityEngine.InputSystem;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;

public class GnomonicCameraScript : MonoBehaviour
{
    // CAMERAS
    private bool verticalRecording;
    private Camera thisCamera;
    /// <summary>
    /// The four child cameras found in Start; every projection and orthographic size change applied
    /// to the main camera is copied to each of them.
    /// </summary>
    private List<Camera> otherCameras = new List<Camera>();
    public InputActions Actions;

    public bool isCameraMovementEnabled = true;
    public float mouseSensitivity = 4f;
    public float controllerSensitivity = 100f;

    /// <summary>
    /// Press and release of this action begin and end a mouse peek; it is polled with
    /// WasPressedThisFrame and WasReleasedThisFrame rather than through callbacks.
    /// </summary>
    private InputAction MMDetection;
    private InputAction CameraSwitchDetection;
    /// <summary>
    /// Mirrors the held state of the looking action through the performed and canceled callbacks
    /// registered in Awake.
    /// </summary>
    public bool GnomonicLooking = false;

    private Vector2 MouseMovement;
    private Vector2 RightStickMovement;

    public bool gnomonic = false;
    public bool isOnController = false;

    /// <summary>
    /// Accumulated yaw and pitch in degrees since the peek started; both are reset to zero whenever
    /// a new peek base rotation is stored.
    /// </summary>
    private float mouseX = 0;
    private float mouseY = 0;
    public float ReturnTime = 1f;

    /// <summary>
    /// Rotation captured when a peek begins; the peek yaw and pitch are applied on top of it.
    /// </summary>
    private Quaternion movementOriginalRotation = Quaternion.identity;

    private PlayerInput input;
    private InputDevice lastActiveDevice;
    /// <summary>
    /// Set while a peek driven by the peek button or the right stick is active; SwitchGnomonicMode
    /// also forces it true.
    /// </summary>
    private bool GnomonicLookingController;

    public bool isTiltEnabled = false;

    [Header("Gnomonic Matrix Settings")]
    public float focalLength = 1f;
    /// <summary>
    /// Divisor for the x and y scale terms of the gnomonic matrix; copied from focalLength once in
    /// Start.
    /// </summary>
    private float scale;
    private float renderAspectRatio;
    /// <summary>
    /// Last camera aspect seen by DetectAspectRatio; it starts at 0, so the first call always
    /// rebuilds the matrices.
    /// </summary>
    private float originalRatio;

    /// <summary>
    /// Multipliers for the matching entries of the gnomonic matrix; m23 and m32 are overwritten in
    /// Start, and m32 again by DetectAspectRatio.
    /// </summary>
    public float m00_slider = 1f;
    public float m11_slider = 1f;
    public float m22_slider = 1f;
    public float m23_slider = 1f;
    public float m32_slider = 1f;
    /// <summary>
    /// Endpoints of the mode transition, rebuilt only when the aspect changes.
    /// </summary>
    private Matrix4x4 defaultOrthoProjectionMatrix;
    private Matrix4x4 defaultGnomonicProjectionMatrix;
    /// <summary>
    /// Base transition length in seconds, scaled by dimension_SmoothnessSlider.
    /// </summary>
    private readonly float fullMatrixTransformDuration = .5f;

    public bool start3D = true;

    //GNOMONIC-ORTHOGONAL MATRIX TRANSFORMATION STATUS
    [Header("Transformation Status")]
    public bool matrixTransforming = false;
    /// <summary>
    /// Set by SetGnomonicState and cleared by GetGnomonicState; while it is set, the switch input
    /// is ignored.
    /// </summary>
    private bool RewindTriggered = false;
    /// <summary>
    /// Time.time at which the current matrix transition began.
    /// </summary>
    private float matrixTransformTime;

    //CHANGE ANGLE STATUS
    public bool angleTransforming = false;
    /// <summary>
    /// Time.time at which the current rotation lerp began; the lerp lasts angleTransformDuration or
    /// mousePeekLerpDuration, each multiplied by lerp_SmoothnessSlider.
    /// </summary>
    public float angleTransformTime;
    private readonly float angleTransformDuration = 0.32f;
    public float mousePeekLerpDuration = 0.55f;
    /// <summary>
    /// Selects the peek-return duration for the active rotation lerp; cleared when that lerp ends.
    /// </summary>
    private bool mousePeekLerping = false;
    /// <summary>
    /// While true, CalculateRotation returns only the base look rotation and leaves the lerp state
    /// untouched.
    /// </summary>
    private bool tempangleTransforming = false;

    /// <summary>
    /// Start pose of the rotation lerp, captured by PrepareAngleRotation.
    /// </summary>
    private Quaternion originalRotation;

    // SCRIPT REFERENCES
    private PlaneManager planeManager;
    private Player player;
    private GoalOrb goalOrb;
    /// <summary>
    /// Found lazily on the first transition frame and cleared by AssignLevelReferences, so a new
    /// level gets a fresh list.
    /// </summary>
    private List<BlockProperties> BPs;

    [Header("AUDIO")]
    public AudioSource cameraTransformationSFX;

    // LevelLoader REFERENCES
    [Header("LEVEL LOADING")]
    private LevelLoader levelLoader;

    [HideInInspector]
    public bool ReunionZoomIn = false;
    [HideInInspector]
    public bool ReunionZoomOut = false;
    [HideInInspector]
    public float ReunionZoomStart;

    [Header("CUSTOM LEVEL")]
    [SerializeField] private bool isCustomLevel;

    /// <summary>
    /// These scale the orthographic tilt (rotation), the gnomonic yaw (threeD), both rotation-lerp
    /// durations (lerp) and the matrix transition length (dimension).
    /// </summary>
    [Header("SMOOTHNESS SETTINGS")]
    [SerializeField] private float rotation_SmoothnessSlider = 1f;
    [SerializeField] private float threeD_SmoothnessSlider = 0.5f;
    [SerializeField] private float lerp_SmoothnessSlider = 1f;
    [SerializeField] private float dimension_SmoothnessSlider = 1f;

    // Register input actions
    void Awake() 
    {
        // Awake runs before OnEnable, which enables the map created here. The callbacks keep the
        // look flag and both stick vectors current, and they write zero on cancel so a released
        // stick reads as no motion.
        Actions = new InputActions();
        Actions.Gameplay.GnomonicLookingHeld.performed += ctx => GnomonicLooking = true;
        Actions.Gameplay.GnomonicLookingHeld.canceled += ctx => GnomonicLooking = false;
        Actions.Gameplay.CameraMovement.performed += ctx => MouseMovement = ctx.ReadValue<Vector2>();
        Actions.Gameplay.CameraMovement.canceled += ctx => MouseMovement = Vector2.zero;
        MMDetection = Actions.Gameplay.MMUpAndDown;

        CameraSwitchDetection = Actions.Gameplay.GnomonicSwitch;
        Actions.Gameplay.RightStickDetection.performed += ctx => RightStickMovement = ctx.ReadValue<Vector2>();
        Actions.Gameplay.RightStickDetection.canceled += ctx => RightStickMovement = Vector2.zero;

        // Registers this instance as the in-level camera with the game manager.
        GameManager.Instance.InLevelCamera = this;

        transform.localRotation = Quaternion.identity;
    }


    private void Start() 
    {
        thisCamera = GetComponent<Camera>();

        // The rig expects at least four child objects in this order, each carrying a Camera.
        otherCameras.Add(transform.GetChild(0).GetComponent<Camera>());
        otherCameras.Add(transform.GetChild(1).GetComponent<Camera>());
        otherCameras.Add(transform.GetChild(2).GetComponent<Camera>());
        otherCameras.Add(transform.GetChild(3).GetComponent<Camera>());

        levelLoader = FindObjectOfType<LevelLoader>();

        // With no LevelLoader in the scene, the level objects are looked up directly here instead.
        if (levelLoader == null)
        {
            AssignLevelReferences();
        }

        // ASPECT 
        defaultOrthoProjectionMatrix = thisCamera.projectionMatrix;
        thisCamera.orthographic = true;

        foreach (var camera in otherCameras)
        {
            camera.orthographic = true;
        }

        // Starting values for the depth and w terms before DetectAspectRatio derives m32 from the
        // screen shape.
        m23_slider = 0.2f;
        m32_slider = 1.5f;

        scale = focalLength;
        renderAspectRatio = 1;

        DetectAspectRatio();

        if (isCustomLevel)
        {
            // Custom levels search for the orb including inactive objects.
            goalOrb = FindObjectOfType<GoalOrb>(true);
        }
    }

    /// <summary>
    /// Rebuilds the orthographic size and both transition endpoint matrices only when the camera
    /// aspect differs from the last one seen, so calling it every frame is cheap.
    /// </summary>
    public void DetectAspectRatio()
    {
        if (originalRatio != thisCamera.aspect)
        {
            originalRatio = thisCamera.aspect;

            if (!verticalRecording && originalRatio < 1f)
            {
                verticalRecording = true;
            }
            else if (verticalRecording && originalRatio >= 1f)
            {
                verticalRecording = false;
            }

            float cameraSize = 0.6f;

            // Dividing by the aspect keeps the half-width at 0.6. For 9:16 (aspect 0.5625) the
            // size becomes about 1.067, and the half-width is 1.067 × 0.5625 = 0.6.
            if (verticalRecording)
            {
                cameraSize = cameraSize / originalRatio;

                m32_slider = 1.5f * originalRatio;
            }

            // m32 runs from 27/32 at square or narrower to 1.5 at 16:9 or wider, linear in
            // between. For 4:3 (aspect 1.333), t = 0.333 / 0.778 ≈ 0.4286, which gives 0.84375 +
            // 0.4286 × 0.65625 = 1.125.
            if (originalRatio >= 16f / 9f)
            {
                // If DRS is 16:9 or wider
                m32_slider = 1.5f;
            }
            else if (originalRatio < 16f / 9f && originalRatio >= 1f)
            {   // if the aspect ratio is between 16:9 and 1:1, interpolate between 16:9 and 1:1 view range modifiers
                float t = Mathf.InverseLerp(1f, 16f / 9f, originalRatio);
                m32_slider = Mathf.Lerp(27f / 32f, 1.5f, t);
            }
            else
            {   // For values narrower than 1:1
                m32_slider = 27f / 32f;
            }

            thisCamera.orthographicSize = cameraSize;
            
            foreach(var camera in otherCameras) {
                camera.orthographicSize = cameraSize;
            }

            // Same layout as the matrix Update applies on each gnomonic frame: m33 stays 0, m32
            // feeds w from view-space z, and m11 carries the aspect factor.
            defaultGnomonicProjectionMatrix = new Matrix4x4
            {
                m00 = 1 * m00_slider / scale,
                m11 = 1f * m11_slider / scale * originalRatio * renderAspectRatio,
                m22 = -1 * m22_slider,
                m23 = -1 * m23_slider,
                m32 = -2 * m32_slider
            };

            // The orthographic endpoint uses the same size, a half-width of size × aspect, and the
            // camera's own clip planes.
            defaultOrthoProjectionMatrix = Matrix4x4.Ortho(-thisCamera.orthographicSize * originalRatio, thisCamera.orthographicSize * originalRatio, -thisCamera.orthographicSize, thisCamera.orthographicSize, thisCamera.nearClipPlane, thisCamera.farClipPlane);
        }
    }

    /// <summary>
    /// Enables input and applies the saved sensitivity and tilt settings; with no saved settings,
    /// tilt is turned off and both sensitivities keep their inspector values.
    /// </summary>
    public void OnEnable()
    {
        Actions.Gameplay.Enable();

        cameraTransformationSFX.Stop();

        if (SaveSystem.LoadSettings() != null)
        {
            SettingsData data = SaveSystem.LoadSettings();

            mouseSensitivity = data.MouseSensitivity;
            controllerSensitivity = data.ControllerSensitivity;

            isTiltEnabled = data.IsTiltEnabled;
        }
        else
        {
            isTiltEnabled = false;
        }
    }
    public void OnDisable()
    {
        Actions.Gameplay.Disable();
    }

    /// <summary>
    /// The default false disables peeking and leaves rotation to CalculateRotation; pass true to
    /// enable it again.
    /// </summary>
    public void TemporaryFreeze(bool active = false)
    {
        isCameraMovementEnabled = active;
    }

    /// <summary>
    /// Clears and re-finds the level objects and sets the mode flag to orthographic without a
    /// transition. It also drops the cached block list, so the next transition collects it again.
    /// </summary>
    public void AssignLevelReferences()
    {
        gnomonic = false;
        planeManager = null;
        player = null;
        goalOrb = null;

        planeManager = FindObjectOfType<PlaneManager>();
        player = FindObjectOfType<Player>();
        goalOrb = FindObjectOfType<GoalOrb>();

        BPs = null;
    }

    // Frames
    private void Update()
    {
        DetectAspectRatio();

        // Gameplay actions stay disabled for the whole conversation, which stops switch and peek
        // input.
        if (DialogueManager.IsConversationActive)
        {
            if (Actions.Gameplay.enabled)
            {
                Actions.Gameplay.Disable(); // Disable player input during dialog
            }
        }
        else
        {
            if (!Actions.Gameplay.enabled)
            {
                Actions.Gameplay.Enable(); // Enable player input if there's no dialog
            }
        }

        // Nothing below runs until either there is no LevelLoader, or the level is loaded and
        // PlaneManager has finished its start work.
        if ((levelLoader == null || (levelLoader.levelLoaded && planeManager.startFunctionDone)))
        {
            if (!matrixTransforming)
            {
                // Outside a transition, the gnomonic matrix is rebuilt every frame, so slider
                // edits apply live.
                if (gnomonic)
                {
                    // Set the w computation of the projection matrix to be based on a gnomonic projection
                    Matrix4x4 gnomonicMatrix = new Matrix4x4
                    {
                        m00 = 1 * m00_slider / scale,
                        m11 = 1f * m11_slider / scale * originalRatio * renderAspectRatio,
                        m22 = -1 * m22_slider,
                        m23 = -1 * m23_slider,
                        m32 = -2 * m32_slider
                    };

                    thisCamera.projectionMatrix = gnomonicMatrix;

                    foreach(var camera in otherCameras) {
                        camera.projectionMatrix = gnomonicMatrix;
                    }
                }
                else
                {
                    // Orthographic mode returns to Unity's built-in projection for the camera's
                    // size and aspect.
                    thisCamera.orthographic = true;
                    thisCamera.ResetProjectionMatrix();

                    foreach(var camera in otherCameras) {
                        camera.orthographic = true;
                        camera.ResetProjectionMatrix();
                    }

                    // The orb is hidden whenever the current plane's transform is not the orb's
                    // grandparent; SwitchGnomonicMode shows it again.
                    if (goalOrb != null && planeManager.currentPlane.plane.transform != goalOrb.transform.parent.parent)
                    {
                        if (goalOrb.showing)
                        {
                            goalOrb.Hide();
                        }
                    }
                }

                // Manual switching needs the game running, no comic playing, no pending rewind
                // state and a level that allows 3D.
                if (CameraSwitchDetection.WasPressedThisFrame() && GameManager.Instance.inGame && !player.comicPlaying && !RewindTriggered && !GameManager.Instance.currentLevelSO.prevent3D)
                {
                    SwitchGnomonicMode();
                }
            }
            else
            {
                if (BPs == null)
                {
                    BPs = FindObjectsOfType<BlockProperties>().ToList();
                }

                // Example: with the dimension slider at 1 the transition lasts 0.5 s, and 0.25 s
                // in, every matrix entry is halfway.
                float matrixTransformInterval = dimension_SmoothnessSlider * fullMatrixTransformDuration;
                
                if (gnomonic)
                {
                    // The fraction can exceed 1 on the last frame; Mathf.Lerp clamps it, so that
                    // frame lands exactly on the target matrix.
                    thisCamera.projectionMatrix = InterpolateProjectionMatrix(defaultOrthoProjectionMatrix, defaultGnomonicProjectionMatrix, (Time.time - matrixTransformTime) / matrixTransformInterval);

                    foreach (var camera in otherCameras)
                    {
                        camera.projectionMatrix = InterpolateProjectionMatrix(defaultOrthoProjectionMatrix, defaultGnomonicProjectionMatrix, (Time.time - matrixTransformTime) / matrixTransformInterval);
                    }

                    foreach (var bp in BPs)
                    {
                        bp.InterpolateEffects(true, (Time.time - matrixTransformTime) / matrixTransformInterval);
                    }
                }
                else
                {
                    thisCamera.projectionMatrix = InterpolateProjectionMatrix(defaultGnomonicProjectionMatrix, defaultOrthoProjectionMatrix, (Time.time - matrixTransformTime) / matrixTransformInterval);

                    foreach (var camera in otherCameras)
                    {
                        camera.projectionMatrix = InterpolateProjectionMatrix(defaultGnomonicProjectionMatrix, defaultOrthoProjectionMatrix, (Time.time - matrixTransformTime) / matrixTransformInterval);
                    }

                    foreach (var bp in BPs)
                    {
                        bp.InterpolateEffects(false, (Time.time - matrixTransformTime) / matrixTransformInterval);
                    }
                }

                // Ending the transition hands control back to the branch above, which sets the
                // mode's projection directly from the next frame on.
                if (Time.time - matrixTransformTime > matrixTransformInterval)
                {
                    matrixTransforming = false;
                }
            }

            // Peeking happens only in gnomonic mode with movement enabled; otherwise the camera
            // follows CalculateRotation every frame.
            if (isCameraMovementEnabled && (gnomonic))
            {
                // A peek starts on the peek press, or on the first frame the right stick moves;
                // the current rotation becomes the peek base.
                if (MMDetection.WasPressedThisFrame() || (RightStickMovement.magnitude != 0 && !GnomonicLookingController))
                {
                    GnomonicLookingController = true;

                    movementOriginalRotation = transform.localRotation;

                    this.mouseX = 0;
                    this.mouseY = 0;
                }

                // Ending a peek starts a rotation lerp back toward CalculateRotation with the
                // peek-return duration. Because SwitchGnomonicMode leaves
                // GnomonicLookingController true, the first gnomonic frame after a switch with the
                // stick at rest also lands here.
                if (MMDetection.WasReleasedThisFrame() || (RightStickMovement.magnitude == 0 && GnomonicLookingController))
                {
                    GnomonicLookingController = false;
                    mousePeekLerping = true;

                    PrepareAngleRotation();
                }

                if (GnomonicLooking || GnomonicLookingController)
                {

                    // A gamepad applies controllerSensitivity to the same MouseMovement vector;
                    // the right-stick vector only starts and ends the peek.
                    if (GlobalInputManager.Instance.GetDevice() is Gamepad)
                    {
                        mouseX += MouseMovement.x * controllerSensitivity * Time.deltaTime;
                        mouseY += MouseMovement.y * controllerSensitivity * Time.deltaTime;
                    }
                    else
                    {
                        mouseX += MouseMovement.x * mouseSensitivity * Time.deltaTime;
                        mouseY += MouseMovement.y * mouseSensitivity * Time.deltaTime;
                    }
                    // Pitch is held within ±90 degrees, while yaw is unbounded.
                    mouseY = Mathf.Clamp(mouseY, -90, 90);

                    // Yaw about local up, then pitch about local right, both relative to the peek
                    // base rotation.
                    transform.localRotation = movementOriginalRotation * Quaternion.AngleAxis(mouseX, Vector3.up) * Quaternion.AngleAxis(-mouseY, Vector3.right);
                }
                else
                {
                    transform.localRotation = CalculateRotation();
                }
            }
            else
            {
                transform.localRotation = CalculateRotation();
            }
        }
    }

    /// <summary>
    /// Toggles the mode with sound and starts the timed matrix transition and a rotation lerp. It
    /// shows the goal orb, asks PlaneManager for matching boundaries and resets the peek base to
    /// the current rotation.
    /// </summary>
    public void SwitchGnomonicMode()
    {
        cameraTransformationSFX.volume = AudioManager.Instance.GetSFXMultipliedVolume();
        cameraTransformationSFX.Play();

        gnomonic = !gnomonic;

        matrixTransforming = true;
        matrixTransformTime = Time.time;
        PrepareAngleRotation();

        if (goalOrb != null)
        {
            goalOrb.Show();
        }

        if (gnomonic)
        {
            planeManager.GnomonicBoundaries();
        }
        else
        {
            planeManager.OrthographicBoundaries();
        }

        GnomonicLookingController = true;

        movementOriginalRotation = transform.localRotation;

        mouseX = 0;
        mouseY = 0;
    }

    /// <summary>
    /// Sets the mode and boundaries without sound, transition or rotation lerp; the next
    /// non-transitioning Update applies the mode's projection at once.
    /// </summary>
    public void SetGnomonic(bool isGnomonic) {
        gnomonic = isGnomonic;

        if (gnomonic) {
            planeManager.GnomonicBoundaries();
        } else {
            planeManager.OrthographicBoundaries();
        }
    }

    /// <summary>
    /// Builds the target view by looking from the camera toward the current plane, with up opposite
    /// gravity, and then rotating by an amount proportional to the player's side offset.
    /// </summary>
    private Quaternion CalculateRotation()
    {
        Quaternion baseRotation = Quaternion.LookRotation(planeManager.currentPlane.plane.transform.position - transform.position, -planeManager.gravityVector);

        // Half of the player's position along the plane's right vector; at 0, no extra rotation is
        // added.
        float playerSideOffset = Vector3.Dot(player.transform.position, planeManager.rightVector) / 2f;

        Quaternion TargetRotation;
        if (!gnomonic)
        {
            // Orthographic mode rolls about the plane normal only when tilt is on; an offset of
            // 0.2 with slider 1 gives -11 degrees.
            TargetRotation = Quaternion.AngleAxis(playerSideOffset * (isTiltEnabled ? (-55f * rotation_SmoothnessSlider) : 0), planeManager.currentPlane.normalVector) * baseRotation;
        }
        else
        {
            // The perspective yaw about gravity applies even with tilt disabled. At default slider
            // 0.5 it equals -angle × playerSideOffset.
            TargetRotation = Quaternion.AngleAxis(playerSideOffset * -planeManager.currentPlane.angle * threeD_SmoothnessSlider * 2, planeManager.gravityVector) * baseRotation;
        }

        if (tempangleTransforming) {
            return baseRotation;
        }
        else {
            if (angleTransforming) {

                // Example: with lerp slider 1 and no peek, the duration is 0.32 s; 0.16 s in,
                // SmoothStep(0, 1, 0.5) = 0.5, halfway between the two rotations.
                float targetDuration = (mousePeekLerping ? mousePeekLerpDuration : angleTransformDuration) * lerp_SmoothnessSlider;

                if (Time.time - angleTransformTime < targetDuration) {

                    return Quaternion.Lerp(originalRotation, TargetRotation, Mathf.SmoothStep(0, 1, (Time.time - angleTransformTime) / targetDuration));
                } else {

                    // The last frame clears both lerp flags, so later calls return the target
                    // directly.
                    angleTransforming = false;
                    mousePeekLerping = false;
                    return TargetRotation;
                }
            } else {
                return TargetRotation;
            }
        }
    }

    /// <summary>
    /// Returns the base look rotation without roll or yaw, and without reading or ending the
    /// rotation lerp.
    /// </summary>
    public Quaternion GetTargetRotation() {
        tempangleTransforming = true;
        Quaternion targetRotation = CalculateRotation();
        tempangleTransforming = false;

        return targetRotation;
    }

    /// <summary>
    /// Blends entry by entry through Matrix4x4's index accessor, with Mathf.Lerp clamping period to
    /// the 0 to 1 range.
    /// </summary>
    private Matrix4x4 InterpolateProjectionMatrix(Matrix4x4 fromMatrix, Matrix4x4 toMatrix, float period)
    {
        var result = new Matrix4x4();

        for (int i = 0; i < 16; i++)
        {
            result[i] = Mathf.Lerp(fromMatrix[i], toMatrix[i], period);
        }
        return result;
    }

    /// <summary>
    /// Captures the current pose as the lerp start and restarts the lerp clock, so
    /// CalculateRotation then eases from it.
    /// </summary>
    public void PrepareAngleRotation()
    {
        originalRotation = transform.localRotation;
        angleTransforming = true;
        angleTransformTime = Time.time;
    }

    /// <summary>
    /// Clears the rewind block on manual switching.
    /// </summary>
    public bool GetGnomonicState() {
        RewindTriggered = false;

        transform.LookAt(null);
        return gnomonic;
    }

    /// <summary>
    /// Rewind path: applies a state and starts the matrix transition without sound, orb or boundary
    /// changes, and blocks manual switching until GetGnomonicState is called.
    /// </summary>
    public void SetGnomonicState(bool state) {
        RewindTriggered = true;
        gnomonic = state;
        matrixTransforming = true;
        matrixTransformTime = Time.time;
        PrepareAngleRotation();
        // The lerp clock was just reset, so CalculateRotation returns the pose captured a line
        // earlier, unless the lerp duration is zero.
        transform.localRotation = CalculateRotation();
    }
}
