using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace ObjectController {
	/// <summary>
	/// Plays the player critical effect on the battle sub panel. StartPlayerCriticalEffect hides
	/// the player dummy and the item list and shows the critical objects. It then runs a red flash,
	/// followed by a scale-in and fade of the critical image, and finally restores the normal
	/// panel. Awake caches the CanvasGroup used by BlocksRaycasts, loads the critical sprite and
	/// hides the critical objects. PlayerCriticalImage needs at least two entries: index 0 is the
	/// flash and index 1 is the critical image.
	/// </summary>
	public class BattleSubPanelController : MonoBehaviour {
		
		// クリティカルのエフェクト
		[SerializeField]
		private GameObject PlayerDummyObj;
		
		[SerializeField]
		private GameObject ItemListObj;
		
		[SerializeField]
		private GameObject PlayerCriticalObj;
		
		[SerializeField]
		private GameObject ButtonDummyObj;
		
		[SerializeField]
		private Image[] PlayerCriticalImage;
		
		private CanvasGroup MyCanvasGroup;
		
		// クリティカル
		private float ScaleDownTime = 0.15f;
		private float ShakeTime = 0.5f;
		
		public BattleSubPanelController ()
		{
		}
		
		public bool BlocksRaycasts {
			set {
				MyCanvasGroup.blocksRaycasts = value;
			}
		}
		
		public IEnumerator StartPlayerCriticalEffect(float flashTime) {
			PlayerDummyObj.SetActive(false);
			ItemListObj.SetActive(false);
			PlayerCriticalObj.SetActive(true);
			ButtonDummyObj.SetActive(true);
			
			// Each coroutine is yielded in turn, so the flash finishes before the image effect
			// begins.
			yield return StartCoroutine( StartFlashEffect(flashTime) );
			yield return StartCoroutine( StartImageEffect() );
		}
		
		// Use this for initialization
		private void Awake () {
			MyCanvasGroup = this.gameObject.GetComponent<CanvasGroup>();
			
			// GUITextures.pngからだと縁取りが白い感じになるのでプログラム側でロード
			PlayerCriticalImage[1].sprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>("battle_player_critical_effect");
			
			PlayerCriticalObj.SetActive(false);
			ButtonDummyObj.SetActive(false);
		}
		
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		
		}
		
		private IEnumerator StartFlashEffect(float time) {
			// 赤でフェードインしてからフェードアウト
			Color color = new Color(1.0f, 0.0f, 0.0f, 0.0f);
			float deltaTime;
			
			deltaTime = 0.0f;
			// Alpha ramps from 0 to 1 over half the time. For example, with a time of 0.1 s,
			// 0.025 s gives 0.5.
			while(deltaTime < time * 0.5f) {
				color.a = deltaTime * 2 / time;
				PlayerCriticalImage[0].color = color;
				yield return null;
				deltaTime += Time.deltaTime;
			}

			deltaTime = 0.0f;
			// This is the mirror ramp from 1 down to 0, over the other half.
			while(deltaTime < time * 0.5f) {
				color.a = 1.0f - deltaTime * 2 / time;
				PlayerCriticalImage[0].color = color;
				yield return null;
				deltaTime += Time.deltaTime;
			}
			
			// 念のために透明に戻す
			color.a = 0.0f;
			PlayerCriticalImage[0].color = color;
		}
		
		private IEnumerator StartImageEffect() {
			Image criticalImage = PlayerCriticalImage[1];
			criticalImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			// Scale starts at zero in x and y, so the ScaleTo tween grows the image to full size.
			criticalImage.rectTransform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
			
			// スケールエフェクト
			iTween.ScaleTo(criticalImage.gameObject, iTween.Hash(
				"scale"			, new Vector3(1.0f, 1.0f, 1.0f),
				"time"			, ScaleDownTime,
				"easetype"		, iTween.EaseType.easeOutExpo
			));
			
			// The fade takes 40% of ScaleDownTime and is delayed so it ends together with the
			// scale; with 0.15 s, that is a 0.06 s fade after a 0.09 s delay.
			float alphaTime = ScaleDownTime * 0.4f;
			iTween.ValueTo(criticalImage.gameObject, iTween.Hash(
				"from"				, 1.0f,
				"to"				, 0.0f,
				"time"				, alphaTime,
				"delay"				, ScaleDownTime - alphaTime,
				"easetype"			, iTween.EaseType.easeOutExpo,
				"onupdatetarget"	, this.gameObject,
				"onupdate"			, "OnUpdateColor"
			));
			// Waiting ScaleDownTime covers both the scale tween and the delayed fade before the
			// panel is restored.
			yield return new WaitForSeconds(ScaleDownTime);
			
			// α値を０にして見えなくする
			criticalImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			
			PlayerDummyObj.SetActive(true);			// ボタンは前面に表示しておきたいので非表示にするのはクリティカルだけ
			ItemListObj.SetActive(true);
			PlayerCriticalObj.SetActive(false);
			ButtonDummyObj.SetActive(false);
		}
		
		/// <summary>
		/// iTween calls this by name with each alpha value and applies it to white on the critical
		/// image.
		/// </summary>
		private void OnUpdateColor(float alpha) {
			Color color = Color.white;
			color.a = alpha;
			PlayerCriticalImage[1].color = color;
		}
		
		/// <summary>
		/// Shakes the image by up to 20 units in x and y for ShakeTime, then passes the same image
		/// to OnCompleteShakeImage.
		/// </summary>
		private void OnCompleteScaleImage(Image criticalImage) {
			int range = 20;
			iTween.ShakePosition(criticalImage.gameObject, iTween.Hash(
				"x"					, range,
				"y"					, range,
				"time"				, ShakeTime,
				"oncompletetarget"	, this.gameObject,
				"oncompleteparams"	, criticalImage,
				"oncomplete"		, "OnCompleteShakeImage"
			));
		}
		
		/// <summary>
		/// Performs the same restore steps as the end of StartImageEffect.
		/// </summary>
		private void OnCompleteShakeImage(Image criticalImage) {
			// α値を０にして見えなくする
			criticalImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			
			PlayerDummyObj.SetActive(true);			// ボタンは前面に表示しておきたいので非表示にするのはクリティカルだけ
			ItemListObj.SetActive(true);
			PlayerCriticalObj.SetActive(false);
			ButtonDummyObj.SetActive(false);
		}
	}

}
