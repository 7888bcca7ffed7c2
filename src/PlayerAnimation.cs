/*
 * Sets the walking flag while A or D is held, fires the flip trigger on every frame W or Space is
 * held, and rolls the sprite to match PlaneManager's gravity edge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerAnimation : MonoBehaviour
{
    [SerializeField] PlaneManager PM;
    Animator Anim;

    void Awake()
    {
        Anim = GetComponent<Animator>();
    }
    private void Update()
    {
        if(Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D))
        {
            Anim.SetBool("IsWalking", true);
        }
        else
        {
            Anim.SetBool("IsWalking", false);
        }

        if(Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.Space))
        {
            Anim.SetTrigger("IsFlipping");
        }

        // Edge 1 gives 0°, 2 gives 90° and 3 gives 180°; any other value, 0 included, gives 270°.
        if(PM.gravityEdge == 1)
        {
            transform.eulerAngles = new Vector3(0, 0, 0);
        } else if(PM.gravityEdge == 2)
        {
            transform.eulerAngles = new Vector3(0, 0, 90);
        } else if(PM.gravityEdge == 3)
        {
            transform.eulerAngles = new Vector3(0, 0, 180);
        }
        else
        {
            transform.eulerAngles = new Vector3(0, 0, 270);
        }

    }
}
