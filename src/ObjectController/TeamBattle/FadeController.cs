/*
 * Fades a full-screen image between transparent and black. Each call is a coroutine that shows the
 * image, waits delay seconds, then changes alpha each frame at a rate of 1 / fadeTime until it
 * passes its limit.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// フェードコントローラクラス
	/// </summary>
	public class FadeController : MonoBehaviour {
		
		/// <summary>
		/// フェード画像のイメージ
		/// </summary>
		[SerializeField]
		private Image FadeImage;
		
		/// <summary>
		/// フェードインを開始するメソッド
		/// </summary>
		/// <param name="delay">フェードインを開始する遅延秒数</param>
		/// <param name="fadeTime">フェードインにかける秒数</param>
		public IEnumerator StartFadeIn(float delay, float fadeTime)
		{
			// フェードインする
			FadeImage.gameObject.SetActive(true);
			var currentColor = Color.black;
			FadeImage.color = currentColor;
			
			yield return new WaitForSeconds(delay);
			
			// For example, fadeTime 2 removes 0.5 alpha per second, so alpha drops below 0 after
			// about 2 s. When fadeTime is 0, elapsedTime < fadeTime is false and the loop is
			// skipped.
			var addAlpha    = -1f / fadeTime;
			var elapsedTime = 0f;
			while ( elapsedTime < fadeTime )
			{
				yield return null;
				
				currentColor.a += addAlpha * Time.deltaTime;
				// The loop is left once alpha crosses 0. The image is then hidden rather than
				// drawn with a negative alpha.
				if (currentColor.a < 0f) { break; }
				
				FadeImage.color = currentColor;
			}
			
			FadeImage.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// フェードアウトを開始するメソッド
		/// </summary>
		/// <param name="delay">フェードアウトを開始する遅延秒数</param>
		/// <param name="fadeTime">フェードアウトにかける秒数</param>
		public IEnumerator StartFadeOut(float delay, float fadeTime)
		{
			// フェードアウトする
			FadeImage.gameObject.SetActive(true);
			var currentColor = new Color(0f, 0f, 0f, 0f);
			FadeImage.color = currentColor;
			
			yield return new WaitForSeconds(delay);
			
			var addAlpha    = 1f / fadeTime;
			var elapsedTime = 0f;
			// Mirrors StartFadeIn: alpha rises by 1 / fadeTime per second and the loop ends once
			// it passes 1.
			while ( elapsedTime < fadeTime )
			{
				yield return null;
				
				currentColor.a += addAlpha * Time.deltaTime;
				if (currentColor.a > 1f) { break; }
				
				FadeImage.color = currentColor;
			}
			// Leaves the image shown and fully opaque, whatever alpha the last frame reached.
			FadeImage.color = Color.black;
		}
	}
}
