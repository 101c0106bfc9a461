// Stand-in for the Unity engine: art assets (sprites, textures, sounds, text), asset bundles and
// the bundle cache. Nothing is decoded or drawn; an image only gives its size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        // A blank placeholder is 2x2.
        public Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
            this.format = format;
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        // Takes the size from a PNG or JPEG header; false (and nothing changed) for anything else.
        public bool LoadImage(byte[] bytes)
        {
            int w;
            int h;
            if (!ImageSize(bytes, out w, out h))
            {
                return false;
            }
            width = w;
            height = h;
            return true;
        }

        private static bool ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b == null)
            {
                return false;
            }
            // PNG: signature, then the IHDR chunk holding width and height big-endian.
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return w > 0 && h > 0;
            }
            // JPEG: walk the segments up to a start-of-frame one (C0..CF but C4, C8, CC).
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length && b[i] == 0xFF)
                {
                    int marker = b[i + 1];
                    int length = (b[i + 2] << 8) | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (b[i + 5] << 8) | b[i + 6];
                        w = (b[i + 7] << 8) | b[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect? spriteRect;

        // A blank placeholder gets a blank texture of its own.
        public Texture2D texture
        {
            get { return spriteTexture ?? (spriteTexture = new Texture2D()); }
        }

        public Rect rect
        {
            get { return spriteRect ?? new Rect(0, 0, texture.width, texture.height); }
        }

        // As in Unity, a rectangle reaching outside the texture is refused.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
            {
                throw new ArgumentException("Could not create sprite " + rect + " from a " + texture.width + "x" + texture.height + " texture.");
            }
            return new Sprite { spriteTexture = texture, spriteRect = rect };
        }
    }

    // Sounds are never heard; a clip only has a length, one second for a placeholder.
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
        }

        public Object asset
        {
            get { return allAssets.Length > 0 ? allAssets[0] : null; }
        }

        public Object[] allAssets { get; private set; }
    }

    // A bundle file is plain UTF-8 text naming the assets it holds, one a line. A listed asset
    // loads as a blank placeholder of the asked type (a prefab for a Component or GameObject).
    public class AssetBundle : Object
    {
        private string[] assetNames = new string[0];

        public static AssetBundle FromBytes(byte[] bytes)
        {
            string text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
            var names = text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0);
            return new AssetBundle { assetNames = names.ToArray() };
        }

        public bool Contains(string name)
        {
            return assetNames.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        private static T Make<T>(string name) where T : Object
        {
            Type type = typeof(T);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
            {
                return Resources.Load<T>(name);
            }
            T asset = Activator.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return Contains(name) ? Make<T>(name) : null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return assetNames.Select(Make<T>).ToArray();
        }

        // Placeholders have no sub-assets, so this is the asset alone (or nothing).
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            return Contains(name) ? new[] { Make<T>(name) } : new T[0];
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            T asset = LoadAsset<T>(name);
            return new AssetBundleRequest(asset == null ? new Object[0] : new Object[] { asset });
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            return new AssetBundleRequest(LoadAllAssets<T>());
        }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object
        {
            return new AssetBundleRequest(LoadAssetWithSubAssets<T>(name));
        }

        // Assets already loaded from the bundle stay alive either way.
        public void Unload(bool unloadAllLoadedObjects)
        {
            assetNames = new string[0];
        }
    }

    // The bundle cache: one file per URL (without its query) and version, in a folder under the
    // data folder.
    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }

        public static int expirationDelay { get; set; } = 150 * 24 * 60 * 60;

        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;

        internal static string PathOf(string url, int version)
        {
            string plain = url.Split('?')[0];
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(plain));
            string key = Convert.ToHexString(hash, 0, 6).ToLowerInvariant();
            string folder = Path.Combine(EngineLoop.DataPath, "bundle-cache");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Path.GetFileName(plain) + "." + key + ".v" + version);
        }

        public static bool IsVersionCached(string url, int version)
        {
            return File.Exists(PathOf(url, version));
        }

        public static bool MarkAsUsed(string url, int version)
        {
            string path = PathOf(url, version);
            if (!File.Exists(path))
            {
                return false;
            }
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
            return true;
        }
    }
}
