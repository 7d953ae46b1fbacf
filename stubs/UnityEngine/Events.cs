// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent); members join with their callers.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction m_Calls;

        public void AddListener(UnityAction call) { m_Calls += call; }

        public void Invoke() { m_Calls?.Invoke(); }
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> m_Calls;

        public void AddListener(UnityAction<T0> call) { m_Calls += call; }

        public void Invoke(T0 arg0) { m_Calls?.Invoke(arg0); }
    }
}
