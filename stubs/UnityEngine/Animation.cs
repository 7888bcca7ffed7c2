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
        // Instantiate copies components memberwise; the owner check gives a copy its own parameters.
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        Animator owner;
        string state = "";
        Dictionary<string, object> Params
        {
            get
            {
                if (!ReferenceEquals(owner, this)) { parameters = new Dictionary<string, object>(parameters); owner = this; }
                return parameters;
            }
        }
        T Get<T>(string name) => Params.TryGetValue(name, out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => Params[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float value) => Params[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetInteger(string name, int value) => Params[name] = value;
        public int GetInteger(string name) => Get<int>(name);
        /// <summary>A trigger stays set until reset (no controller consumes it); GetBool reads it.</summary>
        public void SetTrigger(string name) => Params[name] = true;
        public void ResetTrigger(string name) => Params[name] = false;

        /// <summary>Makes the named state the current one.</summary>
        public void Play(string stateName) => state = stateName ?? "";
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = state };
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state } } };
    }
}
