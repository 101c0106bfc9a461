/*
 * Drives a two-layer gauge: two sliders, a "current / max" label and a floating change-value
 * label. Init, UpdateGauge and SetGaugeLength set both sliders at once. StartAnimation plays
 * recovery or damage: after a 0.1 s delay it tweens one or both sliders over 0.4 s from the old
 * primary ratio to the new one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BattleController
{
	public class BattleGaugeObjController : MonoBehaviour {

		public enum AnimationType
		{
			Increase,	// 回復
			Reducation	// ダメージ
		}
			
		/* Editor */
		[SerializeField]
		private Text CurrentValueText;
		[SerializeField]
		private Text ChangeValueText;
		[SerializeField]
		private Slider PrimarySlider;
		[SerializeField]
		private Slider SecondarySlider;

		public void Init(int currentValue, int maxValue)
		{
			// The ratio is the fill amount, for example 30/120 = 0.25.
			float value_per = ((float)currentValue / (float)maxValue);

			PrimarySlider.value = value_per;
			SecondarySlider.value = value_per;
			SetCurrentValueText(currentValue, maxValue);
		}

		public void UpdateGauge(int currentValue, int maxValue)
		{
			SetCurrentValueText(currentValue, maxValue);
			SetGaugeLength((float)currentValue / (float)maxValue);
		}

		public void StartAnimation(int currentValue, int maxValue, string changeValueStr, AnimationType type)
		{
			// 変化前ゲージの割合を保存
			float fromRatio = PrimarySlider.value;

			// 数値演出
			iTween.ScaleTo(ChangeValueText.gameObject, iTween.Hash("x", 1, "y", 1, "time", 0.1f));
			// The change label pops to full scale, fades its alpha, then shrinks to zero after 1
			// s.
			iTween.FadeTo(ChangeValueText.gameObject, iTween.Hash("time", 0.3f, "alpha", 1f, "amount", 0f));
			iTween.ScaleTo(ChangeValueText.gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.1f, "delay", 1f));

			string onUpdateMethod = string.Empty;
			Color changeValueColor = new Color(0f, 0f, 0f);
			float toRatio = (float)currentValue / (float)maxValue;
			// Recovery tweens both sliders upward with a blue label. Damage sets the primary
			// slider at once and lets the secondary one trail down with a red label. For example,
			// 100→70 of 100 sets primary to 0.7 while secondary animates from 1.0 to 0.7.
			if (type == AnimationType.Increase) {
				// HP回復の場合、HPゲージのみ伸ばすアニメを再生する
				onUpdateMethod = "OnBothSliderUpdate";
				changeValueColor.b = 1f;
			} else {
				// ダメージの場合、2段目のゲージを縮める演出を行う
				onUpdateMethod = "OnSecondarySliderUpdate";
				changeValueColor.r = 1f;

				// 1段目は遅延演出させる
				PrimarySlider.value = toRatio;
			}
			SetCurrentValueText(currentValue, maxValue);
			ChangeValueText.text = changeValueStr;
			ChangeValueText.color = changeValueColor;
			ValueTransition(fromRatio, toRatio, onUpdateMethod);
		}

		public void SetCurrentValueText(int currentValue, int maxValue)
		{
			// Each number is right-aligned to width 4, for example 70 and 100 give "  70 /  100".
			CurrentValueText.text = string.Format("{0, 4} / {1, 4}", currentValue, maxValue);
		}

		public void SetGaugeLength(float value_per)
		{
			PrimarySlider.value = value_per;
			SecondarySlider.value = value_per;
		}

		private void ValueTransition(float from, float to, string method)
		{
			iTween.ValueTo(
				this.gameObject,
				iTween.Hash(
					"from", from,
					"to", to,
					"time", 0.4f,
					"delay", 0.1f,
					"onupdate", method,
					"easetype",iTween.EaseType.linear
				)
			);
		}

		private void OnPrimarySliderUpdate(float value)
		{
			PrimarySlider.value = value;
		}

		private void OnSecondarySliderUpdate(float value)
		{
			SecondarySlider.value = value;
		}

		private void OnBothSliderUpdate(float value)
		{
			PrimarySlider.value = value;
			SecondarySlider.value = value;
		}
	}
}
