// Stand-in for TextMesh Pro (TMPro): texts keep their string, colour, size and font material;
// the dropdown and input field keep their value and text. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string content = "";
        public virtual string text { get => content; set => content = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public virtual Material fontMaterial { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }


    public class TMP_InputField : Selectable
    {
        bool focused;
        public string text { get; set; } = "";
        public bool isFocused => focused;
        public void DeactivateInputField() => focused = false;
        // Selecting the field starts editing it; leaving it stops.
        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData) => focused = true;
        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData) => focused = false;
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }

        int current;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value
        {
            get => current;
            set
            {
                // As in TMP: a value equal to the current one, or a dropdown without options, changes nothing.
                if (value == current || options.Count == 0) return;
                current = Mathf.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(current);
            }
        }
    }
}
