using UnityEngine;
using UnityEngine.UI;

using SceneController;
using Model;
using GameManager;

namespace BattleController {
	/// <summary>
	/// Shows the remaining battle time. Updates are ignored unless the countdown is running.
	/// </summary>
	public class BattleTimeController : MonoBehaviour {
		
		// 残り時間
		[SerializeField]
		private Text RemainingTimeText;
		
		private bool OnCountDown = false;
		
		public BattleTimeController ()
		{
		}
		
		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
		
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="remainingTime">残り時間(秒)</param>
		public void Init(float remainingTime) {
			// Init writes the text whether or not the countdown has started.
			OutputTimeCount(remainingTime);
		}

		/// <summary>
		/// 表示の更新
		/// </summary>
		/// <param name="remainingTime">残り時間(秒)</param>
		public void UpdateRemainingTimeText(float remainingTime) {
			// Values arriving before StartCountDown or after StopCountDown leave the text
			// unchanged.
			if (OnCountDown == false) return;

			OutputTimeCount(remainingTime);
		}

		public void StartCountDown() {
			OnCountDown = true;
		}

		public void StopCountDown() {
			OnCountDown = false;
		}

		/// <summary>
		/// 残り時間をテキストで出力
		/// </summary>
		/// <param name="remainingTime">残り時間(秒)</param>
		private void OutputTimeCount(float remainingTime) {
			// マイナスにはしない
			if(remainingTime < 0.0f) {
				remainingTime = 0.0f;
			}
			
			// 変数型をint型に変更
			int time = Mathf.CeilToInt(remainingTime);
			
			// 残り時間を　0:00:00表示の形にする
			int hour = time / 3600;
			int min = (time % 3600) / 60 ;
			int sec = time % 60;
			
			if(hour > 0) {
				RemainingTimeText.text = string.Format("残り {0}:{1:D2}:{2:D2}", hour, min, sec);
			} else {
				RemainingTimeText.text = string.Format("残り {0:D2}:{1:D2}", min, sec);
			}
		}
	}

}
