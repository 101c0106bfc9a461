/*
 * Runs the team battle scene: Start fades in, builds the characters and UI, then replays any item
 * use or attack left pending in the model before moving to Standby. Update counts ElapsedTime up,
 * and once it passes the model's polling interval while in Standby, it waits for OnConnection to
 * clear and sends an update request. The throw, recover, hoot and update calls each set
 * OnConnection and reset ElapsedTime. A successful reply starts UpdateAllSceneObject, which waits
 * for Standby, clears OnConnection, redraws everything and goes back to Standby after the boss
 * animation time. Death leads through SendDead to the stun phase and a finished battle leads to
 * the result phase; both end by loading a web page through the ToWebScene relay scene.
 */
using System.Collections;
using UnityEngine;
using ObjectController.TeamBattle;
using LitJson;

namespace SceneController
{
    public class TeamBattleSceneController : BaseSceneController
    {
        /// <summary>
        /// Scene collaborators set in the Inspector. None of them is null-checked before use, so
        /// each must be assigned for the scene to run.
        /// </summary>
        [SerializeField] private GameController GameCtrl;
        [SerializeField] private UIController UICtrl;
        [SerializeField] private FadeController FadeCtrl;
        [SerializeField] private BackCanvasController BackCanvasCtrl;

        /// <summary>
        /// Gate for background work. Polling fires only in Standby, and UpdateAllSceneObject waits
        /// for Standby and then sets Update before its first yield, so only one redraw runs at a
        /// time.
        /// </summary>
        private enum ScenePhase : int
        {
            Initialize = 0,
            Standby = 1,
            Update = 2,
            Stun = 3,
            Result = 4
        }

        /// <summary>
        /// Cached from the model at initialization. UpdateAllSceneObject compares it with the
        /// model's current value and switches the buttons to the insider layout once, when the
        /// player stops being an outsider.
        /// </summary>
        private bool IsOutsider = false;
        /// <summary>
        /// True while a throw, recover, hoot, update or result request is in flight.
        /// RequestRecover, RequestHootingMessage and RequestUpdate wait on it each frame, so those
        /// requests go out one at a time. It is cleared by failure paths, error callbacks, dialog
        /// answers, or by UpdateAllSceneObject once it reaches Standby.
        /// </summary>
        private bool OnConnection = false;
        private float shakeTime = 0.8f; // 強攻撃時の背景シェイクの時間
        /// <summary>
        /// Set by MoveAndAttack and BoostAndAttack and sent as a string with the next SendUpdate,
        /// which sets it back to 0 after issuing the call.
        /// </summary>
        private int IsMove = 0;         // 移動状態 0：移動してない、1：移動、2：ブーストして打つ
        /// <summary>
        /// Every send resets this, so polling counts from the last request.
        /// ExecDerivativeResumeAction sets it past the interval to force a poll on the next Standby
        /// frame.
        /// </summary>
        private float ElapsedTime = 0f; // API通信時に初期化、経過秒数のカウントアップ、一定時間を超えたらサーバー通信

        private ScenePhase _scenePhase = ScenePhase.Initialize;

        private TeamBattleSceneController()
        {
            // コンストラクタ
            _scenePhase = ScenePhase.Initialize;
        }

        /// <summary>
        /// ターゲットを更新
        /// </summary>
        public void RequestUpdateTarget()
        {
            // The target is located by the model's TargetUserCode, through
            // RequestFindTargetRectTransform below.
            UICtrl.RequestUpdateTarget(RequestFindTargetRectTransform());
        }

        /// <summary>
        /// ターゲットを更新（Grid制限無し）
        /// </summary>
        public void RequestUpdateGridTargetPos()
        {
            UICtrl.RequestUpdateGridTargetPos();
        }

        /// <summary>
        /// ターゲットのRectTransformを探索する
        /// </summary>
        /// <returns>ターゲットのRectTransform</returns>
        public RectTransform RequestFindTargetRectTransform()
        {
            string targetUserCode = GameManager.DataModelManager.Instance.TeamBattlesModel.TargetUserCode;
            return GameCtrl.RequestFindRectTransform(targetUserCode);
        }

        /// <summary>
        /// キャラクターのステータスを表示
        /// </summary>
        /// <param name="isShow">true：表示、false：非表示</param>
        public void RequestShowOrHideStatus(bool isShow)
        {
            GameCtrl.RequestShowOrHideStatus(isShow);
        }

        /// <summary>
        /// ターゲット非表示
        /// </summary>
        public void RequestHideTarget()
        {
            UICtrl.RequestHideTarget();
        }

        /// <summary>
        /// 攻撃時ジャストヒットかを判定するフラッシュ演出を実行
        /// </summary>
        public void RequestPlayBattleFlashAnimation()
        {
            float recoveryTime = 0f;
            UICtrl.RequestPlayBattleFlashAnimation(recoveryTime);
        }

