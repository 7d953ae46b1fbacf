/*
 * Loads config.json from streaming assets into a JSON object and exposes its keys as typed
 * settings with defaults, plus folders derived from the platform and app name. Initialize is a
 * coroutine: it fetches the file, parses it and the Android launch parameters on a worker task,
 * and yields each frame until that task sets a flag. The module is found through its alias, and
 * getters that read m_JsonObject directly fail until the config has been parsed.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using U3D.Threading.Tasks;
using Zenlarel;
using Zenlarel.Utilities;
using UnityEngine;

namespace Zenlarel.Modules
{
    public class SettingManager : Module
    {
        /// <summary>
        /// Returned to AddModule, which maps it in the facade; Instance looks the module up by the
        /// same string.
        /// </summary>
        public override string Alias
        {
            get
            {
                return "SettingManager";
            }
        }

        /// <summary>
        /// Resolves through the alias, so it returns null before AddModule has registered the
        /// module.
        /// </summary>
        public static SettingManager Instance
        {
            get
            {
                return AppFacade.Instance.GetModuleByAlias<SettingManager>("SettingManager");
            }
        }

        private JObject m_InitParamsJsonObject = null;
        protected JObject m_JsonObject;
        public JObject JsonObject
        {
            get
            {
                return m_JsonObject;
            }
            set
            {
                m_JsonObject = value;
            }
        }

        /// <summary>
        /// Parsed from the Android activity's launch text; stays null off Android, on blank text,
        /// or when that text is not valid JSON.
        /// </summary>
        private JObject m_InitParams;

        /// <summary>
        /// Returns at once when a config is already parsed, so repeated calls keep the first
        /// result; after a failed load or parse, m_JsonObject stays null and a later call tries
        /// again.
        /// </summary>
        public IEnumerator Initialize()
        {
            if (IsInitialized())
            {
                yield break;
            }
            string path = PathUtil.WrapWWWPath(Application.streamingAssetsPath + "/Configs/config.json");
            WWW www = new WWW(path);
            yield return www;
            // A load error is only logged; the coroutine ends with no config parsed.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("[SettingManager] Initialize: fail to load config file.");
            }
            else if(www.isDone)
            {
                string jsonText = www.text;

                bool isDone = false;
                // Fetched on the coroutine's thread before the task starts; only the parsing runs
                // on the worker.
                string initParamsText = GetInitParamsText();
                Task.Run(()=> {
                    try
                    {
                        m_JsonObject = JsonConvert.DeserializeObject<JObject>(jsonText);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("[SettingManager] Initialize: " + ex.ToString());
                    }
                    // Blank text, including the empty string returned off Android, skips parsing
                    // and leaves m_InitParams null.
                    if (initParamsText.Trim() != string.Empty)
                    {
                        try
                        {
                            m_InitParams = JsonConvert.DeserializeObject<JObject>(initParamsText);
                        }
                        catch(Exception ex)
                        {
                            Debug.LogError("[SettingManager] Initialize: deserialize init params failed " + ex.ToString());
                        }
                    }
                    // Set after both parse attempts, whose exceptions are caught and logged, so a
                    // bad file still ends the wait below.
                    isDone = true;
                });
                
                // Yields once per frame, leaving the main thread free while the worker parses.
                while (!isDone)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// The default is used only when the key is absent, so "appName": null in the config gives
        /// null rather than "Zenlarel"; a present value is converted by JToken.Value&lt;T&gt;.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            JToken jToken = m_JsonObject.GetValue(key);
            if (jToken != null)
            {
                return jToken.Value<T>();
            }
            return defaultValue;
        }

        /// <summary>
        /// For callers that know the type only at runtime; before loading it converts the default.
        /// Stored value and default both go through Convert.ChangeType, e.g. default 0 with t =
        /// typeof(bool) gives false.
        /// </summary>
        public object GetValue(Type t, string key, object defaultValue)
        {
            if (m_JsonObject == null)
            {
                return System.Convert.ChangeType(defaultValue, t);
            }
            JToken jToken = m_JsonObject.GetValue(key);
            // Value<object>() gives the raw JSON value, which ChangeType then converts, e.g. 1 to
            // true for typeof(bool).
            if (jToken != null)
            {
                return Convert.ChangeType(jToken.Value<object>() ,t);
            }
            return Convert.ChangeType(defaultValue ,t);
        }

        /// <summary>
        /// Only the main config counts here; launch parameters are not checked.
        /// </summary>
        private bool IsInitialized()
        {
            return m_JsonObject != null;
        }

        public string appName
        {
            get
            {
                return GetValue<string>("appName", "Zenlarel");
            }
        }

        public string appVersion
        {
            get
            {
                return GetValue<string>("appVersion", "0");
            }
        }

        public bool tv
        {
            get
            {
                return GetValue<bool>("tv", false);
            }
        }

        public string channel
        {
            get
            {
                return GetValue<string>("channel", string.Empty);
            }
        }

        public bool debugMode
        {
            get
            {
                return GetValue<bool>("debugMode", false);
            }
        }

        public bool inputSimulationMode
        {
            get
            {
                return GetValue<bool>("inputSimulationMode", false);
            }
        }

        public bool luaBundleMode //lua打包模式 默认为false
        {
            get
            {
                return GetValue<bool>("luaBundleMode", false);
            }
        }

        public bool luaDebugMode
        {
            get
            {
                return GetValue<bool>("luaDebugMode", false);
            }
        }

        public bool luaEncryptMode  //是否加密实例  默认为false
        {
            get
            {
                return GetValue<bool>("luaEncryptMode", false);
            }
        }

        public string luaSecret
        {
            get
            {
                return GetValue<string>("luaSecret", "zenlarel");
            }
        }

        public bool assetBundleEncryptMode
        {
            get
            {
                return GetValue<bool>("assetBundleEncryptMode", false);
            }
        }

        public string assetBundleEncryptSecret
        {
            get
            {
                return GetValue<string>("assetBundleEncryptSecret", string.Empty);
            }
        }

        public bool updateMode
        {
            get
            {
                return GetValue<bool>("updateMode", false);
            }
        }

        public string i_apiUrl
        {
            get
            {
                return GetValue<string>("i_apiUrl", string.Empty);
            }
        }

        /// <summary>
        /// Needs a versionUrl object keyed by GameSettings.GetOS2(); unlike the plain settings it
        /// has no default for a missing object or key.
        /// </summary>
        public string versionUrl
        {
            get
            {
                JObject jObject = m_JsonObject.Value<JObject>("versionUrl");
                JToken jToken = jObject.GetValue(GameSettings.GetOS2());
                return jToken.Value<string>();
            }
        }

        public string resourceUrl
        {
            get
            {
                // A channel entry wins over the platform entry. E.g. channel "c1", resourceUrl
                // {"c1": "base/"} and appVersion "1.2" give "base/1.2/".
                string channelValue = channel;
                JToken jToken = null;
                JObject jObject = m_JsonObject.Value<JObject>("resourceUrl");  //  取出的資源路徑
                if (!string.IsNullOrEmpty(channelValue) && jObject.TryGetValue(channelValue, out jToken))
                {
                    string result = jToken.Value<string>();
                    return string.Format("{0}{1}/", result, appVersion);          //返回 resourceUrl + 版本号 + "/" 路徑
                }
                // PlatformUtil.GetOS names the platform key compared below, e.g. "Android".
                string platform = PlatformUtil.GetOS(Application.platform);
                // Android with tv true looks up the "AndroidTV" key instead of "Android".
                if (platform == "Android" && tv)
                {
                    platform = "AndroidTV";
                }
                if (jObject.TryGetValue(platform, out jToken))
                {
                    string result = jToken.Value<string>();
                    return string.Format("{0}{1}/", result, appVersion);
                }
                // Empty when neither the channel nor the platform has an entry.
                return string.Empty;
            }
        }

        public string logUrl
        {
            get
            {
                return GetValue<string>("logUrl", string.Empty);
            }
        }

        public string apiUrl
        {
            get
            {
                return GetValue<string>("apiUrl", string.Empty);
            }
        }

        public string[] activeVariants
        {
            get
            {
                List<string> result = new List<string>();
                // Chooses the "lowMemory" or "default" array inside activeVariants; a missing
                // object or array gives an empty result.
                string lowMemoryParseKey = "default";
                if (lowMemoryDevice)
                {
                    lowMemoryParseKey = "lowMemory";
                }
                
                // activeVariants holds one array per memory class, keyed as chosen above.
                JToken jToken = m_JsonObject.GetValue("activeVariants");
                if (jToken != null)
                {
                    JArray jArray = jToken.Value<JArray>(lowMemoryParseKey);
                    if (jArray != null)
                    {
                        for (int i = 0; i < jArray.Count; i++)
                        {
                            result.Add(jArray[i].Value<string>());
                        }
                    }
                }
                return result.ToArray();
            }
        }

        public bool lowMemoryDevice
        {
            // SystemInfo静态类
            /*Unity can store and access various information about the system the game is running on.
             * From the information about the graphics card to operating system version, type of device the game is running on etc. 
             */
            get
            {
                // A config value wins; otherwise a device reporting under 900 MB of system memory
                // counts as low-memory.
                return GetValue<bool>("lowMemoryDevice", SystemInfo.systemMemorySize < 900);
            }
        }

        public string appleId
        {
            get
            {
                return GetValue<string>("appleId", string.Empty);
            }
        }

        public string appContentPath
        {
            get
            {
                // Each branch ends in a slash so file names can be appended; Android points inside
                // the package through a jar URL.
                if (Application.platform == RuntimePlatform.Android)
                {
                    return "jar:file://" + Application.dataPath + "!/assets/";
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return Application.dataPath + "/Raw/";
                }
                else
                {
                    return Application.streamingAssetsPath + "/";
                }
            }
        }

        public string osAppContentPath
        {
            get
            {
                return appContentPath + PlatformUtil.GetOS(Application.platform) + "/";
            }
        }

        /// <summary>
        /// Root of the resource, tmp, install, database and log folders below; every branch ends in
        /// a slash so they concatenate directly.
        /// </summary>
        public string dataPath
        {
            get
            {
                // 如果是移动平台（iOS/Android/WP8），返回persistentDataPath
                if (Application.isMobilePlatform)
                {
                    // Mobile keeps data under persistentDataPath in a lower-case app-name folder.
                    return Application.persistentDataPath + "/" + appName.ToLower() + "/";
                }
                //editor
                else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                {
                    // The folder above Assets, e.g. dataPath "/p/Assets" with the default app name
                    // gives "/p/zenlarel/".
                    int index = Application.dataPath.LastIndexOf('/');
                    return Application.dataPath.Substring(0, index + 1) + appName.ToLower() + "/";
                }
                else
                {
                    //写在streamingAssets路径内
                    return Application.streamingAssetsPath + "/" + PlatformUtil.GetOS() + "/";
                }
            }
        }

        /// <summary>
        /// Each folder below is a fixed subfolder of dataPath, ending in a slash.
        /// </summary>
        public string resourcePath
        {
            get
            {
                return dataPath + "resource/";
            }
        }

        public string moduleResourcePath
        {
            get
            {
                return resourcePath + "module/";
            }
        }

        public string moduleResourceRelativePath
        {
            get
            {
                // With the default appName this gives "zenlarel/resource/module/". On mobile and
                // in the editor it equals moduleResourcePath without the folder that holds the app
                // directory.
                return string.Format("{0}/{1}/{2}/", appName.ToLower(), "resource", "module");
            }
        }

        public string moduleVideoRelativePath
        {
            get
            {
                // Appends "video/", e.g. "zenlarel/resource/module/video/" with the default app
                // name.
                return string.Format("{0}{1}/", moduleResourceRelativePath, "video");
            }
        }

        public string mainResourcePath
        {
            get
            {
                return resourcePath + "main/";
            }
        }

        public string tmpPath
        {
            get
            {
                return dataPath + "tmp/";
            }
        }

        public string installPath
        {
            get
            {
                return dataPath + "install/";
            }
        }

        public string databasePath
        {
            get
            {
                return dataPath + "database/";
            }
        }

        public string logPath
        {
            get
            {
                return dataPath + "log/";
            }
        }

        /// <summary>
        /// Defaults to "SplashScene" and is set in code, not read from config.
        /// </summary>
        private string m_FirstSceneName = "SplashScene";
        public string firstSceneName
        {
            get
            {
                return m_FirstSceneName;
            }
            set
            {
                m_FirstSceneName = value;
            }
        }

        /// <summary>
        /// Same lookup as GetValue&lt;T&gt; on the launch parameters, but returns the default while
        /// m_InitParams is null.
        /// </summary>
        public T GetInitParam<T>(string key, T defaultValue)
        {
            if (m_InitParams == null)
            {
                return defaultValue;
            }
            JToken jToken = m_InitParams.GetValue(key);
            if (jToken != null)
            {
                return jToken.Value<T>();
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts like GetValue(Type, ...), falling back to the converted default when there are
        /// no launch parameters or no such key.
        /// </summary>
        public object GetInitParam(Type t, string key, object defaultValue)
        {
            if (m_InitParams == null)
            {
                return Convert.ChangeType(defaultValue, t);
            }
            JToken jToken = m_InitParams.GetValue(key);
            if (jToken != null)
            {
                return Convert.ChangeType(jToken.Value<object>(), t);
            }
            return Convert.ChangeType(defaultValue, t);
        }

        /// <summary>
        /// Asks the current Unity activity on Android for GetStartSceneName and returns its text as
        /// launch parameters; every other platform gets an empty string.
        /// </summary>
        public static string GetInitParamsText()
        {
            string initParamsText = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                // The using blocks release the Java class and activity references right after the
                // call.
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        initParamsText = jo.Call<string>("GetStartSceneName");
                    }
                }
            }
            return initParamsText;
        }
    }
}
