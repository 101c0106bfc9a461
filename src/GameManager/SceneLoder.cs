/*
 * Loads a scene through SceneManager after resetting IsSceneLoadFinished, so the flag reads false
 * until the new scene sets it.
 */
using UnityEngine.SceneManagement;

namespace GameManager
{
    /// <summary>
    /// シーンの切り替えを行う
    /// </summary>
    public class SceneLoder
    {
        /// <summary>
        /// 読み込んだシーンが準備を終えたら、そのシーン自身がtrueにする
        /// </summary>
        public static bool IsSceneLoadFinished = false;

        private static SceneLoder _instance;

        public static SceneLoder Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SceneLoder();
                }
                return _instance;
            }
        }

        public void LoadScene(string sceneName)
        {
            // The flag is reset before the load so that a true value left over from the previous
            // scene is never read as this one being ready.
            IsSceneLoadFinished = false;
            SceneManager.LoadScene(sceneName);
        }
    }
}
