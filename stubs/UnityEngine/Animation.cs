// Stand-in for Unity's Animator (with AnimatorStateInfo, AnimatorClipInfo, AnimationClip): plain, no
// controller runs. It keeps its parameters (bools, floats, integers, triggers) and a current state name,
// which only Play changes; the current clip is named after that state.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object { }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public bool IsName(string name) => stateName != null && stateName != "" && (stateName == name || stateName.EndsWith("." + name));
    }

    public sealed class Animator : Behaviour
    {
        // Runtime state, not copied by Instantiate (as in Unity, a copy starts from the defaults).
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state = "";
        T Get<T>(string name) => parameters.TryGetValue(name, out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInteger(string name, int value) => parameters[name] = value;
        /// <summary>A trigger stays set until reset (no controller consumes it); GetBool reads it.</summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;

        /// <summary>Makes the named state the current one.</summary>
        public void Play(string stateName) => state = stateName ?? "";
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = state };
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state } } };
    }
}
