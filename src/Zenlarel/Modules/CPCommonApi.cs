using System.Runtime.InteropServices;
using LuaInterface;
using UnityEngine;

namespace Zenlarel.Modules
{
    public class CPCommonApi : Module
    {
        private const string kOnGetTextToClipboard = "kOnGetTextToClipboard";
        public const string kOnAudioSessionRouteChange = "kOnAudioSessionRouteChange";
        
        public static CPCommonApi Instance
        {
            get
            {
                CPCommonApi api = AppFacade.Instance.GetModule<CPCommonApi>();

                if (api != null) return api;

                return AppFacade.Instance.AddModule<CPCommonApi>();
            }
        }
        
        void Start()
        {
            AddAudioSessionRouteChangeListener();
        }

        public static void CopyTextToClipboard(string text)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        currentActivity.Call("clipBoard", text);
                    }
                }
            }
#if UNITY_IPHONE && !UNITY_EDITOR
            _copyTextToClipboard(text);
#endif
        }

        [DllImport("__Internal")]
        private static extern void _copyTextToClipboard(string text);

        public static void GetTextToClipboard(LuaFunction luaFunc)
        {
            Instance.AddListener(kOnGetTextToClipboard, luaFunc, null);
#if UNITY_IPHONE && !UNITY_EDITOR
            _getTextFromClipboard();
#endif
        }

        [DllImport("__Internal")]
        private static extern void _getTextFromClipboard();

        public static void AddAudioSessionRouteChangeListener()
        {
#if UNITY_IPHONE && !UNITY_EDITOR
            _addAudioSessionRouteChangeListener();
#endif
        }

        [DllImport("__Internal")]
        private static extern void _addAudioSessionRouteChangeListener();

        public static void RemoveAudioSessionRouteChangeListener()
        {
#if UNITY_IPHONE && !UNITY_EDITOR
            _removeAudioSessionRouteChangeListener();
#endif
        }

        [DllImport("__Internal")]
        private static extern void _removeAudioSessionRouteChangeListener();
        
        private void OnGetTextFromClipboard(string text)
        {
            Notify(kOnGetTextToClipboard, text);
            RemoveAllListeners(kOnGetTextToClipboard);
        }

        private void OnAudioSessionRouteChange(string reason)
        {
            Notify(kOnAudioSessionRouteChange, reason);
        }
    }
}
