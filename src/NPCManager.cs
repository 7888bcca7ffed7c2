/*
 * Tracks story progress for the hub's four NPC groups and shows the matching object in each group.
 * The Dialogue System's Lua variables hold each NPC's state: PlayerEnteredHub copies CurrentAqua,
 * CurrentMiner, CurrentStranger and CurrentArchaeologist into fields, then each Initialise method
 * hides its whole array and shows at most one slot for that state. The pickup methods set flags
 * here and on StoryEvents, collect an item and save. getStoryDataToSave flattens flags and Lua
 * variables into a fixed-order string list, and setVariablesFromLoad reads it back by the same
 * positions, so the two must keep one order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class NPCManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last NPCManager to wake is the one other scripts such as StoryDebug
    /// reach.
    /// </summary>
    public static NPCManager current;

    /// <summary>
    /// Set to 1 or 2 by the act methods and saved as entry 3 of the save list.
    /// </summary>
    [Header("Progress Variables")]private int actsCompleted;
    /// <summary>
    /// Saved as entry 8; while true, stranger state 5 shows no stranger at all.
    /// </summary>
    public bool finaleStarted;
    
    // ******** REFERENCES ********
    [Header("NPC References")]
    [SerializeField] private GameObject[] HubArchaeologists;
    /// <summary>
    /// Aqua states 1 to 3 show slots 0 to 2, so this array needs three entries; the miner and
    /// stranger arrays are indexed up to slot 2 as well.
    /// </summary>
    [SerializeField] private GameObject[] HubAquas;
    [SerializeField] private GameObject[] HubStrangers;
    [SerializeField] private GameObject[] HubMiners;

    [Header("Game NPC Variables")]
    public bool translatorAcquired;
    public bool mushroomsAcquired;
    
    /// <summary>
    /// Copies of the Lua states taken by PlayerEnteredHub; the Initialise methods read these copies
    /// rather than Lua, so if called alone they act on the last values read.
    /// </summary>
    private int currentMiner;
    private int currentAqua;
    private int currentArchaeologist;
    private int currentStranger;
    
    [Header("Dialogue System Variables")]
    public bool aquaHelped;
    public bool strangerMetInHub;
    
    // ******** REFERENCES ********
    [SerializeField] private GameObject finalTextLog;
    /// <summary>
    /// Positions: 0 translator, 1 mushrooms, 2 aqua helped, 3 acts completed, 4 to 7 the miner and
    /// stranger Lua flags, 8 finale started, 9 final choice, 10 to 13 the states of aqua, miner,
    /// stranger and archaeologist, 14 comma-separated glitch item indexes.
    /// </summary>
    [Header("Save System Variables")]
    public List<string> storyDataToSave = new List<string>();   
    
    
    public void Awake()
    {
        current = this;
    }

    /// <summary>
    /// If player enters the hub this method will fire. Depending on progress variables progress the story, by disabling and enabling game objects.
    /// </summary>
    public void PlayerEnteredHub()
    {
        // More than 14 means 15 or more gathered logs; the final log object is shown only while
        // the Lua milestone flag is still false.
        if (StoryEvents.current.textsGathered.Count > 14)
        {
            if (!DialogueLua.GetVariable("TextLogMilestoneReached").asBool)
            {
                finalTextLog.SetActive(true);
            }
        }
        
        // These must be read before the Initialise calls, because each of those methods picks its
        // slot from these fields.
        currentArchaeologist = DialogueLua.GetVariable("CurrentArchaeologist").asInt ;
        currentAqua = DialogueLua.GetVariable("CurrentAqua").asInt;
        currentMiner = DialogueLua.GetVariable("CurrentMiner").asInt ;
        currentStranger = DialogueLua.GetVariable("CurrentStranger").asInt;
        
        Debug.Log("Miner: " + currentMiner + "Aqua:"  + currentAqua + "Stranger: " + currentStranger + "Archaeologist: " + currentArchaeologist);
        
        
        InitialiseHubAqua();
        InitialiseHubArchaeologist();
        InitialiseHubMiner();
        InitialiseHubStranger();
        
        // FindObjectsOfType skips inactive objects, so after the NPC objects are switched only the
        // NPCInteract components now active get playerNotTouching.
        foreach (NPCInteract npcInteract in FindObjectsOfType<NPCInteract>())
        {
            npcInteract.playerNotTouching();
        }
    }

    public void InitialiseHubArchaeologist()
    {
        foreach (GameObject HubArchaeologist in HubArchaeologists)
        {
            if (HubArchaeologist != null)
            {
                HubArchaeologist.SetActive(false);
            }
        }
        // State 1 is the only archaeologist state that shows an object; any other value leaves
        // every slot hidden.
        if (currentArchaeologist == 1 && HubArchaeologists[0] != null)
        {
            HubArchaeologists[0].SetActive(true);
        }
    }
    
    public void InitialiseHubAqua()
    {
        foreach (GameObject HubAqua in HubAquas)
        {
            HubAqua.SetActive(false);
        }
        
        // Example: CurrentAqua 2 hides all aquas and then shows slot 1; state 0 or any value above
        // 3 leaves every aqua hidden, because the first loop has already hidden them.
        if (currentAqua == 1 )
        {
            HubAquas[0].SetActive(true);
        }
        else if (currentAqua == 2)
        {
            HubAquas[1].SetActive(true);
        }
        else if (currentAqua == 3)
        {
            HubAquas[2].SetActive(true);
        }
        else if (currentMiner == 4)
        {
            foreach (GameObject HubAqua in HubAquas)
            {
                HubAqua.SetActive(false);
            }
        }
    }

    public void InitialiseHubMiner()
    {
        foreach (GameObject HubMiner in HubMiners)
        {
            HubMiner.SetActive(false);
        }
        
        // Miner state 0 shows slot 0, state 2 shows slot 1 and state 3 shows slot 2; state 1,
        // state 4 or any other value leaves all miners hidden.
        if (currentMiner == 0)
        {
            HubMiners[0].SetActive(true);
        }
        else if (currentMiner == 2)
        {
            HubMiners[1].SetActive(true);
        }
        else if (currentMiner == 3)
        {
            HubMiners[2].SetActive(true);
        }
        else if (currentMiner == 4)
        {
            foreach (GameObject HubMiner in HubMiners)
            {
                HubMiner.SetActive(false);
            }
        }
    }
    

    public void InitialiseHubStranger()
    {
        foreach (GameObject HubStranger in HubStrangers)
        {
            HubStranger.SetActive(false);
        }
        
        // States 0 and 1 show slot 0, states 2 to 4 slot 1.
        if (currentStranger < 2)
        {
            HubStrangers[0].SetActive(true);
        }
        
        else if (currentStranger == 5)
        {
            // With the finale started, state 5 shows no stranger. Values above 5 fall through to
            // the last branch and show slot 1.
            if (!finaleStarted)
            {
                HubStrangers[2].SetActive(true);
            }
        }
        else
        {
            HubStrangers[1].SetActive(true);
        }
    }

    
    
    /// <summary>
    /// Called by Translator pickup, Set Story variables and save data variables when translator is aquired
    /// </summary>
    public void PlayerGotTranslator()
    {
        // The flag makes the pickup act once: a repeat call skips the achievement, the collect and
        // the save.
        if (!translatorAcquired)
        {
            translatorAcquired = true;
            StoryEvents.current.playerHasTranslator = true;
            SteamWorksObjectScript.Instance?.SetAchievement("POLYGLOT");
            
            // Outside the hub the level's Player collects, inside it the PlayerLevelMap; the
            // translator passes 1 to Collect and the mushrooms pass 2.
            if (!GameManager.Instance.inHub)
            {
                FindObjectOfType<Player>().Collect(1);    
            }
            else
            {
                FindObjectOfType<PlayerLevelMap>().Collect(1);
            }
            // The save comes last, after both this flag and the StoryEvents flag are set.
            GameManager.Instance.CreateSaveFile();
        }
    }
    
    /// <summary>
    ///  Called by Mushroom pickup, Set Story variables and save data variables when mushrooms are aquired  
    /// </summary>
    public void PlayerGotMushrooms()
    {
        // Uses the same once-only guard as PlayerGotTranslator, with its own achievement and item
        // number.
        if (!mushroomsAcquired)
        {
            mushroomsAcquired = true;
            StoryEvents.current.playerHasMushrooms = true;
            SteamWorksObjectScript.Instance?.SetAchievement("REMEMBER");

            if (!GameManager.Instance.inHub)
            {
                FindObjectOfType<Player>().Collect(2);    
            }
            else
            {
                FindObjectOfType<PlayerLevelMap>().Collect(2);
            }
        
            GameManager.Instance.CreateSaveFile();
        }
    }
    
    /// <summary>
    /// Overall check for acts completed, calls appropriate Act Complete method
    /// </summary>
    public void actComplete(int ActCompleted)
    {
        // Values other than 1 and 2 do nothing.
        if (ActCompleted == 1)
        {
            ActOneComplete();
        }

        if (ActCompleted == 2)
        {
            ActTwoComplete();
        }
    }

    /// <summary>
    /// Acts 1 via var from events 
    /// </summary>
    public void ActOneComplete()
    {
        // Switches the stranger from slot 0 to slot 1 at once without touching Lua; the next
        // PlayerEnteredHub sets every slot again from the Lua states.
        actsCompleted = 1;
        HubStrangers[0].SetActive(false);
        HubStrangers[1].SetActive(true);
    }



    /// <summary>
    /// Act2 called by dialogue threshold at end lvl Via Dialogue lua variable 
    /// </summary>
    public void ActTwoComplete()
    {
        // Shows archaeologist slot 0 and moves the miner from slot 0 to slot 1 straight away; as
        // with act one, the Lua states decide these objects again on the next hub entry.
        actsCompleted = 2;
        HubArchaeologists[0].SetActive(true);
        HubMiners[0].SetActive(false);
        HubMiners[1].SetActive(true);
        Debug.Log("Act2 complete");
    }

    /// <summary>
    /// Called on save game, saves relavent data to storyDataToSave, list of strings loaded in on load game 
    /// </summary>
    public void getStoryDataToSave()
    {

        // Each flag is written as the text "true" or "false", because setVariablesFromLoad
        // compares each entry with exactly "true".
        string str_transalator_aquired;
        if (translatorAcquired)
        {
            str_transalator_aquired = "true";
        }
        else
        {
            str_transalator_aquired = "false";
        }

        string str_mushrooms_aquired;
        if (mushroomsAcquired)
        {
            str_mushrooms_aquired = "true";
        }
        else
        {
            str_mushrooms_aquired = "false";
        }

        string str_aqua_helped;
        if (aquaHelped)
        {
            str_aqua_helped = "true";
        }
        else
        {
            str_aqua_helped = "false";
        }
        
        // Saved as decimal text and read back with Convert.ToInt32.
        var str_acts_completed = actsCompleted.ToString();

        string miner1;
        if (DialogueLua.GetVariable("MinerBringHomeComplete").asBool)
        {
            miner1 = "true";
        }
        else
        {
            miner1 = "false";
        }

        string miner2;
        if (DialogueLua.GetVariable("MinerGoOnComplete").asBool)
        {
            miner2 = "true";
        }
        else
        {
            miner2 = "false";
        }

        string minerhelpingAqua;
        if (DialogueLua.GetVariable("MinerHelpingAqua").asBool)
        {
            minerhelpingAqua = "true";
        }
        else
        {
            minerhelpingAqua = "false";
        }

        string strangerMetB4;
        if (DialogueLua.GetVariable("Stranger2").asBool)
        {
            strangerMetB4 = "true";
        }
        else
        {
            strangerMetB4 = "false";
        }

        string str_finaleStarted;
        if (finaleStarted)
        {
            str_finaleStarted = "true";
        }
        else
        {
            str_finaleStarted = "false";
        }

        string str_finalChoice;
        // The choice is saved as the word GoHome or GoOn; on load only GoHome sets
        // FinalChoiceGoHome to true, and anything else sets it to false.
        if (DialogueLua.GetVariable("FinalChoiceGoHome", true))
        {
            str_finalChoice = "GoHome";
        }
        else
        {
            str_finalChoice = "GoOn";
        }

        
        // The NPC states are saved as text and parsed with Convert.ToInt32 on load, so they must
        // stay numeric.
        var str_aqua = DialogueLua.GetVariable("CurrentAqua").AsString;
        var str_minerOne = DialogueLua.GetVariable("CurrentMiner").AsString;
        var str_stranger = DialogueLua.GetVariable("CurrentStranger").AsString;
        var str_archaeologist = DialogueLua.GetVariable("CurrentArchaeologist").asString;
        

        
        
        
        string str_collectedGlitchItems;
        // If the glitch manager or its list is missing, the entry becomes null, which keeps the
        // list at 15 entries so that no later position shifts.
        try
        {
            str_collectedGlitchItems = string.Join(",", GlitchObjectManager.current.collectedItemsIndex);

        }
        catch
        {
            Debug.Log("No GlitchObject gathered");
            str_collectedGlitchItems = null;
        }

        // This order is the save format; every entry that setVariablesFromLoad reads uses these
        // positions.
        storyDataToSave = new List<string>
        {
            str_transalator_aquired,
          
            str_mushrooms_aquired,
            str_aqua_helped,
            str_acts_completed,
            miner1,
            miner2,
            minerhelpingAqua,
            strangerMetB4,
            str_finaleStarted,
            str_finalChoice,
            
            str_aqua,
            str_minerOne,
            str_stranger,
            str_archaeologist,
            
            str_collectedGlitchItems

            
        };
    }

    
    
   

    /// <summary>
    /// Called by Gamemanager, loads in variables from save data, sets the relevant variables to story events and destinations
    /// </summary>
    public void setVariablesFromLoad()
    {
        delay();
        Debug.Log("LoadingStoryData");
        // A null or empty list logs an error and changes nothing; a list shorter than 15 entries
        // throws at the first missing position.
        if (storyDataToSave != null && storyDataToSave.Count > 0)
        {
            if (storyDataToSave[0] == "true")
            {
                translatorAcquired = true;
                StoryEvents.current.playerHasTranslator = true;
            }
            else
            {
                translatorAcquired = false;
                StoryEvents.current.playerHasTranslator = false;
            }

            // AquaMushrooms is only ever set to true here; a save without mushrooms leaves that
            // Lua flag as it was.
            if (storyDataToSave[1] == "true")
            {
                mushroomsAcquired = true;
                StoryEvents.current.playerHasMushrooms = true;
                DialogueLua.SetVariable("AquaMushrooms", true);
            }
            else
            {
                mushroomsAcquired = false;
                StoryEvents.current.playerHasMushrooms = false;
            }

            if (storyDataToSave[2] == "true")
            {
                aquaHelped = true;
            }
            else
            {
                aquaHelped = false;
            }
            
            // Written in both cases, so the Lua value matches the loaded flag.
            DialogueLua.SetVariable("Aqua Helped", aquaHelped);
            

            // A non-numeric entry keeps the current actsCompleted instead of stopping the load.
            try
            {
                actsCompleted = Convert.ToInt32(storyDataToSave[3]);
            }
            catch
            {
                Debug.Log("Couldn't convert acts completed to int");
            }

            if (storyDataToSave[4] == "true")
            {
                DialogueLua.SetVariable("MinerBringHomeComplete", true);
            }
            else
            {
                DialogueLua.SetVariable("MinerBringHomeComplete", false);
            }
            
            if (storyDataToSave[5] == "true")
            {
                DialogueLua.SetVariable("MinerGoOnComplete", true);
            }
            else
            {
                DialogueLua.SetVariable("MinerGoOnComplete", false);
            }
            
            if (storyDataToSave[6] == "true")
            {
                DialogueLua.SetVariable("MinerHelpingAqua", true);
            }
            else
            {
                DialogueLua.SetVariable("MinerHelpingAqua", false);
            }
            
            if (storyDataToSave[7] == "true")
            {
                DialogueLua.SetVariable("Stranger2", true);
            }
            else
            {
                DialogueLua.SetVariable("Stranger2", false);
            }

            if (storyDataToSave[8] == "true")
            {
                finaleStarted = true;
            }
            else
            {
                finaleStarted = false;
            }

            // The same threshold of 15 as CollectedTextLog and PlayerEnteredHub.
            if (StoryEvents.current.textsGathered.Count >= 15)
            {
                // The Lua milestone is only ever raised here; fewer than 15 logs leaves its
                // current value.
                DialogueLua.SetVariable("TextLogMilestoneReached", true);
            }

            
            
            if (storyDataToSave[9] == "GoHome")
            {
                DialogueLua.SetVariable("FinalChoiceGoHome", true);
            }
            else
            {
                if (finaleStarted)
                {
                    DialogueLua.SetVariable("FinalChoiceGoHome", false);
                }
                else
                {
                    DialogueLua.SetVariable("FinalChoiceGoHome", false);
                }
            }
            
            // These parses sit outside any try, so a non-numeric entry throws and skips the rest
            // of the load, including the glitch items and the hub refresh.
            DialogueLua.SetVariable("CurrentAqua",Convert.ToInt32( storyDataToSave[10]));
            DialogueLua.SetVariable("CurrentMiner",Convert.ToInt32( storyDataToSave[11]));
            DialogueLua.SetVariable("CurrentStranger", Convert.ToInt32(storyDataToSave[12]));
            DialogueLua.SetVariable("CurrentArchaeologist", Convert.ToInt32(storyDataToSave[13]));
            


            // A null entry 14 makes Split throw, so the catch leaves collectedItemsIndex as it
            // was.
            try
            {
                List<int> listOfIndiciesOfGlitchobject = new List<int>();
                    // Example: "3,7,3" becomes [3, 7] after Distinct; an empty string (none
                    // collected) gives an empty list.
                    string[] arrOfValues = storyDataToSave[14].Split(",");
                    for (int i = 0; i < arrOfValues.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(arrOfValues[i]))
                        {
                            listOfIndiciesOfGlitchobject.Add(Convert.ToInt32(arrOfValues[i]));
                        }
                    }
                    listOfIndiciesOfGlitchobject = listOfIndiciesOfGlitchobject.Distinct().ToList();

                GlitchObjectManager.current.collectedItemsIndex = listOfIndiciesOfGlitchobject;
                    
            }
            catch
            {
                Debug.Log("No Glitch Objects Gathered");
            }
            
            // In the hub the NPC objects are refreshed at once from the Lua states just written;
            // elsewhere they update on the next PlayerEnteredHub.
            if (GameManager.Instance.inHub)
            {
                PlayerEnteredHub();
            }
        }
        else
        {
            Debug.LogError("storyData Not found or empty");
        }
    }
    
    
    IEnumerator delay()
    {
        yield return new WaitForSeconds(0.2f);
    }
}
