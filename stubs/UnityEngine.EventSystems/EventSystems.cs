// Stand-in for UnityEngine.EventSystems (Unity cannot run here): the pointer and drag handler interfaces and event data;
// EngineHost.Click/Drag deliver the events the way the EventSystem does.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    // Positions are screen pixels (1920x1080); there is no camera (screen-space canvas).
    public class PointerEventData
    {
        internal PointerEventData()
        {
        }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Camera pressEventCamera => null;
    }
}
