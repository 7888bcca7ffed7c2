/*
 * A tile barrier that stays in place until enough levels on its hub plane are completed. Start
 * turns the hub-plane tag into zero-based indices and reads this block's threshold from the level
 * manager. Update waits for colliders to exist, applies the debug open state once, and then runs
 * UpdateStates once per enable. UpdateStates counts completed levels whose tag begins with the
 * same hub-plane prefix. When that count meets the threshold after a level completion, the parent
 * block tries a comic; if none is found, it fades itself and its listed children before they
 * deactivate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using TMPro;  //! for TextMeshPro

public class BoundaryBlocks : SpecialBlocks
{
    [Tooltip("For boundary blocks that spans through planes, the one responsible for the criteria check will be the parent")]
    [SerializeField] private bool isParent = true;
    [Tooltip("For boundary blocks that spans through planes, the one responsible for the criteria check will be the parent")]
    [SerializeField] private List<BoundaryBlocks> childrenBoundaryBlocks;
    /// <summary>
    /// Blocks whose index is below the GameManager debug counter are opened by RefreshState; with a
    /// counter of 2, blocks 0 and 1 open.
    /// </summary>
    public int index;
    public bool state = true;
    /// <summary>
    /// Must have the form hub-plane, counting from one: "1-1" gives hubID 0 and planeID 0, and
    /// "2-3" gives hubID 1 and planeID 2.
    /// </summary>
    public string hubAndPlaneCriteriaTag = "1-1";
    private int hubID;
    private int planeID;
    /// <summary>
    /// Index into the plane's boundaryMinCriteriaList that picks this block's threshold.
    /// </summary>
    public int criteriaID;
    /// <summary>
    /// Cleared on every enable, so a reactivated block evaluates its criterion again.
    /// </summary>
    private bool statesUpdated;
    private bool initialized;
    private LevelManager levelManager;
    /// <summary>
    /// Serialized, but Start always overwrites it with the level manager's value.
    /// </summary>
    [SerializeField] private int minCriteria;
    /// <summary>
    /// Holds one entry per direct child; a child without a TextMeshPro adds null, which the loops
    /// below skip.
    /// </summary>
    private List<TextMeshPro> criteriaProgressTexts = new List<TextMeshPro>();
    private Tilemap defaultMap;
    private bool disappearing;
    private float disappearTime;
    private readonly float disappearDuration = 1.5f;

    [Header("Story Triggers")]
    [SerializeField] private ComicTrigger comicTrigger;
    [SerializeField] private bool isStoryTrigger;
    public UnityEvent barrierClearedEvent;
    private SoundEffects soundEffects;
    private bool comicTriedToTrigger;
    #region Saving Constants

    /// <summary>
    /// Gains one entry on each UpdateStates pass that reaches the threshold test: false when the
    /// criterion was met, true when it was not.
    /// </summary>
    [SerializeField] private List<bool> activeStates = new List<bool>();

    #endregion

#region Advanced Unity functions
    private void OnEnable()
    {
        statesUpdated = false;
    }

    void Start()
    {
        soundEffects = FindObjectOfType<SoundEffects>();
        levelManager = FindObjectOfType<LevelManager>();
        foreach (Transform child in transform)
        {
            criteriaProgressTexts.Add(child.GetComponent<TextMeshPro>());
        }
        string[] stringTag = this.hubAndPlaneCriteriaTag.Split(new[] { '-' });
        hubID = int.Parse(stringTag[0]) - 1;
        planeID = int.Parse(stringTag[1]) - 1;
        // Needs levelManager, found just above, and the parsed IDs; indices outside the hub, plane
        // or criteria lists throw here.
        minCriteria = GetRelatedCriteria(hubID, planeID, criteriaID);
        base.Start();
        // Keeps the tilemap that base.Start leaves in place, so RefreshState can restore it.
        defaultMap = tilemap;
        // Replaces any serialized comic trigger with the one found on this object or its children,
        // or null if there is none.
        comicTrigger = GetComponentInChildren<ComicTrigger>();
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();
        // Initialization waits until the colliders list has entries, so RefreshState has something
        // to enable or disable.
        if(!initialized)
        {
            if(colliders.Count > 0)
            {
                initialized = true;
                RefreshState();
            }
        }
        if(initialized)
        {
            // UpdateStates sets statesUpdated itself, so this runs once after initialization and
            // again only after OnEnable clears the flag.
            if(!statesUpdated)
            {
                UpdateStates();
            }
        }

        // Alpha falls linearly while the game is unpaused: at 0.75 s it is 0.5, and once the timer
        // passes 1.5 s the object deactivates.
        if(disappearing)
        {
            if(!Singleton<GameManager>.Instance.paused)
            {
                disappearTime += Time.deltaTime;
                tilemap.color = new Color(1, 1, 1, 1 - (disappearTime / disappearDuration));
                if(disappearTime > disappearDuration)
                {
                    disappearing = false;
                    gameObject.SetActive(false);
                }
            }
        }
    }

#endregion

    /// <summary>
    /// Returns false when there is no comic trigger, so UpdateStates can fall back to fading the
    /// barrier directly.
    /// </summary>
    public bool CallComic()
    {
        if(comicTrigger == null)
        {
            Debug.LogWarning("Comic trigger is null.");
            return false;
        }
        comicTrigger.OnShardTriggered(this);
        return true;
    }
    
    /// <summary>
    /// Starts the same fade that UpdateStates uses, for this block and each listed child, and
    /// resets all of their timers.
    /// </summary>
    public void DelayedFadeOut()
    {
        disappearing = true;
        soundEffects.audioSources[0].Play();
        disappearTime = 0;
        if(childrenBoundaryBlocks != null)
        {
            foreach(var child in childrenBoundaryBlocks)
            {
                child.disappearing = true;
                child.disappearTime = 0;
            }
        }
    }

    /// <summary>
    /// With immediate set, a met criterion hides the block at once, with no fade or comic.
    /// </summary>
    public void UpdateStates(bool immediate = false)
    {
        statesUpdated = true;
        var samePlaneLevels = GetSamePlaneLevels(hubID, planeID);
        // When the plane has fewer recorded levels than the threshold, nothing changes and the
        // block keeps its current active state.
        if(samePlaneLevels.Count >= minCriteria)
        {
            if(criteriaProgressTexts != null)
            {
                foreach(var criteriaProgressText in criteriaProgressTexts)
                {
                    if(criteriaProgressText != null)
                    {
                        // Shows completed over required, for example "2/3".
                        criteriaProgressText.text = LevelsInCriteriaCompleted(samePlaneLevels).ToString() + "/" + minCriteria.ToString();
                    }
                }
            }
            if(LevelsInCriteriaCompleted(samePlaneLevels) >= minCriteria)
            {
                if(!immediate)
                {
                    // The fade or comic plays only while levelCompleted is set; in any other case
                    // a met criterion deactivates the block at once.
                    if(Singleton<GameManager>.Instance.levelCompleted)
                    {
                        // Only the parent acts here; its children are faded through
                        // childrenBoundaryBlocks.
                        if(isParent)
                        {
                            if(!comicTriedToTrigger)
                            {
                                if(!CallComic())
                                {
                                    disappearing = true;
                                    soundEffects.audioSources[0].Play();
                                    disappearTime = 0;
                                    if(childrenBoundaryBlocks != null)
                                    {
                                        foreach(var child in childrenBoundaryBlocks)
                                        {
                                            child.disappearing = true;
                                            child.disappearTime = 0;
                                        }
                                    }
                                }
                                // Set whether or not the comic ran, and never cleared in this
                                // class, so this block makes one attempt.
                                comicTriedToTrigger = true;
                            }
                        }
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                } 
                else
                {
                    gameObject.SetActive(false);
                }
                #region Saving
                activeStates.Add(false);
                #endregion
            }
            else
            {
                gameObject.SetActive(true);
                #region Saving
                activeStates.Add(true);
                #endregion
            }
        }
    }

    private int GetRelatedCriteria(int hubID, int planeID, int criteriaID)
    {
        return levelManager.hubs[hubID].planes[planeID].boundaryMinCriteriaList[criteriaID];
    }

    private List<LevelInfo.LevelData> GetSamePlaneLevels(int hubID, int planeID)
    {
        var samePlaneLevels = new List<LevelInfo.LevelData>();
        foreach(var levelData in Singleton<GameManager>.Instance.levelDatas)
        {
            // Turns the zero-based IDs back into a prefix: hubID 0 and planeID 1 match tags that
            // start with "1-2".
            if(levelData.levelTag.StartsWith((hubID + 1) + "-" + (planeID + 1)))
            {
                samePlaneLevels.Add(levelData);
            }
        }
        return samePlaneLevels;
    }
    private int LevelsInCriteriaCompleted(List<LevelInfo.LevelData> samePlaneLevels)
    {
        var inCriteriaCompleted = 0;
        foreach(var levelData in samePlaneLevels)
        {
            if(levelData.completed == true)
            {
                inCriteriaCompleted++;
            }
        }
        return inCriteriaCompleted;
    }

    public override void InitializeState()
    {
        // Sets colliders from state only when there is no plane manager or when this block's
        // grandparent is the current plane's object.
        if (planeManager == null || planeManager.currentPlane.plane.transform == transform.parent.parent)
        {
            foreach (var c in colliders)
            {
                if (c != null)
                {
                    c.enabled = state;
                }
            }
        }
    }

    public override void RefreshState()
    {
        // Debug opening marks the block open, clears its tiles and hides the progress texts.
        if (Singleton<GameManager>.Instance.boundariesOpenedDebugMode > index)
        {
            state = false;
            tilemap.ClearAllTiles();
            if (criteriaProgressTexts != null)
            {
                foreach (var criteriaProgressText in criteriaProgressTexts)
                {
                    if (criteriaProgressText != null)
                    {
                        criteriaProgressText.gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            tilemap = defaultMap;
        }
        // Colliders follow state in both branches; state starts true, so blocks at or above the
        // debug count stay solid.
        foreach (var c in colliders)
        {
            if (c != null)
            {
                c.enabled = state;
            }

        }
    }
}
