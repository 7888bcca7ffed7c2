using UnityEngine;


/// <summary>
/// Eraser has no body yet, so calling it does nothing.
/// </summary>
public class ToolManager : Singleton<ToolManager>
{
        public void Eraser()
    {

    }
}
