/*
 * Gathers Android helpers behind one lazily created shared instance: a network status code, a
 * hashed device identifier, toast and clipboard calls through the Unity player activity, and URLs
 * that open the store page, a mail draft and the browser. The toast and clipboard methods look up
 * the current activity again on each call, so they keep no state between calls. DeviceInfoUtil
 * gets its device hash from GetAndroidDdeviceID, so both classes use the same derivation.
 */
using UnityEngine;
using System;

using SystemMath = System.Math;
using LitJson;

namespace Utils
{
    public class CommonFunc
    {
        const string PRODUCT_NAME = "カバティ";     // プロダクト名を商品に合わせてください
        const string BUNDLE_VERSION = "1.0.0"; 		// バンドルバージョン  プロジェクトのバンドルバージョンと一致させてください
        const string NEW_LINE_STRING = "\n";		// 改行コード
        static CommonFunc _instance;
        #region インスタンス生成
        CommonFunc()
        {

        }
        /// <summary>
        /// Created on first read and kept for the life of the process; the private constructor
        /// makes this the only way to get an instance.
        /// </summary>
        public static CommonFunc Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CommonFunc();
                }
                return _instance;
            }
        }
        #endregion

        ////--------------------------- 基本処理 -----------------
        /// <summary>
        /// ネットワーク状況を数値で返す
        /// 0: 圏外または通信不可
        /// 1: キャリア経由で外部と通信可能
        /// 2: WIFI経由で外部と通信可能
        /// </summary>
        /// <returns>ネットワーク状況を数値</returns>
        public int GetNetworkSts()
        {
            // Starts at 0, so a reachability value that matches no case reports no connection; the
            // short widens to int on return.
            short NetSts = 0;

            switch (Application.internetReachability)
            {
                case NetworkReachability.NotReachable:
                NetSts = 0;
                Debug.Log("接続できない");
                break;

                case NetworkReachability.ReachableViaCarrierDataNetwork:
                NetSts = 1;
                Debug.Log("キャリア通信で接続中");
                break;

                case NetworkReachability.ReachableViaLocalAreaNetwork:
                NetSts = 2;
                Debug.Log("Wifi,LAN経由で接続中");
                break;
            }

            return NetSts;
        }

        /// <summary>
        /// 端末のユニークIDから、暗号化したデバイスIDを作成する。
        /// </summary>
        /// <returns>加工したデバイスID</returns>
        public string GetAndroidDdeviceID()
        {
            // Appends the graphics vendor ID number to the platform's unique identifier and passes
            // the combined string to API.BaseAPI.ConvSHA1, so the same device and GPU vendor give
            // the same input on every call.
            return API.BaseAPI.ConvSHA1(SystemInfo.deviceUniqueIdentifier + SystemInfo.graphicsDeviceVendorID);
        }

        /// <summary>
        /// デバイスにToastで文字列を表示する
        /// </summary>
        /// <param name="SetStr"></param>
        public void setToast(string SetStr)
        {
            // Fetches the running activity from the Unity player class, because the toast object's
            // constructor takes it as its argument.
            AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject toastObject = new AndroidJavaObject("com.amatz.toast.ToastPlugins", currentActivity);
            toastObject.CallStatic("showToast", SetStr);
        }

        /// <summary>
        /// デバイスにToastで文字列を表示する
        /// </summary>
        /// <param name="TitleStr">表示するタイトル</param>
        /// <param name="SetStr">表示する文章</param>
        public void setToast(string TitleStr, string SetStr)
        {
            AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject toastObject = new AndroidJavaObject("com.amatz.toast.ToastPlugins", currentActivity);
            toastObject.CallStatic("showToast", SetStr);
        }

        /// <summary>
        /// クリップボード コピーする文字列を指定する
        /// </summary>
        /// <param name="exportData">コピーする文字列</param>
        public void DroidExportString(string exportData)
        {
            AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
            // The clipboard work is posted to the Android UI thread through runOnUiThread, so the
            // copy happens later, after this method has returned.
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject clipboard = activity.Call<AndroidJavaObject>("getSystemService", "clipboard");
                AndroidJavaClass clipData = new AndroidJavaClass("android.content.ClipData");
                // newPlainText takes a label and then the text; the label "simple text" is
                // metadata and is not what gets pasted.
                AndroidJavaObject data = clipData.CallStatic<AndroidJavaObject>("newPlainText", "simple text", exportData);
                clipboard.Call("setPrimaryClip", data);
            }));
        }

        /// <summary>
        /// AndroidのPlayStoreを開く
        /// </summary>
        /// <param name="store_cd"></param>
        public void OpenStore(string store_cd)
        {
            // store_cd is appended unescaped as the id query value, so it is expected to be a bare
            // package name such as com.example.app.
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + store_cd);
        }
        /// <summary>
        /// メーラーを開く
        /// </summary>
        /// <param name="kind">お知らせの種別</param>
        public void OpenMailer(int kind)
        {
            string mail_to;
            string mail_subject;
            string mail_body;
            // モデル
            string model = SystemInfo.deviceModel;

            // 本文・件名が定義されていない場合
            mail_subject = "MailSubj";
            // The device lines below are appended straight after this text with no separator, and
            // each one ends in "\n".
            mail_body = "MailBody";

            // 機種
            mail_body += "Device : " + model + "\n";
            // OS
            mail_body += "OS : " + SystemInfo.operatingSystem + "\n";
            // アプリケーションバージョン
            mail_body += "Ver : " + BUNDLE_VERSION + "\n";
            // 言語
            mail_body += "Language : " + Application.systemLanguage.ToString() + "\n";

            mail_to = "http://mailaddress";

            // 一部文字列をメールソフトに渡せる形にエスケープ
            mail_body = Uri.EscapeDataString(mail_body);

            // Like the body above, EscapeDataString percent-encodes reserved characters, so "Ver :
            // 1.0.0\n" becomes "Ver%20%3A%201.0.0%0A", which keeps spaces, colons and line breaks
            // intact inside the mailto query.
            mail_subject = Uri.EscapeDataString(mail_subject);

            // The recipient goes before '?' without escaping, while subject and body are already
            // encoded, so an '&' or '=' inside them cannot split the query.
            Application.OpenURL("mailto:" + mail_to + "?subject=" + mail_subject + "&body=" + mail_body);
        }

        /// <summary>
        /// 指定したアドレスをブラウザ起動
        /// </summary>
        /// <param name="uri"></param>
        public void OpenBrowser(string uri)
        {
            string strConvURL = Uri.EscapeUriString(uri);
            Application.OpenURL(strConvURL);
        }
    }
}
