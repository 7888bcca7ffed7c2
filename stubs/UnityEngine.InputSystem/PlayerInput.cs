// Stand-in for Unity's Input System package (UnityEngine.InputSystem): the PlayerInput component, which
// holds an actions asset and keeps its actions enabled while the component is.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset m_Actions;
        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (isActiveAndEnabled) m_Actions?.Disable();
                m_Actions = value;
                if (isActiveAndEnabled) m_Actions?.Enable();
            }
        }
        void OnEnable() => m_Actions?.Enable();
        void OnDisable() => m_Actions?.Disable();
    }
}
