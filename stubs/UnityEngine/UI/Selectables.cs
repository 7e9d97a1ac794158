// Stand-in for the Unity engine (Selectable, Button, Toggle, Slider, ScrollRect): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public bool IsInteractable() => interactable && isActiveAndEnabled;
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public Selectable FindSelectableOnUp() => navigation.selectOnUp;
        public Selectable FindSelectableOnDown() => navigation.selectOnDown;
        public Selectable FindSelectableOnLeft() => navigation.selectOnLeft;
        public Selectable FindSelectableOnRight() => navigation.selectOnRight;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => on = value;
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float v, min, max = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; }
        public bool wholeNumbers { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float minValue { get => min; set { min = value; Set(v, true); } }
        public float maxValue { get => max; set { max = value; Set(v, true); } }
        public float value { get => v; set => Set(value, true); }
        public float normalizedValue { get => Mathf.Approximately(min, max) ? 0 : Mathf.InverseLerp(min, max, v); set => this.value = Mathf.Lerp(min, max, value); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        // A copy keeps no listeners added at run time (the engine copies only saved ones, which the stand-in has none of).
        internal override void OnCloned() { base.OnCloned(); onValueChanged = new SliderEvent(); }
        void Set(float input, bool notify)
        {
            float c = Mathf.Clamp(input, Math.Min(min, max), Math.Max(min, max)); if (wholeNumbers) c = Mathf.Round(c);
            if (c == v) return; v = c; if (notify) onValueChanged.Invoke(c);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
    }
}
