/*
 * Downloads a resource over WWW as a coroutine, sending a custom User-Agent header and retrying up
 * to maxRetryCount times. The first attempt with no error passes its WWW to successAct and ends
 * the coroutine. When every attempt fails, failureAct runs once. The caller must run it with
 * StartCoroutine for the yields to work.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GameManager;
using LitJson;
using Model;
using Utils;

namespace API
{
    public class CommonAPI : BaseAPI
    {
        /// <summary>
        /// 画像をダウンロードする
        /// </summary>
        public IEnumerator DownloadTexture(string url, Action<WWW> successAct, Action failureAct, int maxRetryCount = 1)
        {
            // 相対パスの場合はドメインを付与する
            if (!url.StartsWith("http"))
            {
                url = Define.Server.Info.Domain + url;
            }

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("User-Agent", CreateUserAgent());

            // 最大リクエスト回数に達するまでリクエストを実行
            int retry = 0;
            // With maxRetryCount 0 or less, no request is made and failureAct runs at once.
            while (retry < maxRetryCount)
            {
                // クエリパラメータが存在するか確認し、追加方法を変更
                if (url.Contains("?"))
                {
                    // The url is reassigned, so each retry appends another time parameter: "a.png"
                    // becomes "a.png?time=T1", then "a.png?time=T1&time=T2".
                    url = url + "&time=" + TimeUtil.CurrentTime();
                }
                else
                {
                    url = url + "?time=" + TimeUtil.CurrentTime();
                }

                // リトライ回数をインクリメント
                retry++;

                using (WWW www = new WWW(url, null, headers))
                {
                    yield return www;
                    if (String.IsNullOrEmpty(www.error))
                    {
                        Debug.Log("Request Success: " + www.text);

                        // 通信成功時
                        successAct(www);
                        UnityEngine.Object.Destroy(www.texture);
                        yield break;
                    }
                    else
                    {
                        Debug.LogError("Request Failure: " + www.error + "Request Count:" + retry);
                    }
                }
            }

            // リトライ回数オーバー以降は失敗処理を行う
            Debug.LogError("failure image url: " + url);
            // 通信失敗時
            failureAct();
        }
    }
}
