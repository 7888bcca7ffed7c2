using UnityEngine;


/// <summary>
/// Eraser makes erasing the level editor's current tool.
/// </summary>
public class ToolManager : Singleton<ToolManager>
{
        public void Eraser()
    {
        Singleton<BuildingManager>.Instance.EraserSelected();
    }
}
