using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Logs every UI element under the mouse each frame, so it is only useful while diagnosing blocked
/// clicks.
/// </summary>
public class RaycastLogger : MonoBehaviour
{
    PointerEventData pointerEventData;
    List<RaycastResult> results = new List<RaycastResult>();
    EventSystem eventSystem;

    void Start()
    {
        eventSystem = EventSystem.current;
        pointerEventData = new PointerEventData(eventSystem);
    }

    void Update()
    {
        pointerEventData.position = Input.mousePosition;

        results.Clear();
        // The raycast uses the EventSystem cached in Start, while the null check below reads the
        // current one; a later EventSystem swap is not picked up here, and without one at Start
        // nothing is cast.
        if (eventSystem != null) eventSystem.RaycastAll(pointerEventData, results);

        if (EventSystem.current == null)
        {
            Debug.Log("No EventSystem found");
        }
        else
        {
            Debug.Log("EventSystem exists: " + EventSystem.current.name);
            Debug.Log("Pointer position: " + Input.mousePosition);
        }

        if (results.Count > 0)
        {
            Debug.Log("Raycast hit:");
            foreach (RaycastResult result in results)
            {
                // One line per hit, ordered front to back as RaycastAll sorts them.
                Debug.Log(" - " + result.gameObject.name + " (Layer: " + LayerMask.LayerToName(result.gameObject.layer) + ")");
            }
        }
    }
}
