/*
 * Editor button that hands its assigned tool asset to the building manager when pressed.
 */
using UnityEngine;
using UnityEngine.UI;



public class ToolButtonHandler : EditorButtonHandler
{
    [SerializeField] EditorToolBaseSO tool;
    protected override void OnButtonPressed()
    {
        buildingManager.ToolSelected(tool);
    }
}
