using UnityEngine;
using System;
using UnityEngine.UI;

namespace ObjectController {
	/// <summary>
	/// Level-up result content that extends the win content with a status-point line and a
	/// status-up button whose action is supplied through SetCallback.
	/// </summary>
	public class BattleLevelupContentController : BattleWinContentController {
		
		// ゲットしたPP
		[SerializeField]
		private Text GetStatusPointsText;
	
		// ステータスアップボタンの挙動
		private Action StatusUpAction;
		
		public BattleLevelupContentController ()
		{
		}
		
		public void SetCallback(Action statusUpAct) {
			StatusUpAction = statusUpAct;
		}

		/// <summary>
		/// テキストを設定する。
		/// </summary>
		/// <param name="goldStr"></param>
		/// <param name="expStr"></param>
		/// <param name="remainingExpStr"></param>
		/// <param name="getstatusPoints"></param>
		public void SetTexts(string goldStr, string expStr, string remainingExpStr, int getstatusPoints) {
			GetGoldText.text = goldStr;
			GetExpText.text = expStr;
			RemainingExpText.text = remainingExpStr;
			// The points are shown with a leading plus inside an orange color tag; for example, 2
			// becomes "+2".
			GetStatusPointsText.text = string.Format("振り分けPtを<color=#ff9933>{0}</color>手に入れた！", "+" + getstatusPoints);
		}
		
		/// <summary>
		/// ステータスアップボタンの挙動、コンテンツを持っているコントローラに設定するだけ
		/// </summary>
		public void OnCliclStatusUp() {
			// SetCallback must run first, otherwise StatusUpAction is null and this call throws.
			StatusUpAction();
		}
	}

}
