/*
 * Shows the battle's remaining time as whole minutes above 60 seconds and as whole seconds
 * otherwise, with a label image that reads minute or second. Start picks the first label from the
 * model's remaining time, then refreshes the text. UpdateRemainingTimeText is meant to be called
 * repeatedly from outside. It switches the label to seconds once the minute range ends. Nothing in
 * this class switches the label back to minutes afterward.
 */
using UnityEngine;
using UnityEngine.UI;
using GameManager;

namespace ObjectController
{
	namespace TeamBattle
	{
		public class TimeUIController : MonoBehaviour
		{
			[SerializeField] Text RemainingTimeText;
			[SerializeField] Image LabelImage; // 時間のラベル（秒or分）を切り替え表示するために必要
			/// <summary>
			/// Lets UpdateRemainingTimeText skip reloading the second sprite on every call.
			/// </summary>
			bool IsLoadSecondImage = false; // 時間のラベルが秒のイメージを読み込んでいるか

			/// <summary>
			/// 残り時間を0に設定する
			/// </summary>
			public void SetTimeZero()
			{
				LoadSecondLabelSprite();
				RemainingTimeText.text = "0";
			}

			/// <summary>
			/// 残り時間表示を更新する
			/// </summary>
			public void UpdateRemainingTimeText()
			{
				float remainingSec = DataModelManager.Instance.TeamBattlesModel.CalcBattleRemainingSeconds();
				// Exactly 60 seconds falls into the seconds branch and shows "60".
				if (remainingSec > 60f)
				{
					// Truncates to whole minutes, so 125 seconds shows "2".
					RemainingTimeText.text = ((int)(remainingSec / 60f)).ToString();
					// From 6000 seconds the minute count has three digits, so the text is shrunk
					// to 80% to fit.
					if( remainingSec >= 6000f )
					{
						RemainingTimeText.rectTransform.localScale = new Vector3(0.8f, 0.8f, 1f);
					}
					else
					{
						RemainingTimeText.rectTransform.localScale = Vector3.one;
					}
				}
				else
				{
					if( !IsLoadSecondImage )
					{
						LoadSecondLabelSprite();
					}
					// The cast truncates, so 9.7 seconds shows "9".
					RemainingTimeText.text = ((int)remainingSec).ToString();
				}
			}

			/// <summary>
			/// バトル前制限時間の表示を更新する
			/// </summary>
			public void UpdateRemainingTimeBeforeBattle()
			{
            }

            // Use this for initialization
            void Start()
			{
				var battleModel = DataModelManager.Instance.TeamBattlesModel;
				// In the before-battle phase the battle labels and text are not set here.
				if (battleModel.IsBeforeBattle())
				{
					// バトル前制限時間表示
					UpdateRemainingTimeBeforeBattle();
				}
				else
				{
					// バトル制限時間表示
					if (DataModelManager.Instance.TeamBattlesModel.CalcBattleRemainingSeconds() > 60f)
					{
						LoadMinuteLabelSprite();
					}
					else
					{
						LoadSecondLabelSprite();
					}
					UpdateRemainingTimeText();
				}
			}

			// Update is called once per frame
			void Update()
			{
			}

			// 表示ラベルに分イメージを読み込む
			private void LoadMinuteLabelSprite()
			{
				Sprite minuteSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("txt_gvg_minute");
				LabelImage.sprite = minuteSprite;
				IsLoadSecondImage = false;
			}

			// 表示ラベルに秒イメージを読み込む
			private void LoadSecondLabelSprite()
			{
				Sprite secondSprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("txt_gvg_second");
				LabelImage.sprite = secondSprite;
				IsLoadSecondImage = true;
			}
		}
	}
}// namespace ObjectController
