// Stand-in for Unity's Visual Scripting package (Unity.VisualScripting): the conversion from a
// component to its GameObject, GetComponent on a plain UnityEngine.Object and XColor.ToHexString, that the game calls.
namespace Unity.VisualScripting
{
    public static class ConversionUtility
    {
        public static T ConvertTo<T>(object value)
        {
            if (value is UnityEngine.Component c && typeof(T) == typeof(UnityEngine.GameObject)) return (T)(object)c.gameObject;
            return (T)value;
        }
    }
}

namespace Unity.VisualScripting
{
    public static class ComponentHolderProtocol
    {
        /// <summary>The component of a GameObject or of a component's GameObject.</summary>
        public static T GetComponent<T>(this UnityEngine.Object uo) =>
            uo is UnityEngine.GameObject go ? go.GetComponent<T>() : ((UnityEngine.Component)uo).GetComponent<T>();
    }
}

namespace Unity.VisualScripting
{
    public static class XColor
    {
        /// <summary>The colour as eight hex digits, red, green, blue and alpha.</summary>
        public static string ToHexString(this UnityEngine.Color color)
        {
            UnityEngine.Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }
    }
}
