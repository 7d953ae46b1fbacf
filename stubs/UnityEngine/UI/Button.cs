// Stand-in for the Unity engine's UI Button: onClick, invoked by the caller (nothing is clicked).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : EventSystems.UIBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
