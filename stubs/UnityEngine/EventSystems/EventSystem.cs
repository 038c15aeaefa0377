// Stand-in for the engine's UnityEngine.EventSystems: the event system, pointer data and handler interfaces (no pointer input arrives).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current
        {
            get { return EngineHost.FindObjects(typeof(EventSystem)).Cast<EventSystem>().FirstOrDefault(e => e.enabled); }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Stores the object and nothing else; Unity's version also sends deselect and select
        /// events to the old and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }

        // nothing is drawn, so no graphic lies under a pointer
        public void RaycastAll(PointerEventData eventDataPointer, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored here, while Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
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

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public class EventTrigger : MonoBehaviour
    {
    }
}
