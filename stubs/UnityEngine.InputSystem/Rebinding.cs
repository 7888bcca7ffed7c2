// Stand-in for Unity's Input System package (UnityEngine.InputSystem): binding overrides, saved and loaded
// as JSON, and interactive rebinding, which takes the next control the player presses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>Gives every binding of the action that matches `bindingOverride` (by id, and by path when
        /// it has one) the override's path.</summary>
        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            for (int i = 0; i < action.bindingList.Count; i++)
            {
                var b = action.bindingList[i];
                if (bindingOverride.id != Guid.Empty && b.id != bindingOverride.id) continue;
                if (bindingOverride.path != null && !string.Equals(b.path, bindingOverride.path, StringComparison.OrdinalIgnoreCase)) continue;
                b.overridePath = bindingOverride.overridePath;
                action.bindingList[i] = b;
            }
        }

        class OverrideJson { public string action { get; set; } public string id { get; set; } public string path { get; set; } public string interactions { get; set; } public string processors { get; set; } }
        class OverridesJson { public List<OverrideJson> bindings { get; set; } = new List<OverrideJson>(); }

        /// <summary>The overridden bindings as {"bindings":[{"action":"Map/Action","id":...,"path":...}]}.</summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            var list = new OverridesJson();
            foreach (var action in asset)
                foreach (var b in action.bindingList.Where(b => b.overridePath != null))
                    list.bindings.Add(new OverrideJson { action = action.fullName, id = b.id.ToString(), path = b.overridePath, interactions = "", processors = "" });
            return JsonSerializer.Serialize(list, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>Replaces the asset's overrides with those in the JSON (nothing for empty text); a binding
        /// is found by its id. Malformed text throws ArgumentException.</summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting)
                foreach (var action in asset)
                    for (int i = 0; i < action.bindingList.Count; i++) { var b = action.bindingList[i]; b.overridePath = null; action.bindingList[i] = b; }
            if (string.IsNullOrEmpty(json)) return;
            OverridesJson parsed;
            try { parsed = JsonSerializer.Deserialize<OverridesJson>(json); }
            catch (JsonException e) { throw new ArgumentException("Invalid binding overrides JSON: " + e.Message, nameof(json)); }
            foreach (var o in parsed?.bindings ?? new List<OverrideJson>())
            {
                if (!Guid.TryParse(o.id, out var id)) continue;
                foreach (var action in asset)
                    for (int i = 0; i < action.bindingList.Count; i++)
                        if (action.bindingList[i].id == id) { var b = action.bindingList[i]; b.overridePath = o.path; action.bindingList[i] = b; }
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, bindingIndex);

        /// <summary>Waits, once started, for the player to actuate a control, then overrides the target binding
        /// with that control's path and calls OnComplete. Pointer position and motion never count.</summary>
        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction action;
            readonly int bindingIndex;
            readonly List<string> excluded = new List<string>();
            string canceler;
            float waitSeconds;
            Action<RebindingOperation> onComplete, onCancel;
            InputControl candidate;
            float candidateTime;
            bool started;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; this.bindingIndex = bindingIndex; }

            public RebindingOperation WithControlsExcluding(string path) { excluded.Add(path); return this; }
            /// <summary>The control that cancels the rebind instead of being taken; as in Unity there is one, and a
            /// later call replaces the earlier one.</summary>
            public RebindingOperation WithCancelingThrough(string binding) { canceler = binding; return this; }
            /// <summary>After a first match, waits this long for a stronger one before completing.</summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds) { waitSeconds = seconds; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (action == null) throw new InvalidOperationException("Must set action to rebind");
                if (action.enabled) throw new InvalidOperationException($"Cannot rebind action '{action}' while it is enabled");
                int index = bindingIndex < 0 ? 0 : bindingIndex;
                if (index >= action.bindingList.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Action '{action}' has no binding {bindingIndex}");
                if (action.bindingList[index].isComposite) throw new InvalidOperationException($"Cannot rebind composite binding {index} of '{action}'; rebind its parts");
                candidate = null;
                if (!started) { started = true; InputRuntime.rebinds.Add(this); }
                return this;
            }

            internal void Consider(InputControl control)
            {
                if (!started || !control.IsPressed()) return;
                if (canceler != null && InputRuntime.Matches(canceler, control, false)) { Cancel(); return; }
                if (control.noisy || (control.parent != null && control.parent.noisy)) return;
                if (excluded.Any(p => InputRuntime.Matches(p, control, true))) return;
                if (action.type == InputActionType.Button && !control.isButton) return;
                if (candidate == null || control.magnitude > candidate.magnitude)
                {
                    candidate = control;
                    candidateTime = Time.realtimeSinceStartup;
                }
                Tick();
            }

            internal void Tick()
            {
                if (!started || candidate == null || Time.realtimeSinceStartup - candidateTime < waitSeconds) return;
                var control = candidate;
                Stop();
                int index = bindingIndex < 0 ? 0 : bindingIndex;
                var b = action.bindingList[index];
                // The path names the control on the device's generic layout, so a PlayStation pad's cross
                // becomes "<Gamepad>/buttonSouth".
                b.overridePath = "<" + control.device.layouts[control.device.layouts.Length - 1] + ">/" + control.localPath;
                action.bindingList[index] = b;
                onComplete?.Invoke(this);
            }

            void Stop() { started = false; candidate = null; InputRuntime.rebinds.Remove(this); }

            /// <summary>Ends an open rebind without taking a control and calls OnCancel.</summary>
            public void Cancel()
            {
                if (!started) return;
                Stop();
                onCancel?.Invoke(this);
            }

            public void Dispose() => Stop();
        }
    }
}
