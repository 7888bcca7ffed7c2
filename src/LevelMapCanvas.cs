/*
 * Manages the level-map canvas overlays. It toggles the hub minimap, tab notification, scrolling
 * credits and finale timer, routes intro, comic and movement hints through HintsMessageManager,
 * and shows the level title through an Animator. Awake caches references and applies settings, and
 * Update opens the intro comic once when a level named "Beginning" is loaded outside a hub.
 * UpdateLevelNameText builds the title from the level tag and a localized name, and the title's
 * animation triggers are set separately.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using typography;

public class LevelMapCanvas : MonoBehaviour
{
    [SerializeField] private TMP_Text tmp_levelName;
    [SerializeField] private Animator tmp_levelName_Animator;
    [SerializeField] private Animator tmp_Controls_Animator;
    [SerializeField] private List<CustomHintScript> MovementTutHints;

    [SerializeField] private InputManager inputManager;

    public bool ControlsDisplayed;

    [SerializeField] private GameObject IntroComicGO;

    [SerializeField] private GameObject HubMinimap;

    [SerializeField] private GameObject TabNotif;

    private LevelManager levelManager;

    [SerializeField] SettingsMenuScript settingsMenuScript;

    [SerializeField] private CustomHintScript ComicHint;

    [SerializeField] private GameObject ScrollingCredits;

    [SerializeField] private GameObject FinaleTimer;

    private CustomHintScript IntroHint;

    private string levelTag;
    private string localizedLevelName;

    void Awake()
    {
        levelManager = FindObjectOfType<LevelManager>();
        // The serialized animator is replaced by the Animator on the title text.
        tmp_levelName_Animator = tmp_levelName.GetComponent<Animator>();
        // Found by child name, so a child named "TMP_NewHints IntroComic" must exist under this
        // transform.
        IntroHint = this.transform.Find("TMP_NewHints IntroComic").GetComponent<CustomHintScript>();

        settingsMenuScript.SetupReferences();
        settingsMenuScript.ApplyChanges();
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        
    }

    void Update()
    {
        // Runs once: ControlsDisplayed latches on the first frame that is not first-loaded, not in
        // a hub and has a level, whether or not the comic opened.
        if (!ControlsDisplayed && !GameManager.Instance.firstLoaded && !GameManager.Instance.inHub && GameManager.Instance.currentLevelSO != null)
        {
            // Compares the untranslated display name, so the check does not depend on the locale.
            if (GameManager.Instance.currentLevelSO.levelDisplayName == "Beginning")
            {
                OpenIntroComic();
                FindObjectOfType<Player>().comicPlaying = true;
            }

            ControlsDisplayed = true;
        }
    }

    #region UI Activations
    public void ToggleHubMinimap(bool state)
    {
        this.HubMinimap.SetActive(state);
    }
    
    private void OpenIntroComic()
    {
        IntroComicGO.SetActive(true);
    }

    public void OpenTabNotif()
    {
        this.TabNotif.SetActive(true);
    }

    public void OpenScrollingCredits(bool choseToAscend)
    {
        Debug.LogWarning(choseToAscend);
        // The flag is set before SetActive, so it is in place when the credits object's enable
        // callbacks run.
        this.ScrollingCredits.GetComponent<ScrollingCredits>().choseToAscend = choseToAscend;
        this.ScrollingCredits.SetActive(true);
    }

    public void OpenFinaleTimer(float countdownTime, LevelSO initiatorSOLevel)
    {
        this.FinaleTimer.SetActive(true);
        // The timer object is activated first, then given the countdown length and the level that
        // started it.
        this.FinaleTimer.GetComponent<FinaleTimer>().StartCountdown(countdownTime, initiatorSOLevel);
    }

    public void CloseFinaleTimer()
    {
        this.FinaleTimer.SetActive(false);
    }

    public bool IsScrollingCreditsActive() => this.ScrollingCredits.activeSelf;

    public void CloseScrollingCredits()
    {
        this.ScrollingCredits.SetActive(false);
    }
    #endregion

    #region Comic UI
    public void ActivateIntroHint()
    {
        HintsMessageManager.Instance.SetCurrentHint(IntroHint);
        IntroHint.ActivateHint();
    }

    public void DeactivateIntroHint()
    {
        IntroHint.DeactivateHint();
    }

    public void ActivateComicHint()
    {
        // If comic is already shown, just show comic page, don't open comic again
        if (HintsMessageManager.Instance.GetCurrentHint().HintActive && HintsMessageManager.Instance.GetCurrentHint() == ComicHint) return;
        // Otherwise the comic hint becomes the current hint before it is activated, as every hint
        // here is.
        HintsMessageManager.Instance.SetCurrentHint(ComicHint);
        ComicHint.ActivateHint();
    }

    public void DeactivateComicHint()
    {
        ComicHint.DeactivateHint();
        ComicHint.SetHintInactive();
    }
    #endregion

    #region Controls UI
    public void SetControlsText()
    {
        // Each hint becomes current in turn, so after the loop the last entry in MovementTutHints
        // is the current hint.
        foreach (CustomHintScript HintText in MovementTutHints)
        {
            HintsMessageManager.Instance.SetCurrentHint(HintText);
            HintText.ActivateHint();
        }
    }

    private void OnLocalizedStringChanged_Controls(string localizedText)
    {
    }

    public LocalizedString comicTutLoc;
    public LocalizedString movementTutLoc;
    public LocalizedString dimensionTutLoc;
    public LocalizedString dimensionHubTutLoc;

    public void DeActivateControlsBG()
    {
    }
    #endregion

    #region LevelName UI
    public void SetNotInLevel()
    {
        // Clears the title and drops a pending Activate trigger; the fast fade-out fires only if
        // layer 0 is in the fade-in state.
        tmp_levelName.text = "";
        tmp_levelName_Animator.ResetTrigger("Activate");
        if (tmp_levelName_Animator.GetCurrentAnimatorStateInfo(0).IsName("TitleFadeIn"))
        {
            tmp_levelName_Animator.SetTrigger("FastDeactivate");
        }
    }

    public void UpdateLevelNameText(LevelSO currentLevelSO)
    {
        levelTag = null;
        localizedLevelName = null;

        levelTag = levelManager.GetLevelTag(currentLevelSO);
        // The display name is the key in "Level Names Table"; an entry that is missing comes back
        // empty or as a "No translation found for" message.
        localizedLevelName = LocalizationSettings.StringDatabase.GetLocalizedString("Level Names Table", currentLevelSO.levelDisplayName);

        // If localized level name isn't found, just use level display name
        if (string.IsNullOrEmpty(localizedLevelName) || localizedLevelName.StartsWith("No translation found for "))
        { 
            localizedLevelName = currentLevelSO.levelDisplayName; 
        }

        // The tag and name are joined with one space.
        tmp_levelName.text = levelTag + " " + localizedLevelName;
    }

    public void ActivateDisplayLevelName()
    {
        // Starts the title only from Idle, so calls made during a fade do nothing.
        if (tmp_levelName_Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            tmp_levelName_Animator.SetTrigger("Activate");
        }
    }
    #endregion
}
