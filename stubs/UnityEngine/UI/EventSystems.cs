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
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class AbstractEventData { }
    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; }
    }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector2 screenPosition;
        public Vector3 worldPosition, worldNormal;
    }
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    /// <summary>
    /// Unlike Unity's EventSystem, this one has no Update, so it never reads input or sends
    /// pointer, select or submit events; it only keeps the list of enabled systems.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        protected override void OnEnable() { systems.Remove(this); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
    }
}
