/*
 * Shows the server maintenance error screen and lets the player reconnect or quit. Start hides the
 * web view, flags scene loading as done, loads the dialog and retry button sprites and begins in
 * ReadyProc. Update then sets the message once and moves to ErrDispProc, whose Step advances Init,
 * Ready, End, one per frame, then stays at End. The retry button reloads and logs in before
 * preparing the next scene, and the back key opens a quit confirmation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameManager;
using API;
using Model;
using Utils;

namespace SceneController
{
    public class ErrorSceneController : BaseSceneController
    {
        //定数(定義)

        private const string ERROR_MESSAGE = "現在サーバーメンテナンスを\n実施しています。\nしばらくした後、下の再接続\nボタンをタップしてください。";
        
        /// <summary>
        /// Top-level sequence polled in Update; ChangeSequence switches it and resets Step.
        /// </summary>
        private enum Sequence
        {
            /// <summary>準備処理</summary>
            ReadyProc = 0,
            
            /// <summary>エラー表示の処理 Step有</summary>
            ErrDispProc = 1
        };
        
        /// <summary>
        /// エラー表示の内訳
		/// 現在までのステップ番号と対応させること
        /// </summary>
        private enum ErrDispStep
        {
            Init = 0,

            /// <summary>
            /// Values are 10 apart and compared against the int Step field, so Step holds these
            /// numbers directly.
            /// </summary>
            Ready = 10,

            End = 20
        };
        
        [SerializeField] private Text	MessageText			= null;
        [SerializeField] private Image	DialogImage			= null;
        [SerializeField] private Image 	RetryButtonImage 	= null;
        
        private SceneLoder SceneLoder;

        private Sequence NowSequence;

		/// <summary>
		/// Sub-step of ErrDispProc as an int; 0 matches ErrDispStep.Init, the value ChangeSequence
		/// resets to.
		/// </summary>
		private int Step;
		
        //コンストラクタ

        private ErrorSceneController() : 
            base()
        {
            Debug.Log("create ErrorSceneController");
        }

        public void OnClickRetry()
        {
            // After the reload and login succeed, the login result is handed to PrepareNextScene
            // as a coroutine.
            PreLoadAssetBundleAndLogin((userLoginModel) => 
            {
                StartCoroutine(PrepareNextScene(userLoginModel));
            });
        }

        //MonoBehaviour override T継承

        private void Awake()
        {
        }

        private void Start()
        {
            WebviewManager.Instance.HideWebview();
            Debug.Log("ErrScene: HideWebView");            
            SceneLoder.IsSceneLoadFinished = true;
            DialogImage.sprite = ResourceManager.Instance.LoadAsset<Sprite>("dialog_bg_middle");
            RetryButtonImage.sprite = ResourceManager.Instance.LoadAsset<Sprite>("btn_error_retry");
            NowSequence = Sequence.ReadyProc;
			Step = 0;
        }

        private void Update()
        {
            switch(NowSequence)
            {
                case Sequence.ReadyProc:
                {
                    GetErrorDataSeq();
                    break;
                }
                case Sequence.ErrDispProc:
                {
                    DispErrViewProc();
                    break;
                }
                default:
                {
                    //何もしない
                }
                break;
            }
            
            //Android端末のバック押下
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                // KeyCode.Escape is the Android back key; only the first dialog button quits the
                // application.
                DialogManager dialogManager = DialogManager.Instance;
                dialogManager.SetLabel("終了", "キャンセル", "閉じる");
                dialogManager.ShowSelectDialog("アプリを終了します。\nよろしいですか？", (result) => {if(result){  Application.Quit(); }});
            }
        }

        private void OnDestroy()
        {
            Debug.Log("destroy ErrorSceneController instance");
        }
        
        //プライベートメソッド定義

        private void ChangeSequence(Sequence seq)
        {
            Debug.Log("change sequence at " + seq);
            NowSequence = seq;
            Step = 0;
        }

        /// <summary>
        /// エラーデータ取得シーケンス
        /// </summary>
        private void GetErrorDataSeq()
        {
            // The sequence is switched first, so this runs once and the next frame enters
            // DispErrViewProc with Step 0.
            ChangeSequence(Sequence.ErrDispProc);
            
            MessageText.text = ERROR_MESSAGE;
        }
        /// <summary>
        /// エラー表示処理
        /// </summary>
        private void DispErrViewProc()
        {
            // ステップ処理
            switch(Step)
            {
                case (int)ErrDispStep.Init:
                {
                    Step = (int)ErrDispStep.Ready;
                    break;
                }
                case (int)ErrDispStep.Ready:
                {
                    Step = (int)ErrDispStep.End;
                    break;
                }
                case (int)ErrDispStep.End:
                {
                    break;
                }
                default:
                {
                    // 何もしない。
                    break;
                }
            }
        }

        /// <summary>
        /// Logs in. An API failure or unparseable reply runs ExecLoginFailureAction, a Forbidden or
        /// NotFound error starts RetryLogin(0), and other error statuses do nothing here. The
        /// coroutine ends after one frame without waiting for the reply.
        /// </summary>
        protected override IEnumerator StartLoginPhase()
        {
            //ユーザログイン
            ApplicationControllAPI api = APIManager.Instance.ApplicationControllAPI;
            api.APIUserLogin((userLoginModel) =>
            {
                if(!userLoginModel.IsAPISuccess() || userLoginModel.IsParseFailure)
                {
                    ExecLoginFailureAction();
                    return;
                }
                LoginSuccessCallback(userLoginModel);
            },
            () =>
            {
                if(api.APIErrorStatus == APIErrorStatus.Forbidden || api.APIErrorStatus == APIErrorStatus.NotFound)
                {
                    StartCoroutine(RetryLogin(0));
                }
            });
            yield return null;
        }

        protected override void ExecDerivativePauseAction()
        {
        }

        protected override void ExecDerivativeResumeAction()
        {
        }
    }
}