        /// <summary>
        /// Debug hooks that fire the same effect calls as the cases of
        /// RequestPlayBossAttackSpecialAnimation, with no server data involved.
        /// </summary>
        public void TestEffectBossDead()
        {
            GameCtrl.TestEffectBossDead();
        }

        public void TestEffectBossAttackWeak()
        {
            GameCtrl.RequestPlayBossAttackWeakAnimation(1.0f);
        }

        public void TestEffectBossAttackStrong()
        {
            GameCtrl.RequestPlayBossAttackWeakAnimation(0.5f);
            // This local hides the shakeTime field; both are 0.8, so the timing matches case 1 of
            // the special attack.
            float shakeTime = 0.8f;
            GameCtrl.RequestPlayShakeAnimation(0f, shakeTime);
            BackCanvasCtrl.RequestPlayShakeAnimation(0f, shakeTime);

        }

        public void TestEffectBossJump()
        {
            GameCtrl.RequestPlayBossJumpAnimation();
            GameCtrl.RequestPlayShakeAnimation(1f, 1f);
            BackCanvasCtrl.RequestPlayShakeAnimation(1f, 1f);
        }

        public void TestEffectItemFallAttack()
        {
            GameCtrl.RequestCreateItemFallAttackEffect(0.3f, 0.02f, 0f);
            GameCtrl.RequestPlayShakeAnimation(0.4f, 0.8f);
            BackCanvasCtrl.RequestPlayShakeAnimation(0.4f, 0.8f);
        }

        /// <summary>
        /// アクション消費で１回動き、攻撃
        /// </summary>
        public void MoveAndAttack()
        {
            // Only records the move state and starts the ready animation. The server is told on
            // the next SendUpdate, which sends "1".
            IsMove = 1;
            GameCtrl.RequestPlayReadyMoveAnimation();
        }

        /// <summary>
        /// アクションすべて消費で３回動き、攻撃
        /// </summary>
        public void BoostAndAttack()
        {
            // The value 2 goes out as "2" with the next update. IsBoost on the model makes that
            // update's redraw play the dash effect, and the update callbacks clear it again.
            IsMove = 2;                 // 特定の弾消費
            GameCtrl.RequestPlayReadyMoveAnimation();
            GameManager.DataModelManager.Instance.TeamBattlesModel.IsBoost = true;
        }

        /// <summary>
        /// 回復リクエスト
        /// </summary>
        public IEnumerator RequestRecover(int mstItemId, int useCount)
        {
            // Waits one frame at a time until no other request is in flight.
            while (OnConnection)
            {
                yield return null;
            }

            Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
            SendData.TeamBattlesRecover sendInfo = teamBattlesModel.CreateRecoveryLog(mstItemId, useCount);

            // ステータスが全快時はnullが返るので
            // 強制終了させる
            if (sendInfo == null)
            {
                // 全快時の専用メッセージを出す
                string msg = string.Empty;
                // CreateRecoveryLog can return null for two reasons, and the toast text tells the
                // player which one applied.
                if (teamBattlesModel.IsStatusFull(mstItemId))
                {
                    msg = "ステータスが全快だから回復しないぜ！";
                }
                else
                {
                    msg = "アイテム情報が見つからなかったぜ！";
                }
                Utils.CommonFunc.Instance.setToast(msg);
                yield break;
            }

            // SendRecovery sets OnConnection and ElapsedTime from here on.
            SendRecovery(sendInfo);
        }

        /// <summary>
        /// 攻撃モーションリクエスト
        /// </summary>
        public void Throw(SendData.TeamBattlesThrow teamBattlesThrow )
        {
            // The success path leaves OnConnection set until UpdateAllSceneObject clears it on
            // reaching Standby, so queued requests wait for the redraw to start.
            ElapsedTime = 0f;               // 経過時間を初期化
            OnConnection = true;            // 通信中
            API.TeamBattleAPI api = GameManager.APIManager.Instance.TeamBattleAPI;
            api.CallThrow(
                teamBattlesThrow,
                (
                    (Model.TeamBattlesModel teamBattlesModel) =>
                    {
                        // A failed API call only clears the flag; no dialog is shown and normal
                        // polling carries on.
                        if (!teamBattlesModel.IsAPISuccess())
                        {
                            Debug.Log("throw api failure");
                            OnConnection = false;
                            return;
                        }

                        if (teamBattlesModel.IsRequestSuccess())
                        {
                            // 攻撃成功
                            teamBattlesModel.ReduceAtkConsumptionPossession(
                                teamBattlesThrow.user_consumption_possession.id,
                                teamBattlesThrow.user_consumption_possession.use_item_count);
                            // The redraw waits for Standby, but the throw effect on the next line
                            // plays at once, so the effect can start before the characters are
                            // redrawn.
                            StartCoroutine(UpdateAllSceneObject(teamBattlesModel));
                            GameCtrl.RequestPlayThrowEffect();
                        }
                        else
                        {
                            // 攻撃失敗
                            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                            // A rejected throw shows a dialog. The bool answer is not read;
                            // whether the same throw is sent again depends only on
                            // IsNeedResendApi.
                            DialogManager.Instance.ShowSubmitDialog
                            (
                                teamBattlesModel.GetRecoverFailureMessage(),
                                (
                                    (bool b) =>
                                    {
                                        // The flag is cleared before the retry, which sets it
                                        // again while it is in flight.
                                        OnConnection = false;
                                        // はい
                                        if (teamBattlesModel.IsNeedResendApi())
                                        {
                                            Throw(teamBattlesThrow);
                                        }
                                    }
                                )
                            );
                        }
                    }
                ),
                (() =>
                {
                    // Error callback: it only clears the flag, with no dialog and no retry.
                    OnConnection = false;
                })
            );
        }

