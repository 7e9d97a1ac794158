// Stand-in for the Unity engine (Selectable, Button, Toggle, Slider): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Unity also requires every parent CanvasGroup to allow interaction; this stub checks only
        /// its own flag and enabled state.
        /// </summary>
        public bool IsInteractable() => interactable && isActiveAndEnabled;
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// Unity's Button ignores clicks from buttons other than the left one; PointerEventData
        /// here has no button, so every click counts.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float v, min, max = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public bool wholeNumbers { get; set; }
        public float minValue { get => min; set { min = value; Set(v, true); } }
        public float maxValue { get => max; set { max = value; Set(v, true); } }
        public float value { get => v; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        // A copy keeps no listeners added at run time (the engine copies only saved ones, which the stand-in has none of).
        internal override void OnCloned() { base.OnCloned(); onValueChanged = new SliderEvent(); }
        void Set(float input, bool notify)
        {
            float c = Mathf.Clamp(input, Math.Min(min, max), Math.Max(min, max)); if (wholeNumbers) c = Mathf.Round(c);
            if (c == v) return; v = c; if (notify) onValueChanged.Invoke(c);
        }
    }
}
