/*
 * Runs a one-on-one battle screen as a phase machine on ScenePhase, driven by coroutines and
 * per-frame polling. Each player action (attack, item recovery, escape) is accepted only in
 * StandBy. It then switches to its own phase, animates against the shared PlayerBattleInfoModel
 * and returns to StandBy. Update ticks the clock and natural recovery in StandBy and, once the
 * model reports the battle finished, posts the result to the server; the reply then drives the
 * result animations and page changes. When a raid battle is active or entered from the encounter
 * dialog, a RaidBattleSceneController on the same GameObject takes over and this component
 * destroys itself.
 */
using System.Collections;
using API;
using Define.Dialog;
using GameManager;
using Model;
using ObjectController;
using ResponceData;
using SendData;
using UnityEngine;
using Utils;

namespace SceneController
{
    public class BattleSceneController : BaseBattleSceneController
    {
        //定数
        private const string ESCAPE_DIALOG_MESSAGE = "逃走すると、今戦ってるヤツとは再戦できないぜ\nそれでも逃走するか？";
        /// <summary>
        /// Format string with two slots: {0} takes the raid boss name and {1} its level, both
        /// filled in UpdateRaidEncounterPhase from PlayerBattleResultModel.
        /// </summary>
        private const string RAID_BATTLE_ENTER_MSG = "{0}（Lv{1}）\nが現れたぜ！カチコムか？";
        
        /// <summary>
        /// Set by InitRaidBattleSceneController just before this component is destroyed.
        /// </summary>
        private RaidBattleSceneController RaidSceneCtrl;
        
        public BattleSceneController()
        {
        }
        
        protected override void Awake()
        {
            SetThisInstanceToChild();
        }
        
        protected override void Update()
        {
            base.Update();
            
            //残り時間更新
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            // The remaining time text is refreshed every frame, in every phase, from the model's
            // value.
            _timeCtrl.UpdateRemainingTimeText(battleModel.RemainingTime);
            //サーバ時刻更新
            battleModel.UpdateServerTimeAtDeltaTime(Time.deltaTime);
            // Natural recovery and the finish check run only in StandBy, so they never cut into an
            // attack, recovery, escape or result sequence.
            if(ScenePhase == BattleScenePhase.StandBy)
            {
                //体力・スキルゲージ自然回復
                if(battleModel.IsPlayerRecoveryAutomatically())
                {
                    // Natural recovery changes the player's stats, so the gauges and button
                    // availability are refreshed right after it.
                    battleModel.PlayerRecoverAutomatically();
                    _playerCtrl.UpdateAllGauge(battleModel.PlayerInfo.user_info);
                    _buttonCtrl.EnableBattleButtons(battleModel.PlayerInfo.user_info, battleModel.FindPlayerSkillInfo());
                }
                
                //戦闘結果取得
                if(battleModel.IsFinish())
                {
                    // SendBattleResult switches the phase to Result at once, so this check does
                    // not fire again on later frames while the request is pending.
                    SendBattleResult();
                }
            }
        }

