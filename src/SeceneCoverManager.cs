/*
 * Shows, hides and fades a native Android cover view through static plugin calls, creating the
 * plugin class once when Instance first resolves and releasing it when the component is destroyed.
 */
using UnityEngine;

// RaidMain 用シーンカバーマネージャー（ネイティブView）
public class SeceneCoverManager : MonoBehaviour
{
    private static AndroidJavaClass coverViewPlugin;

    public static SeceneCoverManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // A component already in the scene is reused before a new object is created, and
                // Init runs only when the instance is first resolved.
                _instance = FindObjectOfType<SeceneCoverManager>();

                // Create new instance if one doesn't already exist.
                if (_instance == null)
                {
                    _instance = new GameObject("SeceneCoverManager").AddComponent<SeceneCoverManager>();
                }

                // Make instance persistent even if we change scenes.
                DontDestroyOnLoad(_instance.gameObject);

                // 初期化
                _instance.Init();
            }

            return _instance;
        }
    }

    private static SeceneCoverManager _instance;

    private void Init()
    {
        // ネイティブViewの初期化
        if (coverViewPlugin == null)
        {
            coverViewPlugin = new AndroidJavaClass("com.calviria.plugins.AndroidPlugin");
            coverViewPlugin.CallStatic("_CoverViewInit");
        }
    }

    public void SetVisibility(bool v)
    {
        // Before Init, or after OnDestroy has released the plugin, these calls do nothing.
        if (coverViewPlugin == null)
        {
            return;
        }
        coverViewPlugin.CallStatic("_CoverViewSetVisibility", v);
    }

    public void SetAlpha(float alpha)
    {
        if (coverViewPlugin == null)
        {
            return;
        }
        coverViewPlugin.CallStatic("_CoverViewSetAlpha", alpha);
    }

    void OnDestroy()
    {
        if (coverViewPlugin == null)
        {
            return;
        }
        // 破棄時にSeceneのViewを解放
        coverViewPlugin.CallStatic("_CoverViewDestroy");
        // Nulling the plugin lets a later Instance access run Init again and create a fresh plugin
        // class.
        coverViewPlugin = null;
    }
}
