/*
 * Shared story state reached through the static current. It shows comics for memory shards, tracks
 * the comics shown and the text logs gathered, opens and closes the story menu, and raises events
 * when comics end. MemoryShardTrigger saves and then instantiates the comic prefab under the comic
 * canvas; that StoryComicDisplay later calls CloseComic, which destroys it, hides the canvas and,
 * when asked, invokes the photo or stranger event or calls PlayCredits on the FinaleGoalOrb. The
 * comic sets comicOpen to true, and it is cleared 0.2 seconds after closing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class StoryEvents : MonoBehaviour
{
    public UnityEvent StoryComicEnded;
    public UnityEvent PhotoComicEnded;
    public UnityEvent StrangerComicEnded;
    public static StoryEvents current;
    
    public GameObject [] comicStrips;
    public GameObject currentComic;
    public List<int> shownComics = new List<int>();
    public List<int> textsGathered = new List<int>();
    public bool comicOpen;

    
    public bool playerHasTranslator;
    public bool playerHasMushrooms;

    public StoryComicDisplay newComic;
    
    [SerializeField] private GameObject storyMenuObject;
    [SerializeField] private Canvas comicCanvas;

    [SerializeField] private GameObject comicCanvasObjectRef;
    public TabNotif tabNotif;

    [SerializeField] private int memoryToTest;
    private LevelMapCanvas levelMapCanvas;

    private List<TextLogPickup> textLogPickups;

    private void Awake()
    {
        current = this;
        textLogPickups = new List<TextLogPickup>();
    }

    void Start()
    {
          
        levelMapCanvas = FindObjectOfType<LevelMapCanvas>();

    }

    /// <summary>
    /// Get all text pickups within the world and compare it to the save file to then deactivate previously collected memories
    /// </summary>
    public void InitTextPickups(SaveData SD)
    {
        // FindObjectsOfType finds only active pickups; each one whose ID appears in the save's
        // text list is then deactivated.
        textLogPickups = FindObjectsOfType<TextLogPickup>().ToList();
        foreach (TextLogPickup t in textLogPickups)
        {
            foreach (int i in SD.textsIndicies)
            {
                if (i == t.GetTextID())
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
    }

    
    /// <summary>
    /// Called when a memory shard is picked up comic is isntantiated after this.
    /// </summary>
    public void MemoryShardTrigger(int comicIndex,  BoundaryBlocks b = null)
    {
        // A null slot skips the whole comic, including the save and the shownComics entry.
        if (comicStrips[comicIndex] != null)
        {
            shownComics.Add(comicIndex);
            // A failed save is logged, and the comic still opens.
            try
            {
                GameManager.Instance.CreateSaveFile();
            }
            catch
            {
                Debug.Log("Failed to Create Save File");
            }
            Debug.Log("Attempting Comic Display");
           comicCanvasObjectRef.SetActive(true);
           currentComic = Instantiate(comicStrips[comicIndex], comicCanvas.transform);
           // Sibling index 1 places the comic second among the canvas's children, drawn over the
           // first child and under the rest.
           currentComic.transform.SetSiblingIndex(1);
           
           
            newComic = currentComic.GetComponent<StoryComicDisplay>();
            // Shard comics are not the story-menu copy, so they close after the last panel and
            // ignore the cancel input.
            newComic.isStoryMenu = false;
            
            newComic.boundaryBlocks = b;
            
            Debug.Log("Displaying Comic" + comicIndex);
        }
    }
    
    public void CloseComic(bool triggerOnComicEndEvent, bool photo, bool stranger, bool isEnding)
    {

        Destroy(currentComic);
        comicCanvasObjectRef.SetActive(false);
        // comicOpen stays true until this 0.2 second coroutine finishes.
        StartCoroutine(delay());
        Debug.Log(triggerOnComicEndEvent + " " + photo + " " + stranger);
        // At most one event fires: photo comes before stranger and stranger before ending, and
        // none fire when triggerOnComicEndEvent is false.
        if (triggerOnComicEndEvent)
        {
            if (photo)
            {
                PhotoComicEnded.Invoke();
            }
            else if (stranger)
            {
                Debug.Log("Stranger Comic Ended");
                StrangerComicEnded.Invoke();
            }
            else if (isEnding)
            {
                CompleteLevel(); 
            }
        }
        Resources.UnloadUnusedAssets();
    }

    private void CompleteLevel()
    {
        FindObjectOfType<FinaleGoalOrb>().PlayCredits();
    }
    
    private void FinaleReturnToMainMenu()
    {
        SceneManager.LoadScene("MainMenu");
        Debug.Log("Return to Menu");
        AudioManager.Instance.ChangeSong(1,0,0,false);
    }
    
    IEnumerator delay()
    {
        yield return new WaitForSeconds(0.2f);
        comicOpen = false;
    }

    public void OpenStoryMenu()
    {
        GameManager.Instance.inGame = false;
        if (storyMenuObject != null)
        {
            storyMenuObject.SetActive(true);
        }
        else
        {
            Debug.Log("Story Menu not assigned");
        }

        tabNotif.MenuOpened();
    }

    public void CloseStoryMenu(bool turnOffTabNotif = true)
    {
        GameManager.Instance.inGame = true;
        if (storyMenuObject != null)
        {
            storyMenuObject.SetActive(false);
            levelMapCanvas.DeactivateComicHint();
        }
        
        if (turnOffTabNotif)
        {
            tabNotif.TurnOff();
        }

        // In a level the Player's comicPlaying is cleared, elsewhere the PlayerLevelMap's; a
        // missing PlayerLevelMap is ignored.
        if (GameManager.Instance.inLevel || GameManager.Instance.inHubLevel)
        {
            Object.FindObjectOfType<Player>().comicPlaying = false;
        }
        else
        {
            try
            {
                Object.FindObjectOfType<PlayerLevelMap>().comicPlaying = false;
            }
            catch
            {
                
            }
        }
    }

    public void CollectedTextLog(int collectedTextLog)
    {
        textsGathered.Add(collectedTextLog);
        // The milestone and achievement fire only when the count reaches exactly 15; duplicate IDs
        // still add to the count, and every call saves.
        if (textsGathered.Count == 15)
        {
            DialogueLua.SetVariable("TextLogMilestoneReached", true);
            SteamWorksObjectScript.Instance?.SetAchievement("SAGE");

        }
        GameManager.Instance.CreateSaveFile();
    }

    public void activateFinaleGoalOrb()
    {
        FindObjectOfType<FinaleStoryScript>().SetFinaleActive();
        
    }

    public void SetHub1Stranger()
    {
        DialogueLua.SetVariable("HubStranger", "Hub1");
    }
    
    public void SetHub2Stranger()
    {
        DialogueLua.SetVariable("HubStranger", "Hub2");
        Debug.Log("Changed HubStranger variable");
    }

}
