// Stand-in for the Unity engine's UnityEngine.Events (UnityEvent); members join with their callers.
namespace UnityEngine.Events
{
    public class UnityEvent { }
}
