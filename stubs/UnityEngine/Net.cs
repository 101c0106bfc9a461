// Stand-in for the Unity engine: WWW, real HTTP through one shared HttpClient (HTTP_PROXY is
// honoured), file:// reads, and asset bundles kept in the Caching folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        // Reads HTTP_PROXY (HTTPS_PROXY for https) at each request, so a proxy set after start-up counts.
        private sealed class EnvironmentProxy : IWebProxy
        {
            public ICredentials Credentials { get; set; }

            private static string For(Uri uri)
            {
                string name = uri.Scheme == "https" ? "HTTPS_PROXY" : "HTTP_PROXY";
                return Environment.GetEnvironmentVariable(name) ?? Environment.GetEnvironmentVariable(name.ToLowerInvariant());
            }

            public Uri GetProxy(Uri destination)
            {
                return new Uri(For(destination));
            }

            public bool IsBypassed(Uri host)
            {
                return string.IsNullOrEmpty(For(host)) || host.IsLoopback;
            }
        }

        private static readonly HttpClient client = new HttpClient(new HttpClientHandler
        {
            Proxy = new EnvironmentProxy(),
            UseProxy = true,
            UseCookies = false
        });

        private volatile bool done;
        private string failure;
        private byte[] body;
        private AssetBundle bundle;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null)
        {
        }

        // A GET when postData is null, else a POST of postData.
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                ReadFile(url.Substring("file://".Length));
                return;
            }
            Task.Run(() => Request(postData, headers, null));
        }

        private WWW(string url, string cachePath)
        {
            this.url = url;
            if (File.Exists(cachePath))
            {
                ReadFile(cachePath);
                return;
            }
            Task.Run(() => Request(null, null, cachePath));
        }

        // A cached bundle is read at once; otherwise it is downloaded and kept for next time.
        // The CRC is not checked.
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc = 0)
        {
            return new WWW(url, Caching.PathOf(url, version));
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return done; }
        }

        public float progress
        {
            // Is 0 until the request ends and then 1 in this stub, whereas Unity's WWW reports the
            // share downloaded so far in between.
            get { return done ? 1f : 0f; }
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        public string error
        {
            get { return done ? failure : null; }
        }

        public byte[] bytes
        {
            get { return done && body != null ? body : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return done ? headers : new Dictionary<string, string>(); }
        }

        // A new texture at each call, as in Unity; data that is no image gives an 8x8 one.
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                if (!tex.LoadImage(bytes))
                {
                    tex.width = 8;
                    tex.height = 8;
                }
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && done && failure == null)
                {
                    bundle = AssetBundle.FromBytes(bytes);
                }
                return bundle;
            }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s).Replace("%20", "+");
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private void ReadFile(string path)
        {
            try
            {
                body = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                failure = "Couldn't open file " + path;
            }
            done = true;
        }

        private async Task Request(byte[] postData, Dictionary<string, string> requestHeaders, string cachePath)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                foreach (var header in requestHeaders ?? new Dictionary<string, string>())
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
                    {
                        request.Content.Headers.Remove("Content-Type");
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", header.Value);
                    }
                    else
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    body = await response.Content.ReadAsByteArrayAsync();
                    int status = (int)response.StatusCode;
                    headers["STATUS"] = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + status + " " + response.ReasonPhrase;
                    foreach (var header in response.Headers)
                    {
                        headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                    }
                    foreach (var header in response.Content.Headers)
                    {
                        headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                    }
                    if (status >= 400)
                    {
                        failure = status + " " + response.ReasonPhrase;
                    }
                    else if (cachePath != null)
                    {
                        // Written aside first, so a second download of the same bundle cannot clash.
                        string part = cachePath + "." + Guid.NewGuid().ToString("N");
                        File.WriteAllBytes(part, body);
                        File.Move(part, cachePath, true);
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
                body = null;
                headers.Clear();
            }
            done = true;
        }

        // Nothing to release: the data stays readable, as callbacks may run after the using block.
        public void Dispose()
        {
        }
    }
}