        /// <summary>
        /// つぶやきリクエスト
        /// </summary>
        /// <param name="message">つぶやき内容</param>
        /// <returns></returns>
        public IEnumerator RequestHootingMessage(string message)
        {
            // The hoot is held back until the current request finishes, then sent.
            while (OnConnection)
            {
                yield return null;
            }
            SendHoot(message);
        }

        /// <summary>
        /// 撤退リクエスト
        /// </summary>
        public void RequestEscape()
        {
            SendEscape();
        }

        private void Awake()
        {
            // Template method
        }

        // Use this for initialization
        private void Start()
        {
            // Template method
            GameManager.SceneLoder.IsSceneLoadFinished = true;

            // シーン初期化
            StartCoroutine(StartInitialize());
        }

        private void Update()
        {
            // The time gauge is redrawn every frame, whatever the phase.
            UICtrl.RequestUpdateTimeGauge();

            // 経過時間更新
            ElapsedTime += Time.deltaTime;

            // 一定時間を超えたらサーバー通信
            if (ElapsedTime > GameManager.DataModelManager.Instance.TeamBattlesModel.PollingIntervalSec)
            {
                // 初期化|通常以外はアップデート処理しない
                if (_scenePhase != ScenePhase.Standby)
                {
                    // ElapsedTime keeps growing outside Standby, so the first Standby frame after
                    // a long redraw polls at once. With a 5 s interval and a 7 s redraw, 7 > 5
                    // fires immediately.
                    return;
                }

                // 経過時間を初期化
                ElapsedTime = 0.0f;
                // アップデートリクエスト
                StartCoroutine(RequestUpdate());
            }
        }

        private IEnumerator RequestUpdate()
        {
            while (OnConnection)
            {
                yield return null;
            }
            // SendUpdate resets the timer and sets OnConnection itself.
            SendUpdate();
        }

        /// <summary>
        /// シーン初期化
        /// </summary>
        private IEnumerator StartInitialize()
        {
            // The phase stays Initialize until one of the branches below, so neither polling nor a
            // queued redraw runs before then.
            _scenePhase = ScenePhase.Initialize;                // シーンフェーズ「初期化」

            GameManager.SoundManager.Instance.PlayBGM("BGM004", 0.5f);

            // シーンの暗転
            float fadeTime = 0.5f;
            // The fade runs as its own coroutine; this one waits the same 0.5 s before playing the
            // start animation.
            StartCoroutine(FadeCtrl.StartFadeIn(0f, fadeTime));

            // シーン内の変更オブジェクトを初期化
            LoadBGImage();
            GameCtrl.RequestCreateCharacters();
            UICtrl.Init();

            ElapsedTime = 0.0f;     // 経過時間を初期化
            Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
            IsOutsider = teamBattlesModel.IsOutsider();

            // シーンの暗転が終わったら、バトル開始アニメーションを行う
            yield return new WaitForSeconds(fadeTime);
            UICtrl.RequestPlayBattleStartAnimation();

            // 画面を閉じた状態で回復、攻撃、死亡のどれかが行われて
            // 戻ってきた時、そのアクションの通知を行う
            // ※ 死亡していたら撃沈演出になる為、先に行わないとおかしいことになる
            SendData.TeamBattlesRecover teamBattlesRecover = teamBattlesModel.GetLastUsedConsumptionInfo();
            // Only one pending action is replayed per start. A pending recovery takes precedence
            // over a pending throw, and either one skips the death check below.
            if (teamBattlesRecover != null)
            {
                SendRecovery(teamBattlesRecover);
                // The phase moves to Standby here too, so the refresh that waits for it runs and
                // the polling starts.
                _scenePhase = ScenePhase.Standby;
                yield break;
            }

            SendData.TeamBattlesThrow teamBattlesThrow = teamBattlesModel.GetLastUsedAtkConsumptionInfo();
            if (teamBattlesThrow != null)
            {
                // Throw and SendRecovery leave OnConnection set, so Standby is set here for their
                // redraw to be able to start.
                Throw(teamBattlesThrow);
                _scenePhase = ScenePhase.Standby;
                yield break;
            }

            // 特殊処理
            if (teamBattlesModel.IsDead == 1)
            {
                // A player already dead on entry keeps the phase at Initialize, so polling does
                // not start; SendDead's success leads to the stun phase.
                SendDead();
                yield break;
            }

            // シーン初期化後は待機状態に切り替える
            _scenePhase = ScenePhase.Standby;
        }

