// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent); members join with their callers.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction m_Calls;

        public void AddListener(UnityAction call) { m_Calls += call; }

        public void Invoke() { m_Calls?.Invoke(); }
    }
}
