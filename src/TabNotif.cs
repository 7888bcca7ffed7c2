/*
 * Drives an on-screen tab prompt made of a background image, an exclamation image (child 0) and a
 * text label (child 1). While enabled, it listens to every action in its own InputActions
 * instance. When the performing device changes, it asks the InputManager for the device type and
 * writes the matching configured string into the label. Update either fades everything out after
 * TurnOff or replays a damped squish on the exclamation mark; MenuOpened hides the mark, and
 * OnEnable restores full colors and the squish.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using typography;

public class TabNotif : MonoBehaviour
{
    [Tooltip("If Always On, button stays on screen")]
    public bool alwaysOn;
    InputDevice lastActiveDevice;
    InputDevice newActiveDevice;

    [Header("Squish")]
    [SerializeField] float squishDuration = 0.4f;
    [SerializeField] float squishAmount = 0.13f;

    [Header("CONFIG")]
    [SerializeField] InputManager inputManager;
    InputActions Actions;

    [Header("SPRITE")]
    [Tooltip("Please note auto generate may not work, recommended to input sprites manually")]
    [SerializeField] bool AutomaticallyGenerateSprite;
    [SerializeField] string KeyboardSprite;
    [SerializeField] string XboxSprite;
    [SerializeField] string PlaystationSprite;

    Image image;
    Image exclamImage;
    RectTransform exclamImage_RT;

    TextMeshProUGUI TabText;

    bool exclamationOn;
    bool exclamationSquishing;
    bool turningOff;

    float turnOffStartTime;
    float squishStartTime;
    Vector2 originalPos;

    private void Awake()
    {
        Actions = new InputActions();
        Actions.Gameplay.Enable(); // Required
        image = GetComponent<Image>();
        exclamImage = transform.GetChild(0).GetComponent<Image>();
        exclamImage_RT = transform.GetChild(0).GetComponent<RectTransform>();
        TabText = transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        originalPos = exclamImage_RT.anchoredPosition;
        // Awake still runs before hiding, so the cached references and originalPos are ready when
        // the prompt is enabled later.
        if (!alwaysOn) { gameObject.SetActive(false); }
    }

    private void OnEnable()
    {
        // Drops a SetInactive still pending from an earlier TurnOff, so re-enabling is not undone
        // a moment later.
        CancelInvoke();
        turningOff = false;
        exclamationSquishing = true;
        foreach (var a in Actions)
        {
            // Subscribed on every enable and removed in OnDisable, so enable cycles never stack
            // handlers.
            a.performed += OnActionPerformed;
        }
        Actions.Gameplay.Enable(); // OnDisable turns it off
        image.color = Color.white;
        exclamImage.color = Color.white;
        TabText.color = Color.white;
        exclamationOn = true;
        exclamImage_RT.localScale = Vector3.one;

        // Seeds the label from the GameManager's current device before any input arrives here.
        UpdateActiveDevice(GameManager.Instance.newActiveDevice);
    }

    private void OnDisable()
    {
        foreach (var a in Actions) { a.performed -= OnActionPerformed; }
        Actions.Gameplay.Disable();
    }

    private void Update()
    {
        if (turningOff)
        {
            // Alpha falls linearly from the TurnOff time: 0.25 s later it is 0.75, reaching 0 at 1
            // s, when SetInactive fires.
            Color color = new Color(1f, 1f, 1f, 1f-Time.time + turnOffStartTime);
            image.color = color;
            TabText.color = color;
            // The mark fades only if still shown, so MenuOpened's clear color is kept.
            if (exclamationOn) { exclamImage.color = color; }
        }
        else if (exclamationSquishing)
        {
            // Restarts the cycle every 1.2 s; with the default 0.4 s squish the mark rests for the
            // remaining 0.8 s.
            if (Time.time - squishStartTime > 1.2f) { squishStartTime = Time.time; }

            float t = (Time.time - squishStartTime) / squishDuration;
            // Damped oscillation
            if (t < 1f)
            {
                // The curve is 1 at t = 0 and t = 1, so the switch to the resting branch has no
                // jump; at sin = -1 it peaks at 1 + squishAmount, 1.13 by default.
                float scaleFactor = 1f + squishAmount /
                    (1f + Mathf.Sqrt(2f)) * (1f - Mathf.Sqrt(2f) * Mathf.Sin((5f * Mathf.PI * t) / 2f + Mathf.PI / 4f));

                // Width takes the inverse of height, so the mark's area stays constant while
                // squishing.
                float invScale = 1f / scaleFactor;
                float newHeight = scaleFactor;
                float newWidth = invScale;
                exclamImage_RT.localScale = new Vector3(newWidth, newHeight, 1f);
                // Shifts the mark up by twice the height gain, e.g. 0.26 units at scale 1.13.
                float offset = (newHeight - 1f) * 2;
                Vector2 dir = new Vector2(0, offset);
                exclamImage_RT.anchoredPosition = originalPos + dir;
            }
            else
            {
                exclamImage_RT.localScale = Vector2.one;
                exclamImage_RT.anchoredPosition = originalPos;
            }
        }
        else
        {
            exclamImage_RT.localScale = Vector2.one;
            exclamImage_RT.anchoredPosition = originalPos;
        }
    }

    public void MenuOpened()
    {
        exclamationOn = false;
        exclamImage.color = Color.clear;
    }

    void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        newActiveDevice = ctx.control.device;

        if (lastActiveDevice != newActiveDevice)
        {
            UpdateActiveDevice(newActiveDevice);
        }
    }

    void UpdateActiveDevice(InputDevice newActiveDevice)
    {
        // The passed device is only recorded for the change check; the branch below comes from
        // inputManager instead.
        lastActiveDevice = newActiveDevice;

        // If we currently cannot detect the device for some reason, we will show keyboard instead (no input detected)

        if (inputManager.GetActiveDevice() == GetDeviceType.Gamepad)
        {
            XBox();
        }
        else if (inputManager.GetActiveDevice() == GetDeviceType.PSController)
        {
            Playstation();
        }
        else
        {
            Others();
        }
    }

    void XBox()
    {
        TabText.text = XboxSprite; // automatic sprite generation might not work here.
    }

    void Playstation()
    {
        TabText.text = PlaystationSprite; // automatic sprite generation might not work here.
    }

    void Others()
    {
        TabText.text = KeyboardSprite; // automatic sprite generation might not work here.
    }

    public void TurnOff()
    {
        // Clears any earlier pending deactivation so repeated calls leave one SetInactive, timed
        // to match the one-second fade.
        CancelInvoke();
        turningOff = true;
        turnOffStartTime = Time.time;
        Invoke(nameof(SetInactive), 1f);
    }

    void SetInactive()
    {
        gameObject.SetActive(false);
    }
}
