/*
 * Shows at most one of four directional tutorial characters each time PlaneManager starts a plane.
 * The choice depends on the gravity edge index, 0 to 3, and the scene's gravity switch state, and
 * passing rotateGravityEdge flips which switch state each edge needs.
 */
using UnityEngine;

public class GravBlock3Hint : MonoBehaviour
{
    [SerializeField] private GameObject TutorialNPC_Left;
    [SerializeField] private GameObject TutorialNPC_Down;
    [SerializeField] private GameObject TutorialNPC_Right;
    [SerializeField] private GameObject TutorialNPC_Up;
    PlaneManager planeManager;

    private void Awake()
    {
        // PlaneManager must sit on the same object; the handler stays subscribed for the life of
        // this component.
        planeManager = GetComponent<PlaneManager>();
        planeManager.gravBlock3Event_OnStartPlane += OnStartPlane;
    }

    private void OnStartPlane(int gravityEdge = 0, bool rotateGravityEdge = false)
    {
        // All four are hidden first, so only the chosen one remains visible.
        TutorialNPC_Left.SetActive(false);
        TutorialNPC_Down.SetActive(false);
        TutorialNPC_Right.SetActive(false);
        TutorialNPC_Up.SetActive(false);

        bool gravityState = FindObjectOfType<GravitySwitchState>().state;
        
        if (!rotateGravityEdge)
        {
            // Example: edge 1 without rotation shows Down only when the switch state is false; an
            // edge outside 0 to 3 shows nothing.
            if (gravityEdge == 0 && gravityState)
            {
                TutorialNPC_Left.SetActive(true);
                return;
            }
            
            if (gravityEdge == 1 && !gravityState)
            {
                TutorialNPC_Down.SetActive(true);
                return;
            }

            if (gravityEdge == 2 && gravityState)
            {
                TutorialNPC_Right.SetActive(true);
                return;
            }

            if (gravityEdge == 3 && !gravityState)
            {
                TutorialNPC_Up.SetActive(true);
                return;
            }
        }
        else
        {
            if (gravityEdge == 0 && !gravityState)
            {
                TutorialNPC_Left.SetActive(true);
                return;
            }
            
            if (gravityEdge == 1 && gravityState)
            {
                TutorialNPC_Down.SetActive(true);
                return;
            }

            if (gravityEdge == 2 && !gravityState)
            {
                TutorialNPC_Right.SetActive(true);
                return;
            }

            if (gravityEdge == 3 && gravityState)
            {
                TutorialNPC_Up.SetActive(true);
                return;
            }
        }


    }
}
