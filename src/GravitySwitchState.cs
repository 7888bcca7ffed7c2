/*
 * Keeps one coloured switch block in line with a global turquoise or magenta setting held by
 * StateManager. On enable it registers with the manager and applies the hub or in-level setting
 * through ToggleToState. Each change runs the same steps: set state, enable or disable colliders,
 * repaint every tile with the on or off sprite for its colour, add or remove edge extension
 * colliders, then rebuild boundary hints. OnEnable runs before Start, so boundaryHintCreator is
 * still null on that first call; Start repaints again and strips extension colliders when the
 * block starts off.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GravitySwitchState : SpecialBlocks {
    /// <summary>
    /// True means the block is solid: its colliders are enabled and the On sprite for its colour is
    /// drawn.
    /// </summary>
    public bool state = false;
    /// <summary>
    /// The colour this block belongs to. ToggleToState turns the block on exactly when this matches
    /// the value passed in.
    /// </summary>
    public bool turquoise = false;

    //cross sprite
    public TileBase turquoiseOn;
    public TileBase turquoiseOff;
    public TileBase magentaOn;
    public TileBase magentaOff;
    
    //hints triggering
    BoundaryHintCreator boundaryHintCreator;

    private StateManager SM;

    // Start is called before the first frame update
    void Start() {
        base.Start();
        // Searched from the parent, so the creator may sit on the parent, this object or any
        // sibling subtree. If none is found, hint rebuilding is skipped.
        boundaryHintCreator = transform.parent.GetComponentInChildren<BoundaryHintCreator>();

        RefreshTilemapTexture();

        if(state == false && blockProperties != null){
            blockProperties.DestroyEdgeBlockExtensionColliders();
        }
    }

    private void OnEnable(){
        SM = FindObjectOfType<StateManager>();
        SM.AddToGravityBlockList(this);

        // The hub and the levels keep separate colour settings on StateManager.
        if (Singleton<GameManager>.Instance.inHub){
            ToggleToState(SM.TurquoisOn);
        } else {
            ToggleToState(SM.TurquoiseOnInLevel);
        }
    }

    private void OnDisable() {
        if(SM != null){
            SM.RemoveFromGravityBlocksList(this);
        }
    }


    //refreshes the texture if we toggled the state.
    void RefreshTilemapTexture(){
        // Every non-empty cell within the bounds is overwritten, so the whole tilemap shows one of
        // four sprites chosen by colour and state.
        if (tilemap != null){
            for (int x = tilemap.cellBounds.min.x; x < tilemap.cellBounds.max.x; x++){
                for (int y = tilemap.cellBounds.min.y; y < tilemap.cellBounds.max.y; y++){
                    Vector3Int localPlace = new Vector3Int(x, y, 0);
                    if (tilemap.GetTile(localPlace) != null){
                        if(turquoise){
                            if(state){
                                tilemap.SetTile(localPlace, turquoiseOn);
                            } else {
                                tilemap.SetTile(localPlace, turquoiseOff);
                            }
                        } else {
                            if (state){
                                tilemap.SetTile(localPlace, magentaOn);
                            } else {
                                tilemap.SetTile(localPlace, magentaOff);
                            }
                        }
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update() {
        base.Update();
    }



    //external state toggle trigger
    void ToggleState(){
        // Flips state directly instead of reading the global colour; the remaining steps mirror
        // ToggleToState.
        state = !state;
        InitializeState();
        RefreshTilemapTexture();
        
        if (blockProperties != null){
            if(state){
                blockProperties.RecreateEdgeBlockExtensionColliders();
            } else {
                blockProperties.DestroyEdgeBlockExtensionColliders();
            }
        }

        if(boundaryHintCreator != null){
            boundaryHintCreator.RecreateBoundaryHints();
        }
    }

    //external state toggle trigger
    public void ToggleToState(bool NewState){
        // Example: a turquoise block given true turns on, while a magenta block given true turns
        // off, so the two colours are always opposite.
        if(turquoise == NewState){
            state = true;
        } else {
            state = false;
        }

        InitializeState();
        RefreshTilemapTexture();

        if(blockProperties != null){
            if(state){
                blockProperties.RecreateEdgeBlockExtensionColliders();
            } else {
                blockProperties.DestroyEdgeBlockExtensionColliders();
            }
        }

        if(boundaryHintCreator != null) {
            boundaryHintCreator.RecreateBoundaryHints();
        }
    }

    public override void InitializeState() {
        try{
            // Colliders change only when there is no plane manager or this block's grandparent is
            // the current plane. Otherwise they keep their previous enabled state; RefreshState
            // applies state without this plane check.
            if(planeManager == null || planeManager.currentPlane.plane.transform == transform.parent.parent){
                if(colliders != null){
                    foreach (Collider collider in colliders) {
                        if (collider != null) {
                            collider.enabled = state;
                        }
                    }
                }
            }
        }
        catch (System.NullReferenceException){
            // A null anywhere in the plane lookup, such as a missing grandparent, ends the call
            // with no collider changes.
            return;
        }
    }

    public override void RefreshState() {
        foreach (Collider collider in colliders) {
            if (collider != null) {
                collider.enabled = state;
            }
        }
    }
}
