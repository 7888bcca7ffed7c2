// Stand-in for Unity's Canvas (namespace UnityEngine, kept with the UI stand-ins): plain, the root
// that UI objects hang under; it draws nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }
}
