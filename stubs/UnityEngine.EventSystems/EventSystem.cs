// Stand-in for Unity's event system (UnityEngine.EventSystems): the current EventSystem keeps the
// selected object and tells its ISelectHandler / IDeselectHandler components; raycasts ask the
// active raycasters, which hit nothing here since nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// The event system is dropped in this stub; Unity's BaseEventData keeps it and gives its
        /// currentInputModule and selectedObject through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static EventSystem() { Host.ResetHooks += () => systems.Clear(); }

        GameObject selected;
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            // Here a system that is not in the list is put in front, and null is ignored; Unity's
            // setter only reorders systems already in its list and logs an error for any other
            // value.
            set { if (value == null) return; systems.Remove(value); systems.Insert(0, value); }
        }
        public GameObject currentSelectedGameObject => selected;
        bool alreadySelecting;

        void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            alreadySelecting = true;
            try
            {
                if (selected == this.selected) return;
                var data = new BaseEventData(this);
                var old = this.selected;
                if (old != null) foreach (var h in Handlers<IDeselectHandler>(old)) h.OnDeselect(data);
                this.selected = selected;
                if (selected != null) foreach (var h in Handlers<ISelectHandler>(selected)) h.OnSelect(data);
            }
            finally { alreadySelecting = false; }
        }

        // Unity sends an event to the handlers on the object that are active and enabled.
        static IEnumerable<T> Handlers<T>(GameObject go) =>
            go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Results stay in the order the raycasters append them; Unity sorts them after
            // raycasting, by camera depth, sorting layer and order, distance and more.
            foreach (var r in FindObjectsOfType<BaseRaycaster>().Where(r => r.isActiveAndEnabled)) r.Raycast(eventData, raycastResults);
        }
    }
}
