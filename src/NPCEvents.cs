using PixelCrushers.DialogueSystem;
using UnityEngine;

/// <summary>
/// Tells the story about level events: the tag of the last story level ended is kept in the
/// Dialogue System variable "LastLevelEnded", which the hub NPCs' conversations read.
/// </summary>
public class NPCEvents : MonoBehaviour
{
    public void LevelEndTriggered(string levelTag)
    {
        DialogueLua.SetVariable("LastLevelEnded", levelTag);
        Debug.Log("Story level ended: " + levelTag);
    }
}
