/*
 * Base for UI buttons: Awake hooks the sibling Button's click to OnButtonPressed, and Start caches
 * the BuildingManager singleton.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditorButtonHandler : MonoBehaviour
{
    protected Button button;
    protected BuildingManager buildingManager;

    protected virtual void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnButtonPressed);
    }

    protected virtual void Start()
    {
        buildingManager = Singleton<BuildingManager>.Instance;
    }

    /// <summary>
    /// Does nothing here; subclasses override it to react to clicks.
    /// </summary>
    protected virtual void OnButtonPressed()
    {
    }
}
