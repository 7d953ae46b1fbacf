// Stand-in for MonoSingleton<T>, a published helper (one component of a type for the whole game),
// written here from its callers: Instance makes the component on a new object the first time.
using UnityEngine;

namespace Zenlarel.Utilities
{
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        static T s_Instance;

        public static T Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_Instance;
            }
        }
    }
}
