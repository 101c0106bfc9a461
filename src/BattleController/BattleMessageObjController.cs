/*
 * Shows the battle log with the newest text on top. If the scrollbar is below 1, it first tweens
 * the bar to 1 at speed 5 and prepends the message when the tween completes, with bLogAnimation
 * marking that a scroll is running. Messages that arrive while the flag is set are prepended at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using GameManager;

namespace BattleController
{
	public class BattleMessageObjController : MonoBehaviour
	{
		[SerializeField]
		private GameObject ScrollBarObject;
		[SerializeField]
		private GameObject LogTextObject;
		[SerializeField]
		private Image BGImage;

		/* Scripts */
		private Scrollbar BattleTextBar;
		private Text BattleText;
		private bool bLogAnimation = false;

		private void Awake()
		{
			BattleTextBar = ScrollBarObject.GetComponent<Scrollbar>();
			BattleText = LogTextObject.GetComponent<Text>();
			BGImage.sprite = ResourceManager.Instance.LoadAsset<Sprite>("dialog_bg_middle");
		}

		public void ClearBattleLog()
		{
			BattleText.text = string.Empty;
		}

		public void OutputBattleLog(string battleLog)
		{
			if (string.IsNullOrEmpty (battleLog)) {
				return;
			}

			if (!bLogAnimation) {
				// 2列表示してあるスクロールバーを下まで持ってきて増やす。
				if(BattleTextBar.value < 1f) {
					// oncompleteparams hands battleLog to UpdateText once the scroll tween
					// finishes.
					iTween.ValueTo(this.gameObject, iTween.Hash("from", BattleTextBar.value, "to", 1f, "speed", 5f, "delay", 0f, "onupdate", "OnBattleLogScrollUpdate", "oncomplete", "UpdateText", "oncompleteparams", battleLog, "easetype",iTween.EaseType.easeOutCirc));
					bLogAnimation = true;
				} else {
					UpdateText (battleLog);
				}
			} else {
				// スクロール中に情報が更新された場合はスクロール停止
				UpdateText(battleLog);
			}
		}


		public void OutputBattleLog(List<string> battleLogList)
		{
			// 一件ずつ表示する
			for (int i = battleLogList.Count - 1; i >= 0;--i) {
				OutputBattleLog(battleLogList[i]);
			}
		}

		public void ShakePosition(float time)
		{
			int amount = 20;
			iTween.ShakePosition(this.gameObject, iTween.Hash("x", amount, "y", amount, "time", time));
		}

		private void OnBattleLogScrollUpdate(float value)
		{
			BattleTextBar.value = value;
		}

		private void UpdateText(string setText)
		{
			// 文字列を下につなげる
			string BefText = BattleText.text;
			// Prepending puts the newest message at the top of the log.
			BattleText.text = setText + BefText;

			// テキスト送りのスクロールにチェック
			bLogAnimation = false;
		}

	}
}
