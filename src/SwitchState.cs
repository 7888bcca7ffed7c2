/*
 * A red or green switch block whose on/off state drives its tile art, child colliders, edge
 * extension colliders and boundary hints. It registers with the StateManager on Start, and on
 * enable when a level-map player is present. ToggleState flips the state, while ToggleToState
 * derives it from a shared flag. Both then run the same sequence: colliders, tiles, extension
 * colliders, hints.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SwitchState : SpecialBlocks
{
    public bool state;

    public bool green;

    public TileBase greenOn;
    public TileBase greenOff;
    public TileBase redOn;
    public TileBase redOff;
    private float toggleCooldown = 0;
    private readonly float toggleCDMax = 0.2f;

    public bool Loaded = true;
    private BoundaryHintCreator boundaryHintCreator;
    
    private StateManager SM;
    // Start is called before the first frame update
    private void Start()
    {
        base.Start();
        boundaryHintCreator = transform.parent.GetComponentInChildren<BoundaryHintCreator>();
        RefreshTilemapTexture();
        // A block that starts off has its extension colliders removed.
        if (state == false && blockProperties != null)
        {
            blockProperties.DestroyEdgeBlockExtensionColliders();
        }

        SM = FindObjectOfType<StateManager>();
        if(SM!= null)
            SM.AddToSwitchBlockList(this);
        else
        {
            Debug.LogWarning("StateManager is null, if you are not in a separate Level Scene, please fix this");
        }

    }

    /// <summary>
    /// Replaces every non-empty cell with one of four tiles chosen by colour and state. Empty cells
    /// stay empty.
    /// </summary>
    public void RefreshTilemapTexture()
    {
        if (tilemap != null)
        {
            for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++)
            {
                for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++)
                {
                    Vector3Int pos = new Vector3Int(x, y, 0);
                    if (tilemap.GetTile(pos) != null)
                    {
                        if (green)
                        {
                            if (state)
                            {
                                tilemap.SetTile(pos, greenOn);
                            }
                            else
                            {
                                tilemap.SetTile(pos, greenOff);
                            }
                        }
                        else
                        {
                            if (state)
                            {
                                tilemap.SetTile(pos, redOn);
                            }
                            else
                            {
                                tilemap.SetTile(pos, redOff);
                            }
                        }
                    }
                }
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        base.Update();
        if (toggleCooldown > 0)
        {
            toggleCooldown -= Time.deltaTime;
        }
    }

    public void ToggleState(bool isHeldButton)
    {
        toggleCooldown = toggleCDMax;

        state = !state;
        
        InitializeState();
        RefreshTilemapTexture();
        if (blockProperties != null)
        {
            
           
            
            if(state)
                blockProperties.RecreateEdgeBlockExtensionColliders();
            else
            {
                blockProperties.DestroyEdgeBlockExtensionColliders();
            }
        }

        if (boundaryHintCreator != null)
        {
            boundaryHintCreator.RecreateBoundaryHints();
        }
    }
    
    public void ToggleToState(bool NewState)
    {
        toggleCooldown = toggleCDMax;

        // NewState means red on and green off. For example, green with NewState true gives green
        // == false, so state is false. Red with NewState true gives state true.
        if(green == !NewState)
        {
            state = true;
        } else
        {
            state = false;
        }

        InitializeState();
        RefreshTilemapTexture();
        if (blockProperties != null)
        {
            if (state)
                blockProperties.RecreateEdgeBlockExtensionColliders();
            else
            {
                blockProperties.DestroyEdgeBlockExtensionColliders();
            }
        }

        if (boundaryHintCreator != null)
        {
            boundaryHintCreator.RecreateBoundaryHints();
        }
    }
    /// <summary>
    /// In the level hub, the block registers itself and syncs to the hub's red-blocks flag. A
    /// StateManager must be present there.
    /// </summary>
    private void OnEnable()
    {
        if (FindObjectOfType<PlayerLevelMap>())
        {
            
            SM = FindObjectOfType<StateManager>();
            SM.AddToSwitchBlockList(this);
            ToggleToState(SM.RedBlocksOnInLevelHub);
        }
    }

    private void OnDisable()
    {
        
        // If no StateManager is found, SM is null; the exception from the call is caught so
        // disabling always completes.
        try
        {
            SM = FindObjectOfType<StateManager>();
            SM.RemoveFromSwitchBlocksList(this);
        }
        catch (System.NullReferenceException) { }
        
    }

    public override void InitializeState()
    {
        // Colliders follow the state only when there is no plane manager or this block's
        // grandparent is the current plane. Otherwise they are left untouched, while RefreshState
        // applies the state without this check.
        if (planeManager == null ||
            planeManager.currentPlane.plane.transform == transform.parent.parent)
        {
            if (colliders != null)
            {
                foreach (Collider c in colliders)
                {
                    if (c != null)
                    {
                        c.enabled = state;
                    }
                }
            }
        }
    }

    public override void RefreshState()
    {
        // There is no null check on the list, so InitializeColliders must have run before this.
        foreach (Collider c in colliders)
        {
            if (c != null)
            {
                c.enabled = state;
            }
        }
    }
}
