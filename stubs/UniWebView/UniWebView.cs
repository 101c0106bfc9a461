// Stand-in for the UniWebView plug-in: a web view that loads its page over HTTP (as WWW does),
// keeps its URL, history and insets, and reports the links of the app's scheme tapped in the page.
// Nothing is drawn; the host example prints the URL and taps the links.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);

    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;

    private static string userAgent = string.Empty;
    private readonly List<string> schemes = new List<string> { "uniwebview" };
    private readonly List<string> history = new List<string>();
    private int historyIndex = -1;
    private WWW loading;

    public string url;
    public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);

    // Stand-in only: what the page shows, for the host's screen command.
    public bool IsShown { get; private set; }
    public string PageTitle { get; private set; }
    public string PageBody { get; private set; }

    public static void SetUserAgent(string value)
    {
        userAgent = value;
    }

    public void AddUrlScheme(string scheme)
    {
        if (!schemes.Contains(scheme))
        {
            schemes.Add(scheme);
        }
    }

    public void Load()
    {
        Load(url);
    }

    public void Load(string aUrl)
    {
        history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
        history.Add(aUrl);
        historyIndex = history.Count - 1;
        Request(aUrl);
    }

    public void Reload()
    {
        Request(url);
    }

    public bool CanGoBack()
    {
        return historyIndex > 0;
    }

    public void GoBack()
    {
        if (CanGoBack())
        {
            historyIndex--;
            Request(history[historyIndex]);
        }
    }

    public void Show()
    {
        IsShown = true;
    }

    public void Hide()
    {
        IsShown = false;
    }

    // The page would run it; the stand-in only tells.
    public void EvaluatingJavaScript(string javaScript)
    {
        System.Console.WriteLine("[webview] javascript " + javaScript);
    }

    // Stand-in only: the player taps a link in the page. A link of the app's scheme becomes a message.
    public void TapLink(string link)
    {
        var message = new UniWebViewMessage(link);
        if (message.scheme != null && schemes.Contains(message.scheme))
        {
            // The message reaches the game in a script callback: an exception there is logged and the game goes on.
            try
            {
                if (OnReceivedMessage != null)
                {
                    OnReceivedMessage(this, message);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            return;
        }
        Load(link);
    }

    private void Request(string aUrl)
    {
        url = aUrl;
        if (loading != null)
        {
            loading.Dispose();
        }
        var headers = new Dictionary<string, string>();
        headers.Add("User-Agent", userAgent);
        loading = new WWW(aUrl, null, headers);
    }

    private void Update()
    {
        if (loading == null || !loading.isDone)
        {
            return;
        }
        WWW done = loading;
        loading = null;
        bool success = string.IsNullOrEmpty(done.error);
        string page = success ? done.text : string.Empty;
        Match title = Regex.Match(page, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        PageTitle = title.Success ? title.Groups[1].Value : string.Empty;
        PageBody = Regex.Replace(Regex.Replace(page, "<title>.*?</title>", string.Empty, RegexOptions.Singleline), "<[^>]+>", " ");
        PageBody = Regex.Replace(PageBody, "\\s+", " ").Trim();
        done.Dispose();
        if (OnLoadComplete != null)
        {
            OnLoadComplete(this, success, done.error);
        }
    }
}
