/*
 * Makes a block solid from some sides and passable from the others, using two box colliders on
 * this object: a trigger that senses approach and a solid collider. At start, the solid collider
 * ignores every collider on the player, or on the start-map player when findPlayerStartMap is set.
 * When something enters the trigger, its penetration direction is tested against each blocked
 * direction. Collision with that object is restored only when the approach opposes one of those
 * directions. Leaving the trigger makes the solid collider ignore it again.
 */
using System.Collections.Generic;
using UnityEngine;
public class OneWayBehavior : MonoBehaviour
{
    public List<Vector3> blockedDirections = new List<Vector3> { Vector3.up };

    private BoxCollider triggerBoxColl;
    private BoxCollider normalBoxColl;

    private Vector3 collisionDirection;

    private Collider[] playerColliders = new Collider[0];

    public bool findPlayerStartMap;

    void Start()
    {
        // Component order matters: the first BoxCollider must be the trigger and the second the
        // solid one, so the object needs at least two.
        triggerBoxColl = GetComponents<BoxCollider>()[0];
        normalBoxColl = GetComponents<BoxCollider>()[1];
        if (findPlayerStartMap)
        {
            playerColliders = FindObjectOfType<PlayerStartMap>().GetComponents<Collider>();
        }
        else
        {
            playerColliders = FindObjectOfType<Player>().GetComponents<Collider>();
        }

        foreach (Collider c in playerColliders)
        {
            Physics.IgnoreCollision(normalBoxColl, c);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnTriggerEnter(Collider other)
    {
        float distance;
        if (Physics.ComputePenetration(triggerBoxColl, transform.position, transform.rotation, other,
                other.transform.position,
                other.transform.rotation, out collisionDirection, out distance))
        {
            Physics.IgnoreCollision(normalBoxColl, other, BlockEntranceBool());
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Physics.IgnoreCollision(normalBoxColl, other, true);
    }

    private bool BlockEntranceBool()
    {
        foreach (Vector3 v in blockedDirections)
        {
            // ComputePenetration gives the direction that moves the trigger out of the other
            // collider. For example, with up blocked and a body entering from above, the direction
            // is (0,-1,0). The dot product is -1, below -0.01, so false is returned and
            // IgnoreCollision keeps the collision.
            float dot = Vector3.Dot(transform.TransformDirection(v.normalized), collisionDirection);
            Debug.Log(transform.TransformDirection(v.normalized) + ", " + collisionDirection + ", " + dot);
            if (dot < -0.01)
            {
                return false;
            }
        }

        return true;
    }
}
