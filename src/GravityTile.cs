/*
 * Turns one tile into a pressure trigger that rotates gravity toward its assigned edge. Each
 * physics step it box-casts a short distance in four local directions for the player or objects.
 * When something is touching, the cooldown has run out and the tile has not already fired,
 * ChangeGravity runs. In the hub it rotates the level-map player directly; in a level it rotates
 * the current plane through PlaneManager, but only if this tile belongs to that plane. Firing sets
 * IsAlreadyTriggered, which clears only once nothing is detected, so a body resting on the tile
 * triggers it once.
 */
using System.Collections.Generic;
using UnityEngine;

public class GravityTile : SpecialBlocks {
    /// <summary>
    /// Filled in the constructor with up, down, left and right; IsHeldRaycast converts each into
    /// world space.
    /// </summary>
    private List<Vector3> RaycastDirections;
    [Header("CONFIG")]
    [SerializeField] PlayerLevelMap LobbyPlayer;
    [SerializeField] GnomonicCameraScriptLevelMap LobbyCamera;
    /// <summary>
    /// Edge index set by AssignDirection. It is compared with RotationsFromNormal in the hub or
    /// with the plane's gravityEdge in a level.
    /// </summary>
    [SerializeField] int GravityEdgeToForce;
    /// <summary>
    /// Counts down by frame time in Update. ChangeGravity resets it to cooldownMax, so with the
    /// default 1.5 the tile can fire again only after 1.5 seconds.
    /// </summary>
    [SerializeField] float buttonCooldown = 0.0f;
    [SerializeField] float cooldownMax = 1.5f;
    [SerializeField] bool IsAlreadyTriggered = false;
    [SerializeField] Sprite[] sprites;

    // Start is called before the first frame update
    void Start() {
        base.Start();
        IsAlreadyTriggered = false;

        if(planeManager == null){
            planeManager = FindObjectOfType<PlaneManager>();
        }
        
        if (Singleton<GameManager>.Instance.inHub){
            LobbyPlayer = FindObjectOfType<PlayerLevelMap>();
            LobbyCamera = FindObjectOfType<GnomonicCameraScriptLevelMap>();
        }
    }

    // Update is called once per frame
    void Update() {
        base.Update();
        if (buttonCooldown > 0f) {
            buttonCooldown -= Time.deltaTime;
        }
    }
    
    void FixedUpdate() {
        // Detection runs every physics step even during cooldown, so stepping off clears
        // IsAlreadyTriggered straight away.
        if (IsHeldRaycast()){
            if (buttonCooldown <= 0f && !IsAlreadyTriggered){
                ChangeGravity();
            }
        }
    }

    public void AssignDirection(int direction)
    {
        GravityEdgeToForce = direction;            
    }

    public GravityTile(){
        List<Vector3> Directions = new List<Vector3>();
        Directions.Add(Vector3.up);
        Directions.Add(Vector3.down);
        Directions.Add(Vector3.left);
        Directions.Add(Vector3.right);
        RaycastDirections = Directions;
    }
    
    bool IsHeldRaycast() {
        foreach (Vector3 direction in RaycastDirections) {
            // Sweeps a box 0.02 units wide for 0.016 units along each direction. Hits on the
            // Player, Objects, OffPlaneObjects or OtherPlanesObjects layers count.
            if (Physics.BoxCast(transform.position, new Vector3(0.01f, 0.01f, 0.01f), transform.TransformDirection(direction), Quaternion.identity, 0.016f, 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Objects") | 1 << LayerMask.NameToLayer("OffPlaneObjects") | 1 << LayerMask.NameToLayer("OtherPlanesObjects"))) {
                return true;
            }
        }
        
        // Reached only when all four casts miss, which re-arms the tile.
        IsAlreadyTriggered = false;
        return false;
    }

    bool IsOnCorrectPlane() {
        if(!Singleton<GameManager>.Instance.inHub) {
            // In a level, the tile belongs to the current plane when its great-grandparent is that
            // plane's transform.
            if(FindObjectOfType<PlaneManager>().GetCurrentPlane().plane.transform == transform.parent.parent.parent) {
                return true;
            }
        }
        else {
            return true;
        }
        return false;
    }

    void ChangeGravity() {
        if(planeManager == null){
            planeManager = FindObjectOfType<PlaneManager>();
        }
        
        if (Singleton<GameManager>.Instance.inHub){
            LobbyCamera = FindObjectOfType<GnomonicCameraScriptLevelMap>();
            LobbyPlayer = FindObjectOfType<PlayerLevelMap>();

            // Acts only when the requested rotation differs from the current one and the player's
            // closest grid is this tile's grandparent.
            if (Singleton<GameManager>.Instance.RotationsFromNormal != GravityEdgeToForce & LobbyPlayer.closestGrid.transform == transform.parent.parent) {
                LobbyPlayer.GravityChangeStopIceSliding();
                LobbyPlayer.LoadRotation(GravityEdgeToForce);
                
                // With unequal values this holds only for a difference of 2, such as 1 and 3. That
                // half turn keeps the grab and updates its direction, while a quarter turn such as
                // 0 to 1 releases it.
                if(Mathf.Abs(Singleton<GameManager>.Instance.RotationsFromNormal - GravityEdgeToForce) == 0 || Mathf.Abs(Singleton<GameManager>.Instance.RotationsFromNormal - GravityEdgeToForce) == 2) {
                    LobbyPlayer.UpdateGrabbingDirection();
                } else if(LobbyPlayer.isGrabbing) {
                    LobbyPlayer.Release();
                }

                LobbyPlayer.EdgeRotateMusic();
            }
        }
        else {
            if (planeManager.gravityEdge != GravityEdgeToForce && IsOnCorrectPlane()) {
                // Example: gravityEdge 3 and target 1 give an offset of -2, a half turn that keeps
                // the grab; any other offset, such as 1 or 3, releases it.
                int rotationOffset = GravityEdgeToForce - planeManager.gravityEdge;
                planeManager.RotateGravityEdge(rotationOffset);

                if(FindObjectOfType<GnomonicCameraScript>().gnomonic) {
                    planeManager.GnomonicBoundaries();
                }

                Player player = FindObjectOfType<Player>();
                if (Mathf.Abs(rotationOffset) == 2) {
                    player.UpdateGrabbingDirection();
                }
                else if(player.isGrabbing) {
                    player.Release();
                }
                
                player.GravityChangeStopIceSliding();
            }
        }
        
        // Set even when no rotation happened, so pressing a tile that already matches gravity, or
        // one on another plane, still starts the cooldown.
        IsAlreadyTriggered = true;
        buttonCooldown = cooldownMax;
    }
}
