using UnityEngine;

namespace GameManager
{
    /// <summary>
    /// Webページを表示するWebViewを管理するシングルトン
    /// </summary>
    public class WebviewManager : MonoBehaviour
    {
        #region SINGLETON

        private static GameObject SingletonInstanceOwner;
        private static WebviewManager SingletonInstance;

        public static WebviewManager Instance
        {
            get
            {
                if (SingletonInstance == null)
                {
                    if (SingletonInstanceOwner == null)
                    {
                        SingletonInstanceOwner = new GameObject("WebviewManagerOwner");
                        SingletonInstanceOwner.AddComponent<WebviewManager>();
                    }
                    SingletonInstance = SingletonInstanceOwner.GetComponent<WebviewManager>();
                }
                return SingletonInstance;
            }
        }

        #endregion

        /// <summary>
        /// 次に表示するページのURL
        /// </summary>
        public string NextPageURL { get; set; }

        private UniWebView WebView;

        /// <summary>
        /// 画面端からの余白 (上, 左, 下, 右)
        /// </summary>
        private UniWebViewEdgeInsets Insets = new UniWebViewEdgeInsets(0, 0, 0, 0);

        private void Awake()
        {
            // 重複していたら自分を消去
            if (this != Instance)
            {
                Destroy(this);
                return;
            }

            // シーン切り替えでも残す
            DontDestroyOnLoad(this.gameObject);
            CreateWebView();
        }

        private void CreateWebView()
        {
            WebView = gameObject.AddComponent<UniWebView>();
            WebView.insets = Insets;
            WebView.OnLoadComplete += OnLoadComplete;
        }

        /// <summary>
        /// WebViewを表示する
        /// </summary>
        /// <param name="isLoadNextPage">trueならNextPageURLを読み込んでから表示する</param>
        public void ShowWebview(bool isLoadNextPage)
        {
            if (isLoadNextPage)
            {
                LoadURL(NextPageURL);
            }
            WebView.Show();
        }

        public void HideWebview()
        {
            WebView.Hide();
        }

        public void LoadURL(string url)
        {
            WebView.url = url;
            WebView.Load();
        }

        /// <summary>
        /// ページを読み込み直す
        /// </summary>
        /// <param name="isLoadNextPage">trueなら表示中のページではなくNextPageURLを読み込む</param>
        public void ReloadURL(bool isLoadNextPage)
        {
            if (isLoadNextPage)
            {
                LoadURL(NextPageURL);
                return;
            }
            WebView.Reload();
        }

        /// <summary>
        /// 履歴を消す。WebViewを作り直して、戻る先を無くす
        /// </summary>
        public void ClearHistory()
        {
            WebView.OnLoadComplete -= OnLoadComplete;
            Destroy(WebView);
            CreateWebView();
        }

        /// <summary>
        /// ページ上でJavaScriptを実行する
        /// </summary>
        public void AddJavaScript(string javaScript)
        {
            WebView.EvaluatingJavaScript(javaScript);
        }

        /// <summary>
        /// 画面端からの余白を設定する
        /// </summary>
        public void SetMargins(int left, int top, int right, int bottom)
        {
            Insets = new UniWebViewEdgeInsets(top, left, bottom, right);
            WebView.insets = Insets;
        }

        private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
            if (!success)
            {
                Debug.LogError("Webview load failure: " + errorMessage + " URL:" + webView.url);
            }
        }
    }
}
