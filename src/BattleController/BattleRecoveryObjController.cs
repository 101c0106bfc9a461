/*
 * Plays a one-shot fade on an Image: the object is shown, the image fades from transparent to
 * opaque and back, and the object then hides itself. Awake caches the Image and hides the object,
 * so SetSprite and StartRecoveryAnimation rely on Awake having run first.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using GameManager;

namespace BattleController {
	public class BattleRecoveryObjController : MonoBehaviour {
		
		private Image RecoveryImage;
		
		public BattleRecoveryObjController ()
		{
		}
		
		public void SetSprite(Sprite sprite) {
			RecoveryImage.sprite = sprite;
		}

		public void StartRecoveryAnimation(float time, float colorChangeTime) {
			this.gameObject.SetActive(true);
			RecoveryImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

			iTween.ValueTo(RecoveryImage.gameObject, iTween.Hash(
				"from"				, RecoveryImage.color,
				"to"				, new Color(1.0f, 1.0f, 1.0f, 1.0f),
				"time"				, colorChangeTime,
				"easetype"			, iTween.EaseType.easeOutExpo,
				"onupdatetarget"	, this.gameObject,
				"onupdate"			, "OnUpdateColor"
			));

			// The delay equals colorChangeTime, so the fade-out starts as the fade-in ends and the
			// whole effect lasts twice colorChangeTime; for example, 0.5 gives 1 second.
			iTween.ValueTo(RecoveryImage.gameObject, iTween.Hash(
				"from"				, new Color(1.0f, 1.0f, 1.0f, 1.0f),
				"to"				, new Color(1.0f, 1.0f, 1.0f, 0.0f),
				"time"				, colorChangeTime,
				"delay"				, colorChangeTime,
				"easetype"			, iTween.EaseType.easeOutExpo,
				"onupdatetarget"	, this.gameObject,
				"onupdate"			, "OnUpdateColor",
				"oncompletetarget"	, this.gameObject,
				"oncomplete"		, "OnCompleteColor"
			));
		}

		// Use this for initialization
		private void Awake () {
			this.RecoveryImage = this.gameObject.GetComponent<Image>();
			this.gameObject.SetActive(false);
		}
		
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		
		}

		/// <summary>
		/// iTween calls this by name with each interpolated Color from both tweens.
		/// </summary>
		private void OnUpdateColor(Color color) {
			this.RecoveryImage.color = color;
		}

		/// <summary>
		/// Hiding the object ends the effect; StartRecoveryAnimation reactivates it the next time
		/// it runs.
		/// </summary>
		private void OnCompleteColor() {
			gameObject.SetActive(false);
		}
	}

}
