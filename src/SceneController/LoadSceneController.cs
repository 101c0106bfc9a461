/*
 * Drives the loading scene from startup to login. Awake sets display, frame rate and asset-cache
 * limits and initializes the resource manager. Start forces portrait orientation and checks the
 * network, showing a retry dialog until a connection exists. Once online, it starts the asset
 * bundle catalog download and shows rotating tips. The login phase then waits for sound and a
 * device token, loads stored user data if needed, and calls the login API, whose result decides
 * between preparing the next scene, retrying or going to the error scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Model;
using GameManager;
using API;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Utils;

namespace SceneController
{
    public class LoadSceneController : BaseSceneController
    {
        /// <summary>
        /// Static, so it survives this instance. Start resets it to false, and on resume a true
        /// value makes the controller call Login again.
        /// </summary>
        public static bool IsOpenStore = false;

        [SerializeField]
        private WaitIndicator WaitIndicator;
        [SerializeField]
        protected Image TipsImage;
        [SerializeField]
        protected Text DescriptionText;
        [SerializeField]
        protected Sprite[] TipsSpriteArray;

        /// <summary>
        /// Seconds the current tip has been on screen. UpdateTips resets it to zero each time it
        /// reaches 5.
        /// </summary>
        private float TipsDispTime = 0;
        /// <summary>
        /// Index shared by TipsSpriteArray and DescriptionStrArray, so both arrays must have at
        /// least as many entries as the sprite array.
        /// </summary>
        private int currentTipsNum;
        private bool IsShowTips = false;

        /// <summary>
        /// Read in parallel with TipsSpriteArray. If there are more sprites than these three
        /// strings, the text lookup throws and UpdateTips logs a failure.
        /// </summary>
        protected string[] DescriptionStrArray = new string[]
        {
            "<color=#ff0000>カチコミ</color>で相手を倒して\nレベルを上げろ！",
            "<color=#ff0000>チーム</color>に所属しろ！\n" +
            "<color=#ff0000>チームの仲間と協力</color>して\n敵のチームを倒せ！",
            "<color=#ff0000>お前だけのバイク</color>を\nカスタマイズして\n<color=#ff0000>強くなれ！</color>"
        };

        LoadSceneController()
        {
            Debug.Log("create LoadSceneController instance");
        }

        public static readonly string MCRYPT_KEY = "UUUUUUUU"; //8文字

        void Awake()
        {
            Screen.fullScreen = false;
            Application.targetFrameRate = 30;
            // 60 * 60 * 24 * 14 = 1,209,600 seconds.
            Caching.expirationDelay = 60 * 60 * 24 * 14;   // キャッシュの最低保存期間は２週間
            // Works out to 536,870,912 bytes.
            Caching.maximumAvailableDiskSpace = 1024L * 1024L * 512L; // 512MB
            ResourceManager.Instance.Init();
        }

        /// <summary>
        /// Use this for initialization
        /// </summary>
        void Start()
        {
            // 画面を縦に設定する(iPadで作ったので、余白付きで縦画面がベストだろう。)
            ChangeScreenOrientationPortlate();

            IsOpenStore = false;
            
            // Tips stay hidden until CheckReachability confirms a connection.
            HideTips();
            CheckReachability();
        }

        void Update()
        {
            UpdateTips();
        }

        /// <summary>
        /// 通信できる状態かをチェックする
        /// </summary>
        private void CheckReachability()
        {
            if (DeviceInfoUtil.Instance.IsConnectNetwork() == false)
            {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                // The callback ignores the button pressed. Any choice reruns the check, so the
                // dialog keeps reappearing while offline.
                DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.HasNotReachability, (b) =>
                {
                    CheckReachability();
                });
            }
            else
            {
                // The download coroutine and the tips start together, and the tips rotate while
                // the download runs.
                StartCoroutine(DownloadAssetBundleCatalog());
                ShowTips();
            }
        }

        /// <summary>
        /// ログインフェーズの開始
        /// </summary>
        protected override IEnumerator StartLoginPhase()
        {
            // Tips are hidden before the login phase shows its own spinner dialog.
            HideTips();
            SoundManager.Instance.PlayBGM("BGM001", 0.9f);
            // Polls once per frame until the sound manager reports that loading has finished.
            while (!SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }

            // Returns after about five seconds at most, whether or not a token arrived.
            yield return StartCoroutine(WaitForReceiveDeviceToken());

            var userDataModel = DataModelManager.Instance.UserDataModel;
            // If no user data is in memory, it tries the external directory. If that load fails,
            // the top page opens and Login is skipped.
            if (!userDataModel.HasData())
            {
                var isLoadSuccess = userDataModel.LoadInfoFromExternalDirectory();
                if (isLoadSuccess == false)
                {
                    LoadTopPage();
                    yield break;
                }
            }
            Login();
        }

        /// <summary>
        /// デバイストークンを受け取れるまでまつ。
        /// 受け取れなくても、5秒たったら、諦める。
        /// </summary>
        /// <returns>The for receive device token.</returns>
        private IEnumerator WaitForReceiveDeviceToken()
        {
            DialogManager.Instance.ShowSpinnerDialog("読み込んでます...", isDisableClick: false);

            // The deadline uses wall-clock time, five seconds after the wait begins.
            var waitEndTime = System.DateTime.Now + new System.TimeSpan(0, 0, 5);

            while (Utils.DeviceInfoUtil.Instance.HasDeviceToken() == false)
            {
                var isTimeout = System.DateTime.Now > waitEndTime;

                if (isTimeout)
                {
                    break;
                }

                yield return null;
            }

            // Runs both when a token arrives and when the wait times out.
            DialogManager.Instance.DissmissSpinnerDialog();
        }

        /// <summary>
        /// ログイン
        /// </summary>
        private void Login()
        {
            var api = APIManager.Instance.ApplicationControllAPI;
            api.APIUserLogin((loginModel) => {

                // A response can reach the success callback and still count as failed when the API
                // result or the parse is bad. Both cases offer a retry.
                if ((loginModel.IsAPISuccess() == false) || (loginModel.IsParseFailure))
                {
                    DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry, (sbumit) =>
                    {
                        Login();
                    });
                    return;
                }

                StartCoroutine(PrepareNextScene(loginModel));
            }, () =>
            {
                // The error callback branches on the status the API object recorded.
                if (api.APIErrorStatus == APIErrorStatus.Forbidden || api.APIErrorStatus == APIErrorStatus.NotFound)
                {
                    StartCoroutine(RetryLogin(0));
                }
                else if (api.APIErrorStatus == APIErrorStatus.InternalServerError
                    || api.APIErrorStatus == APIErrorStatus.ServerMaintenance)
                {
                    // Server errors and maintenance leave the loading scene instead of retrying.
                    GameManager.SceneLoder.Instance.LoadScene("ErrorScene");
                }
                else
                {
                    DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry, (sbumit) =>
                    {
                        Login();
                    });
                }
            });
        }

        /// <summary>
        /// Tips関係の画像や文字を表示する。
        /// </summary>
        private void ShowTips()
        {
            try
            {
                // Each call starts again from the first tip with a fresh timer.
                currentTipsNum = 0;
                TipsDispTime = 0.0f;
                TipsImage.enabled = true;
                // Throws if the arrays are empty or the fields are unassigned. The catch logs the
                // failure and leaves IsShowTips false.
                TipsImage.sprite = TipsSpriteArray[0];
                DescriptionText.enabled = true;
                DescriptionText.text = DescriptionStrArray[0];

                IsShowTips = true;
            }
            catch
            {
                Debug.LogError("ShowTipsFailure");
            }
        }

        /// <summary>
        /// Tips関係の画像や文字を非表示にする。
        /// </summary>
        private void HideTips()
        {
            try
            {
                TipsImage.enabled = false;
                DescriptionText.enabled = false;

                IsShowTips = false;
            }
            catch
            {
                Debug.LogError("HideTipsFailure");
            }
        }

        /// <summary>
        /// Tipsのイベント処理。
        /// </summary>
        private void UpdateTips()
        {
            if (!IsShowTips)
            {
                return;
            }

            // Frame times add up, so a new tip appears about every five seconds regardless of
            // frame rate.
            TipsDispTime += Time.deltaTime;
            if (TipsDispTime < 5.0f)
            {
                return;
            }
            TipsDispTime = 0.0f;

            // With three sprites the index runs 0, 1, 2, 0. An empty sprite array makes the modulo
            // throw outside the try block.
            currentTipsNum = (++currentTipsNum) % TipsSpriteArray.Length;

            try
            {
                TipsImage.sprite = TipsSpriteArray[currentTipsNum];
                DescriptionText.text = DescriptionStrArray[currentTipsNum];
            }
            catch
            {
                Debug.LogError("UpdateTipsFailure");
            }
        }


        protected override void ExecDerivativePauseAction()
        {
            // nothing
        }

        protected override void ExecDerivativeResumeAction()
        {
            // Only a resume while IsOpenStore is true triggers another login attempt.
            if (IsOpenStore)
            {
                Login();
            }
        }

        void OnDestroy()
        {
            Debug.Log("destroy LoadSceneController instance");
        }
    }
}
