/*
 * Teleports the player between two portals that share a portalType, with a shrink-then-grow
 * animation driven from Update. Once AllPortalsInstantiated is set, an unpaired portal searches
 * the scene for another portal of its type and links to it. Entering the trigger records the start
 * portal, raises both phase flags and disables the far portal. Update then shrinks the player
 * until the scale passes a bound, moves them to Connected, grows them back, and restores physics,
 * camera and input. Two variants run side by side: a level-map player with tiny scales and its own
 * camera, and the main Player at unit scale with the gnomonic camera.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PortalObjectScript : MonoBehaviour
{
    public float ScaleChange = 0.5f;
    public float changeSpeed = 0.1f;
    public float changeSpeedInHub = 0.01f;
    public PortalObjectScript Connected;
    public PlaneManager planeManager;
    public Transform TPlayer;
    public GnomonicCameraScript gnomonicCameraScript;
    private GnomonicCameraScriptLevelMap gnomonicCameraScriptLM;
    public bool isTempDisabled;

    public bool AllPortalsInstantiated = false;

    /// <summary>
    /// Shrinking phase; cleared once the player has been moved to Connected.
    /// </summary>
    private bool IsTeleporting = false;
    /// <summary>
    /// Growing phase; set on entry together with IsTeleporting, but only acted on after
    /// IsTeleporting clears, because Update tests it in an else branch.
    /// </summary>
    private bool StartPortal = false;
    /// <summary>
    /// Camera mode captured on entry. When false, the camera is switched once at arrival and again
    /// when growth ends, so it returns to its starting mode.
    /// </summary>
    private bool startIs3D = false;

    public PlaneManager.ShapedPlane ShapedPlane;

    public int portalType = -1; //THIS ASSUMES THERE IS 1 ACTIVE PORTAL OF A TYPE IN A LEVEL.
    private void Start()
    {
        IsTeleporting = false;
        planeManager = FindObjectOfType<PlaneManager>();
        gnomonicCameraScript = FindObjectOfType<GnomonicCameraScript>();
        if (FindObjectOfType<PlayerLevelMap>())
        {
            TPlayer = FindObjectOfType<PlayerLevelMap>().transform;
        }
        else
        {
            TPlayer = GameObject.FindWithTag("Player").transform;
            // The plane lookup climbs three parents, so the portal must sit exactly three levels
            // below its plane object.
            ShapedPlane =
                planeManager.GetShapedPlaneClassOfPlaneObj(transform.parent.parent.parent.gameObject);
        }

        if (portalType == -1)
        {
            Debug.LogError("Invalid portal type " + transform.parent.parent.name);
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Repeats every frame until a partner is found, so a portal whose type has no other
        // instance keeps searching. A third portal of the same type is logged rather than
        // replacing the first match.
        if (AllPortalsInstantiated && Connected == null)
        {
            foreach (PortalObjectScript p in FindObjectsOfType<PortalObjectScript>().ToList())
            {
                if (p != this)
                {
                    if (p.portalType == portalType)
                    {
                        if (Connected == null)
                        {
                            SetConnected(p);
                        }
                        else
                        {
                            Debug.LogError("More than 2 of the same portal exists " + gameObject.name);
                        }
                    }
                }

            }
            if (FindObjectOfType<PlayerLevelMap>())
            {
                TPlayer = FindObjectOfType<PlayerLevelMap>().transform;
            }
            else
            {
                TPlayer = GameObject.FindWithTag("Player").transform;
                ShapedPlane =
                    planeManager.GetShapedPlaneClassOfPlaneObj(transform.parent.parent.parent.gameObject);
            }
        }
        
        
        if (IsTeleporting)
        {
            // For every frame of the shrink, the player is frozen and the OnDisable handlers of
            // the game manager, player and camera are called.
            TPlayer.GetComponent<Rigidbody>().isKinematic = true;
            TPlayer.GetComponent<Rigidbody>().useGravity = false;
            GameManager.Instance.OnDisable();
            if (FindObjectOfType<PlayerLevelMap>())
            {
                TPlayer.GetComponent<PlayerLevelMap>().OnDisable();
                gnomonicCameraScriptLM.OnDisable();
                // With changeSpeedInHub 0.01, a player at 0.05 falls below 0.025 after about 2.5
                // seconds. The speed is then negated, so the same subtraction grows the player
                // during the StartPortal phase.
                TPlayer.localScale -= new Vector3(changeSpeedInHub, changeSpeedInHub, changeSpeedInHub) *
                                       Time.deltaTime;
                
                if (TPlayer.localScale.x > 0.05f || TPlayer.localScale.x < 0.025f)
                {
                    changeSpeedInHub = -changeSpeedInHub;
                    if (!startIs3D)
                    {
                        gnomonicCameraScriptLM.TriggerCameraSwitch();
                    }
                    TPlayer.transform.position = Connected.gameObject.transform.position;
                

                    IsTeleporting = false;
                }
            }
            else
            {
                 TPlayer.GetComponent<Player>().OnDisable();
                 gnomonicCameraScript.OnDisable();
                TPlayer.localScale -= new Vector3(changeSpeed, changeSpeed, changeSpeed) * Time.deltaTime;

                // With changeSpeed 0.1 and ScaleChange 0.5, the shrink from 1 takes about five
                // seconds. Negating the speed makes the later subtraction grow the player back.
                if (TPlayer.localScale.x > 1f ||TPlayer.localScale.x<ScaleChange)
                {
                    changeSpeed = -changeSpeed;
                    if (!startIs3D)
                    {
                        gnomonicCameraScript.SwitchGnomonicMode();
                    }

                    // The player's grandparent is compared with the destination's plane. If they
                    // differ, RewindtoOldPlane is called with that plane before the player is
                    // placed on the portal.
                    if (TPlayer.parent.parent.gameObject ==
                        Connected.ShapedPlane.plane)
                    {
                        TPlayer.transform.position = Connected.gameObject.transform.position;
                    }
                    else
                    {
                        //default to safe spawn when it is left alone in the void

                        planeManager.RewindtoOldPlane(Connected.ShapedPlane);
                        TPlayer.transform.position = Connected.gameObject.transform.position;
                       
                    }

                    IsTeleporting = false;
                }
            }
            
        }
        else if (StartPortal)
        {
            if (FindObjectOfType<PlayerLevelMap>())
            {
                if (TPlayer.localScale.x < 0.05f)
                {
                    TPlayer.localScale -= new Vector3(changeSpeedInHub, changeSpeedInHub, changeSpeedInHub) *
                                           Time.deltaTime;
                }
                else
                {
                    // The speed is flipped back to positive and the scale is snapped to exactly
                    // 0.05, so the next teleport starts from the same values.
                    StartPortal = false;
                    changeSpeedInHub = -changeSpeedInHub;
                    TPlayer.localScale = Vector3.one*0.05f;
                    TPlayer.GetComponent<Rigidbody>().isKinematic = false;
                    TPlayer.GetComponent<Rigidbody>().useGravity = true;
                    // The destination stays disabled so the arriving player, already inside its
                    // trigger, is not sent straight back. That portal re-enables itself half a
                    // second after the player leaves it.
                    Connected.isTempDisabled = true;
                    TPlayer.GetComponent<PlayerLevelMap>().EnableInputs();
                    RecordEndPortal(true);
                    if (!startIs3D)
                    {
                        gnomonicCameraScriptLM.TriggerCameraSwitch();
                    }
                     gnomonicCameraScriptLM.OnEnable();
                    GameManager.Instance.OnEnable();
                }
            }
            else
            {
                TPlayer.GetComponent<Player>().OnDisable();
                TPlayer.GetComponent<Rigidbody>().velocity = Vector3.zero;
                TPlayer.GetComponent<Rigidbody>().useGravity = false;

                // Global gravity is zeroed every frame of the growth. ReActivateGravityForPortals
                // is called once growth finishes.
                Physics.gravity = Vector3.zero;
                if (TPlayer.localScale.x < 1)
                {
                    TPlayer.localScale -= Vector3.one * changeSpeed * Time.deltaTime;
                }
                else
                {
                    StartPortal = false;
                    changeSpeed = -changeSpeed;
                    planeManager.ReActivateGravityForPortals(!startIs3D);
                    TPlayer.localScale = Vector3.one;
                    TPlayer.GetComponent<Rigidbody>().isKinematic = false;
                    TPlayer.GetComponent<Rigidbody>().useGravity = true;
                    Connected.isTempDisabled = true;
                    if (!startIs3D)
                    {
                        gnomonicCameraScript.SwitchGnomonicMode();
                    }

                    gnomonicCameraScript.OnEnable();
                    TPlayer.GetComponent<Player>().EnableInputs();
                    RecordEndPortal(false);
                    GameManager.Instance.OnEnable();
                }
            }
        }
    }



    public void SetConnected(PortalObjectScript otherside)
    {
        Connected = otherside;
    }
    
    

    

    

    private void OnTriggerEnter(Collider other)
    {
        if (!isTempDisabled)
        {
            if (other.CompareTag("Player"))
            {
                RecordStartPortal(other);
                IsTeleporting = true;
                StartPortal = true;
                // The player is snapped to this portal's centre so the shrink happens in place.
                other.transform.position = transform.position;
                Connected.isTempDisabled = true;
                if (other.GetComponent<Player>())
                {
                    startIs3D = gnomonicCameraScript.gnomonic;
                }
                else
                {
                    // This is the only assignment of gnomonicCameraScriptLM, so the level-map
                    // branches in Update depend on this entry having run first.
                    gnomonicCameraScriptLM = FindObjectOfType<GnomonicCameraScriptLevelMap>();
                    startIs3D = gnomonicCameraScriptLM.viewMode3D;
                }
                
            }
        }
        
    }

    private void OnTriggerExit(Collider other)
    {
        if (isTempDisabled)
        {
            if (other.CompareTag("Player"))
            {
                // Re-enabling is delayed half a second after the player leaves a disabled portal.
                Invoke(nameof(DelayReenablePortal),0.5f);
            }
        }
    }

    /// <summary>
    /// The level-map player is preferred; otherwise the collider must carry a Player component.
    /// </summary>
    private void RecordStartPortal(Collider other)
    {
        
        PlayerLevelMap playerLevelMap = other.GetComponent<PlayerLevelMap>();
        if (playerLevelMap != null)
        {
            
            playerLevelMap.SetStartPortal(this, Time.time);
        }
        else
        {
            other.GetComponent<Player>().SetStartPortal(this,Time.time);
        }
    }

    /// <summary>
    /// Connected is recorded as the arrival portal, with the time at which growth finished.
    /// </summary>
    private void RecordEndPortal(bool inHub)
    {
        if (inHub)
        {
            TPlayer.GetComponent<PlayerLevelMap>().SetEndPortal(Connected,Time.time);
        }
        else
        {
            TPlayer.GetComponent<Player>().SetEndPortal(Connected,Time.time);
        }
    }

    private void DelayReenablePortal()
    {
        isTempDisabled = false;
    }
}
