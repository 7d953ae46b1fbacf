// Stand-in for the Unity engine's UI Button: nothing is drawn or pointed at, so a click is its
// onClick event invoked by code.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : EventSystems.UIBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}