        /// <summary>
        /// Sets up the battle from the saved model. It starts image, effect and item texture
        /// loading, waits until all of it is ready, then shows the sprites and buttons. A battle
        /// that has already ended goes straight to StandBy; otherwise the battle and countdown
        /// start. A consumption use saved without a confirmed reply is sent again before normal
        /// play resumes.
        /// </summary>
        protected override IEnumerator UpdateInitiarizePhase()
        {
            ScenePhase = BattleScenePhase.Initialize;
            _joinedFriendCtrl.gameObject.SetActive(false);
            // In a raid battle the raid controller takes over the shared sub controllers and this
            // coroutine stops here, so none of the normal setup below runs.
            if (DataModelManager.Instance.RaidBattlesModel.OnRaidBattle)
            {
                InitRaidBattleSceneController();
                yield break;
            }

            // BGMの再生
            SoundManager.Instance.PlayBGM("BGM002", 0.5f);

            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            
            //残り時間設定
            _timeCtrl.Init(battleModel.RemainingTime);
            //ステータスオブジェクト初期化
            _playerCtrl.Init(battleModel.PlayerInfo.user_info);
            _enemyCtrl.Init(battleModel.EnemyInfo.user_info);
            //使用可能な消耗品リストを取得
            var consumptionList = battleModel.FindValidConsumptions();
            _itemListCtrl.Init(consumptionList);
            // Texture downloads and effect initialisation run as separate coroutines; the loop
            // below polls their completion flags.
            StartCoroutine(_itemListCtrl.DownloadConsumptionTextures(consumptionList));
            //エフェクトシーン初期化
            StartCoroutine(_effectCtrl.Init());
            //障害物面アニメーション再生
            _animationCtrl.PlayBattleStartAnimation();
            
            //アバター画像を設定
            StartCoroutine(_playerCtrl.SpriteSetting(battleModel.PlayerInfo.user_info.thumb_avatar_path));   
            var enemyUserInfo = battleModel.EnemyInfo.user_info;
            _enemyCtrl.SpriteSetting(enemyUserInfo.bg_path,enemyUserInfo.bike_path,enemyUserInfo.avatar_path,enemyUserInfo.effect_path);
            
            //画像ロード完了まで待機
            while(!(_effectCtrl.IsInitFinish && _playerCtrl.IsTextureDLFinish && _enemyCtrl.IsTextureDLFinish))
            {
                // Polls once per frame until the effect scene and both player and enemy textures
                // report done; until then the phase stays Initialize and StandBy-only input is
                // refused.
                yield return null;
            }

            //アイドルアニメーション再生
            _enemyCtrl.StartBikeIdlingAnimation();
            //画像表示
            _playerCtrl.ShowAvatarImage();
            _enemyCtrl.ShowAvatarImage();
            
            //ボタンのアクティブ・ディアクティブ
            _buttonCtrl.EnableBattleButtons(battleModel.PlayerInfo.user_info, battleModel.FindPlayerSkillInfo());

            //障害物面アニメーション停止
            _animationCtrl.StopAnimation();
            
            //戦闘終了している場合最新の勝敗を表示
            if(battleModel.IsFinish())
            {
                // A finished battle skips StartBattle and the countdown; StandBy lets Update see
                // IsFinish on the next frame and send the result.
                ScenePhase = BattleScenePhase.StandBy;
                yield break;
            }
            
            //戦闘開始
            battleModel.StartBattle();

            //残り時間のカウントダウン開始
            _timeCtrl.StartCountDown();
            
            //回復失敗のため再度送信するかの確認
            ConsumptionPossessionsUse consumptionPossessionsUse = battleModel.GetLastUsedConsumptionInfo();
            // A non-null value is a consumption use saved earlier without a confirmed reply. It is
            // resent with the phase set to Recovery, so no other action can start meanwhile.
            if(consumptionPossessionsUse != null)
            {
                Debug.Log("resend consumption use");
                ScenePhase = BattleScenePhase.Recovery;
                SendRecovery(consumptionPossessionsUse);
            }
            else
            {
                ScenePhase = BattleScenePhase.StandBy;
            }
        }

        /// <summary>
        /// Plays one full turn: the player's attack on the enemy first, then the enemy's
        /// counterattack, but only if the first attack did not end the battle. Half-second pauses
        /// separate the steps. When the battle is finished, the countdown stops and a player win
        /// plays the enemy's down animation. The phase always returns to StandBy, where Update
        /// sends the result for a finished battle.
        /// </summary>
        protected override IEnumerator UpdateBattlePhase(PlayerAttackType atkType)
        {
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            //ターン数更新
            battleModel.IncrementTotalTurn();
             
            //敵攻撃処理
            yield return StartCoroutine(AttackEnemy(battleModel, atkType));
            
            //ゲージ更新
            _playerCtrl.UpdateAllGauge(battleModel.PlayerInfo.user_info); 
            
            //ボタンのアクティブ・ディアクティブ
            _buttonCtrl.DisableBattleButtons(battleModel.PlayerInfo.user_info, battleModel.FindPlayerSkillInfo());
            
            // Pause between the player's attack and the enemy's reply.
            yield return new WaitForSeconds(0.5f);

            //自分の攻撃処理
            if(!battleModel.IsFinish())
            {
                yield return StartCoroutine(AttackPlayer(battleModel));
            }
            
            yield return new WaitForSeconds(0.5f);
            
            //戦闘終了時
            if(battleModel.IsFinish())
            {
                //残り時間のカウントダウン停止
                _timeCtrl.StopCountDown(); 
                
                //自分の勝利の場合勝利アニメーション
                if(battleModel.IsPlayerWin())
                {
                    // UpdateWinAnimationPhase sets WinAnimation; the assignment below moves the
                    // phase back to StandBy once its wait ends.
                    yield return StartCoroutine(UpdateWinAnimationPhase());
                }
            }
            
            //Standby状態に

            ScenePhase = BattleScenePhase.StandBy;
        }

