/*
 * Drives the level-map camera, which each frame aims at the player's closest grid and either
 * follows it or pans under input. Input callbacks registered in Awake write into fields that
 * Update reads, and the Gameplay map is disabled while a dialogue conversation is active. Toggling
 * between the 3D and 2D view modes, or stepping the roll by 90 degrees, captures the current pose
 * through PrepareAngleRotation. CalculatePosition and CalculateRotation then blend from that pose.
 * Zoom sets the orthographic size of every orthographic camera together, divided by the aspect
 * ratio clamped to at most 1. A mode switch also informs the player map and the other-planes
 * effects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using PixelCrushers.DialogueSystem;

public class GnomonicCameraScriptLevelMap : MonoBehaviour
{
    private Camera thisCamera;
    public bool viewMode3D = true;
    public float mouseSensitivity = 4f;
    public float controllerSensitivity = 100f;
    private HubMinimap hubMinimap;
    private InputActions Actions;
    private InputAction MMDetection;
    private InputAction CameraSwitchDetection;
    private InputDevice lastActiveDevice;
    private bool GnomonicLookingController;
    /// <summary>
    /// Sign of the rotate input; Update sets it back to zero after use, so each nonzero reading
    /// gives one 90-degree step.
    /// </summary>
    private float LeftOrRight;
    public bool GnomonicLooking;
    private Vector2 MouseMovement;
    private Vector2 RightStickMovement;
    public bool isOnController;
    private float mouseX;                           // mouse variables for panning & zooming
    private float mouseY;
    private float mouseZoom;
    /// <summary>
    /// Local position captured when a pan starts; the pan offsets are added to it.
    /// </summary>
    Vector3 movementOriginalPosition;

    public bool cameraTilt = false;

    [Header("Gnomonic Matrix Settings")]
    public float focalLength = 1.0f;
    public float m00_slider = 1;
    public float m11_slider = 1;
    public float m22_slider = 1;
    public float m23_slider = 1;
    public float m32_slider = 1;

    GameObject SettingsGameObject;

    [Header("Transformation Status")]
    public bool modeTransforming = false;
    /// <summary>
    /// Time of the last mode switch; another switch is refused until matrixTransformDuration has
    /// passed.
    /// </summary>
    private float matrixTransformTime;
    private readonly float matrixTransformDuration = 0.5f;
    public bool angleTransforming = false;
    public bool IsDebugEnabled;

    public float angleTransformTime;
    private readonly float angleTransformDuration = 0.2f;
    [SerializeField]
    public float currentRotationAngle = 0;
    [SerializeField]
    public Quaternion gnomonicTargetRotation = Quaternion.identity;
    [SerializeField]
    public Quaternion targetRotation;
    private Vector3 originalPosition;
    private Quaternion originalRotation;

    private PlayerLevelMap playerLevelMap;
    private OtherPlanesEffects otherPlanesEffects;
    /// <summary>
    /// Last seen camera aspect; any change triggers an immediate zoom reset in Update.
    /// </summary>
    private float originalRatio;

    [Header("Zoom Settings")]
    float MMPressTime;
    /// <summary>
    /// Both lists start with this object's camera, and entry 0 of allOrthographicCameras is the
    /// reference size for zoom. DisableNonOtherPlanesCams blanks the cameras list.
    /// </summary>
    List<Camera> cameras = new List<Camera>();
    List<Camera> allOrthographicCameras = new List<Camera>();
    const float zoomSpeed = 0.02f;              // smaller for smoother
    const float minZoom2D = 0.6f;
    const float minZoom3D = 0.7f;
    const float maxZoom = 1.3f;
    readonly float lerpZoomDuration = 0.2f;
    /// <summary>
    /// Size at which a zoom reset blend starts.
    /// </summary>
    float originalZoom = minZoom2D;
    bool zoomResetting = false;
    bool zoomActivated = false;
    float zoomResetTime = 0;

    [Header("SMOOTHNESS SETTINGS")]
    [SerializeField] private float rotation_SmoothnessSlider = 1f;             // this is how quick the rotation can be between "cube cycles" (default 1x)
    [SerializeField] private float lerp_SmoothnessSlider = 1f;             // this is how quick it slides from 3D to 2D and vice-versa (default 1)

    [Header("AUDIO")]
    public AudioSource cameraTransformationSFX;

    void Awake()
    {
        Actions = new InputActions();
        Actions.Gameplay.GnomonicLookingHeld.performed += ctx => GnomonicLooking = true;
        Actions.Gameplay.GnomonicLookingHeld.canceled += ctx => GnomonicLooking = false;
        Actions.Gameplay.CameraMovement.performed += ctx => MouseMovement = ctx.ReadValue<Vector2>();
        Actions.Gameplay.CameraMovement.canceled += ctx => MouseMovement = Vector2.zero;
        Actions.Gameplay.LobbyCameraZoom.performed += ctx => mouseZoom = ctx.ReadValue<float>();
        Actions.Gameplay.LobbyCameraZoom.canceled += ctx => mouseZoom = 0f;
        Actions.Gameplay.CameraZoomActivate.performed += ctx => zoomActivated = true;
        Actions.Gameplay.CameraZoomActivate.canceled += ctx => zoomActivated = false;
        MMDetection = Actions.Gameplay.MMUpAndDown;
        CameraSwitchDetection = Actions.Gameplay.GnomonicSwitch;
        Actions.Gameplay.RightStickDetection.performed += ctx => RightStickMovement = ctx.ReadValue<Vector2>();
        Actions.Gameplay.RightStickDetection.canceled += ctx => RightStickMovement = Vector2.zero;
        Actions.Gameplay.RotateCamera.performed += ctx => LeftOrRight = ctx.ReadValue<float>();
        Actions.Gameplay.RotateCamera.canceled += ctx => LeftOrRight = 0f;
        hubMinimap = FindObjectOfType<HubMinimap>();

        cameras.Add(GetComponent<Camera>());
        foreach (var cam in GetComponentsInChildren<Camera>())
        {
            // Cameras whose names start with OtherPlanes are left out, so
            // DisableNonOtherPlanesCams does not blank them.
            if (!cam.gameObject.name.StartsWith("OtherPlanes") 
            && cam.gameObject.name != "OtherPlanesSkycam")
                cameras.Add(cam);
        }

        allOrthographicCameras.Add(GetComponent<Camera>());
        foreach (Camera cam in GetComponentsInChildren<Camera>())
        {
            if (cam.orthographic)
                allOrthographicCameras.Add(cam);
        }

        if (SaveSystem.LoadSettings() != null)
        {
            IsDebugEnabled = SaveSystem.LoadSettings().IsDebugEnabled;
        }
    }


    #region Advanced Unity Functions

    public void OnEnable()
    {
        Actions.Gameplay.Enable();
        if (SaveSystem.LoadSettings() != null)
        {
            UpdateDebugToggle(SaveSystem.LoadSettings().IsDebugEnabled);
            cameraTilt = SaveSystem.LoadSettings().IsTiltEnabled;
        }
        else
        {
            cameraTilt = false;
        }
    }
    public void OnDisable()
    {
        Actions.Gameplay.Disable();
    }

    void OnDestroy()
    {
        Actions.Dispose();
    }

    void Start()
    {
        Singleton<GameManager>.Instance.inGame = true;
        thisCamera = GetComponent<Camera>();

        playerLevelMap = FindObjectOfType<PlayerLevelMap>();
        targetRotation = transform.rotation;
        m23_slider = 0.2f;
        m32_slider = 1.5f;
        transform.localRotation = gnomonicTargetRotation;
        originalRotation = gnomonicTargetRotation;
        otherPlanesEffects = FindObjectOfType<OtherPlanesEffects>();
        
        if (SaveSystem.LoadSettings() != null)
        {
            SettingsData data = SaveSystem.LoadSettings();
            mouseSensitivity = data.MouseSensitivity;
            controllerSensitivity = data.ControllerSensitivity;
        }
        // The first zoom reset is delayed by half a second.
        Invoke("PrepareResetZoom", 0.5f);
    }
    private void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        lastActiveDevice = ctx.control.device;

        if(lastActiveDevice is Keyboard || lastActiveDevice is Mouse)
        {
            isOnController = false;
        }
        else
        {
            isOnController = true;
        }
    }

    void Update()
    {
        // Rotation is computed before position each frame, so CalculateRotation uses the position
        // left by the previous frame.
        transform.localRotation = CalculateRotation();

        // Gameplay input is switched off during a conversation and back on afterwards, on top of
        // the OnEnable and OnDisable toggles.
        if(DialogueManager.IsConversationActive)
        {
            if(Actions.Gameplay.enabled)
            {
                Actions.Gameplay.Disable();
            }
        }
        else if(!DialogueManager.IsConversationActive)
        {
            if(!Actions.Gameplay.enabled)
            {
                Actions.Gameplay.Enable();
            }
        }

        // A switch is accepted only when no mode transform is running; the flag clears once more
        // than 0.5 s have passed since the last switch.
        if(!modeTransforming)
        {
            //recently added Story Trigger check
            if(Singleton<GameManager>.Instance.inGame && 
               !playerLevelMap.comicPlaying && 
                CameraSwitchDetection.WasPressedThisFrame())
            {
                TriggerCameraSwitch();
            }
        }
        else if(Time.time - matrixTransformTime > matrixTransformDuration)
        {
            modeTransforming = false;
        }
        // Roll steps are available only with debug enabled.
        if(IsDebugEnabled && Singleton<GameManager>.Instance.inGame)
        {
            if(LeftOrRight < 0)
            {
                LeftOrRight = 0;
                currentRotationAngle -= 90;
                gnomonicTargetRotation = Quaternion.Euler(0, 0, currentRotationAngle);
                PrepareAngleRotation();
            }

            if(LeftOrRight > 0)
            {
                LeftOrRight = 0;
                currentRotationAngle += 90;
                gnomonicTargetRotation = Quaternion.Euler(0, 0, currentRotationAngle);
                PrepareAngleRotation();
            }
        }

        if(viewMode3D && Singleton<GameManager>.Instance.inGame)
        {
            // A pan starts when MMDetection is pressed, or when the right stick moves while no pan
            // or zoom is active; the start position is recorded and the offsets are cleared.
            if(MMDetection.WasPressedThisFrame() 
            || (RightStickMovement.magnitude != 0 
            && !GnomonicLookingController
            && !zoomActivated))
            {
                MMPressTime = Time.time;
                GnomonicLookingController = true;
                movementOriginalPosition = transform.localPosition;
                mouseX = 0;
                mouseY = 0;
            }

            // Scroll input zooms only with a mouse as the active device or while zoom activation
            // is held. A gamepad is scaled by controllerSensitivity and other devices by half of
            // mouseSensitivity.
            if(mouseZoom != 0)
            {                                   // if our mouse has been scrolled
                // zoom the camera
                if(Singleton<GameManager>.Instance.newActiveDevice is Mouse || zoomActivated)
                {
                    zoomResetting = false;
                    if(Singleton<GameManager>.Instance.newActiveDevice is Gamepad)
                    {
                        AdjustZoom(mouseZoom * controllerSensitivity);
                    }
                    else
                    {
                        AdjustZoom(mouseZoom * mouseSensitivity/2);
                    }
                }
            }

            // A pan ends on release, or when the stick returns to rest during a stick pan.
            if(MMDetection.WasReleasedThisFrame() 
            || (RightStickMovement.magnitude == 0 
            && GnomonicLookingController))
            {
                GnomonicLookingController = false;
            }

            // Any release starts a blend back to the tracked position; a release within 0.4 s of
            // the press also resets zoom.
            if(MMDetection.WasReleasedThisFrame())
            {
                PrepareAngleRotation();
                if(Time.time - MMPressTime < 0.4f)
                {
                    PrepareResetZoom();
                }
            }

            if(GnomonicLooking || GnomonicLookingController)
            {
                if(Singleton<GameManager>.Instance.newActiveDevice is Gamepad)
                {
                    // With controllerSensitivity 100 and a full deflection, mouseX grows by 200
                    // per second, which moves the camera 2 units per second after the 0.01 factor
                    // below.
                    mouseX += MouseMovement.x * 2 * controllerSensitivity * Time.deltaTime;
                    mouseY += MouseMovement.y * 2 * controllerSensitivity * Time.deltaTime;
                }
                else
                {
                    //! division by 2 is to compensate for mouse speed
                    mouseX += MouseMovement.x * 0.5f * mouseSensitivity * Time.deltaTime;
                    mouseY += MouseMovement.y * 0.5f * mouseSensitivity * Time.deltaTime;
                }
                // Clamping to 300 keeps the pan within 3 units of its start on each axis.
                mouseY = Mathf.Clamp(mouseY, -300f, 300f);
                mouseX = Mathf.Clamp(mouseX, -300f, 300f);

                transform.localPosition = movementOriginalPosition +
                transform.right * 0.01f * (mouseX) +
                transform.up * 0.01f * (mouseY);
            } 
            else
            {
                transform.localPosition = CalculatePosition();
            }
        }
        else
        {
            transform.localPosition = CalculatePosition();
        }

        // Sets the size to the mode's minimum divided by the clamped aspect: in 3D, a 16:9 aspect
        // gives 0.7 and a 0.5 portrait aspect gives 1.4.
        if(originalRatio != thisCamera.aspect)
        {
            originalRatio = thisCamera.aspect;
            ResetZoom((viewMode3D ? minZoom3D : minZoom2D)/Mathf.Clamp01(originalRatio));
        }
        
        if(zoomResetting)
        {
            LerpResetZoom((viewMode3D ? minZoom3D : minZoom2D)/Mathf.Clamp01(originalRatio));
        }

        
    }

    /// <summary>
    /// Captures the current size as the blend start; Update then blends it toward the mode's
    /// minimum.
    /// </summary>
    private void PrepareResetZoom()
    {
        originalZoom = allOrthographicCameras[0].orthographicSize;
        zoomResetting = true;
        zoomResetTime = Time.time;
    }

    /// <summary>
    /// Eases over 0.2 s; at 0.1 s the SmoothStep fraction is 0.5, so the size is halfway. After
    /// that, ResetZoom snaps to the target and ends the reset.
    /// </summary>
    private void LerpResetZoom(float toZoom)
    {
        if (Time.time - zoomResetTime < lerpZoomDuration)
        {
            foreach (Camera camera in allOrthographicCameras)
            {
                camera.orthographicSize = Mathf.Lerp(originalZoom, toZoom,
                Mathf.SmoothStep(0, 1, (Time.time - zoomResetTime) / lerpZoomDuration));
            }
        } else {
            ResetZoom(toZoom);
            
        }
    }
    private void ResetZoom(float toZoom)
    {
        zoomResetting = false;
        foreach (Camera camera in allOrthographicCameras)
        {
            camera.orthographicSize = toZoom;
        }
    }

    /// <summary>
    /// Each camera takes the reference size minus the step, clamped between minZoom2D and maxZoom
    /// divided by the clamped aspect, for example 0.6 to 1.3 at aspect 1 or above. Positive input
    /// shrinks the size.
    /// </summary>
    private void AdjustZoom(float scrollInput)
    {
        float currentSize = allOrthographicCameras[0].orthographicSize;
        foreach (Camera camera in allOrthographicCameras)
        {
            camera.orthographicSize = currentSize - scrollInput * zoomSpeed * Time.deltaTime;
            camera.orthographicSize = Mathf.Clamp(camera.orthographicSize, minZoom2D/Mathf.Clamp01(originalRatio), maxZoom/Mathf.Clamp01(originalRatio));
        }
    }

    #endregion


    // swap from 3D -> 2D and vice versa 
    public void TriggerCameraSwitch()
    {
        // The zoom reset is prepared before the mode flips, so Update blends toward the new mode's
        // minimum.
        PrepareResetZoom();
        cameraTransformationSFX.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        cameraTransformationSFX.Play();
        viewMode3D = !viewMode3D;
        modeTransforming = true;
        matrixTransformTime = Time.time;
        // Captures the current pose, so the camera blends into the new mode instead of jumping.
        PrepareAngleRotation();
        playerLevelMap.viewMode3D = viewMode3D;
        playerLevelMap.PositionBorders();
        if (viewMode3D)
        {
            otherPlanesEffects.AppearCoroutine();
        }
        else
        {
            otherPlanesEffects.VanishCoroutine();
        }
    }

    public void RotateToTarget(int RotateTarget)
    {
        // Turns the current target angle into a quarter index, for example -90 or 270 degrees
        // gives 3, also while a blend toward it runs. The loops move one 90-degree step toward
        // the target, and each step restarts the blend from the current pose.
        int currentZRot = Mathf.RoundToInt(Mathf.Repeat(currentRotationAngle, 360f) / 90) % 4;
        // Equal indices run neither loop. The loops never wrap, so going from 3 to 0 takes three
        // -90 steps, each of which restarts the blend.
        if(currentZRot > RotateTarget)
        {
            for(int i = currentZRot; i != RotateTarget; i--)
            {
                currentRotationAngle -= 90;
                gnomonicTargetRotation = Quaternion.Euler(0, 0, currentRotationAngle);
                PrepareAngleRotation();
            }
        }
        else if(currentZRot < RotateTarget)
        {
            for(int i = currentZRot; i != RotateTarget; i++)
            {
                currentRotationAngle += 90;
                gnomonicTargetRotation = Quaternion.Euler(0, 0, currentRotationAngle);
                PrepareAngleRotation();
            }
        }
    }
    /// <summary>
    /// Sets an absolute angle of RotateAmount times 90 but still blends from the current pose.
    /// </summary>
    public void LoadRotation(int RotateAmount)
    {
        currentRotationAngle = 90 * RotateAmount;
        gnomonicTargetRotation = Quaternion.Euler(0, 0, currentRotationAngle);
        PrepareAngleRotation();
    }

    // update on debug toggle under settings tab
    public void UpdateDebugToggle(bool isDebugenabled)
    {
        IsDebugEnabled = isDebugenabled;
    }


    /// <summary>
    /// In 3D the camera sits 80% of the way to the grid centre and 20% toward the player, along the
    /// axis picked by gravityUpDown: grid x 10 and player x 15 give x 11. It keeps its own world z.
    /// </summary>
    private Vector3 CalculatePosition()
    {
        Vector3 pos = Vector3.zero;
        Vector3 gridPos = new Vector3(playerLevelMap.closestGrid.transform.position.x, playerLevelMap.closestGrid.transform.position.y, transform.position.z);

        if (viewMode3D)
        {

            if (playerLevelMap != null)
            {
                if (playerLevelMap.gravityUpDown)
                {
                    pos = (new Vector3(gridPos.x * 0.8f + 0.2f * playerLevelMap.transform.position.x, gridPos.y, gridPos.z));
                }

                else
                {
                    pos = (new Vector3(gridPos.x, gridPos.y * 0.8f + 0.2f * playerLevelMap.transform.position.y, gridPos.z));
                }
            }
        } 
        else
        {
            pos = (gridPos);
        }

        // For 0.2 s after PrepareAngleRotation, the position eases from the captured one to the
        // computed one.
        if(angleTransforming)
        {
            if(Time.time - angleTransformTime < angleTransformDuration)
            {
                return Vector3.Lerp(originalPosition, pos, Mathf.SmoothStep(0, 1, (Time.time - angleTransformTime) / angleTransformDuration));
            }
            // The flag stays up while a rotation stretched by lerp_SmoothnessSlider still blends.
            angleTransforming = Time.time - angleTransformTime < angleTransformDuration * lerp_SmoothnessSlider;
        }

        return pos;
    }


    /// <summary>
    /// In 2D the camera looks at the grid with its up axis opposite gravity. With tilt on, it rolls
    /// by -55 degrees times the slider per unit of roll, where roll is half the player's offset
    /// along rightVector: an offset of 1 gives about -27.5 degrees.
    /// </summary>
    private Quaternion CalculateRotation()
    {
        Quaternion rotation = Quaternion.LookRotation(playerLevelMap.closestGrid.transform.position - transform.position, -playerLevelMap.gravityVector);
        float roll = Vector3.Dot(playerLevelMap.transform.position - playerLevelMap.closestGrid.transform.position, playerLevelMap.rightVector) / 2;

        if (!viewMode3D)
        {
            targetRotation = Quaternion.AngleAxis(roll * (cameraTilt ? -55 * rotation_SmoothnessSlider : 0), Vector3.back) * rotation;
        }
        else
        {
            targetRotation = gnomonicTargetRotation;
        }

        // The rotation blend lasts angleTransformDuration times lerp_SmoothnessSlider, so it can
        // outlast the position blend.
        if(angleTransforming)
        {
            if(Time.time - angleTransformTime < (angleTransformDuration * lerp_SmoothnessSlider))
            {
                return Quaternion.Lerp(originalRotation, targetRotation, Mathf.SmoothStep(0, 1, (Time.time - angleTransformTime) / (angleTransformDuration * lerp_SmoothnessSlider)));
            }
            angleTransforming = false;
        }

        return targetRotation;
    }

    /// <summary>
    /// Calling this mid-blend starts the new blend from wherever the camera is now, which lets
    /// repeated roll steps chain smoothly.
    /// </summary>
    public void PrepareAngleRotation()
    {
        originalPosition = transform.localPosition;
        originalRotation = transform.localRotation;
        angleTransforming = true;
        angleTransformTime = Time.time;
    }
    public void DisableNonOtherPlanesCams()
    {
        foreach(Camera camera in cameras)
        {
            // A culling mask of 0 renders no layers, so these cameras show only solid black.
            camera.cullingMask = 0;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = Color.black;
        }
    }
}
