using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;


// This script is for objects with interactable theme for bonus content.
// lives on Object with an attached Dialogue System Trigger script 




public class ObjectInteract : MonoBehaviour
{
    // feel free to set this checkbox, visible in Project window
    public bool IsCollected;
    /// <summary>
    /// Must match an index used by GlitchObjectManager's collected list for the object to be
    /// recognised as collected.
    /// </summary>
    public int glitchObjectIndex; // stores the index of the collected object
   
    private List<int> currentlyCollectedItems; // used to check against the objects in the container


    private void OnEnable()
    {
        // Checked on every enable so an object already collected in an earlier visit is removed
        // when its scene loads again.
        if (checkIsCollected())
        {
            DestroyCollectedObject();
        }

    }

    private void Start()
    {
        if (IsCollected == true)
            Destroy(gameObject);
    }

    private bool checkIsCollected()
    {
        currentlyCollectedItems = GlitchObjectManager.current.collectedItemsIndex;
        
       foreach(int i in currentlyCollectedItems)
        {
            if(i == glitchObjectIndex)
            {
                return true; // return true stops the for loop 
            }
            
        }

        return false;


    }

    /// <summary>
    /// Reports the index as collected before destroying, so the manager's list stays in step with
    /// removed objects.
    /// </summary>
    public void DestroyCollectedObject()
    {
        GlitchObjectManager.current.itemCollected(glitchObjectIndex);
        Destroy(gameObject);
    }


}
