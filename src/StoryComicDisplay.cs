/*
 * Steps through a comic one panel at a time. The first panel appears on enable, and each press of
 * the next-panel input shows the next one, optionally hiding the previous panel after 0.3 seconds
 * or every panel shown so far. Past the last panel, a normal comic needs one more press before it
 * closes through StoryEvents.CloseComic. The story-menu copy instead enables and selects its menu
 * button, and only that copy closes on the cancel or toggle input. Awake marks the game as not in
 * play and the comic as open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Per panel: replacePrevious hides only the last panel shown, after a short delay, while
/// replaceAllPrevious hides every panel shown before it at once.
/// </summary>
[System.Serializable]
public class ComicPanels
{
    public GameObject panelObject;
    public bool replacePrevious;
    public bool replaceAllPrevious;
}

public class StoryComicDisplay : MonoBehaviour
{
    [SerializeField] private bool triggerComicEndEvent;
    [SerializeField] private bool photoComic;
    [SerializeField] private bool strangerReveal;
    [SerializeField] private bool isEnding;
    
    public List<ComicPanels> panelList = new List<ComicPanels>();

    /// <summary>
    /// Set on the first press after the last panel, so the next press closes the comic.
    /// </summary>
    private bool closeOnNext = false;

    private InputActions inputActions;

    private InputAction continueButton;
    private InputAction cancelButton;

    private InputAction closeStoryMenu;
    
    private GameObject panelToShow;
    private GameObject previousPanel;
    private int panelIndex;

    public bool isStoryMenu;
    public GameObject storyMenuButton;
    public BoundaryBlocks boundaryBlocks;

    public List<GameObject> ActivePanels = new List<GameObject>();
    
    private void Start()
    {
        closeOnNext = false;
    }

    private void Update()
    {
        if (cancelButton.WasPressedThisFrame() || closeStoryMenu.WasPressedThisFrame())
        {
            if (isStoryMenu)
            { 
                EndComicDisplay();
                StoryEvents.current.CloseStoryMenu();
            }
        }
    }

    
    /// <summary>
    /// The actions are created here, before OnEnable enables them, and GetNextPanel is subscribed
    /// once, so re-enabling the object adds no second handler.
    /// </summary>
    private void Awake()
    {
        inputActions = new InputActions();
        continueButton = inputActions.UI.NextStoryComicPanel;
        continueButton.performed += GetNextPanel;
        cancelButton = inputActions.UI.Cancel;
        closeStoryMenu = inputActions.UI.ToggleStoryMenu;
        GameManager.Instance.inGame = false;
        StoryEvents.current.comicOpen = true;
    }

    private void OnEnable()
    {
        continueButton.Enable();
        cancelButton.Enable();
        closeStoryMenu.Enable();
        panelIndex = 0;
        GetNextPanel();
    }

    private void OnDisable()
    {
        continueButton.Disable();
        cancelButton.Disable();
        closeStoryMenu.Disable();
    }

    void EnablePanel(GameObject panel)
    {
        try
        {
            // The new panel is added to ActivePanels only after these checks, so its own
            // replaceAllPrevious flag never hides it.
            if (panelList[panelIndex].replacePrevious)
            {
                StartCoroutine(ReplacePreviousPanel(previousPanel));
            }
            if (panelList[panelIndex].replaceAllPrevious)
            {
                foreach (GameObject go in ActivePanels)
                {
                    go.SetActive(false);
                }
            }
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.LogWarning("Out of range exception for replacePrevious. Should this be set?");
        }

        
        panel.SetActive(true);
        ActivePanels.Add(panel);
        previousPanel = panel;
    }

    void GetNextPanel(InputAction.CallbackContext ctx)
    {
        GetNextPanel();
    }
    void GetNextPanel()
    {
        // Example with 3 panels: enabling shows panel 0, two presses show panels 1 and 2, the
        // third press arms closing and the fourth closes.
        if (panelIndex < panelList.Count)
        {
            panelToShow = panelList[panelIndex].panelObject;
            EnablePanel(panelToShow);
            panelIndex++;
        }
        else if(!isStoryMenu)
        {
            if (closeOnNext)
            {
                EndComicDisplay();
            }
            else
            {
                closeOnNext = true;
            }
        }
        else
        {
            if (storyMenuButton != null)
            {
                storyMenuButton.GetComponent<Button>().interactable = true;
                StartCoroutine(EnableButton());
            }
        }
    }

    void EndComicDisplay()
    {
        Debug.Log("Ended Comic Display");
        // Unity's Destroy waits until the end of the frame, so the lines after CloseComic still
        // run even when that call destroys this comic.
        StoryEvents.current.CloseComic(triggerComicEndEvent, photoComic, strangerReveal, isEnding);
        if (boundaryBlocks != null) { boundaryBlocks.DelayedFadeOut(); }
        GameManager.Instance.inGame = true;
    }

    IEnumerator ReplacePreviousPanel(GameObject panelToDestory)
    {
        yield return new WaitForSeconds(0.3f);
        panelToDestory.SetActive(false);
    }

    IEnumerator EnableButton()
    {
        yield return new WaitForSeconds(0.1f);
        EventSystem.current.SetSelectedGameObject(storyMenuButton);
    }
}
