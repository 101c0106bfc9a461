using System.Collections;
using UnityEngine;
using GameManager;
using Model;
using API;
using Define;
using ObjectController;
using BattleController;
using Utils;
using ResponceData;

namespace SceneController {
	/// <summary>
	/// Scene controller base.
	/// </summary>
	public abstract class BaseBattleSceneController : BaseSceneController {

		/// <summary>
		/// Battle scene phase.
		/// </summary>
		public enum BattleScenePhase {
			Initialize,			// 初期化
			StandBy,			// 待機中
			Battle,				// バトル中
			OnBattleAnimation,	// バトルアニメーション中
			Recovery,			// 回復中
			WinAnimation,		// 勝利演出中
			Result,				// リザルト
			Win,				// 勝利
			Stun,				// 気絶確定状態
			Escape,				// 逃げる
			TimeOut,			// 時間切れ
			Confirm,			// 確認中
			RaidEncounter,		// レイドバトル
			ApiWaiting,			// Api待機
			SceneChange,		// シーン遷移
			ImageDlFilure,		// 画像のDL失敗
		}

		/// <summary>
		/// Types of player attack.
		/// </summary>
		public enum PlayerAttackType {
			Normal,			// 通常攻撃
			SkillOne,		// スキル１攻撃
			None			// なし（衝撃波危険回避を使用した）
		}

		/// <summary>
		/// 画像のダウンロードが失敗した際のダイアログのメッセージ
		/// </summary>
		private const string TEXTURE_DL_FAILURE_DIALOG_MESSAGE = "相手が見つからなかったようだ。\n次の相手を探しにいくぜ！";

		/// <summary>
		/// プレイヤーコントローラー
		/// </summary>
		[SerializeField] protected BattlePlayerObjController _playerCtrl;

		/// <summary>
		/// エネミーコントローラー
		/// </summary>
		[SerializeField] protected BattleEnemyObjController _enemyCtrl;

		/// <summary>
		/// 演出用テキストコントローラー
		/// </summary>
		[SerializeField] protected BattleMessageObjController _messageCtrl;

		/// <summary>
		/// ボタンコントローラー
		/// </summary>
		[SerializeField] protected BattleButtonController _buttonCtrl;

		/// <summary>
		/// 一緒に戦ってくれる仲間の一覧表示用のコントローラー
		/// </summary>
		[SerializeField] protected JoinedFriendController _joinedFriendCtrl;

		/// <summary>
		/// エフェクトコントローラー
		/// </summary>
		[SerializeField] protected BattleEffectController _effectCtrl;

		/// <summary>
		/// タイムコントローラー
		/// </summary>
		[SerializeField] protected BattleTimeController _timeCtrl;

		/// <summary>
		/// アニメーションコントローラー
		/// </summary>
		[SerializeField] protected BattleAnimationController _animationCtrl;

		/// <summary>
		/// アイテムリストコントローラー
		/// </summary>
		[SerializeField] protected BattleItemListController _itemListCtrl;

		/// <summary>
		/// ダイアログコントローラー
		/// </summary>
		[SerializeField] protected BattleDialogController _dialogCtrl;

		/// <summary>
		/// リザルトコントローラー
		/// </summary>
		[SerializeField] protected BattleResutlController _resultCtrl;

		/// <summary>
		/// 状態表示用のパネルコントローラー
		/// </summary>
		[SerializeField] protected BattleSubPanelController _subPanelCtrl;

		/// <summary>
		/// バトルシーン処理フェーズ用変数
		/// </summary>
		protected BattleScenePhase ScenePhase = BattleScenePhase.Initialize;

		/// <summary>
		/// ネットフロー検証用変数
		/// </summary>
		protected bool OnConnection = false;

		/// <summary>
		/// バトルフェーズを開始する
		/// </summary>
		public abstract void StartBattlePhase(PlayerAttackType atkType);

		/// <summary>
		/// アイテムリストを表示する
		/// </summary>
		public abstract void ShowPossessingItemList();

		/// <summary>
		/// 回復フェーズを開始する
		/// </summary>
		/// <param name="mstItemId">消費アイテムid</param>
		/// <param name="itemUseCount">> 消費アイテム使用数</param>
		public abstract void StartRecoveryPhase(int mstItemId, int itemUseCount);

		/// <summary>
		/// プレイヤーに対するエフェクト処理を呼び出す
		/// </summary>
		/// <param name="animationTime">プレイヤーの攻撃アニメーションして経過時間</param>
		public abstract IEnumerator RequestShowPlayerDamageEffect(float animationTime);

