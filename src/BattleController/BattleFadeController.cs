/*
 * Fades a full-screen image by tweening its alpha linearly over 0.25 s with iTween. Fade-in
 * activates the image and raises alpha from 0 to 1. Fade-out lowers it from 1 to 0, and the
 * oncomplete message then deactivates the image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BattleController
{
	public class BattleFadeController : MonoBehaviour {

		[SerializeField]
		private Image FadeImage;

		public void StartFadeIn()
		{
			// デフォルトはフェードイン時にフェード画像を表示
			FadeImage.gameObject.SetActive(true);
			ValueTransition(0f, 1f);
		}

		public void StartFadeOut()
		{
			string completeMethodName = "OnCompleteFadeOut";
			ValueTransition(1f, 0f, completeMethodName);
		}

		/// <summary>
		/// The overload without a completion method is used for fade-in, so the image stays active
		/// afterwards.
		/// </summary>
		private void ValueTransition(float from, float to)
		{
			float time = 0.25f;
			iTween.ValueTo(
				this.gameObject,
				iTween.Hash(
					"from", from,
					"to", to,
					"time", time,
					"onupdate", "OnFadeAlphaUpdate",
					"easetype",iTween.EaseType.linear
				)
			);
		}

		private void ValueTransition(float from, float to, string method)
		{
			float time = 0.25f;
			iTween.ValueTo(
				this.gameObject,
				iTween.Hash(
					"from", from,
					"to", to,
					"time", time,
					"onupdate", "OnFadeAlphaUpdate",
					"oncomplete", method,
					"easetype",iTween.EaseType.linear
				)
			);

		}

		private void OnFadeAlphaUpdate(float value)
		{
			// Only alpha is replaced; the image's RGB stays as it was.
			Color color = FadeImage.color;
			color.a = value;
			FadeImage.color = color;
		}

		private void OnCompleteFadeOut()
		{
			FadeImage.gameObject.SetActive(false);
		}


	}
}
