using System;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Shows a text log's doodle and lets the right gamepad stick scroll it with eased momentum.
/// </summary>
public class UpdateDoodle : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform stoneRectTransform;
    [SerializeField] private StoneAssets stoneAssets;
    //! Change in min/max error when using right stick to control scroll
    private readonly float deadZone = 0.1f;
    // How fast momentum builds up (higher = slower)
    private readonly float acceleration = 10f;
    // Scroll speed of the doodle
    private const float scrollSpeed = 1f;
    // Input action asset.If refactoring this out, need to turn Input.Actions.UI.ScrollWheel from Y-Axis input composite to Y-Axis input for no scrolling wheel
    private InputActions Actions;

    // Current scrolling movement made on Right Joystick

    private Vector2 RightStickMovement;
    // Velocity looks at the speed and direction of the scroll. 
    private float currentScrollVelocity;
    // Holds onto PlayerInput for accessing ActionMaps. Disallows letting go of right stick scrolling and control being reassigned elsewhere to the regular UI scroll
    private InputSystemUIInputModule uiInputModule;
    // Will be used to let go of right stick scrolling and let ScrollWheel occur without being overriden by Right Stick Scroll
    private InputActionReference originalMoveActionRef;
    // We need to hold onto this action reference for DL
    private InputActionReference altMoveActionRef;
 
    public void UpdateDoodles(int logIndex)
    {
        image.sprite = stoneAssets.doodlesArray[logIndex];
        
        // Rebuilding the layout first means the reset to the top uses the new sprite's size rather
        // than the old one.
        LayoutRebuilder.ForceRebuildLayoutImmediate(stoneRectTransform);
        // In a ScrollRect 1 is the top.
        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void Awake()
    {
        Actions = new InputActions();
        // performed only fires on change, so a zero has to be written on canceled or the last tilt
        // would keep scrolling.
        Actions.UI.RightStickScroll.performed += ctx => RightStickMovement = ctx.ReadValue<Vector2>(); // Waits for Right Stick Movement aka RightStickScroll
        Actions.UI.RightStickScroll.canceled += ctx => RightStickMovement = Vector2.zero; // Waits for letting goe of Right Stick
        // PlayerInput's UIInputModule hold onto it for Unlocking/Locking.
        uiInputModule = FindObjectOfType<InputSystemUIInputModule>();

        // Stores the original ActionReference for ScrollWheel's reassignment
        originalMoveActionRef = uiInputModule.move;

        // Creates an alternative action reference (for left stick), for DL that lets go of Right and/or Left stick scrolling
        altMoveActionRef = InputActionReference.Create(Actions.UI.NavigateWithoutRightJS);
    }

    /// <summary>
    /// Example at 60 fps: velocity moves 10/60 of the way toward the stick value each frame, so a
    /// full push reaches about 0.84 within ten frames.
    /// </summary>
    private void Update()
    {
        // Scroll method. Resource: https://forum.unity.com/threads/how-to-create-smooth-scroll-effect-in-ugui.1115992/
        // Basically, if there's an actual ScrollView available, let's check the RightStickMovement inputed value.
        if (scrollRect != null)
        {
            // What is this inputY? The abs value of that is are we changing the y value (up and down), if so apply that else hold the same momentum/scroll speed
            float inputY = Mathf.Abs(RightStickMovement.y) > deadZone ? RightStickMovement.y : 0f;
            // current scroll speed. + inputY + acceleration for building momentum. Gradually slows down after this point. current => target => time
            currentScrollVelocity = Mathf.Lerp(currentScrollVelocity, inputY, acceleration * Time.deltaTime);
            // We now use the current velocity * 1f (scroll speed) * Time.deltaTime (real time)
            float scrollDelta = currentScrollVelocity * scrollSpeed * Time.deltaTime;
            // Now we apply the calculated values to verticalNormalizedPosition aka the normalized vertical scroll position
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition + scrollDelta);
        }
    }

    /// <summary>
    /// While the doodle is open the UI's move action is swapped for one without the right stick, so
    /// stick scrolling does not also move the selection.
    /// </summary>
    public void OnEnable()
    {
        // Actions.UI is never disabled on OnDisable, so stick input keeps being read while hidden.
        Actions.UI.Enable(); // From PlayerInput, allows right stick scrolling.

        if (uiInputModule != null)
        {
            // Apply alternative action reference
            uiInputModule.move = altMoveActionRef;
        }
    }

    public void OnDisable()
    {
        // Must undo the swap from OnEnable, or the UI would keep the reduced move action after the
        // doodle closes.
        if (uiInputModule != null)
        {
            // Gives back the Action Reference it had, see variable original move action ref.
            uiInputModule.move = originalMoveActionRef;
        }
    }

    private void OnDestroy()
    {
        Actions.Dispose();
    }

}