		/// <summary>
		/// エネミーに対するエフェクト処理呼び出す
		/// </summary>
		/// <param name="animationTime">プレイヤーの攻撃アニメーションして経過時間</param>
		public abstract IEnumerator RequestShowEnemyDamageEffect(float animationTime);

		/// <summary>
		/// 敵の攻撃ヒットエフェクトを呼び出す
		/// </summary>
		/// <param name="animationTime">エネミーの攻撃アニメーションして経過時間</param>
		public abstract void RequestShowEnemyAttackHitEffect(float animationTime);

		/// <summary>
		/// 逃げるダイアログを生成する
		/// </summary>
		protected abstract void CreateEscapeDialog();

		/// <summary>
		/// 救援要請ダイアログを生成する
		/// </summary>
		protected abstract void CreateRequestHelpDialog();

		/// <summary>
		/// 回復ステータスの表示を呼び出す
		/// </summary>
		/// <param name="itemUseCount">想定したアイテムの使用個数</param>
		/// <param name="itemObjCtrl">回復要素アイテム</param>
		public abstract void RequestCreateRecoveryStatusName(int itemUseCount, ItemObjController itemObjCtrl);

		/// <summary>
		/// 回復失敗時の処理
		/// </summary>
		protected abstract void ExecRecoveryFailureAction();


		/// /////////////////////////////////////
		/// プロパティ
		/// /////////////////////////////////////
		/// <summary>
		/// プレイヤーコントローラーを設定する
		/// </summary>
		public BattlePlayerObjController PlayerCtrl { set { _playerCtrl = value; } }

		/// <summary>
		/// エネミーコントローラーを設定する
		/// </summary>
		public BattleEnemyObjController EnemyCtrl { set { _enemyCtrl = value; } }

		/// <summary>
		/// 演出用テキストコントローラーを設定する
		/// </summary>
		public BattleMessageObjController MessageCtrl { set { _messageCtrl = value; } }

		/// <summary>
		/// ボタンコントローラーを設定する
		/// </summary>
		public BattleButtonController ButtonCtrl { set { _buttonCtrl = value; } }

		/// <summary>
		/// 一緒に戦ってくれる仲間の一覧表示用のコントローラーを設定する
		/// </summary>
		public JoinedFriendController JoinedFriendCtrl { set { _joinedFriendCtrl = value; } }

		/// <summary>
		/// エフェクトコントローラーを設定する
		/// </summary>
		public BattleEffectController EffectCtrl { set { _effectCtrl = value; } }

		/// <summary>
		/// タイムコントローラーを設定する
		/// </summary>
		public BattleTimeController TimeCtrl { set { _timeCtrl = value; } }

		/// <summary>
		/// アニメーションコントローラーを設定する
		/// </summary>
		public BattleAnimationController AnimationCtrl { set { _animationCtrl = value; } }

		/// <summary>
		/// アイテムリストコントローラーを設定する
		/// </summary>
		public BattleItemListController ItemListCtrl { set { _itemListCtrl = value; } }

		/// <summary>
		/// ダイアログコントローラーを設定する
		/// </summary>
		public BattleDialogController DialogCtrl { set { _dialogCtrl = value; } }

		/// <summary>
		/// リザルトコントローラーを設定する
		/// </summary>
		public BattleResutlController ResultCtrl { set { _resultCtrl = value; } }