        /// <summary>
        /// スタン演出フェーズ
        /// </summary>
        private IEnumerator StartStunPhase()
        {
            // Sequence: buttons off, a 3.5 s countdown wait, the stun animation for 1 s, then a
            // 0.5 s fade, which is about 5 s before leaving for my page.
            _scenePhase = ScenePhase.Stun;             // シーンフェーズ「スタン」
            UICtrl.RequestDisableAllButtons();

            yield return new WaitForSeconds(3.5f);          // カウントダウン演出に合わせたタイム

            UICtrl.RequestPlayBattleStunAnimation();
            float stanAnimationTime = 1f;
            yield return new WaitForSeconds(stanAnimationTime);

            // シーンの暗転
            float fadeTime = 0.5f;
            StartCoroutine(FadeCtrl.StartFadeOut(0f, fadeTime));
            yield return new WaitForSeconds(fadeTime);

            LoadMyPageViaBlankScene();
        }

        /// <summary>
        /// 結果演出フェーズ
        /// </summary>
        private IEnumerator StartResultPhase()
        {
            // Waits before the 0.5 s fade are: win 6 + 1.5 = 7.5 s, time-out 0.5 + 1 = 1.5 s, loss
            // 2.5 + 1 = 3.5 s. Win is checked before time-out.
            _scenePhase = ScenePhase.Result;            // シーンフェーズ「リザルト」
            UICtrl.RequestDisableAllButtons();

            Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;

            if (teamBattlesModel.IsWon())
            {
                yield return new WaitForSeconds(6f);
                UICtrl.RequestPlayBattleWinAnimation();
                yield return new WaitForSeconds(1.5f);
            }
            else if(teamBattlesModel.IsTimeOut())
            {
                // タイムアウト
                UICtrl.RequestSetTimeZero();
                yield return new WaitForSeconds(0.5f);
                UICtrl.RequestPlayBattleTimeOutAnimation();
                yield return new WaitForSeconds(1f);
            }
            else
            {
                yield return new WaitForSeconds(2.5f);
                UICtrl.RequestPlaryBattleLoseAnimation();
                yield return new WaitForSeconds(1f);
            }

            // シーンの暗転
            float fadeTime = 0.5f;
            StartCoroutine(FadeCtrl.StartFadeOut(0f, fadeTime));
            yield return new WaitForSeconds(fadeTime);

            LoadResultPage();
        }

