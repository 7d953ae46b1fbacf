// Stand-in for the Unity engine's SceneManager and AsyncOperation. There are no scene files: a
// load unloads every root object not kept by DontDestroyOnLoad and makes the named scene active,
// at the end of the frame as the player does; an additive load unloads nothing and keeps the
// active scene.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        public virtual float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_Active = new Scene { name = "" };

        public static Scene GetActiveScene() { return s_Active; }

        public static void LoadScene(string sceneName)
        {
            EngineLoop.s_EndOfFrame.Add(() => Activate(sceneName));
        }

        /// <summary>
        /// progress reaches 0.9 in the next frame and holds there while allowSceneActivation is
        /// false; then the scene loads at the end of a frame and the operation is done.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Action poll = null;
            poll = () =>
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation)
                {
                    EngineLoop.s_EndOfFrame.Add(poll);
                    return;
                }
                if (mode == LoadSceneMode.Additive) Debug.Log("Scene loaded: " + sceneName);
                else Activate(sceneName);
                op.progress = 1f;
                op.isDone = true;
            };
            EngineLoop.s_EndOfFrame.Add(poll);
            return op;
        }

        internal static void Activate(string sceneName)
        {
            foreach (GameObject root in EngineLoop.s_Roots.ToArray())
                if (!root.m_DontDestroyOnLoad) root.DestroyNow();
            s_Active = new Scene { name = sceneName };
            Debug.Log("Scene loaded: " + sceneName);
        }

        internal static void Reset() { s_Active = new Scene { name = "" }; }
    }
}
