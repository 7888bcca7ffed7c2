// Stand-in for Unity's Input System package (UnityEngine.InputSystem): actions, bindings by control path
// (composites "2DVector" and "1DAxis" included), maps, assets and action references. Button actions fire
// started and performed when pressed and canceled when released; value actions fire performed on every
// change and canceled when they return to zero. "This frame" means the frame whose Update sees the input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public struct InputBinding
    {
        public string path { get; set; }
        /// <summary>A rebind's path; null when the binding is not overridden.</summary>
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public Guid id { get; set; }
        /// <summary>The part's name inside a composite ("up", "negative", ...).</summary>
        public string name { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public override string ToString() => (action != null ? action + ":" : "") + effectivePath;
    }

    public class InputAction
    {
        internal enum Phase { Disabled, Waiting, Started, Performed, Canceled }

        public struct CallbackContext
        {
            internal InputAction m_Action;
            internal InputControl m_Control;
            internal bool m_HasValue, m_IsVector;
            internal Vector2 m_Value;
            public InputControl control => m_Control;
            public TValue ReadValue<TValue>() where TValue : struct => Read<TValue>(m_Action, m_HasValue, m_IsVector, m_Value);
        }

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        internal readonly InputActionType type;
        internal InputActionMap map;
        Phase phase = Phase.Disabled;
        bool pressed, hasValue, valueIsVector;
        Vector2 value;
        InputControl activeControl;
        int pressedFrame = -1, releasedFrame = -1, performedFrame = -1;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name; this.type = type;
            if (binding != null) this.AddBinding(binding);
        }

        public string name { get; }
        public IReadOnlyList<InputBinding> bindings => bindingList;
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;
        internal string fullName => map != null ? map.name + "/" + name : name;
        public override string ToString() => fullName ?? "<Unnamed>";

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = Phase.Waiting;
            InputRuntime.enabledActions.Add(this);
            // A value action picks up controls that are already actuated; a button waits for a press.
            if (type != InputActionType.Button) Evaluate(null);
        }

        public void Disable()
        {
            if (!enabled) return;
            bool inProgress = phase == Phase.Started || phase == Phase.Performed;
            var control = activeControl;
            ResetSilently();
            InputRuntime.enabledActions.Remove(this);
            if (inProgress) { Fire(Phase.Canceled, control); phase = Phase.Disabled; }
        }

        internal void ResetSilently()
        {
            enabled = false; phase = Phase.Disabled;
            pressed = hasValue = valueIsVector = false; value = default; activeControl = null;
            pressedFrame = releasedFrame = performedFrame = -1;
        }

        public TValue ReadValue<TValue>() where TValue : struct => Read<TValue>(this, hasValue, valueIsVector, value);

        static TValue Read<TValue>(InputAction action, bool has, bool isVector, Vector2 v) where TValue : struct
        {
            if (!has) return default;
            if (isVector && typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
            if (!isVector && typeof(TValue) == typeof(float)) return (TValue)(object)v.x;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{action}': its control gives values of type '{(isVector ? "Vector2" : "Single")}'");
        }

        public bool IsInProgress() => phase == Phase.Started || phase == Phase.Performed;
        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => releasedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => performedFrame == Time.frameCount;

        // ---------- evaluation ----------
        bool Relevant(InputControl changed)
        {
            foreach (var b in bindingList)
            {
                if (b.isComposite) continue;
                foreach (var c in InputRuntime.Resolve(b.effectivePath))
                    if (c == changed || c.parent == changed || changed.parent == c || (c.parent != null && c.parent == changed.parent)) return true;
            }
            return false;
        }

        /// <summary>Recomputes the action from its bindings after `changed` moved (null: on enable) and
        /// raises its callbacks.</summary>
        internal void Evaluate(InputControl changed)
        {
            if (changed != null && !Relevant(changed)) return;
            float best = 0f; bool bestVector = false, any = false; Vector2 bestValue = default; InputControl bestControl = null;
            void Offer(float magnitude, bool isVector, Vector2 v, InputControl c)
            {
                if (any && !(magnitude > best || (magnitude == best && c == changed))) return;
                any = true; best = magnitude; bestVector = isVector; bestValue = v; bestControl = c;
            }
            for (int i = 0; i < bindingList.Count; i++)
            {
                var b = bindingList[i];
                if (b.isPartOfComposite) continue;
                if (!b.isComposite)
                {
                    foreach (var c in InputRuntime.Resolve(b.effectivePath)) Offer(c.magnitude, c.isVector, c.ReadVector(), c);
                    continue;
                }
                var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
                InputControl partControl = null; float partBest = -1f;
                for (int j = i + 1; j < bindingList.Count && bindingList[j].isPartOfComposite; j++)
                    foreach (var c in InputRuntime.Resolve(bindingList[j].effectivePath))
                    {
                        float m = c.magnitude;
                        parts[bindingList[j].name] = Mathf.Max(parts.TryGetValue(bindingList[j].name, out var p) ? p : 0f, m);
                        if (m > partBest || (m > 0f && c == changed)) { partBest = m; partControl = c; }
                    }
                if (partControl == null) continue;
                float Part(string n) => parts.TryGetValue(n, out var f) ? f : 0f;
                if (string.Equals(b.effectivePath, "1DAxis", StringComparison.OrdinalIgnoreCase))
                {
                    float f = Part("positive") - Part("negative");
                    Offer(Mathf.Abs(f), false, new Vector2(f, 0f), partControl);
                }
                else
                {
                    // In this stub, any composite whose path is not exactly "1DAxis", parameters
                    // included, is read as a 2D vector and always normalized, so right and up both
                    // at 1 give about (0.71, 0.71); the Input System's 2DVector normalizes only in
                    // its default mode.
                    var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                    v = v.normalized;
                    Offer(v.magnitude, true, v, partControl);
                }
            }

            int frame = InputRuntime.EventFrame;
            bool nowPressed = best >= InputRuntime.PressPoint;
            if (nowPressed != pressed)
            {
                pressed = nowPressed;
                if (nowPressed) pressedFrame = frame; else releasedFrame = frame;
            }
            bool inProgress = phase == Phase.Started || phase == Phase.Performed;
            // Here a button counts as actuated only from the press point, so started and performed
            // fire together; in the Input System a button action starts as soon as its control
            // leaves zero and performs when it reaches the press point.
            bool actuated = type == InputActionType.Button ? nowPressed : best > 0f;
            if (actuated)
            {
                bool changedValue = !hasValue || valueIsVector != bestVector || !bestValue.Equals(value);
                hasValue = true; activeControl = bestControl;
                valueIsVector = type != InputActionType.Button && bestVector;
                value = valueIsVector ? bestValue : new Vector2(type == InputActionType.Button ? best : bestValue.x, 0f);
                if (!inProgress)
                {
                    Fire(Phase.Started, bestControl);
                    if (!enabled) return;
                    performedFrame = frame;
                    Fire(Phase.Performed, bestControl);
                }
                else if (changedValue && type != InputActionType.Button)
                {
                    performedFrame = frame;
                    Fire(Phase.Performed, bestControl);
                }
            }
            else if (inProgress)
            {
                var control = bestControl ?? activeControl;
                hasValue = false; value = default; activeControl = null;
                Fire(Phase.Canceled, control);
                if (enabled) phase = Phase.Waiting;
            }
        }

        void Fire(Phase p, InputControl control)
        {
            phase = p;
            var handler = p == Phase.Started ? started : p == Phase.Performed ? performed : canceled;
            if (handler == null) return;
            var ctx = new CallbackContext { m_Action = this, m_Control = control, m_HasValue = hasValue, m_IsVector = valueIsVector, m_Value = value };
            foreach (Action<CallbackContext> h in handler.GetInvocationList())
            {
                try { h(ctx); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static Guid MakeId(string text) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> list = new List<InputAction>();
        internal InputActionMap(string name) { this.name = name; }
        public string name { get; }
        /// <summary>True while any of the map's actions is enabled.</summary>
        public bool enabled => list.Any(a => a.enabled);
        public void Enable() { foreach (var a in list.ToList()) a.Enable(); }
        public void Disable() { foreach (var a in list.ToList()) a.Disable(); }
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are compared here; the Input System's FindAction also finds an action by
            // its id.
            var a = list.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return a;
        }
        public override string ToString() => name;
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();
        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }

        /// <summary>Finds "Map/Action", or the first action of that name in any map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            // A null name gives null here, or an ArgumentException with throwIfNotFound; the Input
            // System throws ArgumentNullException for it, and also finds actions by id.
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash >= 0)
            {
                var map = maps.FirstOrDefault(m => string.Equals(m.name, actionNameOrId.Substring(0, slash), StringComparison.OrdinalIgnoreCase));
                found = map?.FindAction(actionNameOrId.Substring(slash + 1));
            }
            else if (actionNameOrId != null)
                found = maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return found;
        }

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.list).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.action = action;
            r.name = action?.ToString();
            return r;
        }
    }

    /// <summary>Building actions in code, as the game's generated InputActions class does.</summary>
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            var map = new InputActionMap(name);
            asset.maps.Add(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            // This stub accepts an empty, null or duplicate name and a map that is enabled; the
            // Input System's AddAction throws in those cases.
            var action = new InputAction(name, type) { map = map };
            map.list.Add(action);
            if (binding != null) action.AddBinding(binding);
            return action;
        }

        public static void AddBinding(this InputAction action, string path) => Add(action, new InputBinding { path = path });

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            Add(action, new InputBinding { path = composite, isComposite = true });
            return new CompositeSyntax(action);
        }

        /// <summary>Binding ids follow from the action and the binding's place, so every InputActions
        /// built from the same description gives a binding the same id, as the generated class's fixed ids do.</summary>
        static void Add(InputAction action, InputBinding b)
        {
            b.action = action.fullName;
            // The Input System gives each binding added in code a new random id; here the id is an
            // MD5 hash of the action's full name and the binding's index, so "Player/Move#0" gives
            // the same id every time.
            b.id = InputAction.MakeId(action.fullName + "#" + action.bindingList.Count);
            action.bindingList.Add(b);
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }
            public CompositeSyntax With(string name, string binding)
            {
                Add(action, new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }
    }
}