		/// <summary>
		/// 状態表示用のパネルコントローラーを設定する
		/// </summary>
		public BattleSubPanelController SubPanelCtrl { set { _subPanelCtrl = value; } }

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected virtual void Awake () {
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected virtual void Start() {

			// Any web view left visible by the previous scene is hidden before this battle scene
			// starts drawing.
			WebviewManager.Instance.HideWebview();

			// シーン遷移終了
			SceneLoder.IsSceneLoadFinished = true;

			// 未使用アセットをアンロード
			ResourceManager.Instance.UnloadUnusedAssets();

			// Initialization runs as a coroutine so that derived scenes can spread setup across
			// frames. The base version only yields once.
			StartCoroutine(UpdateInitiarizePhase());
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		protected virtual void Update() {
		}


		/// <summary>
		/// 初期化フェーズを更新する
		/// </summary>
		protected virtual IEnumerator UpdateInitiarizePhase() {
			// This default only waits one frame. Derived scenes override it to do the real setup
			// and move the phase past Initialize.
			yield return null;
		}

		/// <summary>
		/// バトルフェーズを更新する
		/// </summary>
		/// <param name="atkType">プレイヤーの攻撃タイプ</param>
		protected virtual IEnumerator UpdateBattlePhase(PlayerAttackType atkType) {
			// This is a no-op default. Derived scenes supply the battle sequence for the given
			// attack type.
			yield return null;
		}

		/// <summary>
		/// 回復フェーズを更新する
		/// </summary>
		/// <param name="consumptionId">消費アイテムid</param>
		/// <param name="consumptionUseInfo">消費アイテム使用情報</param>
		protected virtual IEnumerator UpdateRecoveryPhase(int consumptionId, ConsumpsionUseInfo consumptionUseInfo) {
			// This is a no-op default. It is reached from SendRecovery only after the server has
			// accepted the item use and the response has passed its checks.
			yield return null;
		}

		/// <summary>
		/// 勝利アニメーションフェーズを更新する
		/// </summary>
		protected virtual IEnumerator UpdateWinAnimationPhase() {
			yield return null;
		}

		/// <summary>
		/// リザルトフェーズを更新する
		/// </summary>
		protected virtual IEnumerator UpdateResultPhase() {
			yield return null;
		}

        /// <summary>
        /// Update the escape phase.
        /// </summary>
        protected virtual IEnumerator UpdateEscapePhase() {
            yield return null;
        }

        /// <summary>
        /// Update the time out phase.
        /// </summary>
        protected virtual IEnumerator UpdateTimeOutPhase() {
			yield return null;
		}

		/// <summary>
		/// シーン遷移フェーズを更新する
		/// </summary>
		protected void UpdateSceneChangePhase(string url) {
			// The phase is set before loading, so phase-guarded handlers such as ShowEscapeDialog
			// ignore input while the scene is changing.
			ScenePhase = BattleScenePhase.SceneChange;
			WebviewManager.Instance.NextPageURL = url;
			SceneLoder.Instance.LoadScene("ToWebScene");
		}

		/// <summary>
		/// 画像のDL失敗フェーズを更新する
		/// </summary>
		public void UpdateImageDlFilurePhase() {
			// The failure dialog can be requested more than once, for example by several images
			// failing. This guard keeps it to one dialog and one scene change.
			if( ScenePhase == BattleScenePhase.ImageDlFilure ) { return; }
			ScenePhase = BattleScenePhase.ImageDlFilure;

			// The countdown is stopped first so a timeout cannot start its own phase while the
			// failure dialog is open.
			_timeCtrl.StopCountDown();
			_dialogCtrl.ShowTextureDLFailureDialog(
				TEXTURE_DL_FAILURE_DIALOG_MESSAGE,
				() => {
					// 次の画面に遷移
					UpdateSceneChangePhase(BaseAPI.CreateSearchEnemyPageUrl());
				}
			);
		}

		/// <summary>
		/// 回復を送信する
		/// </summary>
		/// <param name="usedConsumptionInfo">回復送信用データ</param>
		protected virtual void SendRecovery(SendData.ConsumptionPossessionsUse usedConsumptionInfo) {
			// This marks a request as in flight. Only the raid scene clears it again.
			OnConnection = true;
			APIManager.Instance.BattleAPI.APIUserConsumpsionPossessionsUse(
				usedConsumptionInfo,
				(UserConsumptionPossessionsUseModel consumpsionModel) => {
					// A failed API result goes straight to the derived failure handling, with no
					// retry offered.
					if ( !consumpsionModel.IsAPISuccess() ) {
						ExecRecoveryFailureAction();
						return;
					}

					// A response that could not be parsed, or whose auth hash does not match, is
					// treated as untrustworthy. The same request is offered for resending instead
					// of being applied.
					if ( consumpsionModel.IsParseFailure || !consumpsionModel.CompareAuthHashCode()) {
						DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
						DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry, (b) => {
							// The retry runs whichever button is pressed, because the callback
							// ignores its argument. It resends the same data, which can repeat
							// without limit.
							SendRecovery(usedConsumptionInfo);
						});
						return;
					}

					// The id passed on comes from the request data, not from the response.
					StartCoroutine( UpdateRecoveryPhase(usedConsumptionInfo.user_consumption_possession.id, consumpsionModel.ConsumpsionUseInfo) );
				},
				() => {
					// Server errors and maintenance fail at once without a dialog. Any other
					// transport error shows a dialog first and then fails.
					if( APIManager.Instance.BattleAPI.APIErrorStatus == APIErrorStatus.InternalServerError ||
						APIManager.Instance.BattleAPI.APIErrorStatus == APIErrorStatus.ServerMaintenance ) {
						// サーバーエラー、またはメンテナンス中の場合
						ExecRecoveryFailureAction();

					} else {
						DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
						DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiError, (b) => {
							ExecRecoveryFailureAction();
						});
					}
				}
			);
		}

