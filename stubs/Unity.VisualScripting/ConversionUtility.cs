// Stand-in for Unity's Visual Scripting package (Unity.VisualScripting.ConversionUtility): the one
// conversion the game calls, from a component to its GameObject.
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
