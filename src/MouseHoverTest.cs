/*
 * Each frame logs the name of what is under the mouse pointer, trying UI raycasts first and a
 * physics raycast from the main camera only when no UI element is hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MouseHoverTest : MonoBehaviour
{
    void Update()
    {
        // Create the pointer event
        PointerEventData pointerData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        // Raycast all UI elements
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);

        if (results.Count > 0)
        {
            // The event system sorts raycast results, so the first entry is the topmost UI
            // element.
            Debug.Log("UI Hovering over: " + results[0].gameObject.name);
        }
        else
        {
            // If no UI element is hit, try 3D scene raycast
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                Debug.Log("3D Hovering over: " + hit.collider.gameObject.name);
            }
            else
            {
                Debug.Log("Nothing under mouse");
            }
        }
    }
}
