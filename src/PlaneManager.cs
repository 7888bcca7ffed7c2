/*
 * Runs a level made of flat faces of a solid, such as a cube or tetrahedron, and keeps one face
 * current: its neighbour links, which edge acts as the floor, the physics gravity, and which
 * colliders and boundary walls are live. Awake wraps each face object in a ShapedPlane, and Start
 * links the neighbours and applies the first gravity. After that, MoveToNewPlane carries the
 * player to a neighbour face and remaps the floor edge, while RotateGravityEdge turns the floor to
 * another edge of the same face. Both paths update the shared currentPlane, gravityEdge,
 * gravityVector and rightVector before refreshing colliders and boundaries, and both log the
 * action in a short history that is checked for three achievement sequences. Boundaries use one of
 * two layouts: orthographic with solid walls, or gnomonic, where the side walls become triggers
 * and GnomonicCrossedBounds moves the player across when handed one of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlaneManager : MonoBehaviour
{
    [Header("Theme")]
    [Tooltip("Turn on to use Black version of tiles on light backgrounds")]
    public bool blackVer = false;


    [Header("Main")]
    [HideInInspector]
    public bool startFunctionDone = false;
    /// <summary>
    /// Indexed like AllPlanesGameObjects: entry i wraps object i and gets index i, and entry 0 is
    /// the starting face.
    /// </summary>
    public List<ShapedPlane> AllPlanes = new List<ShapedPlane>(); 
    private StateManager SM;
    public List<GameObject> AllPlanesGameObjects;

    public GameObject boundaryPrefab;
    public GameObject objectBoundaryPrefab;

    public bool isPlatonicSolid = false;
    public int regularSidesNum;
    private int totalNumOfPlanes;
    public float sideDist = 10f;
    
    /// <summary>
    /// Slot in currentPlane.adjPlanes of the neighbour that acts as the floor; the same number also
    /// picks the floor entry in that face's boundaries list. RotateGravityEdge reduces it modulo
    /// the neighbour count.
    /// </summary>
    public int gravityEdge = 0;
    public ShapedPlane currentPlane;

    /// <summary>
    /// Unit direction of gravity; Physics.gravity is this times gravityMagnitude. rightVector is
    /// this vector turned -90° about the face normal.
    /// </summary>
    public Vector3 gravityVector;
    public Vector3 rightVector;
    /// <summary>
    /// The boundary layouts reassign these role fields; leftFloor and rightFloor are only ever set
    /// to null here.
    /// </summary>
    public GameObject bottomFloor { get; private set; }
    public GameObject leftWall { get; private set; }
    public GameObject rightWall { get; private set; }
    public GameObject leftFloor { get; private set; }
    public GameObject rightFloor { get; private set; }
    public GameObject ceiling { get; private set; }

    /// <summary>
    /// Example: gravityVector (0,1,0) gives Physics.gravity (0,5,0).
    /// </summary>
    private const float gravityMagnitude = 5f;
    public PhysicMaterial frictionlessMaterial;
    
    private InputActions Actions;
    private Player player;

    /// <summary>
    /// Raised by MoveToNewPlane and cleared only through ResetBool; isBoolActive reports it.
    /// </summary>
    private bool WasFunctionCalled = false;
    private bool isDebugEnabled;
    /// <summary>
    /// Every ray cast by isCollidingAdjacentWall is appended here and redrawn each frame by Update.
    /// </summary>
    private List<Vector3> rayStartPositions = new List<Vector3>(), rayDirections = new List<Vector3>();
    /// <summary>
    /// Last direction passed to RotateGravityEdge, returned by GetDir.
    /// </summary>
    private int Direction;
    /// <summary>
    /// Face that was current before the last MoveToNewPlane, returned by GetShapedPlane.
    /// </summary>
    private ShapedPlane returnplane;

    /// <summary>
    /// Raised by RotateGravityEdge and cleared only through ResetGravityBool.
    /// </summary>
    private bool WasGravityFunctionCalled = false;
    /// <summary>
    /// Written by the RotateCamera input callbacks; read and zeroed in Update when debug is on.
    /// </summary>
    public float LeftorRight;
    private GoalOrb goalOrb;

    private ObjectScript[] allObjectScripts;

    // Boundaries:
    // Initally inactive All Walls and Floors at first
    // GnomonicCam -> Active: Left Floor / Right Floor
    //             -> Inactive: All Walls

    // OrthoCam    -> Active: Walls / Floor
    //             -> Inactive: Left Floor / Right Floor

    [Header("AUDIO")]
    private AudioSource sfxSource;

    public AudioClip planeTransformationSFX;

    public AudioClip rotateTransformationSFX;



    GnomonicCameraScript gnomonicCameraScript;

    private void Awake()
    {
        Actions = new InputActions();


        // Holds the axis value while RotateCamera is performed and resets to 0 on cancel; Update
        // zeroes it after acting, so one performed event causes at most one turn.
        Actions.Gameplay.RotateCamera.performed += ctx =>
        {
            LeftorRight = ctx.ReadValue<float>();
        };

        Actions.Gameplay.RotateCamera.canceled += ctx =>
        {
            LeftorRight = 0f;
        };


        sfxSource = GetComponent<AudioSource>();
        gnomonicCameraScript = FindObjectOfType<GnomonicCameraScript>();

        player = FindObjectOfType<Player>();

        goalOrb = FindObjectOfType<GoalOrb>();
        allObjectScripts = GetComponentsInChildren<ObjectScript>();

        // With no SteamWorksObjectScript.Instance each flag falls back to true, so RegisterAction
        // returns at once and no sequences are tracked.
        GotDizzyAchievement = SteamWorksObjectScript.Instance?.GetAchievement("DIZZY") ?? true;
        GotBounceHouseAchievement = SteamWorksObjectScript.Instance?.GetAchievement("BOUNCE_HOUSE") ?? true;
        GotWeeeeAchievement = SteamWorksObjectScript.Instance?.GetAchievement("WEEEE") ?? true;

        // Debug rotation in Update is allowed only when saved settings exist and enable it;
        // UpdateDebugToggle can change it later.
        if (SaveSystem.LoadSettings() != null)
        {
            SettingsData data = SaveSystem.LoadSettings();

            isDebugEnabled = data.IsDebugEnabled;
        }
        else
            isDebugEnabled = false;

        totalNumOfPlanes = AllPlanesGameObjects.Count;

        // Platonic levels give every face the same side count and sideDist from this component.
        // Other levels read both values per face from PlaneProperties. The ShapedPlane constructor
        // needs that component on each face in both cases.
        if (isPlatonicSolid)
        {
            for (int i = 0; i < totalNumOfPlanes; i++)
            {
                AllPlanes.Add(new ShapedPlane(AllPlanesGameObjects[i], regularSidesNum, i, sideDist));
            }
        }
        else
        {
            for (int j = 0; j < totalNumOfPlanes; j++)
            {
                AllPlanes.Add(new ShapedPlane(AllPlanesGameObjects[j], 
                    AllPlanesGameObjects[j].GetComponent<PlaneProperties>().sidesNum, j, 
                    AllPlanesGameObjects[j].GetComponent<PlaneProperties>().sideDist));
            }
        }

        SM = FindObjectOfType<StateManager>();
    }

    private void OnEnable()
    {
        Actions.Gameplay.Enable();
    }
    private void OnDisable()
    {
        Actions.Gameplay.Disable();
    }

    void Start()
    {
        GameManager.Instance.inGame = true;
        // *CURRENT PLANE IS ALWAYS ASSUMED TO BE AT INDEX 0*
        if (isPlatonicSolid && AllPlanes.Count == 6)
        {
            // Each neighbour list is cyclic: slot k's left neighbour is slot k-1 and its right is
            // k+1, wrapping around, so every list must go round its face in a consistent order.
            // Example: face 0 lists 1,2,3,4; with gravityEdge 0 the floor is face 1, the left
            // neighbour is face 4 and the right neighbour is face 2.
            AllPlanes[0].LinkAdjPlanes(AllPlanes[1], AllPlanes[2], AllPlanes[3], AllPlanes[4]);
            AllPlanes[1].LinkAdjPlanes(AllPlanes[5], AllPlanes[2], AllPlanes[0], AllPlanes[4]);


            AllPlanes[2].LinkAdjPlanes(AllPlanes[1], AllPlanes[5], AllPlanes[3], AllPlanes[0]);
            AllPlanes[3].LinkAdjPlanes(AllPlanes[0], AllPlanes[2], AllPlanes[5], AllPlanes[4]);
            AllPlanes[4].LinkAdjPlanes(AllPlanes[1], AllPlanes[0], AllPlanes[3], AllPlanes[5]);
            AllPlanes[5].LinkAdjPlanes(AllPlanes[3], AllPlanes[2], AllPlanes[1], AllPlanes[4]);

        }
        if (isPlatonicSolid && AllPlanes.Count == 4)
        {
            // Each tetrahedron face lists the other three, and the slot order matters for the same
            // left/right reason.
            AllPlanes[0].LinkAdjPlanes(AllPlanes[1], AllPlanes[2], AllPlanes[3]);
            AllPlanes[1].LinkAdjPlanes(AllPlanes[3], AllPlanes[2], AllPlanes[0]);
            AllPlanes[2].LinkAdjPlanes(AllPlanes[3], AllPlanes[0], AllPlanes[1]);
            AllPlanes[3].LinkAdjPlanes(AllPlanes[0], AllPlanes[2], AllPlanes[1]);
            
        }

        // Neighbours are linked above only for platonic levels with 6 or 4 faces. The next call
        // indexes currentPlane.adjPlanes[gravityEdge], so the starting face needs at least
        // gravityEdge+1 neighbours by this point.
        currentPlane = AllPlanes[0];
        gravityVector = GetGravityVector();
        Physics.gravity = gravityVector * gravityMagnitude;
        UpdateRightVector();

        // Only index 0 keeps its ordinary colliders. Extension colliders are cleared on every face
        // and then switched on for the left and right neighbours of the floor.
        for (int i = 0; i < AllPlanes.Count; i++)
        {
            // Disable child colliders of non-current planes in the scene
            if (i > 0)
                ToggleAllCollidersUnderTransform(AllPlanes[i].plane.transform, false);

            // Disable edge block extension colliders of all planes in the scene
            ToggleAllEdgeBlockExtensionCollidersUnderTransform(AllPlanes[i].plane.transform, false);
        }

        // Renable edge block extension colliders of current plane
        ToggleAllEdgeBlockExtensionCollidersUnderTransform(currentPlane.GetLeftPlane(gravityEdge).plane.transform, true);
        ToggleAllEdgeBlockExtensionCollidersUnderTransform(currentPlane.GetRightPlane(gravityEdge).plane.transform, true);

        OrthographicBoundaries(); // use this boundaries function for all puzzle scenes

        // Manually call initialize colliders after plane colliders are all cleared up above
        BlocksSetups();

        startFunctionDone = true; 
    }
    void BlocksSetups()
    {
        // Initializes every SpecialBlocks in the scene, not only those on the current face.
        foreach (SpecialBlocks blocks in FindObjectsOfType<SpecialBlocks>())
        {
            blocks.InitializeColliders();
        }
    }
    /// <summary>
    /// Refreshes only blocks below the face's first child, the same child the player is parented to
    /// in MoveToNewPlane.
    /// </summary>
    void RefreshSpecialBlocks(ShapedPlane newPlane)
    {
        foreach (SpecialBlocks blocks in 
            newPlane.plane.transform.GetChild(0).GetComponentsInChildren<SpecialBlocks>().ToList())
        {
            blocks.RefreshState();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Debug-only gravity turn: a negative RotateCamera value turns by -1 and a positive one by
        // +1.
        if (GameManager.Instance.inGame && isDebugEnabled)
        {
            // Gravity Rotator Debug Only
            if (LeftorRight < 0)
            {
                LeftorRight = 0;
                RotateGravityEdge(-1);
            }
            if (LeftorRight > 0)
            {
                LeftorRight = 0;
                RotateGravityEdge(1);
            }
        }

        // Redraws every ray recorded so far by isCollidingAdjacentWall.
        for (int i = 0; i < rayStartPositions.Count; i++)
        {
            DrawRay(i);
        }
    }
    public void UpdateDebugToggle(bool DebugToggle)
    {
        isDebugEnabled = DebugToggle;
    }
    /// <summary>
    /// Only the current left or right wall objects act, and a crossing is ignored when a short ray
    /// finds an edge-block extension collider on that side. Left passes direction -1 and right
    /// passes +1, which reach Reposition and the sliding record.
    /// </summary>
    public void GnomonicCrossedBounds(GameObject boundaryObject)
    {
        if (boundaryObject == leftWall && !isCollidingAdjacentWall(-1))
        {
            MoveToNewPlane(currentPlane.GetLeftPlane(gravityEdge), -1);
        }

        if (boundaryObject == rightWall && !isCollidingAdjacentWall(1))
        {
            MoveToNewPlane(currentPlane.GetRightPlane(gravityEdge), 1);
        }
    }
    /// <summary>
    /// Casts 0.03 units along rightVector*direction, hitting only the EdgeBlockExtension layer. The
    /// ray starts 0.01 back on the opposite side of the player and 0.015 along its forward
    /// direction. Example: direction 1 starts 0.01 left of the player and reaches 0.02 past it on
    /// the right. The direction is rotated by this object's transform before casting.
    /// </summary>
    bool isCollidingAdjacentWall(int direction)
    {
        RaycastHit hit;

        Vector3 desiredPlayerRayOrigin = player.transform.position - rightVector * direction * 0.01f + player.transform.forward*0.015f;
        Vector3 dir = rightVector * direction;


        rayStartPositions.Add(desiredPlayerRayOrigin); rayDirections.Add(dir); // for debug purposes

        int layerMask = LayerMask.GetMask("EdgeBlockExtension");

        if (Physics.Raycast(desiredPlayerRayOrigin, transform.TransformDirection(dir), out hit, 0.03f, layerMask))
        {        // Fires raycast forward to player, hitting anything in the opposite direction indicates overlap
            Debug.DrawRay(desiredPlayerRayOrigin, transform.TransformDirection(dir) * hit.distance, Color.yellow);
            return true;
        }
        
        Debug.DrawRay(desiredPlayerRayOrigin, transform.TransformDirection(dir) * 1, Color.green);
        return false;

    }
    void DrawRay(int i)
    {
        Debug.DrawRay(rayStartPositions[i], transform.TransformDirection(rayDirections[i]) * 0.03f, Color.green);
    }
    public int GetGravityEdge()
    {
        return gravityEdge;
    }
    /// <summary>
    /// Moves to the first face whose object name matches, and does nothing if none matches. It
    /// passes direction 0, so it logs a plain Plane action and Reposition receives 0.
    /// </summary>
    public void SetPlaneByName(string Name)
    {
        foreach (ShapedPlane planeElement in AllPlanes)
        {
            if(planeElement.plane.name == Name)
            {
                Debug.Log(planeElement.plane.name);
                MoveToNewPlane(planeElement);
                break;
            }
        }
    }
    /// <summary>
    /// Action kinds logged for achievements: Rotate for ±1 turns, RotateHeadBump for any other turn
    /// amount, Plane for non-sliding or direction-0 moves, and the two sliding kinds for sliding
    /// side moves.
    /// </summary>
    enum ActionType
    {
        Plane,
        Rotate,
        RotateHeadBump,
        PlaneSlidingLeft,
        PlaneSlidingRight
    }
    private struct ActionRecord
    {
        public ActionType type;
        public float time;

        public ActionRecord(ActionType type, float time)
        {
            this.type = type;
            this.time = time;
        }
    }
    /// <summary>
    /// These flags start from the service's state in Awake; once all three are true, RegisterAction
    /// stops tracking.
    /// </summary>
    [SerializeField] private bool GotDizzyAchievement = false;
    [Header("ACHIEVEMENTS")]
    [SerializeField] private List<ActionRecord> recentActions = new List<ActionRecord>();
    /// <summary>
    /// The history holds at most 19 actions. Each check looks at its own window length and requires
    /// that window to span no more than its time limit, in seconds of Time.time.
    /// </summary>
    private const float cornerShuffle_TimeLimit = 12f;
    private const int cornerShuffle_RequiredSequenceLength = 19;

    [SerializeField] private bool GotBounceHouseAchievement = false;
    private const float headBump_TimeLimit = 17f;
    private const int headBump_RequiredSequenceLength = 10;

    [SerializeField] private bool GotWeeeeAchievement = false;
    private const float weeee_TimeLimit = 17f;
    private const int weeee_RequiredSequenceLength = 12;
    /// <summary>
    /// Order matters here. ChangePlaneColliderUpdates must run while currentPlane is still the old
    /// face so its colliders can be switched off. SetNewPlaneAndGravityEdge must read the old floor
    /// neighbour before replacing currentPlane. The first call enables extensions using the old
    /// gravityEdge, and GravityChangeColliderUpdates then redoes them with the remapped one.
    /// </summary>
    private void MoveToNewPlane(ShapedPlane newPlane, int direction = 0)
    {
        if (player.sliding && (direction == -1 || direction == 1))
        {
            if (direction == -1)
                RegisterAction(ActionType.PlaneSlidingLeft);
            else
                RegisterAction(ActionType.PlaneSlidingRight);
        }
        else
            RegisterAction(ActionType.Plane);

        // Freezes all objects
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag("Objects")) {
            // Every object tagged Objects needs an ObjectScript or this throws. Objects touching
            // the player's level map get FreezeLayer instead of a full freeze.
            ObjectScript objScript = obj.GetComponent<ObjectScript>();

            if (objScript.playerLevelMapTouching == false)
                objScript.Freeze(true);
            else // when in the case that the object is in the same layer as the player's planet, only freeze certain players
            {
                objScript.FreezeLayer();
            }
        }

        WasFunctionCalled = true;

        sfxSource.clip = planeTransformationSFX;

        sfxSource.volume = AudioManager.Instance.GetSFXMultipliedVolume();
        // Pitch varies between 0.9 and 1.1 for each move, while rotations use a fixed pitch of 1.
        sfxSource.pitch = Random.Range(0.9f, 1.1f);

        sfxSource.Play();
        gnomonicCameraScript.PrepareAngleRotation(); //for gnomonic camera
        newPlane.isActive = true;

        // Saved before currentPlane changes, so GetShapedPlane returns the face just left.
        returnplane = currentPlane;
        currentPlane.isActive = false;
        // The player becomes a child of the new face's first child with zero local rotation, so it
        // takes that face's orientation.
        player.transform.SetParent(newPlane.plane.transform.GetChild(0));
        player.transform.localRotation = Quaternion.identity;
        player.ClearCollidingWalls();
        ChangePlaneColliderUpdates(newPlane);
        SetNewPlaneAndGravityEdge(newPlane);
        GravityChangeColliderUpdates();

        // Unlike RotateGravityEdge, gravity here is recomputed from the new face and remapped edge
        // rather than turned from its old value.
        gravityVector = GetGravityVector();
        UpdateRightVector();
        Physics.gravity = gravityVector * gravityMagnitude;
        player.Reposition(direction);

        if (goalOrb != null)
            goalOrb.Show();

        // Moves always end in the gnomonic boundary layout, while turns end in the orthographic
        // one.
        GnomonicBoundaries(); // for gnomonic mode

    }

    /// <summary>
    /// Linear search by reference; returns null when the object is not in AllPlanes.
    /// </summary>
    public ShapedPlane GetShapedPlaneClassOfPlaneObj(GameObject PlaneObj)
    {
        foreach(ShapedPlane plane in AllPlanes)
        {
            if(plane.plane == PlaneObj)
            {
                return plane;
            }
        }
        return null;
    }
    
    public ShapedPlane GetCurrentPlane()
    {
        
        return currentPlane;
       
    }
    /// <summary>
    /// Forces gnomonic mode on before moving, matching the layout that MoveToNewPlane sets; it
    /// passes direction 0.
    /// </summary>
    public void RewindtoOldPlane(ShapedPlane oldPlane)
    {
        if (!gnomonicCameraScript.gnomonic)
        {
             gnomonicCameraScript.SwitchGnomonicMode();

        }
        MoveToNewPlane(oldPlane);
    }
    public void ResetBool()
    {
        WasFunctionCalled = false;
    }

    public bool isBoolActive()
    {
        return WasFunctionCalled;
    }

    public ShapedPlane GetShapedPlane()
    {
        return returnplane;
    }

    /// <summary>
    /// Forces gnomonic mode off before turning, matching the orthographic layout that
    /// RotateGravityEdge sets. The direction is applied as given, so undoing a turn of d needs -d.
    /// </summary>
    public void RewindGravity(int direction)
    {
        if (gnomonicCameraScript.gnomonic)
        {
            gnomonicCameraScript.SwitchGnomonicMode();
        }

        RotateGravityEdge(direction);
       
    }

    public void ResetGravityBool()
    {
        WasGravityFunctionCalled = false;
    }
    public bool isGravBoolActive()
    {
        return WasGravityFunctionCalled;
    }
    public int GetDir()
    {
        return Direction;
    }

    /// <summary>
    /// Raised with (gravityEdge, true) after a turn on face 0, and with (gravityEdge, false)
    /// whenever a move leaves face 0 current.
    /// </summary>
    public event System.Action<int, bool> gravBlock3Event_OnStartPlane;


    /// <summary>
    /// Turns the floor to another edge of the current face. A value of ±1 picks the neighbouring
    /// edge; other values are logged as head bumps and shift the edge by that amount.
    /// </summary>
    public void RotateGravityEdge(int direction)
    {
        if (direction == -1 || direction == 1)
        {
            RegisterAction(ActionType.Rotate);
        }
        else
            RegisterAction(ActionType.RotateHeadBump);

            Direction = direction;
        WasGravityFunctionCalled = true;

        sfxSource.clip = rotateTransformationSFX;
        
        sfxSource.volume = AudioManager.Instance.GetSFXMultipliedVolume();
        sfxSource.pitch = 1f;
        sfxSource.Play();

        gnomonicCameraScript.PrepareAngleRotation();
        // Example on a square face: gravityEdge 0 with direction -1 gives (0+4-1)%4 = 3. Adding
        // the count first keeps the sum non-negative for any direction not below -adjPlanes.Count.
        gravityEdge += currentPlane.adjPlanes.Count; // Plus adjPlanes.Count to avoid negatives in modulus
        gravityEdge += direction;
        gravityEdge %= currentPlane.adjPlanes.Count;
        if (currentPlane == AllPlanes[0])
            gravBlock3Event_OnStartPlane?.Invoke(gravityEdge, true);

        // Gravity turns by the face's corner angle per step, opposite in sign to direction. A
        // square has angle 90, so direction 1 turns it -90° about the normal and direction 2 turns
        // it -180°.
        gravityVector = Quaternion.AngleAxis(currentPlane.angle * -direction, currentPlane.normalVector) * gravityVector;
        Physics.gravity = gravityVector * gravityMagnitude;
        UpdateRightVector();

        GravityChangeColliderUpdates();

        // Turns always leave the orthographic layout active, with solid left and right walls.
        OrthographicBoundaries();

        // Toggle Button Materials if new Gravity direction
        if (SM != null)
            SM.ToggleGravitySwitches();
        else
            Debug.LogWarning("StateManager is null, if you are not in a separate Level Scene, please fix this");
    }

    // Used by EdgeBlockTranportionScript Only - Altered Gravity Calculation for Portals
    public void ReActivateGravityForPortals(bool useOrthoBoundaries)
    {
        // The angle is 0, so gravityVector keeps its direction. The method re-applies the current
        // gravity, right vector, extension colliders and chosen boundary layout without changing
        // gravityEdge or logging an action.
        gravityVector = Quaternion.AngleAxis(0 * 0, currentPlane.normalVector) * gravityVector;
        Physics.gravity = gravityVector * gravityMagnitude;
        UpdateRightVector();

        GravityChangeColliderUpdates();

       
        if (useOrthoBoundaries)
            OrthographicBoundaries();
        else
            GnomonicBoundaries();
    }
    /// <summary>
    /// Adds the action to a rolling history capped at 19 entries, oldest first, then tests each
    /// achievement not yet earned. Example: 19 alternating turns and moves logged from t=0 to
    /// t=11.5 pass the 12 s limit, but the same list spanning 12.5 s does not.
    /// </summary>
    private void RegisterAction(ActionType action)
    {
        if (GotDizzyAchievement && GotBounceHouseAchievement && GotWeeeeAchievement) return;

        float currentTime = Time.time;

        recentActions.Add(new ActionRecord(action, currentTime));

        if (recentActions.Count > cornerShuffle_RequiredSequenceLength)
            recentActions.RemoveAt(0);

        // This check needs the whole 19-entry history, so it runs only after at least 19 actions
        // have been logged.
        if (recentActions.Count == cornerShuffle_RequiredSequenceLength && !GotDizzyAchievement && IsValidAlternatingSequence(recentActions) 
            && (recentActions[recentActions.Count - 1].time - recentActions[0].time <= cornerShuffle_TimeLimit))
        {
            SteamWorksObjectScript.Instance?.SetAchievement("DIZZY");
            GotDizzyAchievement = true;
        }

        // The head-bump and sliding checks look only at the newest 10 and 12 entries, timing the
        // span from the first to the last entry of that window.
        if (recentActions.Count >= headBump_RequiredSequenceLength && !GotBounceHouseAchievement && IsAllHeadBumpsSequence(recentActions) 
            && recentActions[recentActions.Count-1].time - recentActions[recentActions.Count-headBump_RequiredSequenceLength].time <= headBump_TimeLimit)
        {
            SteamWorksObjectScript.Instance?.SetAchievement("BOUNCE_HOUSE");
            GotBounceHouseAchievement = true;
        }

        if (recentActions.Count >= weeee_RequiredSequenceLength && !GotWeeeeAchievement && IsAllPlaneSlidingsSequence(recentActions)
            && recentActions[recentActions.Count - 1].time - recentActions[recentActions.Count - weeee_RequiredSequenceLength].time <= weeee_TimeLimit)
        {
            SteamWorksObjectScript.Instance?.SetAchievement("WEEEE");
            GotWeeeeAchievement = true;
        }
    }

    /// <summary>
    /// Needs all 12 newest entries to be sliding moves in the same direction. Rotate serves as an
    /// unset marker because a Rotate entry always fails the first test, so the first sliding entry
    /// fixes the required side.
    /// </summary>
    private bool IsAllPlaneSlidingsSequence(List<ActionRecord> actions)
    {
        ActionType requiredType = ActionType.Rotate;
        for (int i = actions.Count - weeee_RequiredSequenceLength; i < actions.Count; i++)
        {
            if (actions[i].type is not ActionType.PlaneSlidingLeft and not ActionType.PlaneSlidingRight)
            {
                return false;
            }
            if (requiredType == ActionType.Rotate)
                requiredType = actions[i].type;
            else if (actions[i].type != requiredType)
                return false;
        }
        return true;
    }
    /// <summary>
    /// Needs all 10 newest entries to be head-bump turns.
    /// </summary>
    private bool IsAllHeadBumpsSequence(List<ActionRecord> actions)
    {
        for (int i = actions.Count - headBump_RequiredSequenceLength; i < actions.Count; i++)
        {
            if (actions[i].type is not ActionType.RotateHeadBump)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Walks the list from its second entry. Each entry must differ from the one before and must
    /// not be a head bump, and two neighbouring entries whose type names contain Plane fail. That
    /// leaves turns alternating with moves: Rotate, Plane, Rotate, PlaneSlidingLeft passes, while
    /// Plane, PlaneSlidingLeft fails. The first entry is checked only as a predecessor.
    /// </summary>
    private bool IsValidAlternatingSequence(List<ActionRecord> actions)
    {
        for (int i = 1; i < actions.Count; i++)
        {
            if (actions[i].type != ActionType.RotateHeadBump && actions[i].type != actions[i - 1].type)
            {
                if (actions[i].type.ToString().Contains("Plane") && actions[i - 1].type.ToString().Contains("Plane"))
                    return false;
                continue;

            }
            return false;
        }
        return true;
    }

    private void ChangePlaneColliderUpdates(ShapedPlane newPlane)
    {
        // The old face is disabled before the new one is enabled, so the same face stays on.
        // Both toggles skip the same layers, so moving objects, switches and the player keep
        // their colliders.
        ToggleAllCollidersUnderTransform(currentPlane.plane.transform, false);
        ToggleAllCollidersUnderTransform(newPlane.plane.transform, true);

        // Extension colliders are enabled only on the left and right neighbours of the floor,
        // chosen with the still-old gravityEdge.
        for(int i = 0; i < AllPlanes.Count; i++)
        {
            ToggleAllEdgeBlockExtensionCollidersUnderTransform(AllPlanes[i].plane.transform, false);
        }
        ToggleAllEdgeBlockExtensionCollidersUnderTransform(newPlane.GetLeftPlane(gravityEdge).plane.transform, true);
        ToggleAllEdgeBlockExtensionCollidersUnderTransform(newPlane.GetRightPlane(gravityEdge).plane.transform, true);
        RefreshSpecialBlocks(newPlane);
    }
    /// <summary>
    /// Clears extension colliders on every face, then enables them on the current face's left and
    /// right neighbours of the floor edge. It runs after any change of face or edge.
    /// </summary>
    private void GravityChangeColliderUpdates()
    {
        for (int i = 0; i < AllPlanes.Count; i++)
        {
            ToggleAllEdgeBlockExtensionCollidersUnderTransform(AllPlanes[i].plane.transform, false);
        }
        ToggleAllEdgeBlockExtensionCollidersUnderTransform(currentPlane.GetLeftPlane(gravityEdge).plane.transform, true);
        ToggleAllEdgeBlockExtensionCollidersUnderTransform(currentPlane.GetRightPlane(gravityEdge).plane.transform, true);
    }
    /// <summary>
    /// Walks depth-first over the transform and all its descendants, including the root's own
    /// colliders. Layer ids are looked up by name for each collider; a name missing from the
    /// project gives -1 and so excludes nothing.
    /// </summary>
    private void ToggleAllCollidersUnderTransform(Transform parent, bool enabled)
    {
        Collider[] colliders = parent.GetComponents<Collider>();
        foreach (Collider col in colliders)
        {
            if (col.gameObject.layer != LayerMask.NameToLayer("Player") &&
                col.gameObject.layer != LayerMask.NameToLayer("EdgeBlockExtension") &&
                col.gameObject.layer != LayerMask.NameToLayer("Objects") &&
                col.gameObject.layer != LayerMask.NameToLayer("OffPlaneObjects") &&
                col.gameObject.layer != LayerMask.NameToLayer("Switch"))
            {
                col.enabled = enabled;
            }
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform currentLevelSubMap = parent.GetChild(i);
            ToggleAllCollidersUnderTransform(currentLevelSubMap, enabled);
        }
    }

    /// <summary>
    /// Same walk as above with the inverse filter: only colliders on the EdgeBlockExtension layer
    /// change.
    /// </summary>
    private void ToggleAllEdgeBlockExtensionCollidersUnderTransform(Transform parent, bool enabled)
    {
        Collider[] colliders = parent.GetComponents<Collider>();
        foreach (Collider col in colliders)
        {
            if (col.gameObject.layer == LayerMask.NameToLayer("EdgeBlockExtension"))
            {
                col.enabled = enabled;
            }
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform currentLevelSubMap = parent.GetChild(i);
            ToggleAllEdgeBlockExtensionCollidersUnderTransform(currentLevelSubMap, enabled);
        }
    }

    /// <summary>
    /// Takes the index of the old face's floor neighbour and finds which slot of the new face lists
    /// that same face. Example on the cube: from face 0 with gravityEdge 0 the floor is face 1;
    /// moving right to face 2, whose list is 1,5,3,0, gives gravityEdge 0. If the new face does not
    /// list it, gravityEdge keeps its old value.
    /// </summary>
    private void SetNewPlaneAndGravityEdge(ShapedPlane newPlane)
    {
        int floorPlaneIndex = currentPlane.adjPlanes[gravityEdge].index;
        currentPlane = newPlane;
        for (int i = 0; i < currentPlane.adjPlanes.Count; i++)
        {
            if (currentPlane.adjPlanes[i].index == floorPlaneIndex)
            {
                gravityEdge = i;
                break;
            }
        }
        if (currentPlane == AllPlanes[0])
            gravBlock3Event_OnStartPlane?.Invoke(gravityEdge, false);
    }
    /// <summary>
    /// The cross product of the face normal and the floor neighbour's normal runs along their
    /// shared edge. Turning it 90° about the face normal gives an in-face direction at right angles
    /// to that edge. Example: normals (0,0,1) and (0,-1,0) cross to (1,0,0), which turns to
    /// (0,1,0).
    /// </summary>
    private Vector3 GetGravityVector()
    {
        Vector3 normalized = Vector3.Cross(currentPlane.normalVector, currentPlane.adjPlanes[gravityEdge].normalVector).normalized;

        Vector3 grav = Quaternion.AngleAxis(90, currentPlane.normalVector) * normalized;
        // Rounds each component to 4 decimals, so 0.70710678 becomes 0.7071 and values within
        // 0.00005 of 0 become exactly 0.
        grav = new Vector3(Mathf.Round(grav.x * 10000f) / 10000f, Mathf.Round(grav.y * 10000f) / 10000f, Mathf.Round(grav.z * 10000f) / 10000f);
        return grav;
    }

    /// <summary>
    /// Example: gravity (0,1,0) on a face with normal (0,0,1) gives rightVector (1,0,0).
    /// </summary>
    private void UpdateRightVector()
    {
        rightVector = Quaternion.AngleAxis(-90, currentPlane.normalVector) * gravityVector;
    }
    /// <summary>
    /// Every other face's boundaries are hidden and collider-off. The current face's boundaries all
    /// become solid colliders, and the role fields point at them.
    /// </summary>
    public void OrthographicBoundaries()
    {
        foreach (ShapedPlane plane in AllPlanes)
        {
            List<GameObject> boundaries = plane.plane.GetComponent<PlaneProperties>().boundaries;
            if (plane != currentPlane)
            {
                // Inactive all walls on non-current planes 
                foreach (GameObject boundary in boundaries)
                {
                    SetColliderAndTrigger(boundary, false, false);
                }
            }
            else
            {
                // Active current plane walls 
                for (int i = 0; i < boundaries.Count; i++)
                {
                    // Boundary slots follow neighbour slots: for a square with gravityEdge 0, slot
                    // 3 is the left wall, 0 the floor, 1 the right wall and 2 the ceiling. A
                    // triangle has no leftover slot, so ceiling keeps whatever it held. With more
                    // than four sides, the last leftover slot ends up as ceiling.
                    if (i == (gravityEdge - 1 + plane.sidesNum) % plane.sidesNum)
                    {
                        SetColliderAndTrigger(boundaries[i], true, false);
                        leftWall = boundaries[i].gameObject;
                    }
                    else if (i == gravityEdge % plane.sidesNum)
                    {
                        SetColliderAndTrigger(boundaries[i], true, false);
                        bottomFloor = boundaries[i].gameObject;
                    }
                    else if (i == (gravityEdge + 1) % plane.sidesNum)
                    {
                        SetColliderAndTrigger(boundaries[i], true, false);
                        rightWall = boundaries[i].gameObject;
                    }
                    else
                    {
                        SetColliderAndTrigger(boundaries[i], true, false);
                        ceiling = boundaries[i].gameObject;
                    }
                }
            }
        }
        leftFloor = null;
        rightFloor = null;
    }

    /// <summary>
    /// On the current face, the left and right walls become triggers with their main sprite shown
    /// and glow child hidden, while floor and ceiling stay solid. The two side neighbours keep all
    /// boundaries collider-off and hidden. They light only the glow on the edge they share with the
    /// floor neighbour and, for square faces, with the face across from the floor. All other faces
    /// are hidden.
    /// </summary>
    public void GnomonicBoundaries()
    {
        foreach (ShapedPlane plane in AllPlanes)
        {
            List<GameObject> boundaries = plane.plane.GetComponent<PlaneProperties>().boundaries;
            if (plane == currentPlane)
            {
                for (int i = 0; i < boundaries.Count; i++)
                {
                    if (i == (gravityEdge - 1 + plane.sidesNum) % plane.sidesNum)
                    {
                        SetColliderAndTrigger(boundaries[i], true, true);
                        leftWall = boundaries[i].gameObject;
                    }
                    else if (i == gravityEdge % plane.sidesNum)
                    {
                        SetColliderAndTrigger(boundaries[i], true, false);
                        bottomFloor = boundaries[i].gameObject;
                    }
                    else if (i == (gravityEdge + 1) % plane.sidesNum)
                    {
                        SetColliderAndTrigger(boundaries[i], true, true);
                        rightWall = boundaries[i].gameObject;
                    }
                    else
                    {
                        SetColliderAndTrigger(boundaries[i], true, false);
                        ceiling = boundaries[i].gameObject;
                    }
                }
            }
            else if (plane == currentPlane.GetLeftPlane(gravityEdge))
            {
                for (int i = 0; i < boundaries.Count; i++)
                {
                    if (plane.adjPlanes[i].index == currentPlane.adjPlanes[gravityEdge].index)
                    {
                        SetColliderAndTrigger(boundaries[i], false, false, true);
                    }
                    else
                    if ((plane.sidesNum == 4) && plane.adjPlanes[i].index == currentPlane.adjPlanes[(gravityEdge + 2) % plane.sidesNum].index)
                    {
                        SetColliderAndTrigger(boundaries[i], false, false, true);
                    }
                    else
                    {
                        SetColliderAndTrigger(boundaries[i], false, false);
                    }
                }
            }
            else if (plane == currentPlane.GetRightPlane(gravityEdge))
            {
                for (int i = 0; i < boundaries.Count; i++)
                {
                    if (plane.adjPlanes[i].index == currentPlane.adjPlanes[gravityEdge].index)
                    {
                        SetColliderAndTrigger(boundaries[i], false, false, true);
                    }
                    else
                    if ((plane.sidesNum == 4) && plane.adjPlanes[i].index == currentPlane.adjPlanes[(gravityEdge + 2) % plane.sidesNum].index)
                    {
                        SetColliderAndTrigger(boundaries[i], false, false, true);
                    }
                    else
                    {
                        SetColliderAndTrigger(boundaries[i], false, false);
                    }
                }
            }
            else
            {
                foreach (GameObject boundary in boundaries)
                {
                    SetColliderAndTrigger(boundary, false, false);
                }
            }
        }
    }

    /// <summary>
    /// The collider and main sprite follow enabledState. The glow child, the first child, shows for
    /// a solid enabled boundary or when glowState forces it: an enabled trigger shows only the main
    /// sprite, and a disabled boundary with glowState shows only the glow.
    /// </summary>
    private void SetColliderAndTrigger(GameObject gameobject, bool enabledState, bool triggerState, bool glowState = false)
    {
        gameobject.GetComponent<Collider>().enabled = enabledState;
        gameobject.GetComponent<Collider>().isTrigger = triggerState;
        gameobject.GetComponent<SpriteRenderer>().enabled = enabledState;
        gameobject.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = (enabledState && !triggerState) || glowState;
    }

    /// <summary>
    /// Needs AllPlanesGameObjects to hold at least six entries; returns true only on the sixth face
    /// with gravityEdge 2.
    /// </summary>
    public bool IsBackPlaneAndGravDir2()
    {
        if (currentPlane.plane == AllPlanesGameObjects[5] && gravityEdge == 2)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Inverse of the sixth-face test above; also needs at least six entries.
    /// </summary>
    public bool IsNotBackPlane()
    {
        if(currentPlane.plane != AllPlanesGameObjects[5])
        {
            return true;
        }
        return false;
    }
    public class ShapedPlane
    {
        public bool isActive;
        public GameObject plane;
        //sides: if 3 it is a triangle, if 4 it is a square... if 8 it is an octagon etc
        public int sidesNum;
        public float angle;
        public int index;
        public List<ShapedPlane> adjPlanes;
        public Vector3 normalVector;
        public float sideDist = 10f;
        public ShapedPlane(GameObject plane, int sidesNum, int index, float sideDist)
        {
            this.plane = plane;
            this.sidesNum = sidesNum;
            // Corner angle per turn step: 4 sides give 90 and 3 sides give 120.
            this.angle = 360f / sidesNum;
            this.index = index;
            if (index == 0)
                isActive = true;
            else
                isActive = false;
            this.sideDist = sideDist;
            adjPlanes = new List<ShapedPlane>();
            // The normal is read once, at construction, from the object's backward direction;
            // later rotation of the object is not reflected.
            normalVector = -plane.transform.forward;
            // Writes the index back onto the face's PlaneProperties, which must be present.
            plane.GetComponent<PlaneProperties>().index = index;
        }

        /// <summary>
        /// Appends in the order given, so argument order fixes slot numbers; calling it twice
        /// appends duplicates.
        /// </summary>
        public void LinkAdjPlanes(params ShapedPlane[] adjPlanes)
        {
            foreach (var adjPlane in adjPlanes)
            {
                this.adjPlanes.Add(adjPlane);
            }
        }
        public void DebugDrawNormalLine()
        {
            //draws the normal normalline of the plane, mainly for debugging purposes
            Debug.DrawLine(plane.transform.position, plane.transform.position + normalVector * 0.3f, Color.red);
        }

        /// <summary>
        /// Wraps one step below slot 0: with 4 neighbours, gravityEdge 0 gives slot 3. Expects
        /// gravityEdge within 0..Count-1.
        /// </summary>
        public ShapedPlane GetLeftPlane(int gravityEdge)
        {
            int index = gravityEdge - 1;
            if (index < 0)
                index += adjPlanes.Count;
            return adjPlanes[index];
        }


        /// <summary>
        /// Wraps one step past the end: with 4 neighbours, gravityEdge 3 gives slot 0.
        /// </summary>
        public ShapedPlane GetRightPlane(int gravityEdge)
        {
            int index = gravityEdge + 1;
            if (index >= adjPlanes.Count)
                index -= adjPlanes.Count;
            return adjPlanes[index];
        }
        public GameObject GetObject()
        {
            return plane;
        }
    }
}
