// Stand-in for the Unity engine's UI InputField: its text and the end-of-edit event, raised by the
// caller (nothing is typed).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : EventSystems.UIBehaviour
    {
        public class SubmitEvent : UnityEvent<string> { }

        public string text { get; set; } = string.Empty;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
    }
}
