/*
 * Each physics step, tests the player's position against this trigger's bounds. On a hit while the
 * player is not grabbing, it disables the collider and hands this GameObject to the PlaneManager
 * found three parents up.
 */
using UnityEngine;

public class BoundaryProperties : MonoBehaviour
{
    Collider coll;
    Transform playerTransform;
    PlaneManager planeManager;
    public int index;

    void Start()
    {
        coll = GetComponent<Collider>();
        playerTransform = FindObjectOfType<Player>().transform;
        planeManager = transform.parent.parent.parent.GetComponent<PlaneManager>();
        if(planeManager == null) { Debug.LogError("Cannot find PlaneManager reference"); }
    }

    private void FixedUpdate()
    {
        if (coll.isTrigger && coll.enabled && IsPlayerWithinBounds())
        { 
            // Turning the collider off first makes the enabled check fail on later steps, so a
            // crossing is reported once until other code re-enables the collider.
            coll.enabled = false;
            planeManager.GnomonicCrossedBounds(transform.gameObject);
        }
    }

    bool IsPlayerWithinBounds()
    {
        if(coll != null)
        {
            return coll.bounds.Contains(playerTransform.position) && !playerTransform.GetComponent<Player>().isGrabbing;
        }
        else
        {
            return true;
        }
        
    }
}
