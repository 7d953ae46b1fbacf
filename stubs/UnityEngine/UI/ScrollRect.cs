// Stand-in for the Unity engine's UI ScrollRect: the normalized scroll position; a change raises
// onValueChanged (nothing is scrolled).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : EventSystems.UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_Position;

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            set
            {
                if (value == m_Position) return;
                m_Position = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
