// Stand-in for Pixel Crushers' common library (namespace PixelCrushers): the input device manager,
// which takes named input actions for a dialogue UI that is not here, and SaveSystem.LoadScene, which
// loads a scene by name.
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace PixelCrushers
{
    /// <summary>Takes the input actions registered by name for the dialogue UI, which is not here.</summary>
    public static class InputDeviceManager
    {
        public static void RegisterInputAction(string name, InputAction inputAction) { }
        public static void UnregisterInputAction(string name) { }
    }

    /// <summary>The save system: no savers here, it only loads scenes.</summary>
    public static class SaveSystem
    {
        public static void LoadScene(string sceneName) => SceneManager.LoadScene(sceneName);
    }
}
