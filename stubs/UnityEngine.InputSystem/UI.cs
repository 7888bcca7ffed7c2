// Stand-in for Unity's Input System package, UI part (UnityEngine.InputSystem.UI): the UI input module,
// plain: it keeps the action references it is given.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        public InputActionReference move { get; set; }
    }
}
