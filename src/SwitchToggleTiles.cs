/*
 * Keeps a switch tilemap's tiles in green or red sprites to match GreenOn, in a plain or a black
 * set. Start spawns a trigger object on each held or normal green tile, repaints the tiles and
 * registers with the StateManager. Update swaps the tiles to the black set once, as soon as
 * planeManager is available. ToggleState and ToggleToState change GreenOn and repaint. On the
 * level map, OnEnable registers and takes its state from the hub setting, and OnDisable
 * unregisters.
 */
using UnityEngine;
using UnityEngine.Tilemaps;


public class SwitchToggleTiles : SpecialBlocks
{
    [Tooltip("Turn on to use Black version on light backgrounds")]
    public bool blackVer = false;
    /// <summary>
    /// Makes the black swap in Update run at most once, even if planeManager.blackVer is false.
    /// </summary>
    private bool triedToBlacken = false;
    public bool GreenOn;
    public GameObject SwitchTrigger;
    public GameObject SwitchTriggerHeld;
    public TileBase triggerGreen;
    public TileBase triggerRed;
    public TileBase heldTriggerGreen;
    public TileBase heldTriggerRed;
    public TileBase triggerGreenBlack;
    public TileBase triggerRedBlack;
    public TileBase heldTriggerGreenBlack;
    public TileBase heldTriggerRedBlack;
    private StateManager SM;

    void Start()
    {
        base.Start();
        // cellBounds max is exclusive, so these loops visit every cell in the tilemap's bounds.
        for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
        {
            for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
            {
                Vector3Int localPlace = (new Vector3Int(x, y, 0));
                TileBase tileToChange = tilemap.GetTile(localPlace);
                if (tileToChange != null)
                {
                    // Only green tiles are expected here; a red tile, or any other tile, falls
                    // through to the error log and gets no trigger object.
                    if (tileToChange == heldTriggerGreen)
                    {
                        // The rotation is reset after parenting so the trigger follows the
                        // parent's orientation rather than staying world-aligned.
                        Instantiate(SwitchTriggerHeld, tilemap.GetCellCenterWorld(localPlace), Quaternion.identity, gameObject.transform).transform.localRotation = Quaternion.identity;
                    }
                    else if (tileToChange == triggerGreen)
                    {
                        Instantiate(SwitchTrigger, tilemap.GetCellCenterWorld(localPlace), Quaternion.identity, gameObject.transform).transform.localRotation = Quaternion.identity;
                    }
                    else
                    {
                        Debug.LogError("Button Tile Not Recognised, is this tile meant to be a button?");
                    }
                }
            }
        }
        RefreshTilemapTexture();

        SM = FindObjectOfType<StateManager>();
        if (SM != null)
        {
            SM.AddToSwitchButtonList(this);
        }
        else
        {
            Debug.LogWarning("StateManager is null, if you are not in a separate Level Scene, please fix this");
        }
    }

    /// <summary>
    /// Maps each plain tile to its black twin. It does not look at GreenOn, so it keeps the current
    /// colour and only changes the sprite set.
    /// </summary>
    void StartRefreshBlackTilemapTexture()
    {
        if (tilemap != null)
        {
            for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
            {
                for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
                {
                    Vector3Int localPlace = (new Vector3Int(x, y, 0));
                    TileBase tileToChange = tilemap.GetTile(localPlace);
                    if (tileToChange != null)
                    {
                        if (tileToChange == triggerRed)
                        {
                            tilemap.SetTile(localPlace, triggerRedBlack);
                        }
                        else if (tileToChange == triggerGreen)
                        {
                            tilemap.SetTile(localPlace, triggerGreenBlack);
                        }
                        else if (tileToChange == heldTriggerRed)
                        {
                            tilemap.SetTile(localPlace, heldTriggerRedBlack);
                        }
                        else if (tileToChange == heldTriggerGreen)
                        {
                            tilemap.SetTile(localPlace, heldTriggerGreenBlack);
                        }
                    }
                }
            }
        }
    }

    void RefreshTilemapTexture()
    {
        if (tilemap != null)
        {
            for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
            {
                for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
                {
                    Vector3Int localPlace = (new Vector3Int(x, y, 0));
                    TileBase tileToChange = tilemap.GetTile(localPlace);
                    if (tileToChange != null)
                    {
                        // The tile is read once before these checks, so at most one of them can
                        // match a cell. The black variants are accepted as sources, so repainting
                        // works after the black swap too.
                        if (GreenOn && (tileToChange == triggerRed || tileToChange == triggerRedBlack))
                        {
                            if (blackVer)
                            {
                                tilemap.SetTile(localPlace, triggerGreenBlack);
                            }
                            else
                            {
                                tilemap.SetTile(localPlace, triggerGreen);
                            }
                        }
                        if ((!GreenOn) && (tileToChange == triggerGreen || tileToChange == triggerGreenBlack))
                        {
                            if (blackVer)
                            {
                                tilemap.SetTile(localPlace, triggerRedBlack);
                            }
                            else
                            {
                                tilemap.SetTile(localPlace, triggerRed);
                            }
                        }
                        if (GreenOn && (tileToChange == heldTriggerRed || tileToChange == heldTriggerRedBlack))
                        {
                            if (blackVer)
                            {
                                tilemap.SetTile(localPlace, heldTriggerGreenBlack);
                            }
                            else
                            {
                                tilemap.SetTile(localPlace, heldTriggerGreen);
                            }
                        }
                        if ((!GreenOn) && (tileToChange == heldTriggerGreen || tileToChange == heldTriggerGreenBlack))
                        {
                            if (blackVer)
                            {
                                tilemap.SetTile(localPlace, heldTriggerRedBlack);
                            }
                            else
                            {
                                tilemap.SetTile(localPlace, heldTriggerRed);
                            }
                        }
                    }
                }
            }
        }
    }

    void OnEnable()
    {
        // Only on the level map: there a StateManager is expected, and a missing one throws here.
        if (FindObjectOfType<PlayerLevelMap>())
        {
            SM = FindObjectOfType<StateManager>();
            SM.AddToSwitchButtonList(this);

            // RedBlocksOnInLevelHub is inverted by ToggleToState, so true leaves the switch red.
            ToggleToState(SM.RedBlocksOnInLevelHub);
        }
    }

    void OnDisable()
    {
        // If no StateManager is found, the call on null throws, and the exception is swallowed so
        // disabling still completes.
        try
        {
            SM = FindObjectOfType<StateManager>();
            SM.RemoveFromButtonList(this);
        } catch(System.NullReferenceException)
        {

        }
    }
    void Update()
    {
        base.Update();
        if (!triedToBlacken && planeManager != null)
        {
            triedToBlacken = true;
            blackVer = planeManager.blackVer;
            if (blackVer)
            {
                StartRefreshBlackTilemapTexture();
            }
        }
    }

    public void ToggleState()
	{
		GreenOn = !GreenOn;

        // The global switch flag is written in the hub or outside a hub level, but not in a hub
        // level outside the hub.
        if (GameManager.Instance.inHub || !GameManager.Instance.inHubLevel)
        {
            GameManager.Instance.SwitchOn = GreenOn;
        }

        RefreshTilemapTexture();
		InitializeState();
    }

    public void ToggleToState(bool NewState)
    {
        // The argument means red is on, so GreenOn becomes its inverse. Example: true gives
        // GreenOn false and red tiles.
        GreenOn = !NewState;
        RefreshTilemapTexture();
        InitializeState();
    }

    public override void InitializeState()
	{
	}
	public override void RefreshState()
	{
	}

    public bool Loaded = true;
}
