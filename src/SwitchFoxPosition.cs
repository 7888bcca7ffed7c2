/*
 * Shows one of two fox objects, chosen by a name string. Both start hidden in Start, and
 * activateFox only ever activates them.
 */
using UnityEngine;

public class SwitchFoxPosition : MonoBehaviour
{
    public GameObject foxLeft;
    public GameObject foxRight;
    public GameObject colliderLeft;
    public GameObject colliderRight;




    
    private void Start()
    {
        foxLeft.SetActive(false);
        foxRight.SetActive(false);
    }

    // Update is called once per frame
    private void Update()
    {
       
    }


    /// <summary>
    /// Any other name only logs a message, and a fox once shown stays shown.
    /// </summary>
    public void activateFox(string colliderName) // Called on inkChat@Character_FoxSitter
    {
        if (colliderName == "RightCollider")
        {
            foxRight.SetActive(true);
        }
        else if (colliderName == "LeftCollider")
        {
            foxLeft.SetActive(true);
        }
        
        else
        {
            Debug.Log("Collider Not Recognised");
        }
            
    }
}
