using System;

/// <summary>
/// A script whose setup step FunctionSequencer runs in order with the others.
/// </summary>
public interface ISequencedFunction
{
    void RegisterFunction(Action<OrderedFunction> register);
}