        /// <summary>
        /// シーンアップデート
        /// </summary>
        private IEnumerator UpdateAllSceneObject(Model.TeamBattlesModel teamBattlesModel)
        {
            // 各種変数のローカル保持
            bool isRecovery = teamBattlesModel.IsRecovery;
            // Both flags are copied before the first yield, because SendRecovery and SendUpdate
            // clear them on the model right after StartCoroutine returns.
            bool isBoost = teamBattlesModel.IsBoost;

            // 待機状態になったら処理開始
            while (_scenePhase != ScenePhase.Standby)
            {
                yield return null;
            }

            // From here until the final wait the phase is Update, which blocks polling and other
            // queued redraws.
            _scenePhase = ScenePhase.Update;            // シーンフェーズ更新
            // The flag is cleared here, so the next request can go out while this redraw's
            // animations are still playing.
            OnConnection = false;                       // 通信中フラグをオフ

            // キャラクター生成（アトラクションから出ているメンバーが更新される可能性があるので再生成する
            GameCtrl.RequestCreateCharacters();
            GameCtrl.RequestUpdateCharacters();

            // 状態を知らせる演出
            if (isRecovery)
            {
                GameCtrl.RequestPlayRecoverEffect();    // 回復演出
            }

            // 状態を知らせる演出
            if (isBoost)
            {
                StartCoroutine(RequestCreateBoostEffect());    // ダッシュエフェクト生成
            }

            // ボス攻撃モーション
            if (teamBattlesModel.IsBossAttackSpecial())
            {
                // 特殊怒りスペシャル攻撃
                yield return new WaitForSeconds(1f);
                // The special attack is checked first. Either attack animation starts 1 s into the
                // redraw.
                RequestPlayBossAttackSpecialAnimation(teamBattlesModel);
            }
            else if (teamBattlesModel.IsBossAttackNormal())
            {
                // 怒りスペシャル攻撃
                yield return new WaitForSeconds(1f);
                RequestPlayBossAttackNormalAnimation();
            }

            // The red warning takes precedence over the yellow one; with neither, any running
            // warning is stopped.
            if( teamBattlesModel.IsAlartBossAttackSpecial() )
            {
                UICtrl.RequestPlayBossAttackRedWarning();
            }
            else if( teamBattlesModel.IsAlartBossAttackNormal() )
            {
                UICtrl.RequestPlayBossAttackYellowWarning();
            }
            else
            {
                UICtrl.RequestStopBossAttackWarning();
            }

            // 引用したモデルを更新
            UICtrl.RequestUpdateTimeGauge();
            UICtrl.RequestShowTickers();
            UICtrl.RequestShowHootingMessage();
            UICtrl.RequestUpdateTeamStatus();
            UICtrl.RequestUpdateOutSiderStatus();
            UICtrl.RequestUpdateLeaderJoinStatus();

            // 倒れた場合、倒れたメッセージを表示する
            // ※攻撃も不可にしておく
            if (teamBattlesModel.IsDead == 1)
            {
                // Stops the redraw before the phase returns to Standby, so polling and later
                // redraws stay blocked while SendDead leads to the stun phase.
                UICtrl.RequestDisableAttackButton();
                UICtrl.RequestHideTarget();
                SendDead();
                yield break;                // 処理停止
            }

            // Runs only on the change from outsider to insider, and clearing the field keeps it
            // from running twice.
            if (IsOutsider == true && !teamBattlesModel.IsOutsider())
            {
                Debug.Log("is outsider");
                UICtrl.RequestSetUpInsiderButtons();
                IsOutsider = false;
            }

            // ターゲット更新
            RequestUpdateTarget();

            // ゲージ更新
            UICtrl.RequestUpdateActionGauge();
            UICtrl.RequestUpdateVitalityGauge();

            // アクションポイントが少ない場合と戦闘前は、攻撃ボタンなどを無効化にする
            if( teamBattlesModel.IsActEmptiy() || teamBattlesModel.IsBeforeBattle() )
            {
                UICtrl.RequestDisableAttackButton();
                UICtrl.RequestDisableBoostButton();
            }
            else
            {
                UICtrl.RequestEnableAttackButton();
                // Boost is offered only when attacking is allowed and the model also reports
                // CanBoost.
                if( teamBattlesModel.CanBoost() )
                {
                    UICtrl.RequestEnableBoostButton();
                }
                else
                {
                    UICtrl.RequestDisableBoostButton();
                }
            }

            // アプリ制御
            if (teamBattlesModel.IsBattleFinished())
            {
                // VS時はリザルトＡＰＩを呼ばない
                if(teamBattlesModel.IsGvE)
                {
                    // When IsGvE is set, the stored data is deleted and the result phase starts
                    // without the result API; otherwise RequestBattleResultAPI decides what comes
                    // next.
                    teamBattlesModel.DeleteTeamBattleData();    // ストレージからデータ削除
                    StartCoroutine(StartResultPhase());          // リザルト演出を行う
                }
                else
                {
                    StartCoroutine(RequestBattleResultAPI());   // リザルトを作成する
                }
            }

            // 全ての演出が終わる時間以上待つ
            yield return new WaitForSeconds(teamBattlesModel.CalcBossAttackAnimationSec());
            // Standby returns only after the model's boss animation time, so polling stays off
            // until the boss effects finish.
            _scenePhase = ScenePhase.Standby;               // シーンフェーズ更新
        }

