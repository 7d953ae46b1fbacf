/*
 * Runs the app's HTTP calls as Unity coroutines and reports each outcome to Lua listeners as a
 * DynamicDictionary through the event emitter. The typed requests (SMS, code check, user info,
 * sync, version check) first check reachability; with no network they notify
 * ERROR_NETWORK_UNREACHABLE under their event key and stop. Otherwise they post a form under
 * SettingManager's apiUrl and turn the result into a state code, error text and body. Get and Post
 * take Lua tables for fields and headers and report raw results under ON_REQUEST_COMPLETED, tagged
 * with a caller-chosen request id. TestConnection pings a configured host and updates PingState.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LuaInterface;
using Zenlarel.Modules;

namespace Zenlarel.Old {
    public class NetworkManager : Zenlarel.Modules.NetworkManager {
        /// <summary>
        /// State codes placed under "state" in notifications. ERROR_NONE means a 200 response, with
        /// its body in "data".
        /// </summary>
        public const int ERROR_NONE = 0;
        public const int ERROR_NETWORK_UNREACHABLE = 100500;
        public const int ERROR_REQUEST = 100501;
        public const int ERROR_HTTP_STATUS = 100503;

        /// <summary>
        /// Event key for Sync results; Sync_v1 uses kOnSync instead, so Lua listeners must
        /// subscribe to the matching key.
        /// </summary>
        public const string ON_SYNC = "OnSync_";
        public const string kOnSync = "OnSync";

        public const string ON_SEND_SMS = "On_Send_Sms";
        public const string ON_VALIDATE_CODE = "On_Validate_Code";
        public const string ON_SUBMIT_USER_INFO = "On_Submit_User_Info";
        public const string ON_CHECK_VERSION = "On_Check_Version";
        public const string ON_REQUEST_COMPLETED = "On_Request_Completed";

        /// <summary>
        /// Last id handed out by NewRequestId; it starts at 0.
        /// </summary>
        private int m_RequestId;
        /// <summary>
        /// Ping timeout in seconds. PingConnect polls every 0.1 s, so it allows m_Timeout * 10
        /// polls.
        /// </summary>
        private int m_Timeout = 2;
        private PingState m_PingState = PingState.PingOk;
        /// <summary>
        /// The running ping of TestConnection, which a new one stops.
        /// </summary>
        private IEnumerator m_PingConnect;

        public NetworkManager() { m_Emitter = emitter; }
        public static NetworkManager Instance {
            get {
                // Resolved from AppFacade's module registry on each access.
                return AppFacade.Instance.GetModule<NetworkManager>();
            }
        }

        public PingState PingState {
            get {
                return m_PingState;
            }
        }

        public void SendSms(string mobile) {
            if (!CheckNetwork(ON_SEND_SMS)) {
                return;
            }
            // The lambda packs the coroutine's three results into one dictionary, so Lua receives
            // state, error and data under ON_SEND_SMS.
            StartCoroutine(
                _SendSms(mobile, (state, error, data) => {
                    var result = new DynamicDictionary();
                    result.set("state", state);
                    result.set("error", error);
                    result.set("data", data);
                    Notify(ON_SEND_SMS, result);
                })
            );
        }
        private IEnumerator _SendSms(string mobile, Action<int, string, string> callback) {
            var url = string.Format("{0}/sms", SettingManager.Instance.apiUrl);
            var form = new WWWForm();
            form.AddField("mobile", mobile);
            var request = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            // Waits for the request to finish before reading the error and response code.
            yield return request.Send();
            // A network failure maps to ERROR_REQUEST and a 200 to ERROR_NONE with the body. Any
            // other status maps to ERROR_HTTP_STATUS with the code in the message. Missing fields
            // are null here, whereas _ValidateCode and _SubmitUserInfo pass string.Empty.
            if (request.isNetworkError) {
                callback(ERROR_REQUEST, request.error, null);
            }
            else if (request.responseCode == 200) {
                callback(ERROR_NONE, null, request.downloadHandler.text);
            }
            else {
                callback(ERROR_HTTP_STATUS, string.Format("invalid response code {0}", request.responseCode), null);
            }
            // Disposed only after the callback has copied the body text.
            request.Dispose();
        }

        public void ValidateCode(string mobile, string code) {
            if (!CheckNetwork(ON_VALIDATE_CODE)) {
                return;
            }
            StartCoroutine(
                _ValidateCode(mobile, code, (state, error, data) => {
                    var result = new DynamicDictionary();
                    result.set("state", state);
                    result.set("error", error);
                    result.set("data", data);
                    Notify(ON_VALIDATE_CODE, result);
                })
            );
        }
        private IEnumerator _ValidateCode(string mobile, string code, Action<int, string, string> callback) {
            var url = string.Format("{0}/sms/validateCode", SettingManager.Instance.apiUrl);
            var form = new WWWForm();
            form.AddField("mobile", mobile);
            form.AddField("code", code);
            var request = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            yield return request.Send();
            if (request.isNetworkError) {
                callback(ERROR_REQUEST, request.error, string.Empty);
            }
            else if (request.responseCode == 200) {
                callback(ERROR_NONE, string.Empty, request.downloadHandler.text);
            }
            else {
                callback(ERROR_HTTP_STATUS, string.Format("invalid response code {0}", request.responseCode), string.Empty);
            }
            request.Dispose();
        }

        public void SubmitUserInfo(DynamicDictionary args) {
            if (!CheckNetwork(ON_SUBMIT_USER_INFO)) {
                return;
            }
            StartCoroutine(
                _SubmitUserInfo(args, (state, error, data) => {
                    var result = new DynamicDictionary();
                    result.set("state", state);
                    result.set("error", error);
                    result.set("data", data);
                    Notify(ON_SUBMIT_USER_INFO, result);
                })
            );
        }
        private IEnumerator _SubmitUserInfo(DynamicDictionary args, Action<int, string, string> callback) {
            var url = string.Format("{0}/weChat", SettingManager.Instance.apiUrl);
            var param_str = string.Empty;
            var form = new WWWForm();
            // Each entry becomes a form field, and v as string gives null for a value that is not
            // a string. param_str keeps a text form for the log line, e.g. a=1 and b=2 give
            // "a=1&b=2&".
            args.ForEach((k, v) => {
                form.AddField(k, v as string);
                param_str = param_str + k + "=" + v + "&";
            });
            Debug.Log(param_str);
            var request = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            yield return request.Send();
            if (request.isNetworkError) {
                callback(ERROR_REQUEST, request.error, string.Empty);
            }
            else if (request.responseCode == 200) {
                callback(ERROR_NONE, string.Empty, request.downloadHandler.text);
            }
            else {
                callback(ERROR_HTTP_STATUS, string.Format("invalid response code {0}", request.responseCode), string.Empty);
            }
            request.Dispose();
        }

        public void Sync_v1(int accountId, string data, int requestId) {
            // Same reachability rule as CheckNetwork, written out here so the unreachable notice
            // can carry requestId for Lua to match against its call.
            if (Application.internetReachability != NetworkReachability.ReachableViaCarrierDataNetwork &&
                Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
                var result = new DynamicDictionary();
                result.set("state", ERROR_NETWORK_UNREACHABLE);
                result.set("requestId", requestId);
                Notify(kOnSync, result);
                return;
            }
            StartCoroutine(
                _Sync_v1(accountId, data, (state, error, resp) => {
                    var result = new DynamicDictionary();
                    result.set("state", state);
                    result.set("error", error);
                    result.set("data", resp);
                    // requestId is captured from the caller and echoed back, since all v1 sync
                    // results share the kOnSync key.
                    result.set("requestId", requestId);
                    Notify(kOnSync, result);
                })
            );
        }
        private IEnumerator _Sync_v1(int accountId, string data, Action<int, string, string> callback) {
            var url = string.Format("{0}/api/v1/update/{1}", SettingManager.Instance.apiUrl, accountId);
            var form = new WWWForm();
            form.AddField("data", data);
            var request = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            // Aborts the request after 5 seconds; the other calls in this class set no timeout.
            request.timeout = 5;
            yield return request.Send();
            if (request.isNetworkError) {
                callback(ERROR_REQUEST, request.error, null);
            }
            else if (request.responseCode == 200) {
                callback(ERROR_NONE, null, request.downloadHandler.text);
            }
            else {
                callback(ERROR_HTTP_STATUS, string.Format("invalid response code {0}", request.responseCode), null);
            }
            request.Dispose();
        }

        public void Sync(int account_id, string table_name, int last_updated_at, string data) {
            if (Application.internetReachability != NetworkReachability.ReachableViaCarrierDataNetwork &&
                Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
                var result = new DynamicDictionary();
                // table_name goes into every Sync notice, this one included, because all tables
                // report under the same ON_SYNC key.
                result.set("table_name", table_name);
                result.set("state", ERROR_NETWORK_UNREACHABLE);
                Notify(ON_SYNC, result);
                return;
            }
            StartCoroutine(
                _Sync(account_id, table_name, last_updated_at, data, (state, error, resp) => {
                    var result = new DynamicDictionary();
                    result.set("table_name", table_name);
                    result.set("state", state);
                    result.set("error", error);
                    result.set("data", resp);
                    Notify(ON_SYNC, result);
                })
            );
        }
        private IEnumerator _Sync(int account_id, string table_name, int last_updated_at, string data, Action<int, string, string> callback) {
            // The table name is lowercased for the path, so "Users" posts to the sync/users route
            // under apiUrl.
            var url = string.Format("{0}/sync/{1}", SettingManager.Instance.apiUrl, table_name.ToLower());
            var form = new WWWForm();
            form.AddField("account_id", account_id);
            form.AddField("last_updated_at", last_updated_at);
            form.AddField("data", data);
            var request = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            yield return request.Send();
            if (request.isNetworkError) {
                callback(ERROR_REQUEST, request.error, null);
            }
            else if (request.responseCode == 200) {
                callback(ERROR_NONE, null, request.downloadHandler.text);
            }
            else {
                callback(ERROR_HTTP_STATUS, string.Format("invalid response code {0}", request.responseCode), null);
            }
            request.Dispose();
        }

        public int NewRequestId() {
            // Increments before returning, so the first id is 1 and 0 stays distinct as the
            // default requestId of Get and Post.
            m_RequestId += 1;
            return m_RequestId;
        }
        /// <summary>
        /// Returns immediately; the result arrives later as an ON_REQUEST_COMPLETED notice carrying
        /// this requestId.
        /// </summary>
        public void Get(string uri, LuaTable headerData, int requestId = 0) {
            StartCoroutine(_Get(uri, headerData, requestId));
        }
        public void Post(string uri, LuaTable postData, LuaTable headerData, int requestId = 0) {
            StartCoroutine(_Post(uri, postData, headerData, requestId));
        }
        private IEnumerator _Get(string uri, LuaTable headerData, int requestId) {
            var url = _WrapUrl(uri);
            var request = UnityEngine.Networking.UnityWebRequest.Get(url);
            // Header entries need string keys and string values, except useHttpContinue, which is
            // a bool request option rather than a header. Any other types make the casts throw.
            foreach (DictionaryEntry entry in headerData.ToDictTable()) {
                string strKey = (string)entry.Key;
                if (strKey == "useHttpContinue") {
                    request.useHttpContinue = (bool)entry.Value;
                }
                else {
                    request.SetRequestHeader(strKey, (string)entry.Value);
                }
            }
            yield return request.Send();
            // The response is reported whatever the outcome: Lua gets error, isError and
            // responseCode and decides success itself. responseBody falls back to an empty string
            // when there is no download handler.
            var resp = new DynamicDictionary();
            resp.set("requestId", requestId);
            resp.set("error", request.error);
            resp.set("isError", request.isNetworkError);
            resp.set("responseCode", (int)request.responseCode);
            resp.set("responseBody", request.downloadHandler != null ? request.downloadHandler.text : string.Empty);
            Notify(ON_REQUEST_COMPLETED, resp);
            request.Dispose();
        }
        private IEnumerator _Post(string uri, LuaTable postData, LuaTable headerData, int requestId) {
            var url = _WrapUrl(uri);
            var form = new WWWForm();
            // Form values are cast to string, so every value in postData must be a string.
            foreach (DictionaryEntry entry in postData.ToDictTable()) {
                form.AddField((string)entry.Key, (string)entry.Value);
            }
            var request = UnityEngine.Networking.UnityWebRequest.Post(url, form);
            foreach (DictionaryEntry entry in headerData.ToDictTable()) {
                string strKey = (string)entry.Key;
                if (strKey == "useHttpContinue") {
                    request.useHttpContinue = (bool)entry.Value;
                }
                else {
                    request.SetRequestHeader(strKey, (string)entry.Value);
                }
            }
            yield return request.Send();
            var resp = new DynamicDictionary();
            resp.set("requestId", requestId);
            resp.set("error", request.error);
            resp.set("isError", request.isNetworkError);
            resp.set("responseCode", (int)request.responseCode);
            resp.set("responseBody", request.downloadHandler != null ? request.downloadHandler.text : string.Empty);
            Notify(ON_REQUEST_COMPLETED, resp);
            request.Dispose();
        }
        /// <summary>
        /// Resolves a relative uri against i_apiUrl rather than the apiUrl the typed calls use;
        /// absolute http or https uris pass through unchanged. Example: base "api/" with "/login"
        /// gives "api/login" with a single slash. No slash is inserted when neither side has one.
        /// </summary>
        private string _WrapUrl(string uri) {
            var apiUrl = SettingManager.Instance.i_apiUrl;
            if (uri.StartsWith("https://") || uri.StartsWith("http://")) {
                // 原生url
            }
            else if (apiUrl.EndsWith("/") && uri.StartsWith("/")) {
                uri = apiUrl + uri.Substring(1);
            }
            else {
                uri = apiUrl + uri;
            }
            return uri;
        }

        public void CheckVersion() {
            if (!CheckNetwork(ON_CHECK_VERSION)) {
                return;
            }
            StartCoroutine(
                _CheckVersion((state, error, data) => {
                    var result = new DynamicDictionary();
                    result.set("state", state);
                    result.set("error", error);
                    result.set("data", data);
                    Notify(ON_CHECK_VERSION, result);
                })
            );
        }
        private IEnumerator _CheckVersion(Action<int, string, string> callback) {
            var operation = FileHelper.Instance.LoadRemoteFile(SettingManager.Instance.versionUrl, -1f);
            yield return operation;
            // An error takes precedence over completion. When the operation has neither an error
            // nor completion after the yield, no notification is sent.
            if (!string.IsNullOrEmpty(operation.Error)) {
                callback(ERROR_REQUEST, operation.Error, null);
                yield break;
            }
            if (operation.IsDone()) {
                callback(ERROR_NONE, null, operation.RequestTxt);
                yield break;
            }
        }

        /// <summary>
        /// Only carrier data or local network reachability counts as online. Otherwise the caller's
        /// key receives an unreachable notice with just "state" set, and false tells the caller to
        /// skip the request.
        /// </summary>
        private bool CheckNetwork(string key) {
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork ||
               Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
                return true;
            }
            var result = new DynamicDictionary();
            result.set("state", ERROR_NETWORK_UNREACHABLE);
            Notify(key, result);
            return false;
        }

        public void TestConnection() {
            // Stopping the previous ping first keeps a single ping running, so only the latest
            // test writes PingState.
            if (m_PingConnect != null)
                StopCoroutine(m_PingConnect);
            m_PingConnect = PingConnect();
            StartCoroutine(m_PingConnect);
        }
        IEnumerator PingConnect() {
            m_PingState = PingState.PingIng;
            // The host comes from settings under pingHost, or is empty if unset.
            Ping ping = new Ping(SettingManager.Instance.GetValue<string>("pingHost", string.Empty));
            int waitCount = 0;
            int maxWaitCount = m_Timeout * 10;
            // Timing with m_Timeout 2: maxWaitCount is 20, and each check runs after a 0.1 s wait
            // with waitCount one behind. Failure is therefore declared on the 22nd wait, about 2.2
            // s in, setting CanNotConnectServer.
            while (!ping.isDone) {
                yield return new WaitForSeconds(0.1f);
                if (waitCount > maxWaitCount) {
                    waitCount = 0;
                    m_PingState = PingState.CanNotConnectServer;
                    ping.DestroyPing();
                    yield break;
                }
                waitCount++;
            }
            // The loop exits normally only when the ping is done, so reaching here always sets
            // PingOk.
            if (ping.isDone) {
                m_PingState = PingState.PingOk;
            }
            ping.DestroyPing();
        }

        #region 元事件系统

        /// <summary>
        /// Holds the Lua listeners keyed by event name; every Notify in this class goes through it.
        /// </summary>
        private LuaEventEmitter<LuaEventListener> emitter = new LuaEventEmitter<LuaEventListener>();
        /// <summary>
        /// A listener is a Lua function together with a Lua table, and RemoveListener takes the
        /// same key, function and table.
        /// </summary>
        public void AddListener(string key, LuaFunction luaFunc, LuaTable luaTable) {
            emitter.AddListener(key, luaFunc, luaTable);
        }

        public void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable) {
            emitter.RemoveListener(key, luaFunc, luaTable);
        }
        public void RemoveAllListeners(LuaTable luaTable) {
            emitter.RemoveAllListeners(luaTable);
        }
        public void Clear() {
            emitter.Clear();
        }

        public void Notify(string key, DynamicDictionary args) {
            emitter.Notify(key, args);
        }

        /// <summary>
        /// Clears the emitter's listeners when Unity destroys this component.
        /// </summary>
        void OnDestroy() {
            Clear();
        }

        #endregion
    }
}
