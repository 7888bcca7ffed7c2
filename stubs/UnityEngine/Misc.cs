// Stand-in for the rest of namespace UnityEngine that the game names: Display (the monitor, a fixed
// 1920x1080 here), CombineInstance (named only) and UnassignedReferenceException.
using System;

namespace UnityEngine
{
    public sealed class Display
    {
        Display() { }
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public struct CombineInstance { }

    public class UnassignedReferenceException : SystemException { }
}
