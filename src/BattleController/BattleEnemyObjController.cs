/*
 * Shows the enemy side of a battle. SpriteSetting starts parallel download coroutines for the
 * background, bike, character and an optional effect layer, and each one sets its own flag when it
 * finishes. IsTextureDLFinish is true only when all four flags are set, so callers can wait on it
 * before calling ShowAvatarImage. The character is drawn by three stacked Image copies: index 0 is
 * the main figure, and 1 and 2 are dimmer copies that appear only during the escape afterimage.
 * Attack, escape and down animations run as coroutines or iTween tweens, and button clicks are
 * forwarded to the scene controller.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using Utils;

namespace BattleController
{
	public class BattleEnemyObjController : BattleBaseObjController
	{
		/* Editor */
		[SerializeField]
		private Image[] CharaAvatarArray;
		[SerializeField]
		private Button ReqeustHelpButton;

		private Animator BikeAnimator;

		private GameObject BGImageObj;
		private GameObject BikeImageObj;
		private GameObject AvatarImageObj;
		private GameObject EffectImageObj;
		private Image BGAvatar;
		private Image BikeAvatar;
		private Image EffectAvatar;

		/// <summary>
		/// Each flag is set by its own download coroutine and reset together in SpriteSetting. The
		/// effect flag is also set directly when no effect is equipped.
		/// </summary>
		private bool IsBGDLFinish = false;
		private bool IsBikeDLFinish = false;
		private bool IsAvatarDLFinish = false;
		private bool IsEffectDLFinish = false;
		/// <summary>
		/// Decides whether ShowAvatarImage reveals the effect layer.
		/// </summary>
		private bool IsEquippedEffect = false;

		public override bool IsTextureDLFinish
		{
			get { return IsBGDLFinish && IsBikeDLFinish && IsAvatarDLFinish && IsEffectDLFinish; }
		}

		protected override void Awake()
		{
			base.Awake();

			BGImageObj = AvatarObjct.transform.Find("BGAvatar").gameObject;
			BikeImageObj = AvatarObjct.transform.Find("BikeAvatar").gameObject;
			EffectImageObj = AvatarObjct.transform.Find ("EffectAvatar").gameObject;
			AvatarObjct = AvatarObjct.transform.Find("CharaAvatar").gameObject;

			BGAvatar = BGImageObj.GetComponent<Image>();
			BikeAvatar = BikeImageObj.GetComponent<Image>();
			EffectAvatar = EffectImageObj.GetComponent<Image> ();
			BikeAnimator = GetComponent<Animator>();

			// Every layer starts hidden, so nothing half-loaded is visible before ShowAvatarImage.
			BGImageObj.SetActive(false);
			BikeImageObj.SetActive(false);
			EffectImageObj.SetActive (false);
			for(int i = 0; i < CharaAvatarArray.Length; i++) {
				CharaAvatarArray[i].gameObject.SetActive(false);
			}
		}

		private void Start()
		{
			ReqeustHelpButton.gameObject.SetActive(false);
		}
			
		public void SpriteSetting(string bgPath, string bikePath, string avatarPath, string effectPath, bool isRaidBoss = false)
		{
			// The flags are cleared before any coroutine starts, so a repeated call makes
			// IsTextureDLFinish false until the new downloads finish.
			IsBGDLFinish = false;
			IsBikeDLFinish = false;
			IsAvatarDLFinish = false;
			IsEffectDLFinish = false;

			StartCoroutine(DownloadBGTexture(bgPath));
			StartCoroutine(DownloadBikeTexture(bikePath));
			// Raid bosses load the character through a variant that passes a different type value
			// and caches the texture. Both variants set IsAvatarDLFinish.
			if(isRaidBoss){
				StartCoroutine(DownloadRaidBossTexture(avatarPath));
			} else {
				StartCoroutine(DownloadAvatarTexture(avatarPath));
			}

		#region DEBUG
			Debug.Log ("effect path is " + effectPath);
		#endregion

			// A null or empty path, or one ending in "none.png" such as "fx/none.png", downloads
			// nothing. The flag is set immediately so the readiness check does not wait on it.
			if (string.IsNullOrEmpty (effectPath) || effectPath.EndsWith ("none.png")) {
				IsEffectDLFinish = true;
				IsEquippedEffect = false;
				EffectImageObj.SetActive (false);
			} else {
				IsEquippedEffect = true;
				StartCoroutine(DownloadEffectAvatarTexture(effectPath));
			}


		}

		public override void ShowAvatarImage()
		{
			BGImageObj.SetActive(true);
			BikeImageObj.SetActive(true);
			// Only copy 0 is shown here; copies 1 and 2 are turned on by StartEscapeAnimation.
			CharaAvatarArray[0].gameObject.SetActive(true);
			if (IsEquippedEffect) {
				EffectImageObj.SetActive (true);
			}
		}

		public void ShowRequestHelpButton()
		{
			ReqeustHelpButton.gameObject.SetActive(true);
		}

		public void DisableRequestHelpButton()
		{
			ReqeustHelpButton.interactable = false;
		}

		public void StartBikeIdlingAnimation()
		{
			BikeAnimator.Play("BikeIdling");
		}

		/// <summary>
		/// Plays a two-phase pulse on copy 0. Scale grows at 0.2/0.025 = 8 per second for about
		/// 0.025 s (+0.2), then shrinks at -2 per second for 0.1 s, then waits 0.3 s. Unless the
		/// player evaded, it plays a sound and then asks the scene for the player damage effect.
		/// </summary>
		public IEnumerator StartAttackAnimation(bool isPlayerEvasion = false)
		{
			if(!isPlayerEvasion) {
				GameManager.SoundManager.Instance.PlayOneShotSE("temp1001", 0f);
			}

			#region Attack
			float elapsedTime = 0;
			float tweenTime = 0.025f;
			float addScale = 0.2f/tweenTime;
			// The loop yields before adding deltaTime and exits only after the total passes
			// tweenTime, so the last frame can overshoot. The hard-set scale after each loop
			// removes that drift.
			while(elapsedTime <= tweenTime)
			{
				yield return null;
				elapsedTime += Time.deltaTime;
				Vector3 scale = CharaAvatarArray[0].transform.localScale;
				scale.x += addScale * Time.deltaTime;
				scale.y += addScale * Time.deltaTime;
				CharaAvatarArray[0].transform.localScale = scale;
			}
			CharaAvatarArray[0].transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);

			elapsedTime = 0;
			tweenTime = 0.1f;
			addScale = -0.2f/tweenTime;
			while(elapsedTime <= tweenTime)
			{
				yield return null;
				elapsedTime += Time.deltaTime;
				Vector3 scale = CharaAvatarArray[0].transform.localScale;
				scale.x += addScale * Time.deltaTime;
				scale.y += addScale * Time.deltaTime;
				CharaAvatarArray[0].transform.localScale = scale;
			}
			CharaAvatarArray[0].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			#endregion

			yield return new WaitForSeconds(0.3f);
			if(!isPlayerEvasion){
				StartCoroutine(_sceneCtrl.RequestShowPlayerDamageEffect(0f));
			}
		}

		/// <summary>
		/// Moves all three copies out to x=250 and back, each one 0.05 s behind the previous. Copy
		/// i goes out from 0.05*i over 0.2 s and returns from 0.05*i+0.2 over 0.4 s. For copy 2
		/// that ends at 0.1+0.2+0.4 = 0.7 s, which matches the wait of 0.2*3 + 0.05*2.
		/// </summary>
		public IEnumerator StartEscapeAnimation()
		{
			Vector3 targetPos = new Vector3(250f, 0f, 0f);
			float moveTime = 0.2f;
			float delay = 0.05f;

			GameManager.SoundManager.Instance.PlayOneShotSE("3015", 0f);

			for (int i = 0; i < CharaAvatarArray.Length; i++) {
				CharaAvatarArray[i].gameObject.SetActive(true);
				CharaAvatarArray [i].rectTransform.localPosition = Vector3.zero;

				iTween.MoveTo (
					CharaAvatarArray [i].gameObject, 
					iTween.Hash (
						"position", targetPos,
						"time", moveTime,
						"delay", delay * i,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutExpo
					)
				);

				iTween.MoveTo (
					CharaAvatarArray [i].gameObject, 
					iTween.Hash (
						"position", Vector3.zero,
						"time", moveTime * 2,
						"delay", delay * i + moveTime,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutExpo
					)
				);
			}

			yield return new WaitForSeconds (moveTime*3 + delay*2);

			// After the afterimage, only copy 0 stays visible.
			CharaAvatarArray [1].gameObject.SetActive (false);
			CharaAvatarArray [2].gameObject.SetActive (false);
		}

		public void StartDownAnimation()
		{
			// Fades copy 0 from its current color to transparent black over 0.5 s. iTween sends
			// each step to OnColorUpdate on this object.
			iTween.ValueTo(CharaAvatarArray[0].gameObject, iTween.Hash("from", CharaAvatarArray[0].color, "to", new Color(0f, 0f, 0f, 0f), "time", 0.5f, "onupdatetarget", this.gameObject, "onupdate", "OnColorUpdate"));
		}

		public void OnClickEscape()
		{
			_sceneCtrl.ShowEscapeDialog();
		}

		public void OnClickRequestHelp()
		{
			_sceneCtrl.ShowReqestHelpDialog();
		}

		/// <summary>
		/// The flag is set only after the DownloadTexture coroutine returns, so it stays false
		/// until the sprite callback has had the chance to run.
		/// </summary>
		IEnumerator DownloadBGTexture(string bgPath)
		{
			bool cacheTexture = true;
			int enemyTexture = 1;
			yield return StartCoroutine (DownloadTexture(bgPath, enemyTexture, (Texture2D texture) => {
				// The background, bike and effect layers use a fixed 640x480 rect from the texture
				// origin, while the character copies use the whole texture.
				Rect rect = new Rect(0,0,640,480);
				BGAvatar.sprite = SpriteTool.CreateSprite(texture, rect);
			}, cacheTexture));

			IsBGDLFinish = true;
		}

		IEnumerator DownloadBikeTexture(string bikePath)
		{
			int enemyTexture = 1;
			yield return StartCoroutine (DownloadTexture(bikePath, enemyTexture, (Texture2D texture) => {
				Rect rect = new Rect(0,0,640,480);
				BikeAvatar.sprite = SpriteTool.CreateSprite(texture, rect);
			}, false));

			IsBikeDLFinish = true;
		}

		IEnumerator DownloadAvatarTexture(string avatarPath)
		{
			int enemyTexture = 1;
			yield return StartCoroutine (DownloadTexture(avatarPath, enemyTexture, (Texture2D texture) => {
				// Sets sizeDelta to the texture's pixel size so each copy shows at native
				// resolution. This variant creates a separate sprite for each copy.
				Vector2 avatarSize = new Vector2(texture.width, texture.height);
				for(int i = 0; i < CharaAvatarArray.Length; i++) {
					CharaAvatarArray[i].sprite = SpriteTool.CreateSprite(texture);
					CharaAvatarArray[i].rectTransform.sizeDelta = avatarSize;
				}
				// The falling tint and alpha (1, 0.75, 0.5) make copies 1 and 2 read as fading
				// afterimages.
				CharaAvatarArray[0].color = new Color(1f, 1f, 1f, 1f);
				CharaAvatarArray[1].color = new Color(0.75f, 0.75f, 0.75f, 0.75f);
				CharaAvatarArray[2].color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}, false));

			IsAvatarDLFinish = true;
		}

		IEnumerator DownloadEffectAvatarTexture(string effectPath)
		{
			int effectTexture = 1;

			yield return StartCoroutine (DownloadTexture(effectPath, effectTexture, (Texture2D texture) => {
				Rect rect = new Rect(0,0,640,480);
				EffectAvatar.sprite = SpriteTool.CreateSprite(texture, rect);
			}, false));

			IsEffectDLFinish = true;
		}

		IEnumerator DownloadRaidBossTexture(string raidPath)
		{
			// Unlike DownloadAvatarTexture, this passes 2 with caching enabled and shares one
			// sprite across all copies.
			int raidTexture = 2;
			yield return StartCoroutine (DownloadTexture(raidPath, raidTexture, (Texture2D texture) => {
				Vector2 avatarSize = new Vector2(texture.width, texture.height);
				Sprite createSprite = SpriteTool.CreateSprite(texture);
				for(int i = 0; i < CharaAvatarArray.Length; i++) {
					CharaAvatarArray[i].sprite = createSprite;
					CharaAvatarArray[i].rectTransform.sizeDelta = avatarSize;
				}
				CharaAvatarArray[0].color = new Color(1f, 1f, 1f, 1f);
				CharaAvatarArray[1].color = new Color(0.75f, 0.75f, 0.75f, 0.75f);
				CharaAvatarArray[2].color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}, true));

			IsAvatarDLFinish = true;
		}

		private void AnimationIdling()
		{
			// Scales the bike's y by 1.005, looping ping-pong with exponential easing.
			iTween.ScaleBy(BikeImageObj, iTween.Hash("y", 1.005f, "speed", 0.5f, "easeType", "easeInOutExpo", "loopType", "pingPong"));
		}

		override protected void OnColorUpdate(Color color)
		{
			// This is the onupdate target named in StartDownAnimation.
			CharaAvatarArray[0].color = color;
		}
	}
}
