/*
 * On Awake, searches all MonoBehaviours, inactive ones included, and lets each ISequencedFunction
 * hand OrderedFunction entries to RegisterFunction. It then runs them all once in ascending Order.
 * Registration drops null entries and repeated delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FunctionSequencer : MonoBehaviour
{
    // To store registered functions
    private readonly List<OrderedFunction> sequencedFunctions = new List<OrderedFunction>();

    private void Awake()
    {
        // Clear the sequenced functions list
        sequencedFunctions.Clear();

        // Register all functions via the ISequencedFunction interface
        foreach (var mono in FindObjectsOfType<MonoBehaviour>(true))
        {
            if (mono is ISequencedFunction sequencedFunction)
            {
                sequencedFunction.RegisterFunction(RegisterFunction);
            }
        }

        RunSequence();
    }

    /// <summary>
    /// Duplicates are found by delegate equality (same method and target), so the entry registered
    /// first keeps its Order and later ones are ignored.
    /// </summary>
    private void RegisterFunction(OrderedFunction function)
    {
        // Prevent adding null or duplicate functions
        if (function != null && function.Function != null &&
            !sequencedFunctions.Any(f => f.Function == function.Function))
        {
            sequencedFunctions.Add(function);
            Debug.Log($"Function registered: {function.Function.Method.Name} with order {function.Order}");
        }
    }

    public void RunSequence()
    {
        // OrderBy is a stable sort, so ties keep registration order; for example, orders 2, 1a, 1b
        // run as 1a, 1b, 2.
        var allFunctions = sequencedFunctions.OrderBy(f => f.Order);

        foreach (var functionData in allFunctions)
        {
            functionData.Function?.Invoke();
            Debug.Log($"Running Function: {functionData.Function.Method.Name} with order {functionData.Order}");
        }
    }
}

public class OrderedFunction
{
    public Action Function;
    public int Order;

    public OrderedFunction(Action function, int order)
    {
        Function = function;
        Order = order;
    }
}
