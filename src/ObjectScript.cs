/*
 * Drives a pushable block built from tile-shaped children. The block lives either in a level,
 * under a PlaneManager, or in the hub, where its parent is the nearest grid. Awake caches
 * components, builds the rounded box meshes, freezes the block and creates edge collider boxes.
 * Each FixedUpdate in the hub freezes or thaws the block by comparing its closest grid with the
 * PlayerLevelMap's closest grid; in a level it clamps the block inside the plane. Ice sliding then
 * runs: IsOnIce detects ice, SlideFromVelocity picks an axis, and StopSlidingIfStopped casts rays
 * from the leading edge cells, handing momentum to other blocks through TryTransferIceMomentum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectScript : MonoBehaviour
{

    /// <summary>
    /// Index-aligned with originalSprites, which is filled from this same list in Awake;
    /// ChangeToOriginalSprite pairs them by index.
    /// </summary>
    private List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();
    private List<Light> lights = new List<Light>();
    private List<Sprite> originalSprites = new List<Sprite>();
    public bool isInteractible = true;

    private Rigidbody rb;
    private PlaneManager planeManager;
    private PlayerLevelMap plm;

    /// <summary>
    /// Lets LateUpdate run its thaw check exactly once, on the first frame
    /// GameManager.Instance.inHub is true.
    /// </summary>
    private bool StartThawDoOnce = true;

    /// <summary>
    /// Serialized, but Awake and OnEnable overwrite it: true whenever no PlaneManager is found
    /// among the parents.
    /// </summary>
    [SerializeField] private bool inHub;

    [SerializeField] private int BlockID;

    public Sprite heldSprite;

    /// <summary>
    /// Local centre of each child box, as returned by RoundedBoxMesh; used for clamping, ice box
    /// casts and finding leading edge cells.
    /// </summary>
    [HideInInspector] public List<Vector2> AllObjectChildrenLocalPos;
    public Vector3 startPos;

    private bool isHeld;
    private bool isFrozen;

    [SerializeField] private GameObject closestGrid;

    private RoundedBoxMesh roundedBoxMesh;
    /// <summary>
    /// Edge collider objects made in Awake; the first hub FixedUpdate destroys them and clears the
    /// list.
    /// </summary>
    private List<GameObject> CombinedSpawnedEdgeBlockGameObjects = new List<GameObject>();
    /// <summary>
    /// These four lists are appended to on each CreateEdgeBlockExtensionColliders call and hold
    /// tile positions pushed half a tile outward.
    /// </summary>
    [SerializeField] private List<Vector2> minXTilePositions = new List<Vector2>();
    [SerializeField] private List<Vector2> maxXTilePositions = new List<Vector2>();
    [SerializeField] private List<Vector2> minYTilePositions = new List<Vector2>();
    [SerializeField] private List<Vector2> maxYTilePositions = new List<Vector2>();
    private List<MeshCollider> meshColliders;
    [SerializeField] private GameObject[] grids;
    private PhysicMaterial frictionlessMaterial;

    #region ICE
    [Header("ICE")]
    public bool IceSlide = false;
    public bool sliding = false;
    /// <summary>
    /// Slide state: direction chosen by SlideFromVelocity, the velocity forced each step, and the
    /// axis snapped to the grid while sliding.
    /// </summary>
    public Player.SlideMotionDir slideMotionDir;
    private Vector3 slideStartPosition;
    private Vector3 slideMotionVel = Vector3.zero;
    private SlideLockedDir slideLockedDir;
    [SerializeField] private float slideSpeed = 1;
    #endregion

    /// <summary>
    /// Set by OffPlaneTouch and cleared by OffPlaneUntouch; while true, freeze paths change only
    /// the layer and leave the Rigidbody free.
    /// </summary>
    public bool playerLevelMapTouching;

    private void Awake()
    {
        // Captured before anything moves the block; Reset returns it here.
        startPos = transform.position;

        planeManager = FindObjectOfType<PlaneManager>();
        rb = GetComponent<Rigidbody>();
        // plm is only looked up outside custom levels, and every hub branch reads it.
        if (!GameManager.Instance.isCustomLevel) plm = FindObjectOfType<PlayerLevelMap>();

        //Bools
        inHub = GetComponentInParent<PlaneManager>() == null;

        //List of sprites from each sprite Renderer
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>().ToList();
        // A hub block uses discrete collision, and each sprite child is moved to local z -0.02.
        if (inHub)
        {
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;

            foreach (var spriteRenderer in spriteRenderers)
            {
                spriteRenderer.transform.localPosition = new Vector3(spriteRenderer.transform.localPosition.x, spriteRenderer.transform.localPosition.y, -0.02f);
            }
        }

        //Get mesh positions from children
        roundedBoxMesh = GetComponent<RoundedBoxMesh>();
        // Must run before FixedUpdate, IsOnIce and the slide code, which all iterate these
        // offsets.
        AllObjectChildrenLocalPos = roundedBoxMesh.CreateRoundedBoxMeshesFromChildren(roundedBoxMesh.boxNormalSize);

        //Get Mesh Collider Material
        meshColliders = GetComponents<MeshCollider>().ToList();
        frictionlessMaterial = GetComponent<RoundedBoxMesh>().frictionlessMaterial;

        //Get original Sprites
        foreach (var spriteRenderer in spriteRenderers)
        {
            // Added in spriteRenderers order so index i restores renderer i.
            originalSprites.Add(spriteRenderer.sprite);
        }

        lights = GetComponentsInChildren<Light>().ToList();

        // Every block starts frozen; in a level it is thawed at once only if a sibling under the
        // same parent is tagged Player.
        Freeze();

        if (!GameManager.Instance.inHub)
        {
            for (int i = 0; i < transform.parent.childCount; i++)
            {
                if (transform.parent.GetChild(i).tag == "Player")
                {
                    Thaw();
                    break;
                }
            }
        }

        // Layer 11 is the one FixedUpdate skips when it pushes layer 10 down to the children.
        CreateEdgeBlockExtensionColliders(11);
    }

    private void OnEnable()
    {
        // Recomputed here because SetPlaneParent can reparent the block; in the hub the grid list
        // comes from the PlayerLevelMap.
        inHub = GetComponentInParent<PlaneManager>() == null;
        if (inHub)
        {
            grids = plm.GetGrids();
        }
    }

    private void OnDisable()
    {

    }

    private void Update()
    {

    }

    /// <summary>
    /// Runs in a fixed order: plane state first, then layer fixes, ice sliding, and finally
    /// resetting local z to 0.
    /// </summary>
    private void FixedUpdate()
    {
        //If it's in the draggable layer and the player left the box, turn it back to the original Plane
        if (inHub)
        {
            //Refresh Closest Grid
            RefreshClosestGrid();

            // Off the player's plane, a thawed block freezes fully unless the PlayerLevelMap is
            // touching it, in which case only its layer changes.
            if (!PlayerOnLMPlane())
            {
                if (!isFrozen)
                {
                    if (!playerLevelMapTouching)
                    {
                        Freeze();
                    }
                    else
                    {
                        FreezeLayer();
                    }
                }
            }
            else
            {
                // On the player's plane the block takes layer 10 and thaws if it was frozen.
                if (gameObject.layer != 10)
                {
                    gameObject.layer = 10;
                }

                if (isFrozen)
                {
                    Thaw();
                }
            }

            // The edge collider boxes only remain in levels; in the hub they are destroyed on the
            // first step.
            if (CombinedSpawnedEdgeBlockGameObjects.Count > 0)
            {
                foreach (var gameObjectToDestroy in CombinedSpawnedEdgeBlockGameObjects)
                {
                    Destroy(gameObjectToDestroy);
                }

                CombinedSpawnedEdgeBlockGameObjects.Clear();
            }
        }
        else
        {
            // Keeps every child centre within ±9.51 local units. For example, child x offsets from
            // -1 to 2 clamp the block's x to [-8.51, 7.51]. Local z is forced to 0.
            if (AllObjectChildrenLocalPos.Count > 0)
                transform.localPosition = new Vector3
                    (Mathf.Clamp(transform.localPosition.x, -9.51f - AllObjectChildrenLocalPos.Min(v => v.x), 9.51f - AllObjectChildrenLocalPos.Max(v => v.x)),
                    Mathf.Clamp(transform.localPosition.y, -9.51f - AllObjectChildrenLocalPos.Min(v => v.y), 9.51f - AllObjectChildrenLocalPos.Max(v => v.y)), 0);
            else
                transform.localPosition = new Vector3
                    (Mathf.Clamp(transform.localPosition.x, -9.51f, 9.51f), Mathf.Clamp(transform.localPosition.y, -9.51f, 9.51f), 0);
        }

        // Layer 22 gets the same choice as leaving the plane: a full Freeze, or only FreezeLayer
        // while touched.
        if (gameObject.layer == 22)
        {
            if (!playerLevelMapTouching)
            {
                Freeze();
            }
            else
            {
                FreezeLayer();
            }
        }

        // Pushes layer 10 to every direct child except those on layer 11, which are the edge
        // collider boxes.
        if (gameObject.layer == 10)
        {
            foreach (Transform child in gameObject.transform)
            {
                if (child.gameObject.layer != 11)
                {
                    child.gameObject.layer = 10;
                }
            }
        }

        // Ice logic only runs for a block that is thawed and not held.
        if (!isFrozen && !isHeld)
        {
            bool onIce = IsOnIce();
            // Acts only when the on-ice state changes. Leaving ice restores gravity and ends the
            // slide; reaching ice starts a slide from the current velocity.
            if (IceSlide != onIce)
            {
                IceSlide = onIce;
                if (IceSlide == false)
                {
                    rb.useGravity = true;
                    sliding = false;
                }
                else if (!sliding)
                {
                    SlideFromVelocity();
                }
            }

            if (sliding)
            {
                // Gravity is off while sliding, so the block moves only along the forced velocity.
                rb.useGravity = false;

                Vector3 rightVector = inHub ? plm.rightVector : planeManager.rightVector;
                Vector3 gravityVector = inHub ? plm.gravityVector : planeManager.gravityVector;

                // Left and Right move along ∓/± rightVector and Up moves against gravity, all at
                // slideSpeed; any other direction leaves slideMotionVel as it was.
                if (slideMotionDir == Player.SlideMotionDir.Left)
                    slideMotionVel = -slideSpeed * rightVector;
                else if (slideMotionDir == Player.SlideMotionDir.Right)
                    slideMotionVel = slideSpeed * rightVector;
                else if (slideMotionDir == Player.SlideMotionDir.Up)
                    slideMotionVel = -slideSpeed * gravityVector;

                // A zero vector means no direction has been set, so the velocity is not
                // overwritten and no stop check runs.
                if (slideMotionVel != Vector3.zero)
                {
                    rb.velocity = slideMotionVel;
                    StopSlidingIfStopped();
                }

                // Snaps the axis that lies across the slide so the block stays on a grid line.
                transform.position = SlideLock(transform.position, slideLockedDir);
            }
            else
            {
                rb.useGravity = true;
            }
        }

        if (transform.localPosition.z != 0)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
        }
    }

    /// <summary>
    /// Projects the velocity onto the plane's right axis and its up (anti-gravity) axis to choose a
    /// slide direction.
    /// </summary>
    void SlideFromVelocity()
    {
        Vector3 rightVector = inHub ? plm.rightVector : planeManager.rightVector;
        Vector3 gravityVector = inHub ? plm.gravityVector : planeManager.gravityVector;

        // Example: with velocity (0.3, 0.1, 0), right (1,0,0) and gravity (0,-1,0), rightVelocity
        // is 0.3 and gravityVelocity is 0.1, so the sideways branch runs.
        float rightVelocity = Vector3.Dot(rb.velocity, rightVector);
        float gravityVelocity = Vector3.Dot(rb.velocity, -gravityVector);

        // The sideways branch is taken when no ice lies 0.05 against gravity, or when sideways
        // speed is larger than upward speed; otherwise the upward branch runs.
        if (!Physics.Raycast(transform.position - gravityVector * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice"))
            || Mathf.Abs(rightVelocity) > Mathf.Abs(gravityVelocity))
        {
            // A sideways slide needs more than 0.05 of speed and ice 0.05 to that side. Failing
            // either clears IceSlide, so the next FixedUpdate can detect ice again as a change.
            if (rightVelocity > 0.05f)
            {
                if (Physics.Raycast(transform.position + rightVector * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice")))
                {
                    slideMotionDir = Player.SlideMotionDir.Right;
                    sliding = true;
                    slideStartPosition = transform.position;
                    // A sideways slide locks the axis that gravity mainly points along.
                    slideLockedDir = TranslateLockedVector(gravityVector);
                }
                else
                {
                    IceSlide = false;
                }
            }
            else if (rightVelocity < -0.05f)
            {
                if (Physics.Raycast(transform.position - rightVector * 0.05f, transform.forward, 0.05f, LayerMask.GetMask("Ice")))
                {
                    slideMotionDir = Player.SlideMotionDir.Left;
                    sliding = true;
                    slideStartPosition = transform.position;
                    slideLockedDir = TranslateLockedVector(gravityVector);
                }
                else
                {
                    IceSlide = false;
                }
            }
            else
            {
                IceSlide = false;
            }
        }
        else
        {
            // Only upward speed above 0.05 starts a vertical slide, locking the right axis;
            // otherwise nothing changes and sliding stays false.
            if (gravityVelocity > 0.05f)
            {
                slideMotionDir = Player.SlideMotionDir.Up;
                sliding = true;
                slideStartPosition = transform.position;
                slideLockedDir = TranslateLockedVector(rightVector);
            }
        }
    }

    /// <summary>
    /// Casts short rays (0.035) from each leading edge cell along the slide direction, ignoring
    /// triggers. It returns true and ends the slide if any ray hits.
    /// </summary>
    private bool StopSlidingIfStopped()
    {
        var startPositions = GetAllIceCastStartPositions();
        bool stopped = false;
        bool shouldSoftSnap = false;
        bool shouldForceSnap = false;

        int layerMask = Physics.DefaultRaycastLayers;
        foreach (var iceStartPosition in startPositions)
        {
            // With no leading cells, for example when the direction is not near a local axis, no
            // ray is cast and the slide never stops here.
            if (Physics.Raycast(iceStartPosition, slideMotionVel.normalized, out RaycastHit hit, 0.035f, layerMask, QueryTriggerInteraction.Ignore))
            {
                ObjectScript hitObjectScript = hit.collider.GetComponent<ObjectScript>();
                if (hitObjectScript != null)
                {
                    // The call sits to the left of || so every hit block is offered momentum, even
                    // after one has already accepted.
                    shouldSoftSnap = hitObjectScript.TryTransferIceMomentum(rb.velocity) || shouldSoftSnap;
                }
                else
                {
                    // Anything that is not a block forces a snap.
                    shouldForceSnap = true;
                }
                stopped = true;
            }
        }

        if (stopped)
        {
            sliding = false;
            slideMotionVel = Vector3.zero;

            // The block snaps to the grid and sleeps only if a block accepted the push or a
            // non-block was hit; a block that refuses just ends the slide with no snap.
            if (shouldSoftSnap || shouldForceSnap)
            {
                transform.position = new Vector3(SnapToGrid(transform.position.x), SnapToGrid(transform.position.y), SnapToGrid(transform.position.z));
                rb.velocity = Vector3.zero;
                rb.Sleep();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Accepted only by a thawed block on ice that is not already sliding. Its own path check can
    /// pass the push further along a row of blocks.
    /// </summary>
    public bool TryTransferIceMomentum(Vector3 iceMomentum)
    {
        if (!isFrozen && IceSlide && !sliding)
        {
            // The receiver checks its own path first, along the pusher's direction, so a receiver
            // that is blocked still counts as accepted but does not start moving.
            slideMotionVel = iceMomentum;
            bool stopped = StopSlidingIfStopped();
            if (!stopped)
            {
                // The block moves at its own slideSpeed in the pusher's direction;
                // SlideFromVelocity then picks the axis and lock from that velocity.
                rb.velocity = iceMomentum.normalized * slideSpeed;
                SlideFromVelocity();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns one world-space ray origin for each occupied cell that has no neighbour in the slide
    /// direction.
    /// </summary>
    List<Vector3> GetAllIceCastStartPositions()
    {
        List<Vector2Int> outside = new List<Vector2Int>();

        //Build a list of occupied local cells
        var occupied = AllObjectChildrenLocalPos.Select(v => new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y))).ToList();

        // The threshold of 0.9 accepts only directions close to a local axis; a diagonal leaves
        // the result empty.
        Vector3 localSlideMotion = transform.InverseTransformDirection(slideMotionVel);
        Vector3 slideMotion = localSlideMotion.normalized;
        // Example when sliding right over cells (0,0), (1,0) and (0,1): (1,0) and (0,1) are kept,
        // and (0,0) is dropped because (1,0) lies to its right.
        if (slideMotion.x > 0.9f) //Sliding right
        {
            foreach (var pos in occupied)
            {
                // check for a neighbor cell to the right; if it’s not occupied, this cell is on the right edge
                var rightNeighbor = new Vector2Int(pos.x + 1, pos.y);
                if (!occupied.Contains(rightNeighbor))
                    outside.Add(pos);
            }
        }
        else if (slideMotion.x < -0.9f) //Sliding left
        {
            foreach (var pos in occupied)
            {
                // check for a neighbor cell to the left; if it’s not occupied, this cell is on the left edge
                var leftNeighbor = new Vector2Int(pos.x - 1, pos.y);
                if (!occupied.Contains(leftNeighbor))
                    outside.Add(pos);
            }
        }
        else if (slideMotion.y > 0.9f) //Sliding up
        {
            foreach (var pos in occupied)
            {
                // check for a neighbor cell to the top; if it’s not occupied, this cell is on the top edge
                var topNeighbor = new Vector2Int(pos.x, pos.y + 1);
                if (!occupied.Contains(topNeighbor))
                    outside.Add(pos);
            }
        }
        else if (slideMotion.y < -0.9f) //Sliding down
        {
            foreach (var pos in occupied)
            {
                // check for a neighbor cell to the down; if it’s not occupied, this cell is on the bottom edge
                var bottomNeighbor = new Vector2Int(pos.x, pos.y - 1);
                if (!occupied.Contains(bottomNeighbor))
                    outside.Add(pos);
            }
        }

        //Map each valid edge cell back to world space via the local Transform
        return outside
            .Select(localPos =>
                transform.TransformPoint(new Vector3(localPos.x, localPos.y, 0))
                + transform.forward * roundedBoxMesh.extrusionHeight / 2 * 0.05f
            )
            .ToList();
    }

    public Vector3 GetSlideMotionVel() { return slideMotionVel; }

    /// <summary>
    /// Box-casts a small cube (half extent 0.022) from each child centre 0.05 along forward against
    /// the Ice layer. One hit is enough; with no children it returns false.
    /// </summary>
    bool IsOnIce()
    {
        foreach (var boxMeshOffset in AllObjectChildrenLocalPos)
        {
            if (Physics.BoxCast(transform.TransformPoint(boxMeshOffset), new Vector3(0.022f, 0.022f, 0.022f), transform.forward, Quaternion.identity, 0.05f, LayerMask.GetMask("Ice")))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Snaps only the locked component; the other two pass through unchanged.
    /// </summary>
    Vector3 SlideLock(Vector3 position, SlideLockedDir slideLockedDir)
    {
        switch (slideLockedDir)
        {
            case SlideLockedDir.X:
                return new Vector3(SnapToGrid(position.x), position.y, position.z);
            case SlideLockedDir.Y:
                return new Vector3(position.x, SnapToGrid(position.y), position.z);
            case SlideLockedDir.Z:
                return new Vector3(position.x, position.y, SnapToGrid(position.z));
        }
        return position;
    }

    float SnapToGrid(float value, bool snapToFarGrid = false)
    {
        const float interval = 0.05f;       // distance between gridlines
        const float offset = interval / 2f; // half-interval offset

        // round so 0 maps to 0.025, and 0.05 also maps to 0.025
        float snapped = Mathf.Round((value - offset) / interval) * interval + offset;
        // With snapToFarGrid set, it returns the neighbouring line on the other side of value
        // instead: 0.06 gives 0.025.
        return snapToFarGrid ? snapped + (value > snapped ? interval : -interval) : snapped;
    }

    /// <summary>
    /// Picks the axis with the largest absolute component; gravity (0,-1,0) gives Y. Ties fall
    /// through to Y or Z.
    /// </summary>
    SlideLockedDir TranslateLockedVector(Vector3 vectorToTranslate)
    {
        //Get the vector component that has the highest complimentary value
        if (Mathf.Abs(vectorToTranslate.x) > Mathf.Abs(vectorToTranslate.y) && Mathf.Abs(vectorToTranslate.x) > Mathf.Abs(vectorToTranslate.z))
        {
            return SlideLockedDir.X;
        }
        else if (Mathf.Abs(vectorToTranslate.y) > Mathf.Abs(vectorToTranslate.z))
        {
            return SlideLockedDir.Y;
        }
        return SlideLockedDir.Z;
    }

    /// <summary>
    /// Thaws a hub block once if it already shares the player's grid.
    /// </summary>
    private void LateUpdate()
    {
        //Turn on whenever it's about to be unpaused
        if (StartThawDoOnce && GameManager.Instance.inHub)
        {
            StartThawDoOnce = false;
            if (PlayerOnLMPlane())
            {
                Thaw();
            }
        }
    }

    /// <summary>
    /// Locks position and rotation, turns off gravity and clears any slide. setLayer false keeps
    /// the current layer.
    /// </summary>
    public void Freeze(bool setLayer = true)
    {
        isFrozen = true;
        if (rb != null)
        {
            // rb is null-checked here, so Freeze also works before Awake has cached it.
            rb.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
            rb.useGravity = false;
        }

        if (setLayer)
            FreezeLayer();

        sliding = false;
        slideMotionVel = Vector3.zero;
    }

    public void FreezeLayer()
    {
        gameObject.layer = LayerMask.NameToLayer("OffPlaneObjects");
    }

    /// <summary>
    /// Leaves only rotation frozen and turns gravity back on; the slide state is not cleared.
    /// </summary>
    public void Thaw(bool setLayer = true)
    {
        isFrozen = false;
        rb.constraints = RigidbodyConstraints.None;
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        rb.useGravity = true;

        if (setLayer)
            ThawLayer();
    }

    public void ThawLayer()
    {
        gameObject.layer = LayerMask.NameToLayer("Objects");
    }

    /// <summary>
    /// Makes the body kinematic and returns it to startPos, reparenting it to the nearest grid in
    /// the hub. It is fading back in and becomes interactable after one second.
    /// </summary>
    public void Reset()
    {
        //Disable forces
        rb.angularVelocity = Vector3.zero;
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        transform.position = startPos;
        if (inHub)
        {
            RefreshClosestGrid();
            SetPlaneParent();
        }
        // The coroutine raises sprite alpha from 0 to 1 over the delay and then calls
        // MakeInteractable.
        StartCoroutine(MakeInteractableOnDelay(1f));
    }

    /// <summary>
    /// Clears isHeld, restores each renderer's original sprite by index and turns the child lights
    /// off.
    /// </summary>
    public void ChangeToOriginalSprite()
    {
        isHeld = false;
        //Change sprite back to original
        for (int i = 0; i < spriteRenderers.Count; i++)
        {
            spriteRenderers[i].sprite = originalSprites[i];
        }

        foreach (var light in lights)
        {
            light.enabled = false;
        }
    }

    /// <summary>
    /// Marks the block held, which pauses ice logic and makes RefreshClosestGrid measure from the
    /// PlayerLevelMap. It swaps every sprite, lights the children and ends any slide.
    /// </summary>
    public void ChangeToHeldSprite()
    {
        isHeld = true;
        //Change sprite to held sprite
        foreach (var spriteRenderer in spriteRenderers)
        {
            spriteRenderer.sprite = heldSprite;
        }

        foreach (var light in lights)
        {
            light.enabled = true;
        }

        sliding = false;
        slideMotionVel = Vector3.zero;
    }

    public bool PlayerOnLMPlane()
    {
        // True only in the hub when the block's closest grid is the same object as the
        // PlayerLevelMap's.
        return inHub && plm != null && closestGrid == plm.closestGrid;
    }

    /// <summary>
    /// Distances are 2D, so z is ignored. While held, the grid nearest the PlayerLevelMap is chosen
    /// and the parent is left alone; otherwise the block's own position is used and it is
    /// reparented when the grid changes.
    /// </summary>
    public void RefreshClosestGrid()
    {
        // Find the closest grid
        GameObject closestGridObject = null;
        float closestDistance = float.MaxValue;
        // With no grids, closestGrid becomes null.
        if (grids != null)
        {
            foreach (GameObject grid in grids)
            {
                float distance = isHeld ? Vector2.Distance(plm.transform.position, grid.transform.position) : Vector2.Distance(transform.position, grid.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestGridObject = grid;
                }
            }
        }

        // Perform actions based on the closest grid
        if (closestGrid != closestGridObject)
        {
            closestGrid = closestGridObject;
            if (!isHeld) SetPlaneParent();
        }
    }

    private IEnumerator MakeInteractableOnDelay(float delayTime)
    {
        float elapsedTime = 0;
        while (elapsedTime < delayTime)
        {
            elapsedTime += Time.deltaTime;
            foreach (var spriteRenderer in spriteRenderers)
            {
                spriteRenderer.color = new Color(1, 1, 1, elapsedTime / delayTime);
            }
            yield return null;
        }

        MakeInteractable();
    }

    /// <summary>
    /// Resets sprite colours and marks the block interactable. It turns physics back on only when
    /// the game is not paused, and stops all coroutines on this component, including an unfinished
    /// fade.
    /// </summary>
    public void MakeInteractable()
    {
        Debug.LogWarning("MakeInteractable()");
        foreach (var spriteRenderer in spriteRenderers)
        {
            spriteRenderer.color = Color.white;
        }
        if (!GameManager.Instance.paused)
            rb.isKinematic = false;
        isInteractible = true;

        //Stop Enumerator function
        StopAllCoroutines();
    }

    //Builds edge collider boxes along the outer sides of the object's tiles
    private void CreateEdgeBlockExtensionColliders(int layerToAssign)
    {
        List<Vector2Int> tilePositions = new List<Vector2Int>();

        int minX = 999;
        int maxX = -999;
        int minY = 999;
        int maxY = -999;

        //Collect the local position of each sprite child and track the bounds
        foreach (Transform child in transform)
        {
            if (child.gameObject.name.StartsWith("ObjectSprite"))
            {
                tilePositions.Add(new Vector2Int(Mathf.RoundToInt(child.localPosition.x), Mathf.RoundToInt(child.localPosition.y)));

                minX = Mathf.Min(minX, tilePositions[tilePositions.Count - 1].x);
                maxX = Mathf.Max(maxX, tilePositions[tilePositions.Count - 1].x);
                minY = Mathf.Min(minY, tilePositions[tilePositions.Count - 1].y);
                maxY = Mathf.Max(maxY, tilePositions[tilePositions.Count - 1].y);
            }
        }

        // Sorting by x then y makes each column's y values ascend and each row's x values ascend,
        // which the Link methods need to find runs.
        tilePositions.Sort((a, b) =>
        {
            if (a.x == b.x)
                return a.y.CompareTo(b.y);
            return a.x.CompareTo(b.x);
        });

        // Only tiles on the block's overall min/max column or row get edges, not every exposed
        // side. For example, tiles (0,0), (0,1) and (0,3) give min-X points at x -0.5 for y 0, 1
        // and 3, linked into runs [0,1] and [3].
        foreach (Vector2Int tilePosition in tilePositions)
        {
            if (tilePosition.x == minX)
                minXTilePositions.Add(new Vector2(tilePosition.x - 0.5f, tilePosition.y));
            if (tilePosition.x == maxX)
                maxXTilePositions.Add(new Vector2(tilePosition.x + 0.5f, tilePosition.y));
            if (tilePosition.y == minY)
                minYTilePositions.Add(new Vector2(tilePosition.x, tilePosition.y - 0.5f));
            if (tilePosition.y == maxY)
                maxYTilePositions.Add(new Vector2(tilePosition.x, tilePosition.y + 0.5f));
        }

        List<List<Vector2>> linkedMinXs, linkedMaxXs, linkedMinYs, linkedMaxYs;
        linkedMinXs = LinkYAxis(minXTilePositions);
        linkedMaxXs = LinkYAxis(maxXTilePositions);
        linkedMinYs = LinkXAxis(minYTilePositions);
        linkedMaxYs = LinkXAxis(maxYTilePositions);

        // Replaced with a new list, so FixedUpdate's hub cleanup destroys only this set.
        CombinedSpawnedEdgeBlockGameObjects = new List<GameObject>();

        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(linkedMinXs, layerToAssign, true));
        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(linkedMaxXs, layerToAssign, true));
        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(linkedMinYs, layerToAssign, false));
        CombinedSpawnedEdgeBlockGameObjects.AddRange(GenerateEdgeBoxes(linkedMaxYs, layerToAssign, false));
    }

    /// <summary>
    /// Makes one BoxCollider object per run, parented to the block. MinMaxX selects which size axis
    /// gets 0.97 and which gets the span plus 0.8.
    /// </summary>
    private List<GameObject> GenerateEdgeBoxes(List<List<Vector2>> edgeRuns, int layerToAssign, bool MinMaxX)
    {
        List<GameObject> gameObjects = new List<GameObject>();
        foreach (var edgeRun in edgeRuns)
        {
            GameObject boxObject = new GameObject("BoxColliderEdgeObject") { layer = layerToAssign };
            boxObject.transform.position = Vector3.zero;

            // Add a collider
            boxObject.AddComponent<BoxCollider>();
            BoxCollider boxCollider = boxObject.GetComponent<BoxCollider>();
            boxCollider.material = frictionlessMaterial;

            // Calculate the size of the colliders using the recorded positions
            boxCollider.size = new Vector3(edgeRun[edgeRun.Count - 1].x - edgeRun[0].x + (MinMaxX ? 0.97f : 0.8f), edgeRun[edgeRun.Count - 1].y - edgeRun[0].y + (!MinMaxX ? 0.97f : 0.8f), 0.5f);
            boxObject.transform.parent = transform;

            boxObject.transform.localScale = new Vector3(1, 1, 2);
            boxObject.transform.localPosition = new Vector3((edgeRun[0].x + edgeRun[edgeRun.Count - 1].x) / 2, (edgeRun[0].y + edgeRun[edgeRun.Count - 1].y) / 2, 0.8f);
            boxObject.transform.localRotation = Quaternion.identity;
            gameObjects.Add(boxObject);
        }

        return gameObjects;
    }

    /// <summary>
    /// Starts a new run unless y is exactly one above the previous point's y, so input must already
    /// be ordered by y within each column.
    /// </summary>
    List<List<Vector2>> LinkYAxis(List<Vector2> tilePositions)
    {
        List<List<Vector2>> linkedTilePositions = new List<List<Vector2>>();
        foreach (Vector2 tilePosition in tilePositions)
        {
            if (linkedTilePositions.Count == 0 || linkedTilePositions[linkedTilePositions.Count - 1][linkedTilePositions[linkedTilePositions.Count - 1].Count - 1].y + 1 != tilePosition.y)
            {
                linkedTilePositions.Add(new List<Vector2>() { tilePosition });
                continue;
            }
            linkedTilePositions[linkedTilePositions.Count - 1].Add(tilePosition);
        }

        return linkedTilePositions;
    }

    /// <summary>
    /// Same grouping along x for the min-Y and max-Y edges: a gap in x starts a new run.
    /// </summary>
    List<List<Vector2>> LinkXAxis(List<Vector2> tilePositions)
    {
        List<List<Vector2>> linkedTilePositions = new List<List<Vector2>>();
        foreach (Vector2 tilePosition in tilePositions)
        {
            if (linkedTilePositions.Count == 0 || linkedTilePositions[linkedTilePositions.Count - 1][linkedTilePositions[linkedTilePositions.Count - 1].Count - 1].x + 1 != tilePosition.x)
            {
                linkedTilePositions.Add(new List<Vector2>() { tilePosition });
                continue;
            }
            linkedTilePositions[linkedTilePositions.Count - 1].Add(tilePosition);
        }

        return linkedTilePositions;
    }

    public void SetPlaneParentWithDelay(float delay)
    {
        // Invoke looks up the method by name, so renaming SetPlaneParent would break this
        // silently.
        Invoke("SetPlaneParent", delay);
    }

    /// <summary>
    /// Reparents the block to closestGrid; an UnassignedReferenceException is swallowed, so the
    /// block keeps its current parent in that case.
    /// </summary>
    public void SetPlaneParent()
    {
        try
        {
            transform.SetParent(closestGrid.transform);
        }
        catch (UnassignedReferenceException)
        { }
    }

    public void SetPosition(float x, float y)
    {
        // Sets the world position with z 0.
        transform.position = new Vector3(x, y, 0);
    }

    public int GetBlockID()
    {
        return BlockID;
    }

    public float GetTransformValue(bool isY)
    {
        if (isY)
        {
            return transform.position.y;
        }
        else
        {
            return transform.position.x;
        }
    }

    /// <summary>
    /// Frees the Rigidbody but keeps the current layer, so a block on OffPlaneObjects can still be
    /// pushed.
    /// </summary>
    public void OffPlaneTouch()
    {
        playerLevelMapTouching = true;
        Thaw(false);
    }

    /// <summary>
    /// Freezes again only if the block is still on the OffPlaneObjects layer.
    /// </summary>
    public void OffPlaneUntouch()
    {
        playerLevelMapTouching = false;
        if (gameObject.layer == LayerMask.NameToLayer("OffPlaneObjects"))
        {
            Freeze(true);
        }
    }

    /// <summary>
    /// Axis that SlideLock snaps to the grid during a slide.
    /// </summary>
    public enum SlideLockedDir
    { X, Y, Z }
}
