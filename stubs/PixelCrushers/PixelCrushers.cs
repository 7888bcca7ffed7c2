// Stand-in for Pixel Crushers' common library (namespace PixelCrushers): the input device manager's
// registry of named input actions, and SaveSystem.LoadScene, which loads a scene by name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace PixelCrushers
{
    /// <summary>Keeps the input actions registered by name, for the dialogue UI to read.</summary>
    public static class InputDeviceManager
    {
        static readonly Dictionary<string, InputAction> actions = new Dictionary<string, InputAction>();

        static InputDeviceManager() { Host.ResetHooks += () => actions.Clear(); }

        public static void RegisterInputAction(string name, InputAction inputAction) => actions[name] = inputAction;
        public static void UnregisterInputAction(string name) => actions.Remove(name);
    }

    /// <summary>The save system: no savers here, it only loads scenes.</summary>
    public static class SaveSystem
    {
        public static void LoadScene(string sceneName) => SceneManager.LoadScene(sceneName);
    }
}
