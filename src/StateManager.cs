using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.Localization.Settings;

//Used Ideas from https://stackoverflow.com/questions/38383850/is-monobehaviour-a-singleton to make this a top level singleton

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;
    public static T Instance
    {
        get
        {
            if(instance == null)
            {
                // The instance is looked up lazily, and a new GameObject is only created when none
                // exists in the scene.
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject singleton = new GameObject();
                    singleton.name = typeof(T).Name;
                    instance = singleton.AddComponent<T>();
                }
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        if(instance == null)
        {
            // The first instance is kept and survives scene loads; any later duplicate destroys
            // its whole GameObject.
            instance = this as T;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}


public class StateManager : MonoBehaviour
{
    [Header("SWITCHES")] 
    [SerializeField] private List<SwitchToggleTiles> SwitchButtonTiles; //Switch Buttons in the Scene
    [SerializeField] private List<SwitchState> SwitchBlocks; //blocks that vanish when button is pressed
    [SerializeField] public bool RedBlocksOn = false; //Red Blocks State inside a level
    [SerializeField] public bool RedBlocksOnInLevelHub = false; //Red Blocks State inside a hub

    [SerializeField] public bool TurquoisOn = true;
    [SerializeField] public bool TurquoiseOnInLevel = true;
    [Header("GRAVITY")]
    [SerializeField] private List<GravitySwitchState> gravityBlocks;
    [Header("LEVEL BLOCKS")]
    /*This list is one of the core things that needs to be correct for everything to work
    and as level builders, you should not have to track this. In Each level there should
    be a number of moveable wood blocks in the form of the moveable block prefab.
    The reference block inside this prefab should be the "Collapse Game Object"
    */
    [SerializeField] private List<ObjectScript> Moveableblocks;
    [SerializeField] private float[] XPositions; //make sure the script executiion order is after the objectscript.cs

    [SerializeField] private float[] YPositions;

    private bool CompletelyFinishedLoading = false; //Makes sure the block states makes sense as player progresses

    private bool IsInTransition = false;

    void Awake()
    {
        //all lists need to be defined on awake to avoid null
        SwitchButtonTiles = new List<SwitchToggleTiles>();
        SwitchBlocks = new List<SwitchState>();
        // Sized from the inspector list, which must be assigned before Awake runs.
        XPositions = new float[Moveableblocks.Count];
        YPositions = new float[Moveableblocks.Count];
        // Delayed so gravity blocks that register during scene start are included.
        Invoke("UpdateGravityBlocks", .75f);
    }


    public void AddToSwitchButtonList(SwitchToggleTiles NewMember)
    {
        if (!SwitchButtonTiles.Contains(NewMember))
            SwitchButtonTiles.Add(NewMember);
    }
    public void AddToSwitchBlockList(SwitchState NewMember)
    {
        if (!SwitchBlocks.Contains(NewMember))
            SwitchBlocks.Add(NewMember);
    }

    public void AddToGravityBlockList(GravitySwitchState NewMember)
    {
        if (!gravityBlocks.Contains(NewMember))
        {
            gravityBlocks.Add(NewMember);
            // Every new registration schedules its own refresh, so several blocks registering
            // together each trigger one.
            Invoke("UpdateGravityBlocks", .5f);
        }
    }

    public void RemoveFromButtonList(SwitchToggleTiles SelectedMember)
    {
        if (SwitchButtonTiles.Contains(SelectedMember))
            SwitchButtonTiles.Remove(SelectedMember);
    }
    public void RemoveFromSwitchBlocksList(SwitchState SelectedMember)
    {
        if (SwitchBlocks.Contains(SelectedMember))
            SwitchBlocks.Remove(SelectedMember);
    }

    public void RemoveFromGravityBlocksList(GravitySwitchState SelectedMember)
    {
        if (gravityBlocks.Contains(SelectedMember))
            gravityBlocks.Remove(SelectedMember);
    }

    bool[] returnbools;

    public bool[] GetSwitchAndGravityBooleans()
    {
        returnbools = null;
        // A fresh array is built on every call, so a caller holding an earlier result never sees
        // it change. The order is fixed: level red, hub red, hub turquoise, level turquoise.
        returnbools = new bool[4];
        returnbools[0] = RedBlocksOn;
        returnbools[1] = RedBlocksOnInLevelHub;
        returnbools[2] = TurquoisOn;
        returnbools[3] = TurquoiseOnInLevel;
        return returnbools;
    }
    public List<float> GetPositions(int Axis) //where 0 is XAxis, 1 is YAxis
    {
        if (Axis == 0)
        {
            // The array is rebuilt each call so its size follows the current block count.
            XPositions = null;//clear the lists
            XPositions = new float[Moveableblocks.Count];

            foreach (ObjectScript entity in Moveableblocks)
            {
                // Each block writes to the slot given by its ID, not its list position, so IDs
                // must be unique and run from 0 to Count-1. For example, three blocks need IDs 0,
                // 1 and 2; an ID of 3 throws, and a repeated ID overwrites a slot and leaves
                // another at 0.
                XPositions[entity.GetBlockID()] = entity.GetTransformValue(false); //Where false means the X attribute of the transform
            }
            return XPositions.ToList();
        }
        else
        {

            YPositions = null;//clear the lists
            YPositions = new float[Moveableblocks.Count];
            foreach (ObjectScript entity in Moveableblocks)
            {
                YPositions[entity.GetBlockID()] = entity.GetTransformValue(true);
            }
            return YPositions.ToList();
        }
    }

    public void SetPositions(List<float> Xpositions, List<float> Ypositions)
    {
        XPositions = Xpositions.ToArray();
        YPositions = Ypositions.ToArray();
        foreach (ObjectScript entity in Moveableblocks)
        {
            // Saved lists are read by block ID, so each list must hold at least (highest ID + 1)
            // entries in the same ID order that GetPositions produced.
            entity.SetPosition(XPositions[entity.GetBlockID()], YPositions[entity.GetBlockID()]);
            entity.SetPlaneParentWithDelay(1);
        }
        // Hub switch toggling stays disabled until this fires, half a second after the blocks are
        // placed.
        Invoke("FinishLoading", .5f); //make sure that the move and unload coroutine has finished, before changing Switch Button States

    }

    public void SetBooleanValues(SaveData SD)
    {
        RedBlocksOnInLevelHub = SD.isSwitchToggled;
        TurquoisOn = SD.turquoiseOn;
        // Both refreshes are delayed so registered switches and blocks can apply the restored
        // flags. Gravity runs first, at 0.01s, and switches follow at 0.25s.
        Invoke("UpdateState", .25f);
        Invoke("UpdateGravityBlocks", 0.01f);

    }

    public void FinishLoading()
    {
        CompletelyFinishedLoading = true;
    }

    public void TempDisableSwitches()
    {
        CompletelyFinishedLoading = false;
    }

    public void SetInTransition(bool newState)
    {
        IsInTransition = newState;
    }

    public void ToggleSwitchStates() //Button on OnTriggerEnter function
    {
        // In a level the loading flag is ignored and only a scene transition blocks toggling; in a
        // hub both must allow it.
        if((CompletelyFinishedLoading == true || !GameManager.Instance.inHub) && !IsInTransition)
        {
            //the player should not be able to change the color while game is changing scenes,
            //not only will this cause script execution issues, but will also be confusing to player

            if (GameManager.Instance.inHub)
                RedBlocksOnInLevelHub = !RedBlocksOnInLevelHub;
            else
                RedBlocksOn = !RedBlocksOn;
            UpdateState();
        }
    }

    /// <summary>
    /// Unlike the red switches, gravity toggling is not gated by loading or transition state.
    /// </summary>
    public void ToggleGravitySwitches()
    {
        if(GameManager.Instance.inHub)
            TurquoisOn = !TurquoisOn;
        else
            TurquoiseOnInLevel = !TurquoiseOnInLevel;

        UpdateGravityBlocks();
    }
    public void ResetBoolForLevel() //to be called only by scene manager
    {
        RedBlocksOn = false;
        TurquoiseOnInLevel = true;
    }
    public void ResetBoolForHubs()
    {
        // While a load is still in progress, the saved hub state must survive, so the flags are
        // only reset after FinishLoading has run.
        if (CompletelyFinishedLoading == true) //otherwise onLoad it will reset other bools as well
        {
            RedBlocksOnInLevelHub = false;
            TurquoisOn = true;
        }
        UpdateState();
        UpdateGravityBlocks();
    }

    /// <summary>
    /// Hub and level keep separate red flags, and the current area decides which one is pushed to
    /// every button and block.
    /// </summary>
    public void UpdateState() //Called only on Toggle and on End of block loading
    {
        foreach (SwitchToggleTiles Buttons in SwitchButtonTiles)
        {
            if (GameManager.Instance.inHub)
                Buttons.ToggleToState(RedBlocksOnInLevelHub);
            else
                Buttons.ToggleToState(RedBlocksOn);
        }

        foreach (SwitchState SwitchBlock in SwitchBlocks)
        {
            if (GameManager.Instance.inHub)
                SwitchBlock.ToggleToState(RedBlocksOnInLevelHub);
            else
                SwitchBlock.ToggleToState(RedBlocksOn);

        }
    }
    public void UpdateGravityBlocks()
    {
        foreach (GravitySwitchState Blocks in gravityBlocks)
        {
            if (GameManager.Instance.inHub)
                Blocks.ToggleToState(TurquoisOn);
            else
                Blocks.ToggleToState(TurquoiseOnInLevel);
        }

    }
}
