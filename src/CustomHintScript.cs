/*
 * Shows an on-screen control hint whose text comes from a localized string, with TAG and TAG2
 * swapped for button-prompt sprites that match the current device, and hides it once the player
 * has used the bound actions. Activation first asks HintsMessageManager, which holds a single
 * current hint and compares priority levels. A set of location flags must then allow the hint to
 * appear. Update runs the showing hint: an intrusive hint takes inGame away, the default case
 * counts frames in which the chosen actions are used, and a repeatable hint shows again on a
 * timer. The text is rebuilt on enable, on activation, on any performed action and on locale
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using typography;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class CustomHintScript : MonoBehaviour
{
    [Header("CONFIG")]
    [SerializeField] InputManager InputManager;
    [SerializeField] GameObject Filter;
    [SerializeField] bool isInitialHint;
    TMP_Text HintsTXT;
    Animator TMP_Hints_Animator;
    /// <summary>
    /// Counts down once per frame for each chosen action in use. The deactivate methods reset it to
    /// the number of action names.
    /// </summary>
    int ActionsLeft;
    [Tooltip("Whether to give it a background")]
    [SerializeField] bool hasHintBG;
    [Tooltip("Reference it HintBG if required")]
    [SerializeField] Animator HintBG_Animator;
    [SerializeField] public bool HintActive;
   

    /// <summary>
    /// Holds one entry per name in InputActionName, in the same order, each looked up in this
    /// object's own Actions instance.
    /// </summary>
    List<InputAction> ChosenActions;
    /// <summary>
    /// This component creates its own instance in Awake and disposes it in OnDestroy.
    /// </summary>
    InputActions Actions;


    #region HINTS CONFIG

    #region BOOLS
    [Header("HINTS CONFIG")]

    [SerializeField] bool isIntrusive;

    [SerializeField] bool DoesActivateOnStart;

    [Tooltip("Default case is hint will go away when pressing keybind")]
    [SerializeField] bool UsesDefaultDisableCase;
    [Tooltip(@"Bigger number means the hint is higher priority
If a hint with same or higher priority level is playing, this hint will not display")]
    [SerializeField] int PriorityLevel;

    [SerializeField] bool UsesFilter;

    #endregion

    [Tooltip("Check Input actions for this, eg Gameplay/GnomonicSwitch" + @"
If this is left blank, the hint will disable itself to avoid compilation errors")]
    [SerializeField] List<string> InputActionName;
    [Tooltip(@"Use 'TAG' to indicate when sprite should be used, 'TAG2' to use secondary sprites, 'NEW LINE' for new lines")]
    [SerializeField] List<string> HintBuild;
    [SerializeField] bool ActiveEverywhere;
    Match match;
    bool isAlreadyCompleted;
    [Tooltip("Used to determine if level specific hint")]
    [SerializeField] bool OnlyInLevels;
    [Tooltip("Used to determine if hub specific hint")]
    [SerializeField] bool OnlyInHub;
    [Tooltip("Used in areas where other planes can be accessed")]
    [SerializeField] bool OnlyIn2DAreas;

    [Tooltip("Only use if this is hint is specific to a level")]
    [SerializeField] string LevelNameSpecific;
    [Tooltip("Only use if this is hint is specific to a GameObject")]
    [SerializeField] string GameObjectNameSpecific;
    /// <summary>
    /// Holds the seconds since the hint last repeated or a chosen action was performed, scaled by
    /// timeModifier.
    /// </summary>
    [SerializeField] float passedTime;

    string Hint;
    string Control;
    string Control2;

    #endregion

    #region REPEATABLE HINT STUFF
    [Header("REPEATABLE HINTS")]
    [SerializeField] bool IsRepeatable;
    [SerializeField] float RepeatTime;
    [SerializeField] bool RepeatTimeIncrementsOverTime;
    [SerializeField] float RepeatTimeMultiplier;

    [System.Serializable]
    public class HintandIndex
    {
        public string HintTXT;
        public int Value;
    }
    #endregion


    #region SPRITE RECOMMENDED ON

    [Header("SPRITE")]
    [Tooltip("Please note auto generate may not work, recommended to input sprites manually")]
    [SerializeField] bool AutomaticallyGenerateSprite;
    [SerializeField] string KeyboardSprite;
    [SerializeField] string XboxSprite;
    [SerializeField] string PlaystationSprite;

    [SerializeField] string SecondKeyboardSprite;
    [SerializeField] string SecondXboxSprite;
    [SerializeField] string SecondPlaystationSprite;
    #endregion

    #region Localization

    [Header("Localization")]
    [Tooltip("Key in the Localization Table for this hint text")]
    [SerializeField] string LocalizationKey;

    #endregion


    private void Awake()
    {

        foreach (var str in InputActionName)
        {
            // Deactivating the object does not stop this loop or the rest of Awake, so the lists
            // below are still built.
            if (str == string.Empty)
            {
                Debug.LogError("Input Action Name is false," + gameObject.name + " will be deactivated");
                gameObject.SetActive(false);
            }
        }

        ChosenActions = new List<InputAction>();
        Actions = new InputActions();
        foreach (var action in InputActionName)
        {
            ChosenActions.Add(Actions.FindAction(action));
        }
        TMP_Hints_Animator = GetComponent<Animator>();
        HintsTXT = GetComponent<TMP_Text>();

        // Update ends the hint only below zero, so it needs one more counted frame than there are
        // names. With two names, three counted frames are needed.
        ActionsLeft = InputActionName.Count;
    }

    void Start()
    {
        if (isInitialHint)
        {
            // Making this the manager's current hint from the start means later hints are weighed
            // against its priority.
            HintsMessageManager.Instance.SetCurrentHint(this);
        }
        if (DoesActivateOnStart && !IsRepeatable)
        {
            // Repeatable hints skip this because their first showing comes from the timer in
            // Update.
            Invoke(nameof(ActivateHint), 0.25f);
        }
        // OnEnable runs before Start and has already built Hint, so this shows that text.
        HintsTXT.text = Hint;
    }
    void OnEnable()
    {
        Actions.Gameplay.Enable();
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        foreach (var action in ChosenActions)
        {
            action.Enable();
        }
        GenerateHintText();

        // Enumerating Actions covers every action in the asset, not just the chosen ones. Any
        // input therefore rebuilds the text, and the prompts follow a change of device.
        foreach (var action in Actions)
        {
            action.performed += HandleInputChange;
        }
    }

    void OnDisable()
    {
        Actions.Gameplay.Disable();
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        foreach (var action in Actions)
        {
            action.performed -= HandleInputChange;
        }
    }

    void OnDestroy()
    {
        Actions.Dispose();
    }

    void OnLocaleChanged(Locale newLocale)
    {
        GenerateHintText();
    }

    void HandleInputChange(InputAction.CallbackContext ctx)
    {
        GenerateHintText();
    }

    void Update()
    {

        if (HintActive)
        {
            if (UsesFilter)
            {
                Filter.SetActive(true);
            }
            if (isIntrusive)
            {
                GameManager.Instance.inGame = false;
                // The position is set again every frame while the hint is showing. Screen.height /
                // 2 uses integer division.
                GetComponent<RectTransform>().anchoredPosition = new Vector2(0, Screen.height / 2);
                foreach (var action in ChosenActions)
                {
                    action.Enable();
                }
            }
            if (UsesDefaultDisableCase)
            {
                foreach (var action in ChosenActions)
                {
                    // A held action counts on every frame it is in progress. With one name,
                    // holding it for two frames takes ActionsLeft from 1 to -1 and ends the hint.
                    if (action.WasPerformedThisFrame() || action.IsInProgress())
                    {
                        ActionsLeft--;
                    }
                }
            }
            if (ActionsLeft < 0)
            {

                DeactivateHint();
                // DeactivateHint clears HintActive only for intrusive or repeatable hints, so this
                // call clears it for every kind.
                SetHintInactive();
            }
        }
        else
        {
            if (IsRepeatable)
            {
                // While timeModifier is 0, set by PauseHint, the timer does not advance.
                passedTime += Time.deltaTime * timeModifier;


                if (passedTime > RepeatTime)
                {
                    // prevents stutter
                    TMP_Hints_Animator.ResetTrigger("FastDeactivate");
                    ActivateHint();
                    // The timer resets and RepeatTime grows even when ActivateHint declines to
                    // show the hint. With RepeatTime 10 and multiplier 1.5, the waits are 10, 15,
                    // then 22.5 seconds.
                    passedTime = 0;
                    if (RepeatTimeIncrementsOverTime)
                    {
                        RepeatTime *= RepeatTimeMultiplier;
                    }
                }
            }
        }
        // This runs whether or not the hint is showing, so using the action postpones the next
        // repeat.
        foreach (var action in ChosenActions)
        {
            if(action.WasPerformedThisFrame())
            passedTime = 0f;
        }
    }

    /// <summary>
    /// Holds 1 while the repeat timer runs and 0 while PauseHint has frozen it.
    /// </summary>
    float timeModifier = 1;

    public void ActivateHint()
    {
        // When the check returns false, the manager has already fast-deactivated its current hint
        // and made this one current. If this hint was already current, that includes itself, which
        // is why FastDeactivate is reset further down.
        if (HintsMessageManager.Instance.isHigherPriorityHintPlaying(this))
        {
            // A non-repeatable hint keeps retrying every 0.25 seconds until nothing of higher
            // priority is showing. A repeatable hint waits for its next timer cycle instead.
            if (!IsRepeatable) Invoke(nameof(ActivateHint), .25f);
            return;
        }
        // The flags below are alternatives: any one that matches lets the hint appear. With every
        // flag off and both names empty, the hint never appears.
        bool canAppear = false;
        if (OnlyInLevels && !GameManager.Instance.inHub)
        {
            canAppear = true;
        }

        if (OnlyIn2DAreas && GameManager.Instance.inHub)
        {
            canAppear = true;
        }
        else if (GameManager.Instance.currentLevelSO != null && OnlyIn2DAreas && GameManager.Instance.currentLevelSO.UsesMoreThanOnePlane)
        {
            canAppear = true;
        }

        if (GameManager.Instance.inHub && OnlyInHub)
        {
            canAppear = true;
        }
        if (ActiveEverywhere)
        {
            canAppear = true;
        }

        if (LevelNameSpecific != string.Empty && (!GameManager.Instance.inHub && GameManager.Instance.currentLevelSO != null) && GameManager.Instance.currentLevelSO.levelDisplayName == LevelNameSpecific)
        {
            canAppear = true;
        }

        // A found GameObject converts to true, so this matches when an active object with that
        // name exists.
        if (GameObjectNameSpecific != string.Empty && GameObject.Find(GameObjectNameSpecific) != false)
        {
            canAppear = true;
        }

        if (!canAppear)
        {
            return;
        }

        HintActive = true;
        // Animator triggers stay set until they are consumed. Clearing the hide triggers stops a
        // queued hide from firing right after Activate.
        TMP_Hints_Animator.ResetTrigger("FastDeactivate");
        TMP_Hints_Animator.ResetTrigger("Deactivate");
        TMP_Hints_Animator.SetTrigger("Activate");
        if (hasHintBG)
        {
            HintBG_Animator.ResetTrigger("FastDeactivate");
            HintBG_Animator.ResetTrigger("Deactivate");
            HintBG_Animator.SetTrigger("Activate");
        }
        GenerateHintText();

    }

    /// <summary>
    /// Hides at once and always clears HintActive, unlike the deactivate methods, which clear it
    /// only for intrusive or repeatable hints; a showing intrusive hint gives inGame back, as they do.
    /// </summary>
    public void TurnHintOff()
    {
        if (isIntrusive && HintActive)
        {
            GameManager.Instance.inGame = true;
        }
        TMP_Hints_Animator.ResetTrigger("Activate");
        TMP_Hints_Animator.ResetTrigger("Deactivate");
        TMP_Hints_Animator.SetTrigger("FastDeactivate");
        if (hasHintBG)
        {
            HintBG_Animator.ResetTrigger("Activate");
            HintBG_Animator.ResetTrigger("Deactivate");
            HintBG_Animator.SetTrigger("FastDeactivate");
        }

        // The count is reset so the next showing again needs the full number of presses.
        ActionsLeft = InputActionName.Count;
        if (UsesFilter)
        {
            Filter.SetActive(false);
        }
        HintActive = false;
    }
    /// <summary>
    /// Unlike TurnHintOff, this does not clear the other triggers. For a hint that is neither
    /// intrusive nor repeatable, HintActive stays set, so Update keeps counting presses until it
    /// ends the hint itself.
    /// </summary>
    public void FastDeativateHint()
    {
        TMP_Hints_Animator.SetTrigger("FastDeactivate");
        if (hasHintBG)
        {
            HintBG_Animator.SetTrigger("FastDeactivate");
        }
        if (UsesFilter)
        {
            Filter.SetActive(false);
        }
        if (isIntrusive)
        {
            GameManager.Instance.inGame = true;
            HintActive = false;
        }
        if (IsRepeatable)
        {
            HintActive = false;
        }
        ActionsLeft = InputActionName.Count;
    }
    /// <summary>
    /// This matches FastDeativateHint except that it fires the slower Deactivate trigger.
    /// </summary>
    public void DeactivateHint()
    {
        TMP_Hints_Animator.SetTrigger("Deactivate");
        if (hasHintBG)
        {
            HintBG_Animator.SetTrigger("Deactivate");
        }
        if (UsesFilter)
        {
            Filter.SetActive(false);
        }
        if (isIntrusive)
        {
            GameManager.Instance.inGame = true;
            HintActive = false;
        }
        if (IsRepeatable)
        {
            HintActive = false;
        }
        ActionsLeft = InputActionName.Count;
    }
    public void SetHintInactive()
    {
        HintActive = false;
    }

    public void PauseHint()
    {
        // The timer is frozen only for these kinds; the hint is hidden in every case.
        if (IsRepeatable || DoesActivateOnStart)
        {
            timeModifier = 0;
        }
        TurnHintOff();
    }

    public void ResumeHint()
    {
        // Restarts the timer that PauseHint froze, so a repeatable hint counts on to its next repeat.
        if (IsRepeatable || DoesActivateOnStart || isIntrusive)
        {
            timeModifier = 1;
        }
    }

    /// <summary>
    /// Does nothing when the hint is not showing; otherwise hides it and resumes the timer after the
    /// delay.
    /// </summary>
    public void TemporarilyDisableDuringTransition(float delay = 0.25f)
    {
        if (!HintActive) return;
        PauseHint();
        Invoke(nameof(ResumeHint), delay);
    }

    #region HintStuff
    void GenerateHintText()
    {
        // Hint is reset first, so an empty LocalizationKey leaves the text blank.
        Hint = "";
        string LocalisedStr = "";
        if (!string.IsNullOrEmpty(LocalizationKey))
        {
            LocalisedStr = LocalizationSettings.StringDatabase.GetLocalizedString("Hints", LocalizationKey);

            // When the table has no entry or returns nothing, the raw key is shown in place of a
            // translation.
            if (LocalisedStr.StartsWith("No translation found for ") || string.IsNullOrEmpty(LocalisedStr))
            {
                LocalisedStr = LocalizationKey;
            }
        }


        if (AutomaticallyGenerateSprite)
        {
            // The action names are wrapped into one template. For the names A and B this gives
            // "{A} {B}". Control2 is not set on this path and keeps its earlier value.
            Control = CompleteTextWithButtonPromptSprite.ReplaceActiveBindings("{" + string.Join("} {", InputActionName) + "}", InputManager, GameManager.Instance.Sprites);
        }
        else
        {
            InputDevice device = GlobalInputManager.Instance.GetDevice();

            // Mouse and no input yet (no device) count as keyboard; a PlayStation pad takes the
            // PlayStation prompts, any other gamepad the Xbox prompts.
            if (device is Keyboard || device is Mouse || device == null)
            {
                Control = KeyboardSprite;
                Control2 = SecondKeyboardSprite;
            }
            else if(device is Gamepad && !(device is DualShockGamepad))
            {
                Control = XboxSprite;
                Control2 = SecondXboxSprite;
            }
            else
            {
                Control = PlaystationSprite;
                Control2 = SecondPlaystationSprite;
            }
        }
       
        if (!string.IsNullOrEmpty(LocalisedStr))
        {
            // TAG2 is replaced first because TAG is its prefix. Replacing TAG first would turn
            // TAG2 into the first sprite followed by "2".
            Hint = LocalisedStr.Replace("TAG2", Control2);
            Hint = Hint.Replace("TAG",Control);
        }
        HintsTXT.text = Hint;

    }

    /// <summary>
    /// HintsMessageManager compares this value: a strictly higher level replaces a showing hint,
    /// while an equal level waits unless the current hint is inactive or is this one.
    /// </summary>
    public int GetHintPriorityLevel()
    {
        return PriorityLevel;
    }

    void SetControlText()
    {
        Control = CompleteTextWithButtonPromptSprite.ReplaceActiveBindings("{" + string.Join("} {", InputActionName) + "}", InputManager, GameManager.Instance.Sprites);
    }

    void SetTextManually()
    {
        if (InputManager.GetActiveDevice() == GetDeviceType.Keyboard)
        {
            Control = KeyboardSprite;
        }
        else if (InputManager.GetActiveDevice() == GetDeviceType.Gamepad)
        {
            Control = XboxSprite;
        }
        else
        {
            Control = PlaystationSprite;
        }
    }

    private string ExtractInput(string binding, string deviceType)
    {
        switch (deviceType)
        {
            case "Keyboard":
                match = Regex.Match(binding, @"<Keyboard>/(\w+)");
                return "Key_" + match.Groups[1].Value;

            case "Xbox":
                match = Regex.Match(binding, @"<Gamepad>/(\w+)");
                return "Gamepad_" + match.Groups[1].Value;

            case "Playstation":
                match = Regex.Match(binding, @"<Gamepad>/(\w+)");
                return "Gamepad_" + match.Groups[1].Value;

            default:
                return "";
        }
    }
    #endregion

}
