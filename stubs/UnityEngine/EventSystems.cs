// Stand-in for the Unity engine's UnityEngine.EventSystems (EventSystem, BaseEventData,
// PointerEventData): the current event system and its selected object; events are made by the
// caller (nothing is raycast).
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        GameObject m_Selected;

        /// <summary>The last one enabled.</summary>
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        public void SetSelectedGameObject(GameObject selected) { m_Selected = selected; }

        void OnEnable() { current = this; }

        void OnDisable()
        {
            if (current == this) current = null;
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerPress { get; set; }
    }
}