        /// <summary>
        /// アップデートの通信処理
        /// </summary>
        private void SendUpdate()
        {
            // The timer reset and the flag are set before the early checks below.
            ElapsedTime = 0.0f;             // 経過時間を初期化
            OnConnection = true;            // 通信中フラグをオン

            // "0" is sent during the finish transaction or when there is no move; otherwise the
            // IsMove value "1" or "2" is sent.
            string isMove = "0";            // 移動状態
            Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
            if ( teamBattlesModel.OnBattleFinishTransaction() )
            {
                // バトルが終了する手前の演出中はすべてのUIを無効
                UICtrl.RequestDisableAllButtons();
            }
            else
            {
                if(teamBattlesModel.IsBattleFinished())
                {
                    // バトル演出中に、アップデート呼出で戻ってくる状態があるから、バトル終了演出中ならアップデートの通信を呼ばない
                    return;
                }

                if (IsMove > 0)
                {
                    // 移動している場合、通信の移動状態に現在の移動状態を設定する
                    isMove = IsMove.ToString();
                }

            }

            API.TeamBattleAPI api = GameManager.APIManager.Instance.TeamBattleAPI;
            api.CallUpdate(
                isMove,
                (
                    (Model.TeamBattlesModel returnTeamBattlesModel) =>
                    {
                        // ロック解除
                        StartCoroutine(UICtrl.RequestStopShakeButton(isMove));

                        // バトル終了
                        if (returnTeamBattlesModel.TeamBattleEnd == -1)
                        {
                            // A TeamBattleEnd of -1 is handled before the success check: the
                            // stored data is deleted and the scene leaves for my page.
                            returnTeamBattlesModel.DeleteTeamBattleData();
                            LoadMyPageViaBlankScene();
                            return;
                        }

                        if (!returnTeamBattlesModel.IsAPISuccess())
                        {
                            Debug.Log("update api failure");
                            OnConnection = false;
                            // IsBoost is cleared on every return path here, so a later redraw does
                            // not replay the dash effect.
                            returnTeamBattlesModel.IsBoost = false;
                            return;
                        }

                        if (teamBattlesModel.IsRequestSuccess())
                        {
                            //
                            // アップデート成功
                            //

                            // シーンの再描画を行う
                            StartCoroutine(UpdateAllSceneObject(returnTeamBattlesModel));
                            // This is cleared only after the redraw has copied IsBoost before its
                            // first yield.
                            returnTeamBattlesModel.IsBoost = false;
                        }
                        else
                        {
                            //
                            // アップデート失敗
                            //
                            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                            DialogManager.Instance.ShowSubmitDialog
                            (
                                teamBattlesModel.GetRecoverFailureMessage(),
                                (
                                    (bool b) =>
                                    {
                                        OnConnection = false;
                                        // はい
                                        if (teamBattlesModel.IsNeedResendApi())
                                        {
                                            SendUpdate();
                                        }
                                    }
                                )
                            );
                        }
                    }
                ),
                (() =>
                {
                    OnConnection = false;
                    teamBattlesModel.IsBoost = false;
                })
            );

            // This reset runs right after the call is issued. The isMove string captured above is
            // unaffected, and the next poll sends "0" unless another move is made.
            IsMove = 0; // 標準動作に戻しておく
        }

        /// <summary>
        /// 回復情報を送信
        /// </summary>
        private void SendRecovery(SendData.TeamBattlesRecover teamBattlesRecover)
        {
            ElapsedTime = 0.0f;				            // 経過時間を初期化
            OnConnection = true;		                // 通信中

            // Set before the call so that the redraw after success plays the recover effect. The
            // failure, success and error paths clear it again.
            GameManager.DataModelManager.Instance.TeamBattlesModel.IsRecovery = true;
            API.TeamBattleAPI api = GameManager.APIManager.Instance.TeamBattleAPI;
            api.CallRecover(
                teamBattlesRecover,
                (
                    (Model.TeamBattlesModel teamBattlesModel) =>
                    {
                        if (!teamBattlesModel.IsAPISuccess())
                        {
                            Debug.Log("recover api failure");
                            OnConnection = false;
                            teamBattlesModel.IsRecovery = false;
                            return;
                        }
                        if (teamBattlesModel.IsRequestSuccess())
                        {
                            // 回復成功
                            teamBattlesModel.ReduceConsumptionPossession(
                                teamBattlesRecover.user_consumption_possession.id,
                                teamBattlesRecover.user_consumption_possession.use_item_count);
                            StartCoroutine(UpdateAllSceneObject(teamBattlesModel));
                            teamBattlesModel.IsRecovery = false;
                        }
                        else
                        {
                            // 回復失敗
                            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                            DialogManager.Instance.ShowSubmitDialog
                            (
                                teamBattlesModel.GetRecoverFailureMessage(),
                                (
                                    (bool b) =>
                                    {
                                        OnConnection = false;
                                        // はい
                                        if (teamBattlesModel.IsNeedResendApi())
                                        {
                                            // The same recovery data is resent, which resets the
                                            // timer and the flag again.
                                            SendRecovery(teamBattlesRecover);
                                        }
                                    }
                                )
                            );
                        }
                    }
                ),
                (() =>
                {
                    GameManager.DataModelManager.Instance.TeamBattlesModel.IsRecovery = false;
                    OnConnection = false;
                })
            );
        }

        /// <summary>
        /// 結果のＡＰＩを呼ぶ
        /// </summary>
        private IEnumerator RequestBattleResultAPI()
        {
            // The flag is never cleared here because every outcome leaves the scene: a failure
            // goes to the team page, and a success goes through the result phase to the result
            // page.
            OnConnection = true;

            yield return null;

            GameManager.APIManager.Instance.TeamBattleAPI.CallResult(
                (
                    (Model.TeamBattlesModel teamBattlesModel) =>
                    {
                        // GvG時はリザルトのみＡＰＩで、GvE時はリザルトＡＰＩのレスポンスで作られるので、
                        // 通信が成功し、戦績モデルが返ってきたらデータを削除する
                        if (!teamBattlesModel.IsAPISuccess())
                        {
                            Debug.Log("result api failure");
                            LoadTeamPage();
                            return;
                        }

                        // The data is deleted as soon as the API answers, before the request
                        // result is checked.
                        teamBattlesModel.DeleteTeamBattleData();    // ストレージからデータ削除

                        if (teamBattlesModel.IsRequestSuccess())
                        {
                            StartCoroutine(StartResultPhase());          // リザルト演出を行う
                        }
                        else
                        {
                            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                            DialogManager.Instance.ShowSubmitDialog
                            (
                                teamBattlesModel.GetResultFailureMessage(),
                                (
                                    (bool b) =>
                                    {
                                        // はいのみ
                                        LoadTeamPage();
                                    }
                                )
                            );
                        }
                    }
                ), (
                    ()=>
                    {
                        LoadTeamPage();
                    }
                ));
        }

