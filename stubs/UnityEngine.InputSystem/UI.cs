// Stand-in for Unity's Input System package, UI part (UnityEngine.InputSystem.UI): the UI input module,
// plain: it keeps the action references it is given.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        [SerializeField] InputActionReference m_MoveAction;
        public InputActionReference move { get => m_MoveAction; set => m_MoveAction = value; }
    }
}