        /// <summary>
        /// Applies the chosen item's recovery in the model and animates the gauge using
        /// LastItemRecoveryValue and LastItemRecoveryType. Buttons are re-enabled for the new
        /// stats. The recovery animation and the wait share phaseAnimTime, so StandBy returns only
        /// after the 0.5-second animation has had time to play.
        /// </summary>
        protected override IEnumerator UpdateRecoveryPhase(int consumptionId, ConsumpsionUseInfo consumptionUseInfo)
        {
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            //使用数デクリメント
            battleModel.RecoveryByConsumption(consumptionId, consumptionUseInfo);
            //UI変更
            _playerCtrl.StartGaugeIncreaseAnimation(battleModel.PlayerInfo.user_info, battleModel.LastItemRecoveryValue, battleModel.LastItemRecoveryType);
            _buttonCtrl.EnableBattleButtons(battleModel.PlayerInfo.user_info,battleModel.FindPlayerSkillInfo());
            float phaseAnimTime = 0.5f;
            StartCoroutine(_playerCtrl.RequestStartRecoveryAnimation(phaseAnimTime));
            yield return new WaitForSeconds(phaseAnimTime);
            ScenePhase = BattleScenePhase.StandBy;
        }

        /// <summary>
        /// Sets WinAnimation, starts the enemy's down animation and gives it half a second; the
        /// caller sets the next phase.
        /// </summary>
        protected override IEnumerator UpdateWinAnimationPhase()
        {
            ScenePhase = BattleScenePhase.WinAnimation;
            _enemyCtrl.StartDownAnimation();
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Plays the outcome after the server accepted the result. A win plays the win animation
        /// and, on a level up, waits animTime (1 second) before the level up animation. The result
        /// panel is initialised with the same animTime. The checks run win, escape, time out, so a
        /// loss is any result that matches none of them; the last three each wait and then return
        /// to the my page.
        /// </summary>
        protected override IEnumerator UpdateResultPhase()
        {
            ScenePhase = BattleScenePhase.Result;
            //アニメーション再生
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            if(battleModel.IsPlayerWin())
            {
                StartCoroutine(_animationCtrl.PlayBattleWinAnimation());
                float animTime = 1.0f;
                //レベルアップ演出
                if(DataModelManager.Instance.PlayerBattleResultModel.IsLevelup())
                {
                    yield return new WaitForSeconds(animTime);
                    StartCoroutine(_animationCtrl.PlayBattleLevelupAnimation());
                }
                StartCoroutine(_resultCtrl.Init(animTime));
            }
            else if(battleModel.IsEscape())
            {
                StartCoroutine(_animationCtrl.PlayBattleEscapeAnimation());
                yield return new WaitForSeconds(1);   
                ReturnToMyPage();
            }
            else if(battleModel.IsTimeOut())
            {
                StartCoroutine(_animationCtrl.PlayBattleTimeOutAnimation());
                yield return new WaitForSeconds(1);   
                ReturnToMyPage();
            }
            else
            {
                // A loss waits half a second before its animation, unlike escape and time out.
                yield return new WaitForSeconds(0.5f);
                StartCoroutine(_animationCtrl.PlayBattleLoseAnimation());
                
                yield return new WaitForSeconds(1);   
                ReturnToMyPage();
            }
        }

        /// <summary>
        /// Stops the countdown, marks the battle as escaped in the model and returns to StandBy
        /// after half a second.
        /// </summary>
        protected override IEnumerator UpdateEscapePhase()
        {
            ScenePhase = BattleScenePhase.Escape;
            _timeCtrl.StopCountDown();
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            battleModel.Escape();
            _animationCtrl.PlayBattleEscapeAnimation();
            yield return new WaitForSeconds(0.5f);
            ScenePhase = BattleScenePhase.StandBy;
        }

        /// <summary>
        /// Holds TimeOut for one frame before stopping the countdown, then returns to StandBy after
        /// half a second.
        /// </summary>
        protected override IEnumerator UpdateTimeOutPhase()
        {
            ScenePhase = BattleScenePhase.TimeOut;
            yield return null;
            _timeCtrl.StopCountDown();
            _animationCtrl.PlayBattleTimeOutAnimation();
            yield return new WaitForSeconds(0.5f);
            ScenePhase = BattleScenePhase.StandBy;
        }
        
        /// <summary>
        /// Fades the current music out over 0.5 seconds and plays the raid encounter animation for
        /// 2 seconds. It then loads BGM003 and waits frame by frame for the load to finish. Only
        /// then does the encounter dialog appear, with the boss name and level filled into
        /// RAID_BATTLE_ENTER_MSG. Accepting calls SendEncounter and declining calls SendInitEscape.
        /// </summary>
        private IEnumerator UpdateRaidEncounterPhase()
        {
            ScenePhase = BattleScenePhase.RaidEncounter;

            // BGMのフェードアウト
            float bgmFadeOutTime = 0.5f;
            SoundManager.Instance.FadeOutBGM(bgmFadeOutTime);
            yield return new WaitForSeconds(bgmFadeOutTime);

            StartCoroutine(_animationCtrl.PlayRaidEncounterAnimation());
            yield return new WaitForSeconds(2.0f);

            // BGM の読み込み
            SoundManager.Instance.LoadBGM("BGM003");
            while(!SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }

            PlayerBattleResultModel model = DataModelManager.Instance.PlayerBattleResultModel;
            string msg = string.Format(RAID_BATTLE_ENTER_MSG, model.RaidBossName, model.RaidBossLevel);
            _dialogCtrl.CreateRaidEncounterDialog(msg, SendEncounter, SendInitEscape);
        }

        /// <summary>
        /// Resolves and animates the player's attack on the enemy, then writes the player's attack
        /// log. SkillOne uses the equipped skill. When UsePlayersSkill returns null, the method
        /// recurses once as a Normal attack and returns, so only the inner call writes the log. The
        /// model decides hit and critical; an evasion plays the enemy's dodge instead of any
        /// effect.
        /// </summary>
        protected IEnumerator AttackEnemy(PlayerBattleInfoModel battleModel, PlayerAttackType atkType)
        {
            switch(atkType)
            {
                case PlayerAttackType.SkillOne:
                {
                    UserSkillEquipments skill = battleModel.UsePlayersSkill();
                    //存在するスキルをしていしていない場合は通常攻撃
                    if(skill == null)
                    {
                        yield return StartCoroutine(AttackEnemy(battleModel, PlayerAttackType.Normal));
                        yield break;
                    }

                    //命中判定
                    if(battleModel.IsEnemyEvasion())
                    {
                        yield return StartCoroutine(_enemyCtrl.StartEscapeAnimation());
                    }
                    else
                    {
                        // skill_type is split by position: the first character is pos, the next
                        // two are num and the rest is type, so "1023" gives pos 1, num 2, type 3.
                        int pos = int.Parse(skill.skill_type.Substring(0,1));
                        int num = int.Parse(skill.skill_type.Substring(1,2));
                        int type = int.Parse(skill.skill_type.Substring(3));
                        yield return StartCoroutine(_effectCtrl.ShowSkillEffect(pos, num, type));
                        //クリティカル判定
                        if(battleModel.IsAttackCritical())
                        {
                            yield return StartCoroutine(_effectCtrl.ShowCriticalEffect());
                        }
                        // The enemy HP gauge starts dropping 0.3 seconds into
                        // RequestShowEnemyDamageEffect, after the hit and critical effects.
                        yield return StartCoroutine(RequestShowEnemyDamageEffect(0.3f));
                    }

                    break;
                }
                case PlayerAttackType.Normal:
                default:
                {
                    // StrikeEnemy settles the normal attack in the model before evasion and
                    // critical are read from it.
                    battleModel.StrikeEnemy();
                    //命中判定
                    if(battleModel.IsEnemyEvasion())
                    {
                        yield return StartCoroutine(_enemyCtrl.StartEscapeAnimation());
                    }
                    else
                    {
                        yield return StartCoroutine(_effectCtrl.ShowAttackEffect());
                        //クリティカル判定
                        if(battleModel.IsAttackCritical())
                        {
                            yield return StartCoroutine(_effectCtrl.ShowCriticalEffect());
                        }
                        yield return StartCoroutine(RequestShowEnemyDamageEffect(0.3f));
                    }
                    break;
                }
            }
            
            //メッセージ処理
            _messageCtrl.OutputBattleLog(battleModel.CreatePlayerAttackLog());
        }

        /// <summary>
        /// Resolves the enemy's counterattack in the model, then plays the enemy attack animation.
        /// On a player evasion that animation gets true and is followed by the player's dodge. Ends
        /// with the enemy attack log.
        /// </summary>
        protected IEnumerator AttackPlayer(PlayerBattleInfoModel battleModel)
        {
            //攻撃処理
            battleModel.AttackPlayer();

            //命中判定
            if(battleModel.IsPlayerEvasion())
            {
                yield return StartCoroutine(_enemyCtrl.StartAttackAnimation(true));            
                yield return StartCoroutine(_playerCtrl.StartEscapeAnimation());
            }
            else
            {
                yield return StartCoroutine(_enemyCtrl.StartAttackAnimation());
                //クリティカルはダメージ画面側で再生
            }
            
            //メッセージ処理
            _messageCtrl.OutputBattleLog(battleModel.CreateEnemyAttackLog());     
        }
        
        /// <summary>
        /// Sends the battle result. The saved battle data is deleted only after the server accepts
        /// it. Server errors and maintenance resend once the player closes the maintenance dialog, and
        /// other failures let the player retry from a dialog.
        /// </summary>
        protected void SendBattleResult()
        {
            // Result keeps StandBy-only input and Update's finish check from running while the
            // request and any retry are pending.
            ScenePhase = BattleScenePhase.Result;
            BattleAPI battleAPI = APIManager.Instance.BattleAPI;
            battleAPI.APIPlayerBattleResult(resultModel => 
            {
                // An API failure or an unparseable reply keeps the saved battle data, and the
                // dialog's callback calls this method again.
                if(!resultModel.IsAPISuccess() || resultModel.IsParseFailure)
                {
                    DialogManager dialogManager = DialogManager.Instance;
                    dialogManager.SetLabel("はい", "いいえ", "閉じる");
                    dialogManager.ShowSubmitDialog(Message.BattleResultFailure, b => SendBattleResult());
                    return;
                }
                DataModelManager.Instance.PlayerBattleInfoModel.DeleteSaveData();

                StartCoroutine(UpdateResultPhase());
            }
            ,() => {
                if(battleAPI.APIErrorStatus == APIErrorStatus.InternalServerError || battleAPI.APIErrorStatus == APIErrorStatus.ServerMaintenance)
                {
                    // Resends once the player has closed the maintenance dialog that the request
                    // showed for a server error or maintenance.
                    SendBattleResult();
                    return;
                }
                // Any other error status offers the same retry dialog.
                DialogManager dialogManager = DialogManager.Instance;
                dialogManager.SetLabel("はい", "いいえ", "閉じる");
                dialogManager.ShowSubmitDialog(Message.BattleResultFailure, b => SendBattleResult() );
            });
        }

        /// <summary>
        /// Asks the server to enter the encountered raid. A parse failure offers a retry. An API or
        /// request failure goes to the enemy search page through a dialog, and a server error or
        /// maintenance goes there directly. On success the raid battle id is stored and control
        /// moves to the raid controller.
        /// </summary>
        private void SendEncounter()
        {
            RaidBattleAPI rbAPI = APIManager.Instance.RaidBattleAPI;
            rbAPI.CallEncounter((raidBattlesModel) => 
            {
                if(raidBattlesModel.IsParseFailure)
                {
                    DialogManager dialogManager = DialogManager.Instance;
                    dialogManager.SetLabel("はい", "いいえ", "閉じる");
                    dialogManager.ShowSubmitDialog(Message.ApiRetry, b => SendEncounter());
                    return;
                }
                if(!raidBattlesModel.IsAPISuccess() || !raidBattlesModel.IsRequestSuccess)
                {
                    DialogManager dialogManager = DialogManager.Instance;
                    dialogManager.SetLabel("はい", "いいえ", "閉じる");
                    dialogManager.ShowSubmitDialog(Message.RaidBattleEncounterFailure, b => UpdateSceneChangePhase(API.BaseAPI.CreateSearchEnemyPageUrl()));
                    return;
                }
                // 成功なのでペアライド中のボスを記憶する
                raidBattlesModel.SaveHstRaidBattleId();
                InitRaidBattleSceneController();
            }, () => {

                if(rbAPI.APIErrorStatus == APIErrorStatus.InternalServerError || rbAPI.APIErrorStatus == APIErrorStatus.ServerMaintenance)
                {
                    UpdateSceneChangePhase(API.BaseAPI.CreateSearchEnemyPageUrl());
                    return;
                }
                DialogManager dialogManager = DialogManager.Instance;
                dialogManager.SetLabel("はい", "いいえ", "閉じる");
                dialogManager.ShowSubmitDialog(Message.RaidBattleEncounterFailure, b => UpdateSceneChangePhase(API.BaseAPI.CreateSearchEnemyPageUrl()));
            });
        }

        /// <summary>
        /// Declines the raid encounter on the server. Unlike SendEncounter, an API failure is
        /// checked before a parse failure, and only the parse failure offers a retry. Success
        /// discards the stored raid battle id and opens the enemy search page. A server error or
        /// maintenance returns to the my page; other failures go through
        /// ExecInitEscapeFailureAction.
        /// </summary>
        private void SendInitEscape()
        {
            RaidBattleAPI rbAPI = APIManager.Instance.RaidBattleAPI;
            rbAPI.CallInitEscape((raidBattlesModel) => 
            {   
                if(!raidBattlesModel.IsAPISuccess())
                {
                    ExecInitEscapeFailureAction();
                    return ;
                }
                if(raidBattlesModel.IsParseFailure)
                {
                    DialogManager dialogManager = DialogManager.Instance;
                    dialogManager.SetLabel("はい", "いいえ", "閉じる");
                    dialogManager.ShowSubmitDialog(Message.ApiRetry, b => SendInitEscape());
                    return;
                }
                // 成功なのでペアライド中のボスを破棄する
                raidBattlesModel.DeleteHstRaidBattleId();
                UpdateSceneChangePhase(API.BaseAPI.CreateSearchEnemyPageUrl());
            }, () => {
                if(rbAPI.APIErrorStatus == APIErrorStatus.InternalServerError || rbAPI.APIErrorStatus == APIErrorStatus.ServerMaintenance)
                {
                    ReturnToMyPage();
                    return;
                }
                ExecInitEscapeFailureAction();
            });
        }

        public override void StartBattlePhase(PlayerAttackType atkType)
        {
            if (ScenePhase != BattleScenePhase.StandBy)
            {
                return;
            }
            
            // Switching to Battle before the coroutine starts makes further taps during the turn
            // return early.
            ScenePhase = BattleScenePhase.Battle;
            StartCoroutine(UpdateBattlePhase(atkType));
        }

        public override void ShowPossessingItemList()
        {
            if (ScenePhase != BattleScenePhase.StandBy)
            {
                return;
            }
            
            // The sub panel is set to block raycasts before the list is refreshed from the model
            // and shown.
            _subPanelCtrl.BlocksRaycasts = true;
            _itemListCtrl.UpdateAndShowList(DataModelManager.Instance.PlayerBattleInfoModel);
        }

        public override void StartRecoveryPhase(int mstItemId, int itemUseCount)
        {
            if (ScenePhase != BattleScenePhase.StandBy)
            {
                return;
            }

            // Recovery is set before any check, so no other action can start; each rejected case
            // below shows a toast and restores StandBy.
            ScenePhase = BattleScenePhase.Recovery;

            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            UserConsumptionPossessions userItemInfo = battleModel.FindItemInfo(mstItemId);
            if(userItemInfo == null)
            {
                CommonFunc.Instance.setToast(Define.Toast.Message.ConsumptionNotFound);
                ScenePhase = BattleScenePhase.StandBy;
                return;
            }

            // An item whose status IsStatusRecovered reports as already recovered is refused.
            if(battleModel.IsStatusRecovered(userItemInfo))
            {
                CommonFunc.Instance.setToast(Define.Toast.Message.ConsumptionUseAlert);
                ScenePhase = BattleScenePhase.StandBy;
                return;
            }
            ConsumptionPossessionsUse sendData = battleModel.CreateConsumpsionUseLog(mstItemId, itemUseCount);
            if(sendData == null)
            {
                CommonFunc.Instance.setToast(Define.Toast.Message.ConsumptionNotFound);
                ScenePhase = BattleScenePhase.StandBy;
                return;
            }
            // The phase stays Recovery while SendRecovery runs; ExecRecoveryFailureAction returns
            // it to StandBy on failure.
            SendRecovery(sendData);
        }

        public override void SearchEnemy()
        {
            PlayerBattleResultModel raidBossModel = DataModelManager.Instance.PlayerBattleResultModel;
            // A raid encounter recorded in the last result plays the encounter sequence instead of
            // leaving for the search page.
            if(raidBossModel.IsRaidEncountered())
            {
                StartCoroutine(UpdateRaidEncounterPhase());
            }
            else
            {
                UpdateSceneChangePhase(API.BaseAPI.CreateSearchEnemyPageUrl());  
            }
        }

        public override void StatusUp()
        {
            UpdateSceneChangePhase(API.BaseAPI.CreateStatusUpPageUrl());
        }

        /// <summary>
        /// On a critical hit, flashes the sub panel for 0.1 seconds, waits that long, then shakes
        /// the message area for animationTime. In every case the player's HP gauge then drops over
        /// 0.5 seconds.
        /// </summary>
        public override IEnumerator RequestShowPlayerDamageEffect(float animationTime)
        {   
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            if(battleModel.IsAttackCritical())
            {
                float flashTime = 0.1f;
                StartCoroutine(_subPanelCtrl.StartPlayerCriticalEffect(flashTime));
                yield return new WaitForSeconds(flashTime);
                _messageCtrl.ShakePosition(animationTime);   
            }
            _playerCtrl.StartHPGaugeReducationAnimation(battleModel.PlayerInfo.user_info, 0.5f);
        }

        public override IEnumerator RequestShowEnemyDamageEffect(float animationTime)
        {
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            // The delay lets the hit effect play before the enemy HP gauge drops over 0.5 seconds.
            yield return new WaitForSeconds(animationTime);
            _enemyCtrl.StartHPGaugeReducationAnimation(battleModel.EnemyInfo.user_info, 0.5f);
        }

        public override void RequestShowEnemyAttackHitEffect(float animationTime)
        {
            PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
            _enemyCtrl.DamageAction(battleModel.EnemyInfo.user_info, animationTime);
        }

        /// <summary>
        /// Escape holds the phase so no other action starts while the dialog is open. Confirming
        /// marks the battle escaped and sends the result, which moves the phase to Result;
        /// cancelling restores StandBy.
        /// </summary>
        protected override void CreateEscapeDialog()
        {
            ScenePhase = BattleScenePhase.Escape;
            //ダイアログ生成
            _dialogCtrl.CreateSelectMessageDialog(ESCAPE_DIALOG_MESSAGE, 
            () => 
            {
                PlayerBattleInfoModel battleModel = DataModelManager.Instance.PlayerBattleInfoModel;
                battleModel.Escape();
                SendBattleResult();
            },
            () => 
            {
                ScenePhase = BattleScenePhase.StandBy;
            });
        }

        protected override void CreateRequestHelpDialog()
        {
        }
        
        private void CreateRaidBattleEnterDialog()
        {
            _dialogCtrl.CreateSelectMessageDialog(RAID_BATTLE_ENTER_MSG, 
            () =>
            {
               SendInitEscape();
            }, 
            () =>
            {
               SendEncounter();
            });
        }

        /// <summary>
        /// On resume, reloads and logs in, then brings the battle model up to date with the login's
        /// server time and passing time. A Result phase drops back to StandBy and returns, so
        /// Update's finish check runs again. Otherwise any unconfirmed consumption use is resent.
        /// </summary>
        protected override void ExecDerivativeResumeAction()
        {
            PreLoadAssetBundleAndLogin(loginModel =>{
                    
                // 戦闘（バトルモデル）の再開
                PlayerBattleInfoModel battleModel =  DataModelManager.Instance.PlayerBattleInfoModel;
                battleModel.ResumeBattle(loginModel.ServerTime, loginModel.PassingTime);
                
                // フェイズの変更
                if (ScenePhase == BattleScenePhase.Result)
                {
                    //リザルトフェイズからの復帰の場合フェイズを進める
                    ScenePhase = BattleScenePhase.StandBy;             
                    return;
                }

                //消費アイテム回復の確認
                ConsumptionPossessionsUse consumptionPossessionsUse = battleModel.GetLastUsedConsumptionInfo();
                if(consumptionPossessionsUse != null)
                {
                    //送信する
                    SendRecovery(consumptionPossessionsUse);                   
                }
            });
        }

        /// <summary>
        /// The recovery status name comes from the battle model and is passed into the item list's
        /// confirmation dialog.
        /// </summary>
        public override void RequestCreateRecoveryStatusName(int itemUseCount, ItemObjController itemObjCtrl)
        {
            //表示名作成を一回に集約　バトルとレイドを同メソッドで判別できる仕組みが再開まで思いつかないため。
            _itemListCtrl.ShowConfirmDialog(itemUseCount, itemObjCtrl, DataModelManager.Instance.PlayerBattleInfoModel.CreateRecoveryStatusName(itemObjCtrl.MstItemID));
        }

        protected override void ExecRecoveryFailureAction()
        {
            //失敗の場合保存データを削除
            DataModelManager.Instance.PlayerBattleInfoModel.DeleteLastUsedConsumptionInfo();
            ScenePhase = BattleScenePhase.StandBy;
        }

        /// <summary>
        /// Copies every shared sub controller to a new RaidBattleSceneController on the same
        /// GameObject, then destroys this component, so afterwards only the raid controller handles
        /// the battle.
        /// </summary>
        private void InitRaidBattleSceneController()
        {
            RaidSceneCtrl = gameObject.AddComponent<RaidBattleSceneController>();
            RaidSceneCtrl.PlayerCtrl = _playerCtrl;
            RaidSceneCtrl.EnemyCtrl = _enemyCtrl;
            RaidSceneCtrl.MessageCtrl = _messageCtrl;
            RaidSceneCtrl.JoinedFriendCtrl = _joinedFriendCtrl;
            RaidSceneCtrl.ButtonCtrl = _buttonCtrl;
            RaidSceneCtrl.EffectCtrl = _effectCtrl;
            RaidSceneCtrl.TimeCtrl = _timeCtrl;
            RaidSceneCtrl.AnimationCtrl = _animationCtrl;
            RaidSceneCtrl.ItemListCtrl = _itemListCtrl;
            RaidSceneCtrl.DialogCtrl = _dialogCtrl;
            RaidSceneCtrl.ResultCtrl = _resultCtrl;
            RaidSceneCtrl.SubPanelCtrl = _subPanelCtrl;
            Destroy(this);
        }

        private void ExecInitEscapeFailureAction()
        {
            // The stored raid battle id is dropped before the failure dialog, whose callback
            // returns to the my page.
            DataModelManager.Instance.RaidBattlesModel.DeleteHstRaidBattleId();
            DialogManager dialogManager = DialogManager.Instance;
            dialogManager.SetLabel("はい", "いいえ", "閉じる");
            dialogManager.ShowSubmitDialog(Message.RaidBattleInitEscapeFailure, b => ReturnToMyPage());
        }
    }
}
