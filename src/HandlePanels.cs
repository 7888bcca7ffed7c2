/*
 * Opens either the memory tab or the text-log tab of a menu and chooses which button the event
 * system selects, gating each tab on whether the player has mushrooms or the translator. A pickup
 * calls NewestIs before the menu opens; OnEnable then opens the tab of that newest item, clicks
 * its button for the player if the tab is unlocked, and clears the flag so later openings fall
 * back to the text-log tab and its highest gathered entry. Each Open method sets the visibility of
 * the main and denied panels and passes the unlock state on to HandleButtons.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HandlePanels : MonoBehaviour
{
    [SerializeField] private GameObject MainTextLogPanel;
    [SerializeField] private GameObject TextLogDeniedPanel;
    [SerializeField] private GameObject Stone;
    [SerializeField] private GameObject ArrowUp;
    [SerializeField] private GameObject ArrowDown;

    [SerializeField] private GameObject MainMemoryPanel;
    [SerializeField] private GameObject MemoryDeniedPanel;
    [SerializeField] private GameObject ComicHint;

    [SerializeField] private HandleButtons handleButtons;

    [SerializeField] private GameObject memoryTabButton;
    [SerializeField] private GameObject textlogTabButton;

    private bool newItem;
    private bool newestIsComic;
    private int newestIndex;

    void OnEnable()
    {
        // A pending text-log item and no pending item both land on the text-log tab.
        if (newItem && newestIsComic)
        {
            OpenMemoryPanel();
        }else
        {
            OpenTextLogPanel();
        }
        if (newItem)
        {
            if (newestIsComic && StoryEvents.current.playerHasMushrooms)
            {
                GameObject memButton = handleButtons.allMemoryButtons[newestIndex];
                EventSystem.current.SetSelectedGameObject(memButton);
                // Invoking onClick runs the button's listeners as a click would, so the new entry
                // opens without player input.
                memButton.GetComponent<Button>().onClick.Invoke();
            }
            else if (!newestIsComic && StoryEvents.current.playerHasTranslator)
            {

                GameObject textButton = handleButtons.allTextButtons[newestIndex];
                EventSystem.current.SetSelectedGameObject(textButton);
                textButton.GetComponent<Button>().onClick.Invoke();
            }else
            {
                // With the tab still locked, focus goes to that tab's button instead of an entry.
                if (newestIsComic)
                {
                    EventSystem.current.SetSelectedGameObject(memoryTabButton);
                    
                }
                else
                {
                    EventSystem.current.SetSelectedGameObject(textlogTabButton);
                }
                
            }
            // Cleared here, so the newest item is jumped to only once per NewestIs call.
            newItem = false;
        }
        else
        {
            // buttonIndiciesToShow was just refilled from textsGathered by OpenTextLogPanel above
            // when StoryEvents.current existed; the Count check keeps Max from throwing on an
            // empty list. With indices {0, 3, 1}, Max gives 3 and allTextButtons[3] is opened.
            if (StoryEvents.current.playerHasTranslator && handleButtons.buttonIndiciesToShow.Count > 0)
            {
                GameObject textButton = handleButtons.allTextButtons[handleButtons.buttonIndiciesToShow.Max()];
                EventSystem.current.SetSelectedGameObject(textButton);
                textButton.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(textlogTabButton);
            }
        }
    }
    public void OpenMemoryPanel()
    {
        if (StoryEvents.current.playerHasMushrooms)
        {
            MainMemoryPanel.SetActive(true);
            MemoryDeniedPanel.SetActive(false);
            MainTextLogPanel.SetActive(false);
            TextLogDeniedPanel.SetActive(false);
            ComicHint.SetActive(true);
            handleButtons.activateMemoryButtons(true);
        }
        else
        {
            MainMemoryPanel.SetActive(true);
            MemoryDeniedPanel.SetActive(true);
            MainTextLogPanel.SetActive(false);
            TextLogDeniedPanel.SetActive(false);
            ComicHint.SetActive(false);
            handleButtons.activateMemoryButtons(false);
        }
        
    }

    public void OpenTextLogPanel()
    {
        if (StoryEvents.current.playerHasTranslator)
        {
            MainTextLogPanel.SetActive(true);
            TextLogDeniedPanel.SetActive(false);
            MainMemoryPanel.SetActive(false);
            MemoryDeniedPanel.SetActive(false);
            // The stone view and its arrows are hidden whenever the unlocked log opens; OpenStone
            // brings them back.
            Stone.SetActive(false);
            ArrowUp.SetActive(false);
            ArrowDown.SetActive(false);
            handleButtons.activateTextButtons(true);

        }
        else
        {
            MainTextLogPanel.SetActive(true);
            TextLogDeniedPanel.SetActive(true);
            MainMemoryPanel.SetActive(false);
            MemoryDeniedPanel.SetActive(false);
            handleButtons.activateTextButtons(false);
        }
        
    }

    public void OpenStone()
    {
        Stone.SetActive(true);
        ArrowUp.SetActive(true);
        ArrowDown.SetActive(true);
    }

    
    // pickup calls this so the panels are aware and open the correct tab after being found
    public void NewestIs(bool isComic, int index)
    {
        this.newItem = true;
        this.newestIsComic = isComic;
        this.newestIndex = index;
    }
    
}