        /// <summary>
        /// つぶやきの通信処理
        /// </summary>
        private void SendHoot(string message)
        {
            // On success the redraw clears OnConnection. A rejected hoot clears it directly, with
            // no dialog.
            ElapsedTime = 0.0f;             // 経過時間を初期化
            OnConnection = true;            // 通信中フラグをオン

            API.TeamBattleAPI api = GameManager.APIManager.Instance.TeamBattleAPI;
            api.CallHoot(
                message,
                (
                    (Model.TeamBattlesModel teamBattlesModel) =>
                    {
                        if (!teamBattlesModel.IsAPISuccess())
                        {
                            Debug.Log("recover api failure");
                            OnConnection = false;
                            return;
                        }

                        // ボタン制御等の見た目にかかわることだから、アップデートを呼んで変更する
                        if (teamBattlesModel.IsRequestSuccess())
                        {
                            StartCoroutine(UpdateAllSceneObject(teamBattlesModel));
                        }
                        else
                        {
                            OnConnection = false;
                        }
                    }
                ),
                (() =>
                {
                    OnConnection = false;
                })
            );
        }

        /// <summary>
        /// 撤退の通信処理
        /// </summary>
        private void SendEscape()
        {
            // Does not touch OnConnection or the timer. A RequestedSuccess of -1 shows a dialog,
            // and any answer sends the escape again. A success deletes the stored data and leaves
            // for my page, while other outcomes and the error callback do nothing.
            API.TeamBattleAPI api = GameManager.APIManager.Instance.TeamBattleAPI;
            api.CallEscape(
                (
                    (Model.TeamBattlesModel teamBattlesModel) =>
                    {
                        if (!teamBattlesModel.IsAPISuccess())
                        {
                            Debug.Log("escape api failure");
                            return;
                        }

                        // 撤退に失敗した時は撤退が失敗したダイアログを表示する
                        if (teamBattlesModel.RequestedSuccess == -1)
                        {
                            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                            DialogManager.Instance.ShowSubmitDialog
                            (
                                teamBattlesModel.GetEscapeFailureMessage(),
                                (
                                    (bool b) =>
                                    {
                                        SendEscape();
                                    }
                                )
                            );
                            return;
                        }


                        if(teamBattlesModel.IsRequestSuccess())
                        {
                            // シーン読込
                            teamBattlesModel.DeleteTeamBattleData();
                            LoadMyPageViaBlankScene();
                        }
                    }
                ),
                (() =>
                {
                })
            );
        }

        /// <summary>
        /// 撃沈の通信処理
        /// </summary>
        private void SendDead()
        {
            // Any API or request failure shows a dialog with the escape failure message and
            // resends only when IsNeedResendApi is set. A success deletes the stored data and
            // plays the stun phase.
            API.TeamBattleAPI api = GameManager.APIManager.Instance.TeamBattleAPI;
            api.CallDead(
                (
                    (Model.TeamBattlesModel teamBattlesModel) =>
                    {
                        // 通信結果が返ってきてたら行う
                        if (!teamBattlesModel.IsAPISuccess() || !teamBattlesModel.IsRequestSuccess())
                        {
                            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                            DialogManager.Instance.ShowSubmitDialog
                            (
                                teamBattlesModel.GetEscapeFailureMessage(),
                                (
                                    (bool b) =>
                                    {
                                        // はい
                                        if (teamBattlesModel.IsNeedResendApi())
                                        {
                                            SendDead();
                                        }
                                    }
                                )
                            );
                            return;
                        }

                        teamBattlesModel.DeleteTeamBattleData();
                        // シーン読込
                        StartCoroutine(StartStunPhase());
                    }
                ),
                (() =>
                {
                })
            );
        }

        /// <summary>
        /// シーン専用背景を読込
        /// </summary>
        private void LoadBGImage()
        {
            // One key names both layers: for a key k, the back sprite is loaded as k and the front
            // one as k + "_front".
            string bgKey = GameManager.DataModelManager.Instance.TeamBattlesModel.BgFileKey;

            // 背景読込
            BackCanvasCtrl.BGSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>(bgKey);

            // 前景読込
            GameCtrl.LoadBgFrontSprite(bgKey + "_front");
        }

        private void RequestPlayBossAttackNormalAnimation()
        {
            // Normal boss attack: the same weak animation with 0.7, and no screen shake.
            GameCtrl.RequestPlayBossAttackWeakAnimation(0.7f);
        }

