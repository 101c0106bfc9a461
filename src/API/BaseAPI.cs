/*
 * Supplies the shared plumbing for server calls: GET and POST coroutines with retries,
 * status-based error classification, and dialogs for connecting, network loss and maintenance. It
 * also holds helpers that sign, hash, encrypt and encode request data. Subclasses build a path and
 * body and pass callbacks, and the coroutines decide whether successAct, failureAct or a retry
 * dialog runs. _apiErrorStatus is instance state written by IsServerMaintenance and
 * JudgeErrorStatus and never cleared on success, so it holds the last error classified on this
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;
using LitJson;

namespace API
{
    public abstract class BaseAPI : MonoBehaviour
    {
        protected APIErrorStatus _apiErrorStatus;
        public APIErrorStatus APIErrorStatus{
            get { return _apiErrorStatus; }
        }

        //認証ハッシュ作成用のマジックキー
        public static readonly string MCRYPT_KEY = "WWWWWWWW"; //8文字


        //通信中
        private static readonly string ConnectingMsg = "通信中";

        /// <summary>
        /// Sends a GET to the API path. When offline, it shows a dialog whose button restarts the
        /// whole coroutine whatever the answer, and this run ends without calling either callback.
        /// Otherwise each attempt stops the loop on maintenance, on success or on the last failure,
        /// while earlier failures only log and loop. With maxRetryCount 3 and three failures, only
        /// the third is classified. A count of zero or less sends nothing and calls neither
        /// callback.
        /// </summary>
        protected IEnumerator GetMessage(string path, Action<WWW> successAct, Action<WWW> failureAct, int maxRetryCount = 1, bool showDialog = true)
        {
            if(!Utils.DeviceInfoUtil.Instance.IsConnectNetwork())
            {
                ShowRetryConnectionDialog(Define.Dialog.Message.NetworkError,
                    (b) => {
                        StartCoroutine(GetMessage(path, successAct, failureAct, maxRetryCount, showDialog));
                    });
                yield break;
            }

            // Shown once for all attempts and dismissed before any callback or follow-up dialog
            // runs.
            ShowConnectingDialg(showDialog);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("User-Agent", CreateUserAgent());

            int retry = 0;
            while (retry < maxRetryCount)
            {
                retry++;
                using (WWW www = new WWW(APIFullPathURL(path), null, headers))
                {
                    // Yielding the WWW suspends the coroutine until the download finishes, so
                    // headers and error are filled in when read below.
                    yield return www;
                    // メンテナンスかどうか
                    if (IsServerMaintenance(www.responseHeaders))
                    {
                        DismissConnectingDialg(showDialog);
                        // failureAct runs only after the user presses the maintenance dialog
                        // button, not right away.
                        ShowMaintenanceDialog(www, failureAct);
                        Debug.LogError("server maintenance");
                        break;
                    }

                    // An empty error means the transport succeeded; responses classed as
                    // maintenance or 500 were already diverted above.
                    if (string.IsNullOrEmpty(www.error))
                    {
                        DismissConnectingDialg(showDialog);
                        successAct(www);
                        break;
                    }
                    else
                    {
                        // Only the part of the URL before '?' is logged, which leaves query values
                        // such as hash_code out of the log.
                        Debug.LogError("Request Failure: " + www.error + "Retry:" + retry + "URL:" + www.url.Split('?')[0]);
                        // リトライ回数の最大かどうか
                        if (retry >= maxRetryCount)
                        {
                            DismissConnectingDialg(showDialog);
                            APIErrorStatus status = JudgeErrorStatus(www.responseHeaders);
                            // NetworcError means no status line came back. In that case the user
                            // is asked to retry, which starts a fresh coroutine with a full retry
                            // count, while real HTTP errors go to failureAct.
                            if (status == APIErrorStatus.NetworcError)
                            {
                                ShowRetryConnectionDialog(Define.Dialog.Message.NetworkError,
                                    (b) => {
                                        StartCoroutine(GetMessage(path, successAct, failureAct, maxRetryCount, showDialog));
                                    });
                            }
                            else
                            {
                                failureAct(www);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors GetMessage but posts the JSON body with content-type and user-agent headers. The
        /// body bytes are encoded once and reused for every attempt within this run.
        /// </summary>
        protected IEnumerator PostMessage(string path, string json, Action<WWW> successAct, Action<WWW> failureAct, int maxRetryCount = 1, bool showDialog = true)
        {
            if(!Utils.DeviceInfoUtil.Instance.IsConnectNetwork())
            {
                ShowRetryConnectionDialog(Define.Dialog.Message.NetworkError, (bool b)=>
                    {
                        StartCoroutine(PostMessage(path, json, successAct, failureAct, maxRetryCount, showDialog));
                    }
                );
                yield break;
            }

            ShowConnectingDialg(showDialog);

            byte[] postData = System.Text.Encoding.Default.GetBytes(json);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json;charaset=UTF-8");
            headers.Add("User-Agent", CreateUserAgent());

            int retry = 0;
            while (retry < maxRetryCount)
            {
                retry++;
                using (WWW www = new WWW(APIFullPathURL(path), postData, headers))
                {
                    yield return www;
                    // メンテナンスかどうか
                    if (IsServerMaintenance(www.responseHeaders))
                    {
                        DismissConnectingDialg(showDialog);
                        ShowMaintenanceDialog(www, failureAct);
                        Debug.LogError("server maintenance");
                        break;
                    }

                    if (string.IsNullOrEmpty(www.error))
                    {
                        DismissConnectingDialg(showDialog);
                        successAct(www);
                        break;
                    }
                    else
                    {
                        Debug.LogError("Request Failure: " + www.error + "Retry:" + retry + "URL:" + www.url.Split('?')[0]);
                        // リトライ回数の最大かどうか
                        if (retry >= maxRetryCount)
                        {
                            DismissConnectingDialg(showDialog);

                            APIErrorStatus status = JudgeErrorStatus(www.responseHeaders);
                            // This uses the same split as GetMessage: a missing status line
                            // prompts a full restart, and any other error ends in failureAct.
                            if (status == APIErrorStatus.NetworcError)
                            {
                                ShowRetryConnectionDialog(Define.Dialog.Message.NetworkError,
                                    (b) => {
                                        StartCoroutine(PostMessage(path, json, successAct, failureAct, maxRetryCount, showDialog));
                                    });
                            }
                            else
                            {
                                failureAct(www);
                            }
                        }
                    }
                }
            }
        }

        //ステータス、コンテントタイプをチェック。メンテナンスではない場合はfalseを返す
        bool IsServerMaintenance(Dictionary<string, string> responseHeaders)
        {
            // The status line is read from the STATUS header key; if it is absent, the response is
            // treated as not under maintenance.
            string status;
            try
            {
                status = responseHeaders["STATUS"];
            }
            catch(Exception e)
            {
                Debug.LogError("Status is not found: " + e.Message);
                return false;
            }

            // Codes are found by substring search; for example, a status line containing 503
            // matches below. A 200 whose content type mentions html is taken as a maintenance page
            // rather than API JSON.
            if (status.IndexOf("200") > -1)
            {
                try
                {
                    string contentType;
                    contentType = responseHeaders["CONTENT-TYPE"].ToLower();

                    if (contentType.IndexOf ("html") < 0)
                    {
                        return false;
                    }

                    _apiErrorStatus = APIErrorStatus.ServerMaintenance;
                    return true;
                }
                catch(Exception e)
                {
                    Debug.LogError("ContentType is not found: " + e.Message);
                    return false;
                }
            }
            else if (status.IndexOf("500") > -1)
            {
                // A 500 also returns true, so it takes the maintenance dialog path, but with
                // InternalServerError recorded.
                _apiErrorStatus = APIErrorStatus.InternalServerError;
                return true;
            }
            else if (status.IndexOf("503") > -1)
            {
                _apiErrorStatus = APIErrorStatus.ServerMaintenance;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs only after the last failed attempt. 403, 404 and 423 map to their own states, and
        /// any other status maps to Other. A missing status line maps to NetworcError, which the
        /// callers turn into a retry dialog.
        /// </summary>
        APIErrorStatus JudgeErrorStatus(Dictionary<string, string> responseHeaders)
        {
            try
            {
                Debug.Log("error: " + responseHeaders["STATUS"]);
                var errorStatus = responseHeaders["STATUS"];
                // 不正利用
                if (errorStatus.IndexOf("403") > -1)
                {
                    _apiErrorStatus = APIErrorStatus.Forbidden;
                }
                else if (errorStatus.IndexOf("404") > -1)
                {
                    _apiErrorStatus = APIErrorStatus.NotFound;
                }
                else if (errorStatus.IndexOf("423") > -1)
                {
                    _apiErrorStatus = APIErrorStatus.DeviceLock;
                }
                else
                {
                    _apiErrorStatus = APIErrorStatus.Other;
                }
            }
            catch(Exception e)
            {
                Debug.LogError("Status is not found: " + e.Message);
                _apiErrorStatus = APIErrorStatus.NetworcError;
            }

            return _apiErrorStatus;
        }

        /// <summary>
        /// Both spinner helpers do nothing when show is false, so a request with showDialog off
        /// neither shows nor dismisses the spinner.
        /// </summary>
        private static void ShowConnectingDialg(bool show)
        {
            if(!show)
            {
                return;
            }

            DialogManager.Instance.ShowSpinnerDialog(ConnectingMsg, false);
        }

        private static void DismissConnectingDialg(bool show)
        {
            if (!show)
            {
                return;
            }

            DialogManager.Instance.DissmissSpinnerDialog ();
        }

        /// <summary>
        /// The dialog's bool is passed to connect; the callers' lambdas ignore it and retry either
        /// way.
        /// </summary>
        private static void ShowRetryConnectionDialog(string msg, Action<bool> connect)
        {
            DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
            DialogManager.Instance.ShowSubmitDialog (msg, connect);
        }

        /// <summary>
        /// Captures the finished WWW so the failure callback receives it when the user closes the
        /// dialog.
        /// </summary>
        private static void ShowMaintenanceDialog(WWW www, Action<WWW> action)
        {
            DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
            DialogManager.Instance.ShowSubmitDialog (Define.Dialog.Message.ServerMaintenance,
                (b) => {
                    action(www);
                });
        }

        /// <summary>
        /// Prefixes /api/ under the server domain, so app_menus.json becomes
        /// Domain/api/app_menus.json.
        /// </summary>
        protected static string APIFullPathURL(string path)
        {
			return Define.Server.Info.Domain + "/api/" + path;
        }

        /// <summary>
        /// Builds the hash_code value by joining user code, password and current Unix time with the
        /// separator, then encrypting the result with a key made of three concatenated key strings.
        /// Because the time is included, each call yields a different result.
        /// </summary>
        public static string EncryptUserHash()
        {
            string sep = Define.String.UserHashCode.Separator;

            Model.UserDataModel userData = GameManager.DataModelManager.Instance.UserDataModel;
            string userCode = userData.UserCode;
            string passWd = userData.PassWd;
            long unixTime = Utils.TimeUtil.CurrentTime();

            string text = userCode + sep + passWd + sep + unixTime;
            return Utils.StringUtil.Base64EncryptString(text, Define.String.UserHashCode.MCRYPT_KEY + Utils.StringUtil.MCRYPT_KEY + MCRYPT_KEY);
        }

        /// <summary>
        /// Keys and values pass through Uri.EscapeUriString, which turns a space into %20 but
        /// leaves characters such as &amp; and / as they are. A null value makes it throw.
        /// </summary>
        public static string CreateJsonString(Dictionary<string, string> dict)
        {
            JsonData jsonObj = new JsonData();
            foreach(KeyValuePair<string, string> entry in dict) {
                jsonObj[Uri.EscapeUriString(entry.Key)] = Uri.EscapeUriString(entry.Value);
            }
            return jsonObj.ToJson();
        }

        /// <summary>
        /// Same as CreateJsonString but writes keys and values unescaped.
        /// </summary>
        public static string CreateNoEncodingJsonString(Dictionary<string, string> dict)
        {
            JsonData jsonObj = new JsonData();
            foreach(KeyValuePair<string, string> entry in dict) {
                jsonObj[entry.Key] = entry.Value;
            }
            return jsonObj.ToJson();
        }

        /// <summary>
        /// Keys use EscapeUriString and values the stricter EscapeDataString, so the value x+y=
        /// becomes x%2By%3D. The leading ? is always added, so an empty dictionary gives just ?,
        /// and pair order follows dictionary enumeration.
        /// </summary>
        protected static string ToQueryString(Dictionary<string, string> dict)
        {
            var list = new List<string>();
            foreach (var key in dict.Keys)
            {
                var v = dict[key];
                list.Add(string.Format("{0}={1}", Uri.EscapeUriString (key), Uri.EscapeDataString(v)));
            }
            return "?" + string.Join("&", list.ToArray());
        }

        /// <summary>
        /// Extracts one named field by parsing the whole text, reserializing that field and mapping
        /// it to Type. Callers wrap it in try/catch so any exception counts as a parse failure.
        /// </summary>
        protected static Type ParseJSON<Type>(string json, string paramName)
        {
            JsonData data = JsonMapper.ToObject(json);
            var obj = data[paramName].ToJson();
            return JsonMapper.ToObject<Type>(obj);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-1 and writes each of the 20 bytes as two lowercase hex
        /// digits, giving 40 characters; for example, byte 10 becomes 0a.
        /// </summary>
        public static string ConvSHA1(string str)
        {
            byte[] src = Encoding.UTF8.GetBytes(str);

            SHA1 sha1 = new SHA1CryptoServiceProvider();
            byte[] bytes = sha1.ComputeHash(src);

            StringBuilder builder = new StringBuilder();

            for(int i = 0; i < bytes.Length; ++i)
            {
                builder.AppendFormat("{0:x2}", bytes[i]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// The parameters are joined before hashing, so a, b, c become a_|_b_|_c. Order matters
        /// because the server must rebuild the same string.
        /// </summary>
        protected static string MakePostAuthParam(params string[] parameters)
        {
            string sep = "_|_";// 記号

            string resStr = string.Join(sep, parameters);// 文字列を記号でつなげる

            return ConvSHA1(resStr); // SHA1作ってかえす。
        }

        /// <summary>
        /// Each page URL builder has the form Domain/page?hash_code=value, with a newly encrypted
        /// hash_code on every call.
        /// </summary>
        public static string CreateMyPageUrl()
        {
            string url = Define.Server.Info.Domain +
                "/" + Define.Server.Info.MyPageFileName +
                "?hash_code=" + EncryptUserHash();

            return url;
        }

        public static string CreateSearchEnemyPageUrl()
        {
            string url = Define.Server.Info.Domain +
                "/" + Define.Server.Info.SearchEnemyPageFileName +
                "?hash_code=" + EncryptUserHash();

            return url;
        }

        public static string CreateStatusUpPageUrl(){
            string url = Define.Server.Info.Domain +
                "/" + Define.Server.Info.StatusUpPageFileName +
                "?hash_code=" + EncryptUserHash();

            return url;
        }

        public static string CreateTeamPageUrl(){
            string url = Define.Server.Info.Domain +
                "/" + Define.Server.Info.TeamPageFileName +
                "?hash_code=" + EncryptUserHash();

            return url;
        }

        public static string CreateRaidResultPageUrl(string id)
        {
            // The id goes in as a path segment between the page name and the query.
            string url = Define.Server.Info.Domain +
                "/" + Define.Server.Info.RaidResultPageFileName + "/" + id +
                "?hash_code=" + EncryptUserHash();

            return url;
        }

        /// <summary>
        /// For example, version 1.2.0 on platform iOS with OS 11.2 gives BktApp/1.2.0/iOS/11.2.
        /// Both coroutines send this header on every attempt.
        /// </summary>
        public static string CreateUserAgent()
        {
            var version = Utils.VersionCheck.ObtainAppVersion();
            var os = Utils.DeviceInfoUtil.Instance.Platform;
            var os_version = Utils.DeviceInfoUtil.Instance.OSVersion;
            string userAgent = string.Format(
                "BktApp/{0}/{1}/{2}",
                version, 
                os,
                os_version
            );

            return userAgent;
        }
    }
}
