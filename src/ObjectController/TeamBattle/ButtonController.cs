/*
 * Sets up three battle buttons by index (0 attack or hooting, 1 recovery or item throw, 2 boost):
 * their sprites, click listeners and whether they can be pressed. The setup depends on whether the
 * team-battle model reports the player as an outsider and on the battle phase. Start chooses the
 * first enabled state, using a coroutine that waits for the battle to begin when needed, and binds
 * the listeners. SetUpInsiderButtons later swaps the outsider bindings for insider ones. Clicks
 * are forwarded to the UIController found on the parent, and the attack and boost handlers shake
 * their button with iTween, each stopping the other's shake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ObjectController.TeamBattle;
using GameManager;
using Model;

namespace ObjectController.TeamBattle {
	/// <summary>
	/// ボタンコントローラー.内外でボタンのデザインや機能が違うのでその調整を行う
	/// </summary>
	public class ButtonController : MonoBehaviour {
		//ボタン配列
		[SerializeField]
		private Button[] ButtonArray;
		/// <summary>
		/// Assigned in Awake from the parent; the click handlers call it without a null check.
		/// </summary>
		private UIController UICtrl;
		/// <summary>
		/// Set while the attack button is shaking so repeated clicks don't restart the tween;
		/// cleared by StopShakeAttackButton.
		/// </summary>
		private bool OnShakeAttackBtn;
		private bool OnShakeBoostBtn;

		/// <summary>
		/// 戦闘外ボタンのセットアップ.
		/// </summary>
		public void SetUpInsiderButtons()
		{
			var rMgr = ResourceManager.Instance;
			// 攻撃ボタンに切り替え
			ButtonArray[0].GetComponent<Image>().sprite = rMgr.LoadAsset<Sprite> ("btn_gvg_attack");
			// Removes the outsider handler that Start added, so a click doesn't run both hooting
			// and attack.
			ButtonArray [0].onClick.RemoveListener (OnClickHooting);
			ButtonArray [0].onClick.AddListener (OnClickMoveAndAttack);
			//回復に切り替え
			ButtonArray[1].GetComponent<Image>().sprite = rMgr.LoadAsset<Sprite> ("btn_gvg_recovery");
			ButtonArray [1].onClick.RemoveListener (OnClickThrow);
			ButtonArray [1].onClick.AddListener (OnClickRecover);
			// The boost button, hidden for outsiders in Start, is shown again.
			ButtonArray [2].gameObject.SetActive (true);
		}

		/// <summary>
		/// ボタン制御(内)
		/// 戦闘中のみ有効にする.
		/// </summary>
		public void EnableOrDisableAttackButton(bool isEnable)
		{
			// For outsiders button 0 is the hooting button, so this toggle does nothing;
			// EnableOrDisableHootingButton is its mirror.
			if (DataModelManager.Instance.TeamBattlesModel.IsOutsider ()) {
				return;
			}
			ButtonArray [0].interactable = isEnable;
		}

		/// <summary>
		/// ボタンの制御.
		/// </summary>
		public void EnableOrDisableItemButton(bool isEnable)
		{
			// There is no role check, so this applies to insiders and outsiders alike.
			ButtonArray [1].interactable = isEnable;
		}

		/// <summary>
		/// ブーストボタンの制御(内).
		/// </summary>
		public void EnableOrDisableBoostButton(bool isEnable)
		{
			ButtonArray [2].interactable = isEnable;
		}

		/// <summary>
		/// ボタンの制御(外).
		/// </summary>
		public void EnableOrDisableHootingButton(bool isEnable)
		{
			if (!DataModelManager.Instance.TeamBattlesModel.IsOutsider ()) {
				return;
			}
			ButtonArray [0].interactable = isEnable;
		}

		public void ShowOrHideBoostButton(bool isEnable)
		{
			if (DataModelManager.Instance.TeamBattlesModel.IsOutsider ()) {
				return;
			}
			// Only insiders have their boost button visibility changed; outsiders keep it hidden.
			ButtonArray [2].gameObject.SetActive (isEnable);
		}

		/// <summary>
		/// ボタンを全て使用出来ないようにする.
		/// </summary>
		public void DisableAllButtons()
		{
			foreach(var button in ButtonArray){
				button.interactable = false;
			}
		}

		/// <summary>
		/// ボタンを止める.
		/// </summary>
		public void StopShakeAttackButton()
		{
			OnShakeAttackBtn = false;
			// Cancels the 10 second shake early and puts the button back at local zero, which is
			// taken as its resting position.
			iTween.Stop (ButtonArray [0].gameObject);
			ButtonArray [0].GetComponent<RectTransform> ().localPosition = Vector3.zero;
		}

		/// <summary>
		/// ボタンを止める.
		/// </summary>
		public void StopShakeBoostButton()
		{
			OnShakeBoostBtn = false;
			iTween.Stop (ButtonArray [2].gameObject);
			ButtonArray [2].GetComponent<RectTransform> ().localPosition = Vector3.zero;
		}

		/// <summary>
		/// 行軍同時攻撃ボタンが押された時の処理.
		/// </summary>
		private void OnClickMoveAndAttack()
		{
			// 攻撃タップ.
			UICtrl.RequestMoveAndAttack();
			// The request and sound happen on every click; only the shake is guarded by the flag.
			GameManager.SoundManager.Instance.PlayOneShotSE("se_call", 0);

			// ボタンの振動処理.
			if(OnShakeAttackBtn){
				return;
			}
			OnShakeAttackBtn = true;
			ShakeButton (ButtonArray[0].gameObject);
			// Starting the attack shake stops any boost shake, so the two don't shake together.
			StopShakeBoostButton ();
		}

		/// <summary>
		/// ブースト同時攻撃ボタンが押された時の処理.
		/// </summary>
		private void OnClickBoost()
		{
			UICtrl.RequestBoostAndAttack ();
			GameManager.SoundManager soundMgr = GameManager.SoundManager.Instance;
			soundMgr.PlayOneShotSE("se_call", 0);
			// ボタンの振動処理.
			if(OnShakeBoostBtn){
				return;
			}
			OnShakeBoostBtn = true;
			ShakeButton (ButtonArray[2].gameObject);
			StopShakeAttackButton ();
		}

		/// <summary>
		/// 回復ボタンが押された時の処理.
		/// </summary>
		private void OnClickRecover()
		{
			UICtrl.RequestShowPossessingItemList ();
		}

		/// <summary>
		/// 侵攻ボタンが押された時の処理.
		/// </summary>
		private void OnClickHooting()
		{
			UICtrl.RequestShowHootingMsgList ();
		}

		/// <summary>
		/// 投擲ボタンが押された時の処理.
		/// </summary>
		private void OnClickThrow()
		{
			UICtrl.RequestShowAtkItemList ();
		}

		private void Awake()
		{
			// Awake runs before Start, so UICtrl is set before any listener can fire.
			UICtrl = transform.parent.GetComponent<UIController>();
		}

		private void Start()
		{
			// Loads the click sound before any handler can play it.
			SoundManager.Instance.LoadSE ("se_call");
			var model = DataModelManager.Instance.TeamBattlesModel;
			// 戦闘前はボタン押下無し.
			if (model.IsBeforeBattle()) {
				// Before battle the coroutine keeps attack, item and boost disabled and turns them
				// on once the battle starts.
				StartCoroutine(UpdateBeforeBattleButtonControl());
			} 
			// 行動済みはボタン押下無し.

			else if (model.IsActEmptiy()) {
				EnableOrDisableAttackButton (false);
				EnableOrDisableBoostButton (false);
			}
			// 行動可能はボタン押下有り.
			else {
				EnableOrDisableAttackButton (true);
				if (model.CanBoost ()) {
					EnableOrDisableBoostButton (true);
				} 
				else {
					EnableOrDisableBoostButton (false);
				}	
			}

			// The boost listener is added for both roles, although outsiders then have the button
			// hidden.
			ButtonArray[2].onClick.AddListener (OnClickBoost);

			var rMgr = ResourceManager.Instance;
			// These listeners must be the same methods SetUpInsiderButtons removes, or both
			// handlers would stay attached.
			if (model.IsOutsider ()) {
				ButtonArray[0].GetComponent<Image>().sprite = rMgr.LoadAsset<Sprite> ("btn_gvg_hooting");
				ButtonArray [0].onClick.AddListener (OnClickHooting);
				ButtonArray[1].GetComponent<Image>().sprite = rMgr.LoadAsset<Sprite> ("btn_gvg_recovery");
				ButtonArray [1].onClick.AddListener (OnClickThrow);
				ButtonArray [2].gameObject.SetActive (false);
			} else {
				ButtonArray[0].GetComponent<Image>().sprite = rMgr.LoadAsset<Sprite> ("btn_gvg_attack");
				ButtonArray [0].onClick.AddListener (OnClickMoveAndAttack);
				ButtonArray[1].GetComponent<Image>().sprite = rMgr.LoadAsset<Sprite> ("btn_gvg_recovery");
				ButtonArray [1].onClick.AddListener (OnClickRecover);
			}
		}

		/// <summary>
		/// 戦闘が始まった後でボタンを使えるようにする.
		/// </summary>
		private IEnumerator UpdateBeforeBattleButtonControl()
		{
			// ボタンを無効化
			EnableOrDisableAttackButton(false);
			EnableOrDisableItemButton(false);
			EnableOrDisableBoostButton(false);
			// Checks the model once per frame until the before-battle phase ends.
			while (DataModelManager.Instance.TeamBattlesModel.IsBeforeBattle()) {
				yield return null;
			}
			// ボタンを有効化
			EnableOrDisableAttackButton(true);
			EnableOrDisableItemButton(true);
			// Boost follows CanBoost at the moment the battle starts.
			EnableOrDisableBoostButton(DataModelManager.Instance.TeamBattlesModel.CanBoost());
		}

		/// <summary>
		/// ボタンを揺らす関数.
		/// </summary>
		private void ShakeButton(GameObject gameObject)
		{
			//暫定対応
			var moveValue = 10;
			// The shake runs 10 seconds with an amplitude of 10 on x and y unless a Stop method
			// ends it first.
			var shakeTime = 10f;
			iTween.ShakePosition(gameObject, iTween.Hash (
				"x", moveValue,
				"y", moveValue,
				"islocal", true,
				"time", shakeTime));
		}
	}
}
