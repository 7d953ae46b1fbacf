/*
 * Exposes app settings read from a JSON object held by the base settings module, passing a
 * fallback value for each key. It also resolves a resource version string for Lua callers. The
 * first request starts a coroutine that loads a version file and caches the result before calling
 * back, and later requests are answered from that cache.
 */
using System;
using System.Collections;
using LuaInterface;
using Zenlarel.Modules;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Zenlarel
{
    public class SettingManager : Modules.SettingManager
    {
        /// <summary>
        /// Looked up from AppFacade by alias on every access rather than stored.
        /// </summary>
        public static SettingManager Instance => AppFacade.Instance.GetModuleByAlias<SettingManager>("SettingManager");
        public bool IsNatCamera
        {
            get
            {
                var isNatCamera = false;
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                }

                return isNatCamera;
            }
        }
        
        public string versionUrl
        {
            get
            {
                // Expects a versionUrl object keyed by the OS string from PlatformUtil.GetOS2, and
                // returns the value under that key as a string.
                var versionUrls = m_JsonObject.Value<JObject>("versionUrl");
                var osVersionUrl = versionUrls.GetValue(PlatformUtil.GetOS2());
                return osVersionUrl.Value<string>();
            }
        }

        public bool USE_BLUETOOTH
        {
            get { return GetValue<bool>("USE_BLUETOOTH", false); }
        }

        public bool USE_ASSET_BUNDLE
        {
            get { return GetValue<bool>("USE_ASSET_BUNDLE", false); }
        }
        
        public string CHANNEL_VERSION
        {
            get { return GetValue<string>("CHANNEL_VERSION", "unkonw"); }
        }

        public string umengChannel
        {
            get { return GetValue<string>("umengChannel", "App Store"); }
        }


        private string m_ResourceVersion;

        public void AsyncGetResourceVersion(LuaFunction luaFunc)
        {
            // A cached non-empty version answers at once; calls made before the first load
            // finishes each start their own load.
            if (!string.IsNullOrEmpty(m_ResourceVersion))
            {
                luaFunc.Call<string>(m_ResourceVersion);
            }
            else
            {
                StartCoroutine(DoGetResourceVersion(() =>
                {
                    luaFunc.Call<string>(m_ResourceVersion);
                }));
            }
        }


        private IEnumerator DoGetResourceVersion(Action onFinish)
        {
            var loadAppVersionOp = FileManager.Instance.LoadFile("manifest_version/main.json");
            yield return loadAppVersionOp;

            if (!string.IsNullOrEmpty(loadAppVersionOp.Error))
            {
                // A load error falls back to appVersion, so the callback still fires with a value.
                m_ResourceVersion = appVersion;
            }
            else
            {
                m_ResourceVersion = loadAppVersionOp.WWW.text;
            }

            // Runs only after m_ResourceVersion is set, which is what the Lua callback reads.
            onFinish.Invoke();
        }
    }
}
