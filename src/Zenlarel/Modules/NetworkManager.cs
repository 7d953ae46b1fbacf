/*
 * Sends HTTP GET, POST, PUT and DELETE requests on behalf of Lua callers and reports each result
 * as a kOnRequestCompleted notification instead of a return value. Each public method starts a
 * coroutine. The coroutine resolves the address with WrapUrl, builds the UnityWebRequest, applies
 * Lua-supplied headers with FillHeaders and waits for the send. It then packs the outcome with
 * OnRequestCompleted before disposing the request. The requestId passed in is echoed back, so a
 * caller with several requests in flight can match the replies.
 */
using System.Collections;
using LuaInterface;
using Zenlarel.Utilities;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenlarel.Modules
{
    /// <summary>
    /// 网络管理
    /// </summary>
    public class NetworkManager : Module
    {
        public const string kOnRequestCompleted = "kOnRequestCompleted";

        /// <summary>
        /// Resolves to the registered NetworkManager module, falling back to the Old.NetworkManager
        /// module when the first lookup gives null.
        /// </summary>
        public static NetworkManager Instance { get { return AppFacade.Instance.GetModule<NetworkManager>() ?? AppFacade.Instance.GetModule<Old.NetworkManager>(); } }

        #region Public Methods

        public void Get(string uri, LuaTable headerData, int requestId = 0)
        {
            StartCoroutine(_Get(uri, headerData, requestId));
        }

        public void Post(string uri, LuaTable postData, LuaTable headerData, int requestId = 0)
        {
            StartCoroutine(_Post(uri, postData, headerData, requestId));
        }

        /// <summary>
        /// The body here is a plain string, not a Lua table, and is handed unchanged to
        /// UnityWebRequest.Put.
        /// </summary>
        public void Put(string uri, string putData, LuaTable headerData, int requestId = 0)
        {
            StartCoroutine(_Put(uri, putData, headerData, requestId));
        }

        public void Delete(string uri, LuaTable headerData, int requestId = 0)
        {
            StartCoroutine(_Delete(uri, headerData, requestId));
        }

        public bool IsNetworkReachable()
        {
            // Reports only the connection type: true for mobile data or LAN, false when Unity
            // reports NotReachable. It does not test whether any server answers; Ping does that.
            return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || 
                Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        public PingOperation Ping(string url = null, float timeout = 2)
        {
            return ResourceDownloader.Instance.Ping(url, timeout);
        }

        #endregion

        #region Internal Methods

        private IEnumerator _Get(string uri, LuaTable headerData, int requestId)
        {
            string url = WrapUrl(uri);
            UnityWebRequest request = UnityWebRequest.Get(url);
            FillHeaders(request, headerData);
            yield return request.SendWebRequest();
            // OnRequestCompleted has to run before Dispose, since it reads the response text from
            // the request's download handler.
            OnRequestCompleted(request, requestId);
            request.Dispose();
        }

        private IEnumerator _Post(string uri, LuaTable postData, LuaTable headerData, int requestId)
        {
            string url = WrapUrl(uri);
            WWWForm form = new WWWForm();
            LuaDictTable postDataDict = postData.ToDictTable();
            // Every key must be a string or the cast throws. Values become form fields through
            // ToString, so numbers and booleans are sent as their text.
            foreach (DictionaryEntry entry in postDataDict)
            {
                form.AddField((string)entry.Key, entry.Value.ToString());
            }
            UnityWebRequest request = UnityWebRequest.Post(url, form);
            FillHeaders(request, headerData);
            yield return request.SendWebRequest();
            OnRequestCompleted(request, requestId);
            request.Dispose();
        }

        private IEnumerator _Put(string uri, string putData, LuaTable headerData, int requestId)
        {
            string url = WrapUrl(uri);
            UnityWebRequest request = UnityWebRequest.Put(url, putData);
            FillHeaders(request, headerData);
            yield return request.SendWebRequest();
            OnRequestCompleted(request, requestId);
            request.Dispose();
        }

        private IEnumerator _Delete(string uri, LuaTable headerData, int requestId)
        {
            string url = WrapUrl(uri);
            UnityWebRequest request = UnityWebRequest.Delete(url);
            FillHeaders(request, headerData);
            yield return request.SendWebRequest();
            OnRequestCompleted(request, requestId);
            request.Dispose();
        }

        protected void FillHeaders(UnityWebRequest req, LuaTable headerData)
        {
            LuaDictTable headerDataDict = headerData.ToDictTable();
            foreach (DictionaryEntry entry in headerDataDict)
            {
                string key = (string)entry.Key;
                // useHttpContinue is applied as a request option, not a header, and its value must
                // be a Lua boolean. Every other entry becomes a header and must have a string
                // value, or the cast throws.
                if (key.Equals("useHttpContinue"))
                {
                    req.useHttpContinue = (bool)entry.Value;
                    continue;
                }
                else
                {
                    req.SetRequestHeader(key, (string)entry.Value);
                }
            }
        }

        protected void OnRequestCompleted(UnityWebRequest req, int reqId)
        {
            DynamicDictionary dict = new DynamicDictionary();
            dict.set("requestId", reqId);
            dict.set("error", req.error);
            // isError carries only isNetworkError, so a reply with an HTTP error status arrives
            // with isError false; listeners look at responseCode for that.
            dict.set("isError", req.isNetworkError);
            dict.set("responseCode", (int)req.responseCode);
            // A request without a download handler reports an empty body rather than null.
            dict.set("responseBody", req.downloadHandler != null ? req.downloadHandler.text : string.Empty);
            Notify(kOnRequestCompleted, dict);
        }

        protected string WrapUrl(string uri)
        {
            string apiUrl = SettingManager.Instance.apiUrl;
            // Absolute http and https addresses pass through untouched; anything else is appended
            // to the configured apiUrl.
            if (uri.StartsWith("https://") || uri.StartsWith("http://"))
            {

            }
            else
            {
                // Only a doubled slash is collapsed: apiUrl base/ with /users gives base/users,
                // while base with users gives baseusers, because no slash is inserted.
                if (apiUrl.EndsWith("/") && uri.StartsWith("/"))
                    uri = apiUrl + uri.Substring(1);
                else uri = apiUrl + uri;
            }

            return uri;
        }
        #endregion
    }
}
