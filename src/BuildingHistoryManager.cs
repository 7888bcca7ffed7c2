using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the editor's changes as steps for undo and redo: a new step clears what could be
/// redone.
/// </summary>
public class BuildingHistoryManager : MonoBehaviour
{
    private readonly Stack<BuildingHistoryStep> undoSteps = new Stack<BuildingHistoryStep>();
    private readonly Stack<BuildingHistoryStep> redoSteps = new Stack<BuildingHistoryStep>();

    public bool CanUndo => undoSteps.Count > 0;
    public bool CanRedo => redoSteps.Count > 0;

    public void AddStep(BuildingHistoryStep step)
    {
        undoSteps.Push(step);
        redoSteps.Clear();
    }

    public void UndoStep()
    {
        if (!CanUndo) return;

        BuildingHistoryStep step = undoSteps.Pop();
        step.Undo();
        redoSteps.Push(step);
    }

    public void RedoStep()
    {
        if (!CanRedo) return;

        BuildingHistoryStep step = redoSteps.Pop();
        step.Redo();
        undoSteps.Push(step);
    }
}
