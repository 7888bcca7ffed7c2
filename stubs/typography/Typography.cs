// Stand-in for the `typography` button-prompt helper (outside code): a small working replacement that
// follows the device last used and swaps {Map/Action} tags in a text for TextMeshPro sprite tags.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;

/// <summary>The kind of device prompts are drawn for (the helper declares it outside its namespace).</summary>
public enum GetDeviceType { Keyboard, Mouse, Gamepad, PSController }

namespace typography
{
    /// <summary>Follows the device that the player used last: Keyboard until any input arrives.</summary>
    public class InputManager : ScriptableObject
    {
        /// <summary>The actions whose bindings prompts show.</summary>
        public InputActionAsset actions;

        public GetDeviceType GetActiveDevice() => TypeOf(InputRuntime.lastUsed);

        /// <summary>Raised when the player turns to another device.</summary>
        public event Action ActiveDeviceChangeEvent
        {
            add => InputRuntime.lastUsedChanged += value;
            remove => InputRuntime.lastUsedChanged -= value;
        }

        internal static GetDeviceType TypeOf(InputDevice device) => device switch
        {
            DualShockGamepad _ => GetDeviceType.PSController,
            Gamepad _ => GetDeviceType.Gamepad,
            Mouse _ => GetDeviceType.Mouse,
            _ => GetDeviceType.Keyboard
        };

        internal InputAction FindAction(string name) => actions != null ? actions.FindAction(name) : null;
    }

    /// <summary>The TextMeshPro sprite assets of the devices' button glyphs; none ship.</summary>
    public class ListOfSpriteAssets : ScriptableObject { }

    public static class CompleteTextWithButtonPromptSprite
    {
        /// <summary>Replaces each {Map/Action} in the text with the sprite tag of that action's binding on the
        /// active device (a keyboard or mouse binding for those, a gamepad binding for pads), the glyph named
        /// after its control ("space", "buttonSouth"); a tag with no such action or binding is left as it is.</summary>
        public static string ReplaceActiveBindings(string text, InputManager inputManager, ListOfSpriteAssets sprites)
        {
            if (string.IsNullOrEmpty(text) || inputManager == null) return text;
            var active = inputManager.GetActiveDevice();
            bool pad = active == GetDeviceType.Gamepad || active == GetDeviceType.PSController;
            return Regex.Replace(text, @"\{([^{}]+)\}", m =>
            {
                var action = inputManager.FindAction(m.Groups[1].Value);
                if (action == null) return m.Value;
                foreach (var b in action.bindings)
                {
                    if (b.isComposite || !InputRuntime.Parse(b.effectivePath, out var layout, out var local) || local.Length == 0) continue;
                    if (string.Equals(layout, "Gamepad", StringComparison.OrdinalIgnoreCase) != pad) continue;
                    return $"<sprite name=\"{local.Replace('/', '_')}\">";
                }
                return m.Value;
            });
        }
    }
}
