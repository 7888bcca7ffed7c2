/*
 * Connects undo and redo buttons to a BuildingHistoryManager: clicks call UndoStep or RedoStep,
 * and every frame each button's interactable state is set to follow CanUndo or CanRedo.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingHistoryHandler : MonoBehaviour
{
    [SerializeField] private Button undoButton;
    [SerializeField] private Button redoButton;
    [SerializeField] private BuildingHistoryManager historyManager;

    void Awake()
    {
        undoButton.onClick.AddListener(UndoButton);
        redoButton.onClick.AddListener(RedoButton);
    }

    // Update is called once per frame
    void Update()
    {
        SetInteractable(historyManager.CanUndo, undoButton);
        SetInteractable(historyManager.CanRedo, redoButton);

    }

    private void SetInteractable(bool interactable, Button button)
    {
        // Assigning only on a change leaves the button untouched on frames where the history state
        // stays the same.
        if(button.interactable != interactable)
        {
            button.interactable = interactable;
        }
    }

    private void UndoButton()
    {
        historyManager.UndoStep();
    }

    private void RedoButton()
    {
        historyManager.RedoStep();
    }
}
