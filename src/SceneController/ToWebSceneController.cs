/*
 * Relay scene back to the web. It marks the load finished, waits 0.1 s, switches to portrait and
 * then loads WebScene, and the team battle scene reaches it through LoadScene("ToWebScene").
 */
using System.Collections;

namespace SceneController
{
    public class ToWebSceneController : BaseSceneController
    {
        // Use this for initialization
        void Start()
        {
            StartCoroutine(ChangeScreenOrientation());
        }

        /// <summary>
        /// 中継シーン中に画面を縦向きに切り替えてWeb画面へ移る
        /// </summary>
        /// <returns></returns>
        private IEnumerator ChangeScreenOrientation()
        {
            GameManager.SceneLoder.IsSceneLoadFinished = true;

            // 挟んでおかないと、画面回転しないので、画面回転を確率させる為にクッションを入れておく
            yield return new UnityEngine.WaitForSeconds(0.1f);

            ChangeScreenOrientationPortlate();

            // リザルト画面でスタンした時、戻ってくると縦がジャッジメントアイの
            // 横長で表示されるので対処
            GameManager.SceneLoder.Instance.LoadScene("WebScene");
        }

        protected override void ExecDerivativePauseAction()
        {
        }

        protected override void ExecDerivativeResumeAction()
        {
        }
    }
}
