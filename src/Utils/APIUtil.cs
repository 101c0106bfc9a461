/*
 * Lazily created singleton of web and error helpers: it cuts the API name from a request string,
 * opens external links carried in a hook string, checks network reachability and routes errors.
 * ErrorMoveNext reads the ErrCode and ErrString fields, so callers set them before calling it.
 */
using Model;
using System;
using LitJson;
using UnityEngine;
using GameManager;

namespace Utils
{
    public class APIUtil
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        private static APIUtil _instance;
        private SceneLoder SceneLoder = null;

        private enum ErrMode
        {
            NA = 0,
            DialogA = 1,
            DialogD = 2,
            ErrScene = 3,
            NextPage = 4,

        }
        private int ErrDisp;
        private int ErrCode;
        private string ErrString;
        private static readonly char[] APISeparator = { '&' };
        static Action<bool> ls;

        private APIUtil()
        {
            Debug.Log("create APIUtil instance");
            SceneLoder = SceneLoder.Instance;
        }

        // インスタンスへのアクセス方法を提供する静的プロパティ
        public static APIUtil Instance
        {
            get
            {
                // Created on first access; the constructor also caches the SceneLoder instance.
                if (_instance == null)
                {
                    _instance = new APIUtil();
                }
                return _instance;
            }
        }

        //POST API名称抽出
        public string GetAPIName(string msg)
        {
            System.Globalization.CompareInfo cmpInfo = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
            // IgnoreWidth lets a full-width question mark match too.
            int apiNameLength = cmpInfo.IndexOf(msg, "?", System.Globalization.CompareOptions.IgnoreWidth);

            Debug.Log("apiNameLength = " + apiNameLength);

            // Example: "login?id=1" gives index 5 and returns "login"; a leading '?' (index 0) or
            // no '?' (-1) returns msg unchanged.
            if (apiNameLength > 0)
            {
                return msg.Substring(0,apiNameLength);
            }
            else
            {
                return msg;
            }
        }

        //外部リンク
        public void LinkBlankProc(string hookStr)
        {
            // Drops the prefix plus one separator character, so "app_linkblank?url=x&y" becomes
            // "url=x&y" and the URL opened is "x"; input no longer than the prefix makes Substring
            // throw.
            hookStr = hookStr.Substring("app_linkblank".Length + 1);
            Debug.Log("Substring string = " + hookStr);
            //パラメータごとに配列に分割
            string[] arr = hookStr.Split(APISeparator);
            //URLを取り出し
            string url = arr[0].Replace("url=",string.Empty);
            Debug.Log("url =" + url);
            Application.OpenURL(url);
        }

        /// <summary>
        /// The ErrDisp parameter hides the field of the same name; modes other than ErrScene,
        /// NextPage and DialogA do nothing.
        /// </summary>
        private void ErrorMoveNext(string header,int ErrDisp, string UrlInfo)
        {
            if(ErrDisp == (int)ErrMode.ErrScene)
            {
                ErrorDataModel data = ErrorDataModel.Instance;
                data.SetErrCode(ErrCode);
                data.SetErrMsg(ErrString);
                SceneLoder.LoadScene("ErrorScene");

            }else if(ErrDisp == (int)ErrMode.NextPage)
            {
                WebviewManager.Instance.LoadURL(UrlInfo);
            }
            //ダイアログモード
            else if(ErrDisp == (int)ErrMode.DialogA)
            {

                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSubmitDialog(header + "\n" + ErrString, (result)=>{
                }
                );
            }
        }

        //インターネット接続チェック
        public bool IsConnectCheck()
        {
            //インターネット接続チェック
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // Set before the call so ErrorMoveNext passes it to ErrorDataModel.
                ErrCode = 99999;

                //エラー画面へ移動
                ErrorMoveNext("通信状態エラー", (int)ErrMode.ErrScene,string.Empty);
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
