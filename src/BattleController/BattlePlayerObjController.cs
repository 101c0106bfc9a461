/*
 * Player status panel. It adds MP and action gauges to the HP gauge from the base class, plus
 * recovery effect objects and three avatar copies. SpriteSetting downloads the thumbnail and sets
 * _isTextureDLFinish when done. The gauge methods take UserInfo and do nothing when it is null.
 * Recovery, damage and escape animations are started from here.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Model;
using Utils;

namespace BattleController
{
	public class BattlePlayerObjController : BattleBaseObjController
	{
		/* Editor */
		[SerializeField]
		protected BattleGaugeObjController MPGaugeCtrl;
		[SerializeField]
		protected BattleGaugeObjController ActGaugeCtrl;
		[SerializeField]
		private BattleRecoveryObjController[] RecoveryObjCtrlArray;
		[SerializeField]
		private Image FrameImage;
		[SerializeField]
		private Image[] CharaAvatarArray;

		override protected void Awake()
		{
			base.Awake();

			GameManager.ResourceManager resources = GameManager.ResourceManager.Instance;
			FrameImage.sprite = resources.LoadAsset<Sprite> ("status_bg");
			// Steps by two, giving even entries sprite 01 and odd entries sprite 02. The array
			// length must be even, or i + 1 runs past the end.
			for(int i = 0; i < RecoveryObjCtrlArray.Length; i+=2) {
				RecoveryObjCtrlArray [i].SetSprite (resources.LoadAsset<Sprite>("recovery_effect_01"));
				RecoveryObjCtrlArray [i + 1].SetSprite (resources.LoadAsset<Sprite>("recovery_effect_02"));
			}
			for(int i = 0; i < CharaAvatarArray.Length; i++) {
				CharaAvatarArray[i].gameObject.SetActive(false);
			}
		}

		public override void Init(ResponceData.UserInfo info)
		{
			if (info == null) {
				return;
			}

			base.Init(info);
			MPGaugeCtrl.Init(info.mp, info.max_mp);
			ActGaugeCtrl.Init(info.act, info.max_act);
		}

		public IEnumerator SpriteSetting(string thumbnailPath)
		{
			// Cleared first so readiness stays false until the download finishes.
			_isTextureDLFinish = false;
			bool cacheTexture = true;
			int playerTexture = 0;
			yield return StartCoroutine (DownloadTexture(thumbnailPath, playerTexture, (Texture2D texture) => {
				// All copies share one sprite and get falling tints of 1, 0.75 and 0.5.
				Sprite createSprite = SpriteTool.CreateSprite(texture);
				for(int i = 0; i < CharaAvatarArray.Length; i++) {
					CharaAvatarArray[i].sprite = createSprite;
				}
				CharaAvatarArray[0].color = new Color(1f, 1f, 1f, 1f);
				CharaAvatarArray[1].color = new Color(0.75f, 0.75f, 0.75f, 0.75f);
				CharaAvatarArray[2].color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}, cacheTexture));

			_isTextureDLFinish = true;
		}

		public override void ShowAvatarImage()
		{
			CharaAvatarArray[0].gameObject.SetActive(true);
		}

		/// <summary>
		/// Runs two waves of recovery effects: even indices start first, then odd ones 0.1 s later.
		/// It then waits colorChangeTime*2 + delay = 0.3 s, about 0.5 s in total. time is passed to
		/// each effect.
		/// </summary>
		public IEnumerator RequestStartRecoveryAnimation(float time)
		{
			float colorChangeTime = 0.1f;
			float delay = 0.1f;

			GameManager.SoundManager.Instance.PlayOneShotSE("1024", 0f);
			for (int i = 0; i < 2; i++) {
				for (int j = 0; j < RecoveryObjCtrlArray.Length; j++) {
					if (j % 2 == i) {
						RecoveryObjCtrlArray [j].StartRecoveryAnimation(time, colorChangeTime);
					}
				}
				yield return new WaitForSeconds (delay);
			}

			yield return new WaitForSeconds (colorChangeTime*2 + delay);
		}

		public void StartGaugeIncreaseAnimation(ResponceData.UserInfo userInfo, int recoveryValue, ItemRecoveryType recoveryType)
		{
			if (userInfo == null) {
				return;
			}

			// Always uses Increase. A recovery type not listed in the switch animates nothing.
			BattleGaugeObjController.AnimationType type = BattleGaugeObjController.AnimationType.Increase;
			switch(recoveryType) {
			case ItemRecoveryType.HPRecovery:
				HPGaugeCtrl.StartAnimation(userInfo.hp, userInfo.max_hp, recoveryValue.ToString(), type);
				break;
			case ItemRecoveryType.MPRecovery:
				MPGaugeCtrl.StartAnimation(userInfo.mp, userInfo.max_mp,  recoveryValue.ToString(), type);
				break;
			case ItemRecoveryType.ActRecovery:
				ActGaugeCtrl.StartAnimation(userInfo.act, userInfo.max_act, recoveryValue.ToString(), type);
				break;
			}
		}

		public void UpdateAllGauge(ResponceData.UserInfo info)
		{
			if (info == null) {
				return;
			}

			HPGaugeCtrl.SetCurrentValueText(info.hp, info.max_hp);
			MPGaugeCtrl.SetCurrentValueText(info.mp, info.max_mp);
			ActGaugeCtrl.SetCurrentValueText(info.act, info.max_act);
			// Each gauge's fill is current/max, for example 45/90 = 0.5.
			HPGaugeCtrl.SetGaugeLength((float)info.hp / (float)info.max_hp);
			MPGaugeCtrl.SetGaugeLength((float)info.mp / (float)info.max_mp);
			ActGaugeCtrl.SetGaugeLength((float)info.act / (float)info.max_act);
		}

		/// <summary>
		/// Leaves the HP gauge as it is.
		/// </summary>
		public void UpdateMpAndActGauge(ResponceData.UserInfo info)
		{
			if (info == null) {
				return;
			}

			MPGaugeCtrl.SetCurrentValueText(info.mp, info.max_mp);
			ActGaugeCtrl.SetCurrentValueText(info.act, info.max_act);
			MPGaugeCtrl.SetGaugeLength((float)info.mp / (float)info.max_mp);
			ActGaugeCtrl.SetGaugeLength((float)info.act / (float)info.max_act);
		}

		public void StartHPGaugeReducationAnimation(ResponceData.UserInfo info)
		{
			if (info == null) {
				return;
			}

			string damageStr = info.Damage.ToString();
			// Zero or negative damage is labeled "MISS", but the HP gauge still plays the damage
			// animation.
			if(info.Damage <= 0) {
				damageStr = "MISS";
			}
			BattleGaugeObjController.AnimationType type = BattleGaugeObjController.AnimationType.Reducation;
			HPGaugeCtrl.StartAnimation(info.hp, info.max_hp, damageStr, type);
		}

		public IEnumerator StartEscapeAnimation()
		{
			// Same timing as the enemy escape, about 0.7 s in total, but the copies only move out
			// to x=60.
			Vector3 targetPos = new Vector3(60f, 0f, 0f);
			float moveTime = 0.2f;
			float delay = 0.05f;

			GameManager.SoundManager.Instance.PlayOneShotSE("3015", 0f);

			for (int i = 0; i < CharaAvatarArray.Length; i++) {
				CharaAvatarArray[i].gameObject.SetActive(true);
				CharaAvatarArray [i].rectTransform.localPosition = Vector3.zero;

				iTween.MoveTo (
					CharaAvatarArray [i].gameObject, 
					iTween.Hash (
						"position", targetPos,
						"time", moveTime,
						"delay", delay * i,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutExpo
					)
				);

				iTween.MoveTo (
					CharaAvatarArray [i].gameObject, 
					iTween.Hash (
						"position", Vector3.zero,
						"time", moveTime * 2,
						"delay", delay * i + moveTime,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutExpo
					)
				);
			}

			yield return new WaitForSeconds (moveTime*3 + delay*2);

			CharaAvatarArray [1].gameObject.SetActive (false);
			CharaAvatarArray [2].gameObject.SetActive (false);
		}

		override protected void OnColorUpdate(Color color)
		{
			// This is the iTween onupdate target used by color tweens on copy 0.
			CharaAvatarArray[0].color = color;
		}
	}
}
