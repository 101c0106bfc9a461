/*
 * Relay scene into the team battle: it hides the web view, marks the load finished, waits 0.1 s so
 * the rotation can take effect, switches to landscape and then loads TeamBattleScene.
 */
using System.Collections;

namespace SceneController
{
    public class ToTeamBattleSceneController : BaseSceneController
    {
        // Use this for initialization
        void Start()
        {
            StartCoroutine(ChangeScreenOrientation());
        }

        /// <summary>
        /// Web画面を隠して中継シーン中は、誰にも教えないんだからね！
        /// </summary>
        /// <returns></returns>
        private IEnumerator ChangeScreenOrientation()
        {
            GameManager.WebviewManager.Instance.HideWebview();
            GameManager.SceneLoder.IsSceneLoadFinished = true;

            // 挟んでおかないと、画面回転しないので、画面回転を確率させる為にクッションを入れておく
            yield return new UnityEngine.WaitForSeconds(0.1f);

            // The landscape switch has to come before the load, so the battle scene opens in
            // landscape.
            ChangeScreenOrientationLandscape();

            // webからtop等に戻ると、0.2～0.3秒で画面が回転→シーンロードを行うと
            // ジャッジメントアイの画面回転に失敗して、ポートレートのまま読込されるので
            // 画面回転まで延期して、失敗しないように使用を変更する。
            // DontDestroyObjectは、シーンが読み込まれないはずだから何とかなるだろ。
            GameManager.SceneLoder.Instance.LoadScene("TeamBattleScene");
        }

        protected override void ExecDerivativePauseAction()
        {
        }

        protected override void ExecDerivativeResumeAction()
        {
        }
    }
}