		/// <summary>
		/// Shows the escape dialog.
		/// </summary>
		public void ShowEscapeDialog() {

			// Dialogs may only open while the battle is idle. Switching to Confirm blocks a second
			// dialog, and other phase-guarded input, until the derived dialog sets the phase back.
			if(ScenePhase != BattleScenePhase.StandBy) {
				return;
			}
			ScenePhase = BattleScenePhase.Confirm;
			this.CreateEscapeDialog();
		}

		/// <summary>
		/// Shows the reqest help dialog.
		/// </summary>
		public void ShowReqestHelpDialog() {

			// This is the same StandBy guard as the escape dialog, so the two dialogs can never be
			// open together.
			if(ScenePhase != BattleScenePhase.StandBy) {
				return;
			}
			ScenePhase = BattleScenePhase.Confirm;
			this.CreateRequestHelpDialog();
		}

		/// <summary>
		/// マイページへ戻ります。
		/// </summary>
		public void ReturnToMyPage() {
			// マイページへ遷移する
			UpdateSceneChangePhase(BaseAPI.CreateMyPageUrl());

			// レイドの受注情報を削除する
			DataModelManager.Instance.RaidBattlesModel.DeleteHstRaidBattleId();
		}

		/// <summary>
		/// 次の敵を探します。
		/// </summary>
		public virtual void SearchEnemy() {}

		/// <summary>
		/// ステータスアップ画面を表示します。
		/// </summary>
		public virtual void StatusUp() {}

		/// <summary>
		/// 選択肢有りダイアログを生成します。
		/// </summary>
		public SelectDialogObjController CallCreateSelectDialog() {
			// This is the default size, 500 by 220, used by the parameterless overload.
			return _dialogCtrl.CreateSelectDialog(500f, 220f);
		}

		/// <summary>
		/// 選択肢有りダイアログを生成します。（大きさ指定あり）
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public SelectDialogObjController CallCreateSelectDialog(float width, float height) {
			return _dialogCtrl.CreateSelectDialog(width, height);
		}

		/// <summary>
		/// 確認ダイアログを生成します。
		/// </summary>
		public SubmitDialogObjController CallCreateSubmitDialog() {
			// This uses the same 500 by 220 default as the select dialog.
			return _dialogCtrl.CreateSubmitDialog(500f, 220f);
		}

		/// <summary>
		/// 確認ダイアログを生成します。（大きさ指定あり）
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public SubmitDialogObjController CallCreateSubmitDialog(float width, float height) {
			return _dialogCtrl.CreateSubmitDialog(width, height);
		}


		/// <summary>
		/// 結果を窓に表示します。マイページへ戻るボタンと次の敵を探すボタンが付きます。
		/// </summary>
		/// <param name="contentRect">窓の中身</param>
		/// <param name="style">窓の色</param>
		public BaseDialogObjController CreateAiryWindow(RectTransform contentRect, AiryStyle style) {
			SelectDialogObjController window = _dialogCtrl.CreateSelectDialog(620f, 450f);
			window.GetComponent<UnityEngine.UI.Image>().color = (style == AiryStyle.BLUE) ? new Color(0.6f, 0.8f, 1f) : Color.white;
			window.SetContent(contentRect);
			window.CreateAndSetButtonImages("btn_mypage", "btn_continue");
			window.SetCallbacks(ReturnToMyPage, SearchEnemy);
			return window;
		}

		/// <summary>
		/// Raises the destroy event.
		/// シーンの破棄時に呼ばれます。
		/// </summary>
		protected virtual void OnDestroy() {
			Debug.Log("destroy WorkSceneController instance");
		}

		/// <summary>
		/// 派生クラスでオーバーライドしてポーズ時の動作を記述する
		/// </summary>
		protected override void ExecDerivativePauseAction() {

		}

		/// <summary>
		/// 派生クラスでオーバーライドしてレジューム時の動作を記述する
		/// </summary>
		protected override void ExecDerivativeResumeAction() {

		}

		/// <summary>
		/// 子オブジェクトに自身のインスタンスを登録する
		/// </summary>
		protected void SetThisInstanceToChild() {
			// Every one of these serialized controllers must be assigned before this call, or a
			// null reference is thrown part way through. Note that the message, friend list, time,
			// animation, dialog and sub-panel controllers are not given the scene here.
			_playerCtrl.SceneCtrl = this;
			_enemyCtrl.SceneCtrl = this;
			_buttonCtrl.SceneCtrl = this;
			_effectCtrl.SceneCtrl = this;
			_itemListCtrl.SceneCtrl = this;
			_resultCtrl.SceneCtrl = this;
		}
	}
}
