/*
 * Draws a minimap of the player's current hub and lets the player preview other hubs and teleport
 * to one. Outside preview, Update rebuilds the current hub's layout every frame from plm's grid
 * positions, counter-rotates it against the level-map camera and highlights the closest grid.
 * Previous/next, Act and confirm/cancel input actions, built in OnEnable, move hubIndexShown and
 * call Preview, which shows the chosen hub with a lock or teleport prompt. ConfirmTeleport and
 * CancelTeleport leave preview again, and Update ends it after 15 seconds without input. LerpLarge
 * and LerpSmall animate the panel size, and device changes swap the button-prompt sprites and
 * texts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using typography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class HubMinimap : MonoBehaviour
{
    [SerializeField] private InputManager inputManager;

    [SerializeField] private List<HubUI> hubUIs = new List<HubUI>();

    /// <summary>
    /// One hub's minimap. hub is the root that gets toggled, GridBGRectTransform follows the first
    /// plane, and RotationRectTransform receives the counter-rotation. PlaneRectTransforms are
    /// indexed by plane number minus one, and each needs an Image plus a first child with an Image
    /// for the highlight.
    /// </summary>
    [System.Serializable]
    private class HubUI
    {
        public RectTransform hub;
        public string hubName;
        public RectTransform GridBGRectTransform;
        public RectTransform RotationRectTransform;
        public List<RectTransform> PlaneRectTransforms = new List<RectTransform>();
    }

    private PlayerLevelMap plm;
    private Transform GnomonicCameraScriptLevelMap_Transform;

    /// <summary>
    /// True while a hub other than the current one is on screen; it stops Update from overwriting
    /// the view and arms the 15-second timeout.
    /// </summary>
    private bool previewMode = false;
    /// <summary>
    /// Zero-based hub the player is in, plm.currentHubIndex minus one. hubIndexShown is the
    /// zero-based hub on screen, and the two differ only while previewing.
    /// </summary>
    private int hubUI_currentIndex;
    private int hubIndexShown;

    [SerializeField] private TextMeshProUGUI HeaderText;

    [SerializeField] GameObject TeleportPrompt;
    [SerializeField] GameObject Lock;
    [SerializeField] GameObject TeleportButton;
    [SerializeField] GameObject CancelButton;
    /// <summary>
    /// Set by Preview: true when GameManager.HubsReached exceeds the shown index, so HubsReached 2
    /// unlocks indices 0 and 1.
    /// </summary>
    bool hubReached;

    private RectTransform thisRT;

    [SerializeField] private RectTransform mapRT;
    [SerializeField] private RectTransform headerRT;

    private Coroutine currentLerpCoroutine;

    public InputActions Actions;

    [SerializeField] private Image Arrow_L_Prompt;
    [SerializeField] private Image Arrow_R_Prompt;

    private RectTransform Arrow_L_Prompt_RT;
    private RectTransform Arrow_R_Prompt_RT;

    [SerializeField] private Sprite xBox_LB;
    [SerializeField] private Sprite PS_L1;
    [SerializeField] private Sprite xBox_RB;
    [SerializeField] private Sprite PS_R1;

    [SerializeField] private TextMeshProUGUI TeleportConfirmText;
    [SerializeField] private TextMeshProUGUI TeleportCancelText;

    // Localized strings for each device
    [SerializeField] private List<string> KeyboardPrompts = new List<string>();
    /// <summary>
    /// These lists and KeyboardPrompts are read at index 0 for the confirm text and index 1 for the
    /// cancel text, so each needs at least two entries.
    /// </summary>
    [SerializeField] private List<string> XBoxPrompts = new List<string>();
    [SerializeField] private List<string> PlaystationPrompts = new List<string>();

    private GetDeviceType activeDevice;

    private int currentPlaneIndex;
    private RectTransform currentPlaneRT;

    private Image planeRT_Image;
    private Image planeRT_ChildImage;

    private Image currentPlaneRT_Image;
    private Image currentPlaneRT_ChildImage;

    /// <summary>
    /// Time of the last minimap interaction. Starting at infinity makes Time.time minus it
    /// negative, so the timeout cannot fire before the first input.
    /// </summary>
    private float lastInput = Mathf.Infinity;

    /// <summary>
    /// Scene objects are looked up once here; Update and teleporting use plm and the camera
    /// transform without null checks.
    /// </summary>
    void Awake()
    {
        plm = FindObjectOfType<PlayerLevelMap>();
        GnomonicCameraScriptLevelMap_Transform = FindObjectOfType<GnomonicCameraScriptLevelMap>().transform;

        thisRT = GetComponent<RectTransform>();

        Arrow_L_Prompt_RT = Arrow_L_Prompt.GetComponent<RectTransform>();
        Arrow_R_Prompt_RT = Arrow_R_Prompt.GetComponent<RectTransform>();
    }

    void Start()
    {
        
    }

    /// <summary>
    /// A new InputActions instance is built on every enable because OnDisable disposes the old one.
    /// Each lambda ignores its context; Act1 to Act5 preview hubs 0 to 4.
    /// </summary>
    void OnEnable()
    {
        inputManager.ActiveDeviceChangeEvent += UpdateActiveDevice;

        Actions = new InputActions();
        Actions.Minimap.PrevMenu.performed += ctx => PreviousHubInput();
        Actions.Minimap.NextMenu.performed += ctx => NextHubInput();
        Actions.Minimap.TeleportConfirm.performed += ctx => ConfirmTeleportInput();
        Actions.Minimap.TeleportCancel.performed += ctx => CancelTeleportInput();
        
        Actions.Minimap.Act1.performed += ctx => PreviewSpecificHub(0);
        Actions.Minimap.Act2.performed += ctx => PreviewSpecificHub(1);
        Actions.Minimap.Act3.performed += ctx => PreviewSpecificHub(2);
        Actions.Minimap.Act4.performed += ctx => PreviewSpecificHub(3);
        Actions.Minimap.Act5.performed += ctx => PreviewSpecificHub(4);

        Actions.Minimap.Enable();
    }

    void OnDisable()
    {
        inputManager.ActiveDeviceChangeEvent -= UpdateActiveDevice;

        Actions.Minimap.Disable();
        // OnEnable makes a new one.
        Actions.Dispose();
    }

    // Update is called once per frame
    void Update()
    {
        if (!previewMode)
        {
            hubUI_currentIndex = plm.currentHubIndex - 1;
            hubIndexShown = hubUI_currentIndex;
            HeaderText.text = hubUIs[hubIndexShown].hubName;

            // Negating the camera's z Euler angle turns the map against the camera's roll: a
            // camera at 30 degrees gives the map -30.
            hubUIs[hubUI_currentIndex].RotationRectTransform.localRotation = Quaternion.Euler(0, 0, -GnomonicCameraScriptLevelMap_Transform.localRotation.eulerAngles.z);

            // Six planes per hub: PlaneRectTransforms needs six entries, and plm.GetGrids must
            // hold grids named hub-plane, e.g. "2-1" to "2-6" for index 1, for FirstOrDefault to
            // find them.
            for (int i = 0; i < 6; i++)
            {
                RectTransform PlaneRT = hubUIs[hubUI_currentIndex].PlaneRectTransforms[i];
                string planeName = (hubUI_currentIndex + 1).ToString() + "-" + (i + 1).ToString();
                Transform planeTransform = plm.GetGrids().FirstOrDefault(obj => obj.name == planeName).transform;
                // The world offset from plm is scaled by 38 UI units per world unit, keeping x and
                // y, so a grid 2 units right of plm sits at x = 76.
                PlaneRT.anchoredPosition = (planeTransform.position - plm.transform.position) * 38;

                if (i == 0) hubUIs[hubUI_currentIndex].GridBGRectTransform.anchoredPosition = PlaneRT.anchoredPosition;
                PlaneRT_HighlightEdits(hubUI_currentIndex, plm.closestGrid.name);
            }
        }
        else if (Time.time - this.lastInput > 15f)
        {
            // Preview times out 15 seconds after the last input stamped in lastInput, returning to
            // the live view.
            CancelTeleport(-1);
        }
    }

    /// <summary>
    /// Highlight new plane on UIRT
    /// </summary>
    /// <param name="hubUI_currentIndex">Current Hub Canvas</param>
    /// <param name="closestGridName">PlayerLevelMap.closestGrid.name</param>
    void PlaneRT_HighlightEdits(int hubUI_currentIndex, string closestGridName)
    {
        currentPlaneRT = null;

        // Only the part after the dash is used, so "2-4" gives index 3 and the plane is taken from
        // the hub passed in, not the one in the name.
        currentPlaneIndex = int.Parse(closestGridName.Split('-')[1]) - 1; // extract 3rd digit from "1-3" (Hub 1, Plane 3)

        currentPlaneRT = hubUIs[hubUI_currentIndex].PlaneRectTransforms[currentPlaneIndex];

        // Every plane is reset to white, keeping its alpha, and to scale 1, so only the closest
        // plane stays highlighted afterwards.
        foreach (RectTransform rt in hubUIs[hubUI_currentIndex].PlaneRectTransforms)
        {
            planeRT_Image = null;
            planeRT_ChildImage = null;

            planeRT_Image = rt.GetComponent<Image>();
            planeRT_ChildImage = rt.transform.GetChild(0).GetComponent<Image>();

            planeRT_Image.color = new Color(1f, 1f, 1f, planeRT_Image.color.a);
            planeRT_ChildImage.color = Color.white;

            rt.localScale = Vector2.one;
        }

        currentPlaneRT_Image = null;
        currentPlaneRT_ChildImage = null;

        currentPlaneRT_Image = currentPlaneRT.GetComponent<Image>();
        currentPlaneRT_ChildImage = currentPlaneRT.transform.GetChild(0).GetComponent<Image>();

        // The closest plane turns yellow, keeping its alpha, and grows to 1.2 scale.
        currentPlaneRT_Image.color = new Color(1f, 1f, 0f, currentPlaneRT_Image.color.a);
        currentPlaneRT_ChildImage.color = Color.yellow;

        currentPlaneRT.localScale = new Vector2(1.2f, 1.2f);
    }

    #region Hub Switching
    /// <summary>
    /// Indices at or past the hub count are ignored, so Act keys for hubs that are not set up do
    /// nothing.
    /// </summary>
    void PreviewSpecificHub(int hubIndex)
    {
        if (hubIndex < hubUIs.Count)
        {
            this.lastInput = Time.time;
            hubIndexShown = hubIndex;
            Preview();
        }
    }

    /// <summary>
    /// Next and previous input only act while the game is paused.
    /// </summary>
    void NextHubInput()
    {
        if (GameManager.Instance.paused) NextHub();
    }

    void PreviousHubInput()
    {
        if (GameManager.Instance.paused) PreviousHub();
    }

    public void NextHub()
    {
        this.lastInput = Time.time;
        // Wraps around: with 4 hubs, shown index 3 goes to 0.
        hubIndexShown = (hubIndexShown + 1) % hubUIs.Count;
        Preview();
    }

    public void PreviousHub()
    {
        this.lastInput = Time.time;
        // Adding Count before the modulo keeps the result non-negative: with 4 hubs, 0 goes to (0
        // - 1 + 4) % 4 = 3.
        hubIndexShown = (hubIndexShown - 1 + hubUIs.Count) % hubUIs.Count;
        Preview();
    }

    void Preview()
    {
        // Choosing the hub the player is already in leaves preview instead.
        if (hubUI_currentIndex != hubIndexShown)
        {
            previewMode = true;

            foreach (HubUI ui in hubUIs)
            {
                ui.hub.gameObject.SetActive(false);
            }
            hubUIs[hubIndexShown].hub.gameObject.SetActive(true);

            hubReached = GameManager.Instance.HubsReached > hubIndexShown;
            // An unreached hub shows the lock and hides both buttons.
            Lock.SetActive(!hubReached);
            TeleportButton.SetActive(hubReached);
            CancelButton.SetActive(hubReached);

            TeleportPrompt.SetActive(true);

            HeaderText.text = hubUIs[hubIndexShown].hubName;
            EventSystem.current.SetSelectedGameObject(null);
        }
        else
        {
            CancelTeleport(-1);
        }
    }

    /// <summary>
    /// True only while previewing a hub other than the current one that has been reached;
    /// ConfirmTeleport checks it before teleporting.
    /// </summary>
    public bool Teleportable() => previewMode && hubUI_currentIndex != hubIndexShown && GameManager.Instance.HubsReached > hubIndexShown;

    void ConfirmTeleportInput()
    {
        // The action needs pause, except while the active device is the mouse, when it is accepted
        // regardless.
        if (GameManager.Instance.paused || activeDevice == GetDeviceType.Mouse) ConfirmTeleport();
    }

    void CancelTeleportInput()
    {
        if (GameManager.Instance.paused || activeDevice == GetDeviceType.Mouse) CancelTeleport(-1);
    }

    public void ConfirmTeleport()
    {
        this.lastInput = Time.time;
        if (Teleportable())
        {
            plm.timeEnteredHub = Time.time;
            // plm takes the one-based hub number. CancelTeleport runs afterwards, so it shows
            // whatever hub plm.currentHubIndex names once ActivateHub returns.
            plm.ActivateHub(hubIndexShown + 1, true);
            CancelTeleport(-1);
        }
    }

    /// <summary>
    /// With the default -1 it only leaves preview. Outside preview, a one-based hub number that
    /// differs from the shown hub switches the view through ShowCorrectHub. Nothing changes while
    /// this object is inactive, but lastInput is still stamped.
    /// </summary>
    public void CancelTeleport(int currentHubIndex = -1)
    {
        this.lastInput = Time.time;
        if (this.gameObject.activeSelf)
        {
            if (previewMode)
            {
                previewMode = false;

                TeleportPrompt.SetActive(false);

                foreach (HubUI ui in hubUIs)
                {
                    ui.hub.gameObject.SetActive(false);
                }
                hubUIs[plm.currentHubIndex - 1].hub.gameObject.SetActive(true);

                EventSystem.current.SetSelectedGameObject(null);
            }
            else if (currentHubIndex != -1 && currentHubIndex - 1 != hubIndexShown)
            {
                ShowCorrectHub(currentHubIndex - 1);
            }
        }
    }
    #endregion

    #region Anim
    /// <summary>
    /// Prompts are refreshed for the current device before growing. Any running size animation is
    /// stopped so two coroutines never drive the same RectTransforms.
    /// </summary>
    public void LerpLarge()
    {
        if (this.gameObject.activeSelf)
        {
            UpdateActiveDevice();

            if (currentLerpCoroutine != null)
            {
                StopCoroutine(currentLerpCoroutine);
            }
            currentLerpCoroutine = StartCoroutine(LerpSize(0.5f, true));
        }
    }

    public void LerpSmall()
    {
        if (this.gameObject.activeSelf)
        {
            if (currentLerpCoroutine != null)
            {
                StopCoroutine(currentLerpCoroutine);
            }
            currentLerpCoroutine = StartCoroutine(LerpSize(0.5f, false));
        }
    }

    /// <summary>
    /// Each run starts from the current values, so an interrupted animation carries on smoothly.
    /// Enlarged: position (-100,-50), map 350x350, header 300x50, prompts tinted; small: (-50,-50),
    /// 250x250, 250x40, prompts cleared.
    /// </summary>
    private IEnumerator LerpSize(float duration = 0.5f, bool enlarge = true)
    {
        float elapsedTime = 0f;

        Vector2 thisRTStartPos = thisRT.anchoredPosition;
        Vector2 mapRTStartSize = mapRT.sizeDelta;
        Vector2 headerRTStartSize = headerRT.sizeDelta;

        Vector2 thisRTResultPos = new Vector2(enlarge ? -100 : -50, -50);
        Vector2 mapRTResultSize = new Vector2(enlarge ? 350 : 250, enlarge ? 350 : 250);
        Vector2 headerRTResultSize = new Vector2(enlarge ? 300 : 250, enlarge ? 50 : 40);

        Color promptStartColor = Arrow_L_Prompt.color;
        Color promptResultColor = enlarge ? new Color(0.9f, 0.4f, 1, 1) : Color.clear;

        while (elapsedTime < duration)
        {
            // The final frame overshoots the duration, and SmoothStep clamps its input to 0..1, so
            // the end values are reached exactly.
            elapsedTime += Time.deltaTime;
            // SmoothStep applied twice gives a steeper ease: at a ratio of 0.25 the inner value is
            // 0.15625 and the outer about 0.066.
            float progress = Mathf.SmoothStep(0, 1, Mathf.SmoothStep(0, 1, elapsedTime / duration));

            thisRT.anchoredPosition = Vector2.Lerp(thisRTStartPos, thisRTResultPos, progress);
            mapRT.sizeDelta = Vector2.Lerp(mapRTStartSize, mapRTResultSize, progress);
            headerRT.sizeDelta = Vector2.Lerp(headerRTStartSize, headerRTResultSize, progress);

            // Both arrows lerp from the left arrow's starting color.
            Arrow_L_Prompt.color = Color.Lerp(promptStartColor, promptResultColor, progress);
            Arrow_R_Prompt.color = Color.Lerp(promptStartColor, promptResultColor, progress);

            yield return null;
        }
    }
    #endregion
    #region Hints
    /// <summary>
    /// Gamepad gets Xbox sprites and PSController gets PlayStation ones; any other device hides the
    /// arrows by scaling them to zero and uses the keyboard texts.
    /// </summary>
    void UpdateActiveDevice()
    {
        activeDevice = inputManager.GetActiveDevice();

        if (activeDevice == GetDeviceType.Gamepad)
        {
            XBox();
        }
        else if (activeDevice == GetDeviceType.PSController)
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
        Arrow_L_Prompt_RT.localScale = Vector2.one;
        Arrow_R_Prompt_RT.localScale = Vector2.one;

        Arrow_L_Prompt.sprite = xBox_LB;
        Arrow_R_Prompt.sprite = xBox_RB;

        // Confirm and cancel texts change only while paused, whereas Others sets them every time.
        if (GameManager.Instance.paused)
        {
            TeleportConfirmText.text = XBoxPrompts[0];
            TeleportCancelText.text = XBoxPrompts[1];
        }
    }

    void Playstation()
    {
        Arrow_L_Prompt_RT.localScale = Vector2.one;
        Arrow_R_Prompt_RT.localScale = Vector2.one;

        Arrow_L_Prompt.sprite = PS_L1;
        Arrow_R_Prompt.sprite = PS_R1;

        if (GameManager.Instance.paused)
        {
            TeleportConfirmText.text = PlaystationPrompts[0];
            TeleportCancelText.text = PlaystationPrompts[1];
        }
    }

    void Others()
    {
        Arrow_L_Prompt_RT.localScale = Vector2.zero;
        Arrow_R_Prompt_RT.localScale = Vector2.zero;

        TeleportConfirmText.text = KeyboardPrompts[0];
        TeleportCancelText.text = KeyboardPrompts[1];
    }
    #endregion

    // Called in EventTrigger in each grid of minimap
    // Placed here instead of button / gridsystem for EventSystem purposes
    public void LastInputted()
    {
        this.lastInput = Time.time;
    }

    /// <summary>
    /// Switches the live view straight to zero-based hubID without previewing; CancelTeleport calls
    /// it when passed a hub number.
    /// </summary>
    void ShowCorrectHub(int hubID)
    {
        hubUI_currentIndex = hubID;
        hubIndexShown = hubUI_currentIndex;
        previewMode = false;

        foreach (HubUI ui in hubUIs)
        {
            ui.hub.gameObject.SetActive(false);
        }
        hubUIs[hubIndexShown].hub.gameObject.SetActive(true);

        HeaderText.text = hubUIs[hubIndexShown].hubName;
        EventSystem.current.SetSelectedGameObject(null);
    }
}
