// Stand-in for the Unity engine (UnityEngine.EventSystems): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => !this;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
    }

    public enum PointerEventDataButton { Left, Right, Middle }
    public class AbstractEventData { bool usedField; public virtual bool used => usedField; public virtual void Use() => usedField = true; public virtual void Reset() => usedField = false; }
    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; }
        public GameObject selectedObject { get => eventSystem?.currentSelectedGameObject; set => eventSystem?.SetSelectedGameObject(value); }
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector2 screenPosition;
        public Vector3 worldPosition, worldNormal;
        public bool isValid => module != null && gameObject != null;
    }
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public virtual Camera eventCamera => null;
    }
    public abstract class BaseInputModule : UIBehaviour
    {
        public virtual void Process() { }
        public virtual bool IsPointerOverGameObject(int pointerId) => false;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current { get => systems.LastOrDefault(s => s && s.isActiveAndEnabled); set { if (value != null) { systems.Remove(value); systems.Add(value); } } }
        GameObject selected;
        public GameObject currentSelectedGameObject => selected;
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting { get; private set; }
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();
        protected override void OnEnable() { systems.Remove(this); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, null);
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || this.selected == selected) return;
            alreadySelecting = true;
            var data = pointer ?? new BaseEventData(this);
            if (this.selected) foreach (var h in this.selected.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            this.selected = selected;
            if (selected) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
            alreadySelecting = false;
        }
        // Raycasts every active GraphicRaycaster, highest canvas sort order first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in FindObjectsByType<BaseRaycaster>(FindObjectsSortMode.None).OrderByDescending(r => r.GetComponent<Canvas>()?.sortingOrder ?? 0))
                r.Raycast(eventData, raycastResults);
        }
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        public bool IsPointerOverGameObject(int pointerId)
        {
            var mouse = InputSystem.Mouse.current; if (mouse == null) return false;
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = mouse.position.ReadValue() }, results);
            return results.Count > 0;
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = target.GetComponents<T>(); foreach (var h in handlers) functor(h, eventData); return handlers.Length > 0;
        }
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);
    }
}
