/*
 * Shows an arrow toward the goal when the player is on a different plane from the goal. In
 * gnomonic mode the arrow also hides while the goal is inside referenceCamera's view. Each frame
 * the arrow is placed on a rectangle at 90% of the half-screen, along the goal's screen direction
 * seen from Camera.main, and then turned to the world direction from the player to the goal.
 * Planes are compared by name: the goal's plane is found once in Start, and the player's is read
 * from PlaneManager each frame.
 */
using System.Xml.Schema;
using UnityEngine;

public class GnomonicArrowPointer : MonoBehaviour
{
    private GnomonicCameraScript gnomonicCameraScript;
    public Transform goal;
    public GameObject arrowImage;
    public Camera referenceCamera;
    public GameObject playingCube;

    private PlaneManager planeManager;
    private string GoalPlane, PlayerPlane;

    void Awake()
    {
        gnomonicCameraScript = FindObjectOfType<GnomonicCameraScript>();
        planeManager = FindObjectOfType<PlaneManager>();
    }
    void Start()
    {
        // Searches each direct child of playingCube and its whole subtree for an object named
        // "GoalOrb"; the goal plane takes that child's name, and if several children hold one, the
        // last wins.
        foreach (Transform child in playingCube.transform)
        {
            //THE BELOW SHOULD ONLY BE CALLED IN THE START FUNCTION OF THE GNOMONIC ARROW POINTER!
            if (IsObjectInHierarchy(child, "GoalOrb"))
            {
                GoalPlane = child.name;
            }

            bool IsObjectInHierarchy(Transform parent, string name)
            {
                if (parent.name == name)
                {
                    return true;
                }
                foreach (Transform child in parent)
                {
                    if (IsObjectInHierarchy(child, name))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        }

    void Update()
    {
        PlayerPlane = planeManager.currentPlane.plane.name;
        if (gnomonicCameraScript.gnomonic)
        {
            // In the viewport test, z > 0 means in front of the camera and x and y in [0, 1] mean
            // inside the view.
            if (isObjectOnScreen(referenceCamera.WorldToViewportPoint(goal.position)) || GoalPlane == PlayerPlane)
            {
                arrowImage.SetActive(false);
            }
            else
            {
                arrowImage.SetActive(true);
            }
        }
        
        else
        {

            arrowImage.SetActive(false);
            if(GoalPlane == PlayerPlane)
            {
                arrowImage.SetActive(false);
            }
            else
            {
                arrowImage.SetActive(true);
            }
        }
        positionArrow();
        bool isObjectOnScreen(Vector3 viewportPosition)
        {
            return viewportPosition.z > 0 && viewportPosition.x >= 0 && viewportPosition.x <= 1 && viewportPosition.y >= 0 && viewportPosition.y <= 1;
        }


        Debug.DrawRay(FindObjectOfType<Player>().transform.position, goal.transform.position - FindObjectOfType<Player>().transform.position, Color.red);
    }

    private void positionArrow()
    {
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(goal.transform.position);

        // A goal behind the camera projects to a mirrored point, and in gnomonic mode the point is
        // negated, z included, before it is centred.
        if (screenPoint.z < 0 && gnomonicCameraScript.gnomonic)
        {
            screenPoint *= -1;
        }

        Vector3 screenCenter = new Vector3(Screen.width, Screen.height, 0) / 2;

        screenPoint -= screenCenter;

        float angle = Mathf.Atan2(screenPoint.y, screenPoint.x);
        angle -= 90 * Mathf.Deg2Rad;

        float cos = Mathf.Cos(angle);
        float sin = -Mathf.Sin(angle);
        // With θ the angle of the centred point, cos here equals sin θ and sin equals cos θ, so m
        // is the slope y / x, and cos > 0 means the goal lies above the centre.
        float m = cos / sin;

        Vector3 screenBounds = screenCenter * .9f;

        if (cos > 0)
        {
            screenPoint = new Vector3(screenBounds.y / m, screenBounds.y, 0);
        }
        else
        {
            screenPoint = new Vector3(-screenBounds.y / m, -screenBounds.y, 0);
        }

        // On a 1920 × 1080 screen the bounds are (864, 486): a centred point (200, 100) has m =
        // 0.5 and meets the top edge at (972, 486); since 972 exceeds 864 it moves to the side
        // edge at (864, 432), which keeps the 2:1 direction.
        if (screenPoint.x > screenBounds.x)
        {
            screenPoint = new Vector3(screenBounds.x, screenBounds.x * m, 0);
        }
        else if (screenPoint.x < -screenBounds.x)
        {
            screenPoint = new Vector3(-screenBounds.x, -screenBounds.x * m, 0);
        }

        arrowImage.transform.localPosition = screenPoint;


        // The heading comes from the world-space x and y offset between the player and the goal,
        // not from the screen position used above.
        Vector3 direction = goal.position - FindObjectOfType<Player>().transform.position;
        // Calculate the angle the arrow needs to rotate to face the goal
        float heading = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        arrowImage.transform.localRotation = Quaternion.Euler(0, 0, heading);

    }
}
