/*
 * Swaps the system cursor for cursorTexture on start, with the hotspot at its top-left corner,
 * drawn in software. SetCursor can be called again later.
 */
using UnityEngine;

public class CursorSetter : MonoBehaviour
{
    public Texture2D cursorTexture;
    void Start()
    {
        SetCursor();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetCursor()
    {
        Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.ForceSoftware);
    }
}
