// Stand-in for the Unity engine's AndroidJavaObject and AndroidJavaClass, the bridge to Java on
// Android: there is no Java here, so each call is recorded in the log with its arguments
// ("[Java] class.method(arg, ...)") and answers a default (an empty string for a String, a new
// object for an object, false or 0 otherwise).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Call<object>(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log(string.Format("[Java] {0}.{1}({2})", m_ClassName, methodName, string.Join(", ", args)));
            return Default<T>(methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            Debug.Log(string.Format("[Java] {0}.{1}", m_ClassName, fieldName));
            return Default<T>(fieldName);
        }

        static T Default<T>(string name)
        {
            if (typeof(T) == typeof(string)) return (T)(object)string.Empty;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
            return default(T);
        }

        public override string ToString() { return m_ClassName; }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
