/*
 * Runs a raid boss battle scene on the shared RaidBattlesModel singleton. Each frame advances the
 * battle clock; while the scene sits in StandBy it also polls the server about every two seconds
 * with an update call. Player actions (attacks, skills, items, escape and help requests) enter
 * through StartBattlePhase, StartRecoveryPhase or dialogs and send an API call. Its callback
 * starts a phase coroutine that animates the result and either returns to StandBy or leaves for
 * the result page or my page. ScenePhase decides which input is accepted, and OnConnection marks
 * an update call in flight so a new action waits for it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using SendData;
using ResponceData;
using Utils;

namespace SceneController
{
    public class RaidBattleSceneController : BaseBattleSceneController
    {
        private const string ESCAPE_DIALOG_MESSAGE = "一旦体制を立て直すのもありだぜ！\nバックレるか？\n再度戦うには行動力が必要だぜ！";
        private const string REQUEST_HELP_DIALOG_MESSAGE = "救援を求めると、<color=#dd0000>{0}</color>が応援に駆けつけてくれるかもしれないぜ！\n救援を求めるか？";
        private const string REQUEST_HELP_TOAST_MESSAGE = "{0}に救援を求めたぜ！";
        /// <summary>
        /// The check in Update uses a strict greater-than, so at 60 fps a poll fires on about the
        /// 121st frame after a reset.
        /// </summary>
        private const float POLLING_INTARVAL_SEC = 2.0f;

        /// <summary>
        /// Seconds since the last poll. It is reset when a poll fires and again in both SendUpdate
        /// callbacks, so the next poll is timed from the response. ExecDerivativeResumeAction
        /// pushes it past the interval to force an immediate poll.
        /// </summary>
        private float PollingElapsedTime = 0.0f;

        protected override void Start ()
        {
            SetThisInstanceToChild ();
            base.Start ();
        }

        protected override void Update ()
        {
            base.Update ();
            //バトル寸前、経過時間の更新
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            // The clock advances in every phase, so the remaining-time text keeps counting during
            // animations, dialogs and API waits.
            model.AddDeltaTimeToBattleTime (UnityEngine.Time.deltaTime);
            _timeCtrl.UpdateRemainingTimeText (model.CalcBattleRemainingSec ());
           //バトル状態になったら状況取得開始
            if (ScenePhase != BattleScenePhase.StandBy) {
                // The polling timer only accumulates in StandBy. Battle, Recovery, ApiWaiting and
                // the ending phases never poll.
                return;
            }
            //経過時間が一定を超えたらバトル情報を取得
            PollingElapsedTime += UnityEngine.Time.deltaTime;
            if (PollingElapsedTime > POLLING_INTARVAL_SEC) {
                // The timer is reset before the connection check, so a skipped poll (offline, or a
                // call still in flight) waits a full interval before the next try.
                PollingElapsedTime = 0.0f;
                if (OnConnection || !DeviceInfoUtil.Instance.IsConnectNetwork ()) {
                    return;
                }
                // A poll is an update call with no action: SendUpdate sends atkFlg "0" and skillId
                // "0", and ScenePhase stays StandBy while OnConnection is true.
                SendUpdate (PlayerAttackType.None);
            }
        }
        /// <summary>
        /// 画面初期化段階
        /// </summary>
        protected override IEnumerator UpdateInitiarizePhase ()
        {
            // Leaving StandBy here keeps polling and every StandBy-gated input off until setup
            // ends in Recovery or StandBy.
            ScenePhase = BattleScenePhase.Initialize;
            // The track is only started when a different one is playing, so re-entering the scene
            // does not restart it.
            if (GameManager.SoundManager.Instance.CurBGMName != "BGM003") {
                GameManager.SoundManager.Instance.PlayBGM ("BGM003", 0.5f);
            }
            _timeCtrl.StartCountDown ();

            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            _timeCtrl.UpdateRemainingTimeText (model.CalcBattleRemainingSec ());

            if (model.JoinedFriendList != null && model.JoinedFriendList.Count > 0) {
                _joinedFriendCtrl.gameObject.SetActive (true);
                StartCoroutine (_joinedFriendCtrl.CreateFriendIcons (model.JoinedFriendList));
            }

            _playerCtrl.Init (model.PlayerUserInfo);
            _enemyCtrl.Init (model.RaidUserInfo);
            _messageCtrl.ClearBattleLog ();
            _messageCtrl.OutputBattleLog (model.CreateFriendsBattleLogs ());

            // Item list, effect data and player avatar are only prepared when the model reports
            // the battle already in progress; otherwise the start animation is played further
            // down.
            if (model.OnRaidBattle) {
                var consumptionList = model.FindValidConsumptions ();
                if (consumptionList != null) {
                    _itemListCtrl.Init (consumptionList);
                    StartCoroutine (_itemListCtrl.DownloadConsumptionTextures (consumptionList));
                }
                StartCoroutine (_effectCtrl.Init ());
                StartCoroutine (_playerCtrl.SpriteSetting (model.PlayerUserInfo.thumb_avatar_path));
            }

            var enemyUserInfo = model.RaidUserInfo;
            if (enemyUserInfo != null) {
                _enemyCtrl.SpriteSetting (enemyUserInfo.bg_path, enemyUserInfo.bike_path, enemyUserInfo.avatar_path, enemyUserInfo.effect_path, true);
            }

            //必要なデータ構造が出来上がる・エフェクト情報が出来る・プレイヤー・アバターの初期テクスチャのDL・敵表示データの設定が終わったらやっと処理を次に進める
            while (!_effectCtrl.IsInitFinish || !_playerCtrl.IsTextureDLFinish || !_enemyCtrl.IsTextureDLFinish || !_joinedFriendCtrl.IsTextureDLFinish) {
                yield return null;
            }
            // For a battle already in progress the avatars and buttons are shown at once. A new
            // battle plays its start animation without waiting for it.
            if (model.OnRaidBattle) {
                _enemyCtrl.StartBikeIdlingAnimation ();
                _playerCtrl.ShowAvatarImage ();
                _enemyCtrl.ShowAvatarImage ();
                _buttonCtrl.EnableBattleButtons (model.PlayerUserInfo, model.GetEquippedSkill ());
            } else {
                StartCoroutine (_animationCtrl.PlayRaidBattleStartAnimation ());
            }

            // Only the encountering player sees the help button, and it is shown disabled when the
            // model says help is no longer allowed.
            if (model.IsMyencounter) {
                _enemyCtrl.ShowRequestHelpButton ();
                //救援、観戦リミット超えてたら救援ボタン押せなくする
                if (!model.IsHelpButtonEnable ()) {
                    _enemyCtrl.DisableRequestHelpButton ();
                }
            }

            //ゲーム途中再開処理、使用失敗の可能性がある最後のアイテム使用情報で再開用ログを送る
            var lastUsedConsumpsion = model.GetLastUsedConsumptionInfo ();
            // A stored last item use means the previous session may have ended mid-use, so it is
            // resent. Recovery phase keeps input and polling off until that call's result arrives.
            if (lastUsedConsumpsion != null) {
                ScenePhase = BattleScenePhase.Recovery;
                SendRecovery (lastUsedConsumpsion);
            } else {
                ScenePhase = BattleScenePhase.StandBy;
            }
        }
        /// <summary>
        /// バトル状態段階
        /// </summary>
        /// <param name="atkType">バトルでのプレイヤー行動</param>
        protected override IEnumerator UpdateBattlePhase (PlayerAttackType atkType)
        {
            // Started by the SendUpdate success callback with the same atkType. Polls and actions
            // share the log and friend refresh; only actions play the attack exchange.
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            //バトル経過ログ・フレンド救援ログは上書き処理と追加処理を分ける
            _messageCtrl.OutputBattleLog (model.CreateFriendsBattleLogs ());

            if (model.JoinedFriendList != null && model.JoinedFriendList.Count > 0) {
                _joinedFriendCtrl.gameObject.SetActive (true);
                _joinedFriendCtrl.UpdateAddedDamagesAndCreateNewFriendIcons (model.JoinedFriendList);
            }

            // A poll can reveal that the battle ended elsewhere. A win is shown only if the server
            // marks it already finished; a timeout is handled here too. The scene then stays in
            // its ending phase.
            if (model.IsBattleFinish) {
                // Example: if the player's hit kills the boss, IsBattleFinish and IsPlayerWin are
                // true. When IsAlreadyFinished is false this block is skipped, the attack
                // animation plays, and the win phase starts at the end.
                _timeCtrl.StopCountDown ();
                if (model.IsPlayerWin && model.IsAlreadyFinished) {
                    StartCoroutine (UpdateWinAnimationPhase ());
                    yield break;
                } else if (model.IsTimeOut) {
                    StartCoroutine (UpdateTimeOutPhase ());
                    yield break;
                }
            }

            // A poll refreshes both sides' gauges and returns to StandBy with a fresh polling
            // timer.
            if (atkType == PlayerAttackType.None) {
                _enemyCtrl.UpdateHpGauge (model.RaidUserInfo);
                _playerCtrl.UpdateAllGauge (model.PlayerUserInfo);
                PollingElapsedTime = 0.0f;
                ChangeStandByPhase ();
                yield break;
            }

            //プレイヤーの攻撃処理開始
            yield return StartCoroutine (AttackEnemy (model, atkType == PlayerAttackType.SkillOne ? true : false));

            _playerCtrl.UpdateMpAndActGauge (model.PlayerUserInfo);
            _buttonCtrl.DisableBattleButtons (model.PlayerUserInfo, model.GetEquippedSkill ());
            yield return new WaitForSeconds (0.5f);

            // The enemy's counterattack is skipped only when the battle ended in a player win.
            // After a loss or an unfinished round it still plays.
            if (!model.IsBattleFinish || !model.IsPlayerWin) {
                yield return StartCoroutine (AttackPlayer (model));
            }
            yield return new WaitForSeconds (0.5f);

            // Every ending branch hands over to a phase coroutine. OnConnection is cleared without
            // restoring StandBy so no input or poll interrupts the ending.
            if (model.IsBattleFinish) {
                _timeCtrl.StopCountDown ();
                if (model.IsPlayerWin) {
                    StartCoroutine (UpdateWinAnimationPhase ());
                } else if (model.IsStun) {
                    StartCoroutine (UpdateStunPhase ());
                } else {
                    StartCoroutine (UpdateTimeOutPhase ());
                }
                OnConnection = false;
                yield break;
            }
            // Friend icons added by this update must finish loading before input reopens.
            while(!_joinedFriendCtrl.IsTextureDLFinish) {
                yield return null;
            }
            ChangeStandByPhase ();
        }

        /// <summary>
        /// アイテム回復実行処理、エラー処理
        /// </summary>
        protected override IEnumerator UpdateRecoveryPhase (int consumptionId, ConsumpsionUseInfo consumptionUseInfo)
        {
            // A null use result skips all effects and only reopens input; the model is left
            // unchanged.
            if (consumptionUseInfo == null) {
                ChangeStandByPhase ();
                yield break;
            }
            //とりあえずアイテム効果とサウンドだけ再生
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            // This must run before the animation below, which reads the LastItemRecoveryValue and
            // LastItemRecoveryType it sets.
            model.RecoveryByConsumption (consumptionId, consumptionUseInfo);

            _playerCtrl.StartGaugeIncreaseAnimation (model.PlayerUserInfo, model.LastItemRecoveryValue, model.LastItemRecoveryType);
            _buttonCtrl.EnableBattleButtons (model.PlayerUserInfo, model.GetEquippedSkill ());

            // The same duration drives the animation and the wait, so StandBy returns as the
            // effect ends.
            float effectTime = 0.5f;
            StartCoroutine (_playerCtrl.RequestStartRecoveryAnimation (effectTime));
            yield return new WaitForSeconds (effectTime);
            ChangeStandByPhase ();
        }
        /// <summary>
        /// ウィン段階
        /// </summary>
        protected override IEnumerator UpdateWinAnimationPhase ()
        {
            // The down animation gets 0.5 s, then UpdateWinPhase adds 1 s of win animation before
            // the result page, about 1.5 s in all.
            ScenePhase = BattleScenePhase.WinAnimation;
            _enemyCtrl.StartDownAnimation ();
            yield return new WaitForSeconds (0.5f);
            StartCoroutine (UpdateWinPhase ());
        }
        protected override IEnumerator UpdateResultPhase ()
        {
            ScenePhase = BattleScenePhase.Result;
            yield return null;
        }
        private IEnumerator UpdateWinPhase ()
        {
            ScenePhase = BattleScenePhase.Win;
            StartCoroutine (_animationCtrl.PlayBattleWinAnimation ());
            yield return new WaitForSeconds (1.0f);

            ToRaidResultPage ();
        }
        /// <summary>
        /// 逃走段階
        /// </summary>
        protected override IEnumerator UpdateEscapePhase ()
        {
            ScenePhase = BattleScenePhase.Escape;
            StartCoroutine (_animationCtrl.PlayBattleEscapeAnimation ());
            yield return new WaitForSeconds (1.0f);

            ReturnToMyPage ();
        }
        private IEnumerator UpdateStunPhase ()
        {
            // The stored battle id is cleared between the two 1 s waits, before the stun animation
            // and the move to my page.
            ScenePhase = BattleScenePhase.Stun;
            yield return new WaitForSeconds (1.0f);
            GameManager.DataModelManager.Instance.RaidBattlesModel.DeleteHstRaidBattleId ();
            StartCoroutine (_animationCtrl.PlayRaidBattleStunAnimation ());
            yield return new WaitForSeconds (1.0f);

            ReturnToMyPage ();
        }
        /// <summary>
        /// 時間切れ段階
        /// </summary>
        protected override IEnumerator UpdateTimeOutPhase ()
        {
            ScenePhase = BattleScenePhase.TimeOut;
            StartCoroutine (_animationCtrl.PlayBattleTimeOutAnimation ());
            yield return new WaitForSeconds (1.0f);

            ToRaidResultPage ();
        }

        /// <summary>
        /// Plays the player's side of a round from the model's already-updated result, then appends
        /// the player attack log. This happens whether the boss evaded or was hit.
        /// </summary>
        protected IEnumerator AttackEnemy (Model.RaidBattlesModel raidBattlesModel, bool isUseSkill)
        {
            //プレイヤーの攻撃エフェクト再生
            if (raidBattlesModel.IsRaidEvasion ()) {
                yield return StartCoroutine (_enemyCtrl.StartEscapeAnimation ());
            } else {
                if (isUseSkill) {
                    var skill = raidBattlesModel.GetEquippedSkill ();
                    // With no equipped skill the call recurses once with isUseSkill false and
                    // plays a normal attack instead. The false path never recurses again.
                    if (skill == null) {
                        yield return StartCoroutine (AttackEnemy (raidBattlesModel, false));
                        yield break;
                    }
                    // skill_type is split by position: for "10203" pos is 1, count is 2 and
                    // category is 3. It needs at least four digit characters; a shorter string or
                    // a non-digit makes Substring or int.Parse throw.
                    var pos = int.Parse (skill.skill_type.Substring (0, 1));
                    var count = int.Parse (skill.skill_type.Substring (1, 2));
                    var category = int.Parse (skill.skill_type.Substring (3));
                    yield return StartCoroutine (_effectCtrl.ShowSkillEffect (pos, count, category));
                    if (raidBattlesModel.IsPlayerCritical ()) {
                        yield return StartCoroutine (_effectCtrl.ShowCriticalEffect ());
                    }
                    yield return StartCoroutine (RequestShowEnemyDamageEffect (0.3f));
                } else {
                    if (raidBattlesModel.IsRaidEvasion ()) {
                        yield return StartCoroutine (_enemyCtrl.StartEscapeAnimation ());
                    } else {
                        yield return StartCoroutine (_effectCtrl.ShowAttackEffect ());
                        if (raidBattlesModel.IsPlayerCritical ()) {
                            yield return StartCoroutine (_effectCtrl.ShowCriticalEffect ());
                        }
                    }
                    yield return StartCoroutine (RequestShowEnemyDamageEffect (0.3f));
                }
            }

            _messageCtrl.OutputBattleLog (raidBattlesModel.CreatePlayerAttackLog ());
        }

        /// <summary>
        /// The enemy attack animation gets true when the player dodged, and the dodge plays after
        /// it. The raid attack log is appended in both cases.
        /// </summary>
        protected IEnumerator AttackPlayer (Model.RaidBattlesModel raidBattlesModel)
        {
            if (raidBattlesModel.IsPlayerEvasion ()) {
                yield return StartCoroutine (_enemyCtrl.StartAttackAnimation (true));
                yield return StartCoroutine (_playerCtrl.StartEscapeAnimation ());
            } else {
                yield return StartCoroutine (_enemyCtrl.StartAttackAnimation (false));
            }
            _messageCtrl.OutputBattleLog (raidBattlesModel.CreateRaidAttackLog ());
        }

        /// <summary>
        /// API通信・更新時の分岐処理
        /// </summary>
        /// <param name="atkType">バトルでのプレイヤー行動</param>
        private void SendUpdate (PlayerAttackType atkType)
        {
            // Set before the request so Update stops polling and Start*Phase defers to its Delay
            // coroutine. It is cleared only by ChangeStandByPhase, or in UpdateBattlePhase when
            // the battle ends.
            OnConnection = true;
            string atkFlg = "0";
            string skillId = "0";

            // Normal sends "1"/"0", SkillOne sends "1" with the equipped skill id, and None sends
            // "0"/"0". SkillOne with no equipped skill also sends "0"/"0", the same as a poll.
            switch (atkType) {
            case PlayerAttackType.Normal:
                atkFlg = "1";
                skillId = "0";
                break;
            case PlayerAttackType.SkillOne:
                var skill = GameManager.DataModelManager.Instance.RaidBattlesModel.GetEquippedSkill ();
                if (skill == null) {
                    atkFlg = "0";
                    skillId = "0";
                    break;
                }
                atkFlg = "1";
                skillId = skill.id.ToString ();
                break;
            case PlayerAttackType.None:
            default:
                break;
            }

            StartCoroutine (
                GameManager.APIManager.Instance.RaidBattleAPI.CallUpdate (atkFlg, skillId, (raidBattlesModel) => {
                    PollingElapsedTime = 0.0f;
                    // Every dialog button resends the same atkType, since the button value is
                    // ignored. OnConnection stays true meanwhile, so polling stays off.
                    if (raidBattlesModel.IsParseFailure) {
                        DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
                        DialogManager.Instance.ShowSubmitDialog (Define.Dialog.Message.ApiRetry, (b) => {
                            SendUpdate (atkType);
                        });
                        return;
                    }
                    // A failed result or empty act count shows the failure dialog, whose button
                    // returns to StandBy.
                    if (!raidBattlesModel.IsAPISuccess () || raidBattlesModel.IsUpdateActEmpty) {
                        ExecUpdateFailureAction ();
                        return;
                    }
                    // A battle missing on the server clears the stored id and sends the player to
                    // my page.
                    if (raidBattlesModel.IsUpdateDataNotFound) {
                        ExecRaidNotFoundAction ();
                        return;
                    }
                    _buttonCtrl.EnableBattleButtons (raidBattlesModel.PlayerUserInfo, raidBattlesModel.GetEquippedSkill ());
                    StartCoroutine (UpdateBattlePhase (atkType));
                },
                () => {
                    PollingElapsedTime = 0.0f;
                    // Server errors and maintenance quietly return to StandBy so polling resumes;
                    // any other error shows the failure dialog.
                    if (GameManager.APIManager.Instance.RaidBattleAPI.APIErrorStatus == API.APIErrorStatus.InternalServerError
                        || GameManager.APIManager.Instance.RaidBattleAPI.APIErrorStatus == API.APIErrorStatus.ServerMaintenance) {
                        ChangeStandByPhase ();
                        return;
                    }
                    ExecUpdateFailureAction ();
                })
            );
        }

        private void SendEscape ()
        {
            // Escape does not set OnConnection, so polling and update deferral are not tied to it.
            // Only ScenePhase is restored on failure paths.
            GameManager.APIManager.Instance.RaidBattleAPI.CallEscape ((Model.RaidBattlesModel raidBattlesModel) => {
                if (!raidBattlesModel.IsAPISuccess ()) {
                    ExecEscapeFailureAction ();
                    return;
                }
                //リクエストは正常で返却値が異常なときはサーバーの軽微なエラー
                if (raidBattlesModel.IsParseFailure) {
                    DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSubmitDialog (Define.Dialog.Message.ApiRetry, (b) => {
                        SendEscape ();
                    });
                    return;
                }
                // A successful escape clears the stored battle id first. Otherwise the response
                // can reveal a win, a timeout or a missing battle; anything else reopens input.
                if (raidBattlesModel.IsRequestSuccess) {
                    raidBattlesModel.DeleteHstRaidBattleId ();
                    StartCoroutine (UpdateEscapePhase ());
                } else if (raidBattlesModel.IsPlayerWin) {
                    StartCoroutine (UpdateWinAnimationPhase ());
                } else if (raidBattlesModel.IsTimeOut) {
                    StartCoroutine (UpdateTimeOutPhase ());
                } else if (raidBattlesModel.IsEscapeDataNotFound) {
                    ExecRaidNotFoundAction ();
                } else {
                    ScenePhase = BattleScenePhase.StandBy;
                }
            },
            () => {
                // Server errors and maintenance reopen input silently; other errors show the
                // escape failure dialog.
                if (GameManager.APIManager.Instance.RaidBattleAPI.APIErrorStatus == API.APIErrorStatus.InternalServerError
                    || GameManager.APIManager.Instance.RaidBattleAPI.APIErrorStatus == API.APIErrorStatus.ServerMaintenance) {
                    ScenePhase = BattleScenePhase.StandBy;
                    return;
                }
                ExecEscapeFailureAction ();
            });
        }

        private void SendReqestHelp ()
        {
            // Both callbacks restore StandBy first, so input reopens whatever the outcome.
            GameManager.APIManager.Instance.RaidBattleAPI.CallRequestHelp ((Model.RaidBattlesModel raidBattlesModel) => {
                ScenePhase = BattleScenePhase.StandBy;
                if (!raidBattlesModel.IsAPISuccess () || raidBattlesModel.IsHelpNotEncounter) {
                    //通信が失敗なら救援通信は失敗と見なす
                    CommonFunc.Instance.setToast (Define.Toast.Message.RaidHelpReqFailer);
                    return;
                }
                if (raidBattlesModel.IsParseFailure) {
                    DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
                    DialogManager.Instance.ShowSubmitDialog (Define.Dialog.Message.ApiRetry, (b) => {
                        SendReqestHelp ();
                    });
                    return;
                }
                // Success and "already requested" both mark the request status in the model and
                // disable the button, so the player cannot send it again.
                if (raidBattlesModel.IsRequestSuccess) {
                    var toastMessage = String.Format (REQUEST_HELP_TOAST_MESSAGE,
                        GameManager.DataModelManager.Instance.RaidBattlesModel.HelpTargetName);
                    CommonFunc.Instance.setToast (toastMessage);
                    raidBattlesModel.UpdateReqestHelpStatus ();
                    _enemyCtrl.DisableRequestHelpButton ();
                    return;
                }
                if (raidBattlesModel.IsHelpDataNotFound) {
                    ExecRaidNotFoundAction ();
                }
                if (raidBattlesModel.IsHelpAlready) {
                    CommonFunc.Instance.setToast (Define.Toast.Message.AlreadyRequestedRaidHelp);
                    raidBattlesModel.UpdateReqestHelpStatus ();
                    _enemyCtrl.DisableRequestHelpButton ();
                }
            },
            () => {
                ScenePhase = BattleScenePhase.StandBy;
                CommonFunc.Instance.setToast (Define.Toast.Message.RaidHelpReqFailer);
            });
        }

        /// <summary>
        /// Only accepted from StandBy. If a poll is still in flight, the action is queued behind a
        /// spinner instead of sending a second update.
        /// </summary>
        public override void StartBattlePhase (PlayerAttackType atkType)
        {
            if (ScenePhase != BattleScenePhase.StandBy) {
                return;
            }
            //まだ前のUpdateから帰ってきていないときはコルーチンで待機
            if (OnConnection) {
                StartCoroutine (StartBattlePhaseDelay (atkType));
                return;
            }
            ScenePhase = BattleScenePhase.Battle;
            SendUpdate (atkType);
        }

        public override void ShowPossessingItemList ()
        {
            if (ScenePhase != BattleScenePhase.StandBy) {
                return;
            }
            // Raycasts are blocked on the sub panel while the item list is shown.
            _subPanelCtrl.BlocksRaycasts = true;
            _itemListCtrl.UpdateAndShowList (GameManager.DataModelManager.Instance.RaidBattlesModel);
        }

        public override void StartRecoveryPhase (int mstItemId, int itemUseCount)
        {
            if (ScenePhase != BattleScenePhase.StandBy) {
                return;
            }
            //まだ前のUpdateから帰ってきていないときはコルーチンで待機
            if (OnConnection) {
                StartCoroutine (StartRecoveryPhaseDelay (mstItemId, itemUseCount));
                return;
            }
            // CreateRecoveryData shows its own toast on failure, so a null result just leaves the
            // scene in StandBy.
            var usedConsumptionInfo = CreateRecoveryData (mstItemId, itemUseCount);
            if (usedConsumptionInfo == null) {
                return;
            }
            ScenePhase = BattleScenePhase.Recovery;
            SendRecovery (usedConsumptionInfo);
        }
        /// <summary>
        /// プレイヤーにダメージを与えるアニメーションを呼ぶ処理
        /// </summary>
        public override IEnumerator RequestShowPlayerDamageEffect (float animationTime)
        {
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            // On a raid critical the screen flashes for 0.1 s and the message panel shakes before
            // the HP gauge animation. Without one, only the 0.5 s gauge animation plays.
            if (model.IsRaidCritical ()) {
                float flashTime = 0.1f;
                StartCoroutine (_subPanelCtrl.StartPlayerCriticalEffect (flashTime));
                yield return new WaitForSeconds (flashTime);
                _messageCtrl.ShakePosition (animationTime);
            }
            _playerCtrl.StartHPGaugeReducationAnimation (model.PlayerUserInfo, 0.5f);
        }
        public override IEnumerator RequestShowEnemyDamageEffect (float animationTime)
        {
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            // AttackEnemy passes 0.3, so the enemy gauge starts dropping 0.3 s into its 0.5 s
            // animation.
            yield return new WaitForSeconds (animationTime);
            _enemyCtrl.StartHPGaugeReducationAnimation (model.RaidUserInfo, 0.5f);
        }

        public override void RequestShowEnemyAttackHitEffect (float animationTime)
        {
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            _enemyCtrl.DamageAction (model.RaidUserInfo, animationTime);
        }

        protected override void CreateEscapeDialog ()
        {
            // Confirming sends the escape call; cancelling reopens input.
            _dialogCtrl.CreateSelectMessageDialog (ESCAPE_DIALOG_MESSAGE,
                () => {
                    SendEscape ();
                },
                () => {
                    ScenePhase = BattleScenePhase.StandBy;
                }
            );
        }

        protected override void CreateRequestHelpDialog ()
        {
            // The help target's name fills the {0} slot of the message.
            var message = String.Format (REQUEST_HELP_DIALOG_MESSAGE,
                GameManager.DataModelManager.Instance.RaidBattlesModel.HelpTargetName);
            _dialogCtrl.CreateRequestHelpDialog (message,
                () => {
                    SendReqestHelp ();
                },
                () => {
                    ScenePhase = BattleScenePhase.StandBy;
                }
            );
        }
        /// <summary>
        ///  アプリからアプリに遷移して戻るときは再度初期化処理が呼ばれる
        /// </summary>
        protected override void ExecDerivativeResumeAction ()
        {
            // Runs after asset preload and login. A pending item use is resent; otherwise
            // OnConnection is cleared and the timer is set to 3.0 s, above the 2.0 s interval, so
            // the next StandBy frame polls at once.
            PreLoadAssetBundleAndLogin ((loginModel) => {
                var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
                var lastUsedConsumpsion = model.GetLastUsedConsumptionInfo ();
                if (lastUsedConsumpsion != null) {
                    SendRecovery (lastUsedConsumpsion);
                } else {
                    OnConnection = false;
                    PollingElapsedTime = POLLING_INTARVAL_SEC + 1.0f;
                }
            });
        }

        public override void RequestCreateRecoveryStatusName (int itemUseCount, ObjectController.ItemObjController itemObjCtrl)
        {
            _itemListCtrl.ShowConfirmDialog (itemUseCount, itemObjCtrl
                , GameManager.DataModelManager.Instance.RaidBattlesModel.CreateRecoveryStatusName (itemObjCtrl.MstItemID));
        }

        private IEnumerator StartBattlePhaseDelay (PlayerAttackType atkType)
        {
            // ApiWaiting keeps further StandBy-gated input and polling off while the spinner waits
            // for the in-flight update to clear OnConnection.
            ScenePhase = BattleScenePhase.ApiWaiting;
            DialogManager.Instance.ShowSpinnerDialog (string.Empty, false);
            while (OnConnection) {
                yield return null;
            }
            DialogManager.Instance.DissmissSpinnerDialog ();
            ScenePhase = BattleScenePhase.Battle;
            SendUpdate (atkType);
            yield break;
        }

        private IEnumerator StartRecoveryPhaseDelay (int mstItemId, int itemUseCount)
        {
            ScenePhase = BattleScenePhase.ApiWaiting;
            DialogManager.Instance.ShowSpinnerDialog (string.Empty, false);
            while (OnConnection) {
                yield return null;
            }
            DialogManager.Instance.DissmissSpinnerDialog ();
            // The recovery data is built only after the wait, so it checks the model as updated by
            // the poll. Failure here must restore StandBy, which the direct path never left.
            var usedConsumptionInfo = CreateRecoveryData (mstItemId, itemUseCount);
            if (usedConsumptionInfo == null) {
                ScenePhase = BattleScenePhase.StandBy;
                yield break;
            }
            ScenePhase = BattleScenePhase.Recovery;
            SendRecovery (usedConsumptionInfo);
        }

        /// <summary>
        /// Returns null after a toast when the item is unknown, when IsStatusRecovered holds for
        /// it, or when no use log can be created; otherwise returns the use log to send.
        /// </summary>
        private SendData.ConsumptionPossessionsUse CreateRecoveryData (int mstItemId, int itemUseCount)
        {
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            var itemInfo = model.FindItemInfo (mstItemId);
            if (itemInfo == null) {
                CommonFunc.Instance.setToast (Define.Toast.Message.ConsumptionNotFound);
                return null;
            }
            if (model.IsStatusRecovered (itemInfo)) {
                CommonFunc.Instance.setToast (Define.Toast.Message.ConsumptionUseAlert);
                return null;
            }
            var usedConsumptionInfo = model.CreateConsumpsionUseLog (mstItemId, itemUseCount);
            if (usedConsumptionInfo == null) {
                CommonFunc.Instance.setToast (Define.Toast.Message.ConsumptionNotFound);
                return null;
            }
            return usedConsumptionInfo;
        }

        /// <summary>
        /// Reached from the win and timeout phases.
        /// </summary>
        public void ToRaidResultPage ()
        {
            GameManager.DataModelManager.Instance.RaidBattlesModel.DeleteHstRaidBattleId ();
            UpdateSceneChangePhase (API.BaseAPI.CreateRaidResultPageUrl (GameManager.DataModelManager.Instance.RaidBattlesModel.HstRaidBattleId));
        }

        /// <summary>
        /// 通信終了・スタンバイ段階に進める
        /// </summary>
        private void ChangeStandByPhase ()
        {
            // Both fields change together: StartBattlePhaseDelay waits on OnConnection, while
            // Update polls and inputs are accepted only in StandBy.
            OnConnection = false;
            ScenePhase = BattleScenePhase.StandBy;
        }

        private void ExecUpdateFailureAction ()
        {
            DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
            DialogManager.Instance.ShowSubmitDialog (
                Define.Dialog.Message.RaidBattleUpdateFailure,
                (b) => {
                    // Any dialog button reopens input, since the button value is ignored.
                    ChangeStandByPhase ();
            });
        }

        protected override void ExecRecoveryFailureAction ()
        {
            var model = GameManager.DataModelManager.Instance.RaidBattlesModel;
            // The stored last item use is dropped so neither initialization nor resume resends it.
            model.DeleteLastUsedConsumptionInfo ();
            ChangeStandByPhase ();
        }

        private void ExecEscapeFailureAction ()
        {
            DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
            DialogManager.Instance.ShowSubmitDialog (
                Define.Dialog.Message.RaidBattleEscapeFailure,
                (b) => {
                    ScenePhase = BattleScenePhase.StandBy;
            });
        }

        private void ExecRaidNotFoundAction ()
        {
            // The stored battle id is cleared before the dialog; any button then leaves for my
            // page.
            GameManager.DataModelManager.Instance.RaidBattlesModel.DeleteHstRaidBattleId ();
            DialogManager.Instance.SetLabel ("はい", "いいえ", "閉じる");
            DialogManager.Instance.ShowSubmitDialog (
                Define.Dialog.Message.RaidBossNotFound,
                (b) => {
                    ReturnToMyPage();
                });
        }
    }
}
