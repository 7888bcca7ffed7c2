/*
 * Keeps a singleton list of collected glitch item indices, with each index stored at most once.
 * With the game's debug mode on, holding the slash key adds items 0 through 6 in turn, one per
 * frame, and then keeps offering 6.
 */
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class GlitchObjectManager : MonoBehaviour
{
    public List<int> collectedItemsIndex;
    public static GlitchObjectManager current;
    private int DebugItemToAdd = 0;

    void Awake()
    {
        current = this;
    }

    void Update()
    {
        if(Input.GetKey("/") && Singleton<GameManager>.Instance.isDebugEnabled)
        {
            itemCollected(DebugItemToAdd);
            if (DebugItemToAdd < 6)
            {
                DebugItemToAdd++;
                Debug.Log("Glitch Item " + DebugItemToAdd + " added");
            }
        }
    }

    public void LoadCollectedItems()
    {

    }

    public void saveCollectedItems()
    {

    }

    /// <summary>
    /// The Contains check keeps duplicates out, so a repeated index is ignored.
    /// </summary>
    public void itemCollected(int itemIndex)
    {
        if (!collectedItemsIndex.Contains(itemIndex))
        {
            collectedItemsIndex.Add(itemIndex);
        }
    }
}
