using UnityEngine;

/// <summary>
/// Marks the UI that NPCInteract checks the input device for.
/// </summary>
public class CheckInputDevice : MonoBehaviour
{
}