        private void RequestPlayBossAttackSpecialAnimation( Model.TeamBattlesModel teamBattlesModel )
        {
            // Special attack ids 1 to 3 pick the effect, and any other id repeats the calls of id
            // 1. Each case shakes the game and back canvases with the same delay and length so
            // they move together.
            switch (teamBattlesModel.BossSpecialAttackId)
            {
                case 1:
                    // 強攻撃
                    GameCtrl.RequestPlayBossAttackWeakAnimation(0.5f);
                    GameCtrl.RequestPlayShakeAnimation( 0f, shakeTime );
                    BackCanvasCtrl.RequestPlayShakeAnimation( 0f, shakeTime );

                    break;
                case 2:
                    // ジャンプ
                    GameCtrl.RequestPlayBossJumpAnimation();
                    GameCtrl.RequestPlayShakeAnimation( 1f, 1f );
                    BackCanvasCtrl.RequestPlayShakeAnimation( 1f, 1f );

                    break;
                case 3:
                    // 上から降ってくる
                    GameCtrl.RequestCreateItemFallAttackEffect( 0.3f, 0.02f, 0f );
                    GameCtrl.RequestPlayShakeAnimation(0.4f, 0.8f);
                    BackCanvasCtrl.RequestPlayShakeAnimation(0.4f, 0.8f);
                    break;

                default:
                    // 標準攻撃と同じ
                    GameCtrl.RequestPlayBossAttackWeakAnimation(0.5f);
                    GameCtrl.RequestPlayShakeAnimation(0f, shakeTime);
                    BackCanvasCtrl.RequestPlayShakeAnimation(0f, shakeTime);

                    break;
            }
        }

        private IEnumerator RequestCreateBoostEffect()
        {
            // The 0.5 s delay comes before the player's data is looked up; if there is no entry
            // for the user code, no effect is made.
            yield return new WaitForSeconds(0.5f);

            string userCode = GameManager.DataModelManager.Instance.UserDataModel.UserCode;
            Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
            JsonData playerData = teamBattlesModel.FindCurrentUserData(userCode);

            if (playerData == null)
            {
                yield break;
            }

            RectTransform rTransform = GameCtrl.RequestFindRectTransform(userCode);
            int direction = (int)playerData["direction"];
            // A direction of 1 gets the left-facing dash and -1 the right-facing one; any other
            // value gets no effect.
            if (direction == 1)
            {
                GameCtrl.RequestCreateBoostEffectToLeft(rTransform);
            }
            else if( direction == -1 )
            {
                GameCtrl.RequestCreateBoostEffectToRight(rTransform);
            }
        }

        /// <summary>
        /// リザルト画面に切り替えるメソッド
        /// </summary>
        private void LoadResultPage()
        {
            // The next web page URL is stored before the relay scene loads, and the relay scene
            // then moves on to the web scene.
            GameManager.WebviewManager.Instance.NextPageURL = GameManager.DataModelManager.Instance.TeamBattlesModel.CreateResultPageUrl();
            GameManager.SceneLoder.Instance.LoadScene("ToWebScene");
        }

        private void LoadMyPageViaBlankScene()
        {
            GameManager.WebviewManager.Instance.NextPageURL = API.BaseAPI.CreateMyPageUrl();
            GameManager.SceneLoder.Instance.LoadScene("ToWebScene");
        }

        private void LoadTeamPage()
        {
            GameManager.WebviewManager.Instance.NextPageURL = API.BaseAPI.CreateTeamPageUrl();
            GameManager.SceneLoder.Instance.LoadScene("ToWebScene");
        }

        protected override void ExecDerivativePauseAction()
        {
        }

        protected override void ExecDerivativeResumeAction()
        {
            // 裏に隠れている時にボスが攻撃を受けたような状態になっているので、GameCtrlに、強制的にボス位置を戻してもらう
            GameCtrl.RequestForceMoveBossInitialPosition();

            // On resume the boss is snapped back to its start position first; the rest waits for
            // asset preload and login.
            PreLoadAssetBundleAndLogin(
                    (
                        (Model.UserLoginModel loginModel) =>
                        {
                            Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
                            SendData.TeamBattlesRecover teamBattlesRecover = teamBattlesModel.GetLastUsedConsumptionInfo();

                            // アイテム使用時は、即座に実行して、使っていない場合は、タイムアウトまで何もしない
                            if (teamBattlesRecover != null)
                            {
                                SendRecovery(teamBattlesRecover);
                            }
                            else
                            {
                                OnConnection = false;
                                // A pending recovery is sent at once. Otherwise the timer is put
                                // past the interval, so with an interval of 5 it becomes 6 and the
                                // next Standby frame polls.
                                ElapsedTime = teamBattlesModel.PollingIntervalSec + 1f;
                            }
                        }
                    )
                );
        }
    }
}
