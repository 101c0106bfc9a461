/*
 * Shows one integer stat as a slider fill ratio plus a padded "value / max" label, and sets the
 * footer background sprite when the component starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
	namespace TeamBattle
	{
		public class StatusGaugeObjController : MonoBehaviour
		{
			[SerializeField] Slider SliderObject;
			[SerializeField] Text ValueText;
			[SerializeField] Image BGImage;

			/// <summary>
			/// 値の表示を更新する
			/// </summary>
			/// <param name="value">value</param>
			/// <param name="maxValue">maxValue</param>
			public void SetValue(int value, int maxValue)
			{
				// The fill is a float ratio, so 30 of 120 gives 0.25. A maxValue of 0 yields
				// infinity or NaN from the float division rather than throwing.
				SliderObject.value = (float)value / (float)maxValue;
				// Each number is right-aligned in four characters, so 30 and 120 render as "  30 /
				// 120".
				ValueText.text = string.Format("{0, 4} / {1, 4}", value, maxValue);
			}

			void Start()
			{
				BGImage.sprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("bg_gvg_footer");
			}

			void Update()
			{
			}
		}
	}
}// namespace ObjectController
