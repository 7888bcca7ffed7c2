// Stand-in for the render pipeline's volumes (UnityEngine.Rendering, .Universal): plain, a profile
// keeps its override components and their parameters; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        VolumeProfile own;
        // As in Unity, a volume without a profile makes itself an empty one when asked.
        public VolumeProfile profile { get => own ??= ScriptableObject.CreateInstance<VolumeProfile>(); set => own = value; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c.GetType() == typeof(T)) { component = (T)c; return true; }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class ClampedFloatParameter
    {
        float current;
        public readonly float min, max;
        public ClampedFloatParameter(float value, float min, float max) { this.min = min; this.max = max; current = Mathf.Clamp(value, min, max); }
        public float value { get => current; set => current = Mathf.Clamp(value, min, max); }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class SplitToning : VolumeComponent { }
}
