/*
 * Runs the boss avatar's scripted battle motions as coroutines: a charge forward and back, a jump
 * whose shadow slides and shrinks, and a death sequence. Movement and scaling go through three
 * private helpers that build iTween hash tables in local space. Return trips name
 * ForceMoveInitialPosition as their completion callback, which puts the boss at the position the
 * team-battle model computes. The jump ends by spawning a shock image that scales up while
 * FadeOutImage lowers its alpha frame by frame; the image is destroyed afterwards. Dead finds
 * EnemyController on the parent and spaces the flash, animation, sound, leader-effect removal and
 * self-destruction with waits.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace ObjectController.TeamBattle {
	/// <summary>
	/// ボス.
	/// </summary>
	public class BossObjController : BasePlayerObjController {
		[SerializeField]
		private Image ShadowImage;

		public BossObjController()
		{
		}

		/// <summary>
		/// 動作に対応するコルーチンを呼ぶ.
		/// </summary>
		public override IEnumerator StartMove(Vector3 pos, float direction, int isAttacker) {
			yield return null;
		}

		/// <summary>
		/// ダメージ、死亡.
		/// </summary>
		public override IEnumerator Dead(float bossAtkAnimSec = 0f)
		{
			// EnemyController is read from the parent before the first wait, so the boss must
			// still sit under that parent when Dead starts.
			var ctrl = transform.parent.GetComponent<EnemyController>();
			// The delay before the flash is the sum of both values, e.g. BeforeFadeOutTime 0.5 and
			// bossAtkAnimSec 1.2 give 1.7 seconds.
			yield return new WaitForSeconds(BeforeFadeOutTime + bossAtkAnimSec);
			ctrl.RequestPlayBattleFlashAnimation ();
			MyAnimator.Play ("BossDead");
			GameManager.SoundManager.Instance.PlaySE("se_boss_dead");
			// After the flash the sequence runs 4.5 more seconds: the leader effect goes after 1
			// second and the object is destroyed 3.5 seconds later.
			yield return new WaitForSeconds(1f);
			ctrl.RequestDeleteLeaderEffect ();
			yield return new WaitForSeconds(3.5f);
			Destroy(gameObject);
		}

		/// <summary>
		/// ボスの最初の移動アニメーション.
		/// </summary>
		public IEnumerator PlayBossChargeAnimation(float moveTime)
		{
			// The start position is captured before any tween so the return trip can go back to
			// it; the target keeps y and z and only x becomes -250.
			var defaultPos = _baseRectTransform.localPosition;
			var addAvatarPos = new Vector3 (0f, 10f, 0f);
			// The 20 degree tilt and 10 unit lift form the charge pose and are undone by the
			// matching opposite steps at the end, so the two sets must change together.
			AvatarImage.rectTransform.Rotate (new Vector3(0f, 0f, 20f));
			AvatarRectTransform.localPosition += addAvatarPos;
			ShadowImage.rectTransform.localScale = new Vector3 (0.5f, 0.6f, 0.6f);

			var targetPos = defaultPos;
			targetPos.x = -250f;
			RequestTweenMoveTo (gameObject, targetPos, moveTime, iTween.EaseType.easeOutCubic);
			// The sound depends on duration: moveTime 0.8 plays "se_boss_atk_normal", while 0.5 or
			// less plays the other clip.
			if (moveTime > 0.5f) {
				GameManager.SoundManager.Instance.PlaySE ("se_boss_atk_normal");
			} else {
				GameManager.SoundManager.Instance.PlaySE ("6003");
			}
			// The coroutine waits out the outward tween, then holds 0.5 seconds at the target, so
			// a full charge lasts 2 * moveTime + 0.5 seconds.
			yield return new WaitForSeconds (moveTime);
			yield return new WaitForSeconds (0.5f);
			AvatarRectTransform.localScale = new Vector3 (1f, 1f, 1f);
			//スタートポジションに戻す.
			RequestTweenMoveToWithComplete (gameObject, defaultPos, moveTime, iTween.EaseType.easeOutCubic, "ForceMoveInitialPosition");
			yield return new WaitForSeconds (moveTime);
			// The negative x scale mirrors the avatar after the charge, where the scale set before
			// the return trip had it face forward.
			AvatarRectTransform.localScale = new Vector3 (-1f, 1f, 1f);
			AvatarImage.rectTransform.Rotate (new Vector3(0f, 0f, -20f));
			AvatarRectTransform.localPosition -= addAvatarPos;
			ShadowImage.rectTransform.localScale = new Vector3 (0.6f, 0.6f, 0.6f);
		}

		/// <summary>
		/// ボスの竜巻アニメーション.
		/// </summary>
		public IEnumerator PlayBossAttackTwisterAnimation()
		{
			yield return null;
		}

		/// <summary>
		/// ボスのジャンプアニメーションで、最初にgameObjectを移動させるコルーチン.
		/// </summary>
		public IEnumerator PlayBossAttackJumpAnimation()
		{
			// The body rises 300 units over 0.4 seconds while the shadow moves down 181.5 units
			// and shrinks to 0.3, so the two separate during the ascent.
			var defaultPos = _baseRectTransform.localPosition;
			var moveTime = 0.4f;
			var targetPos = defaultPos;
			targetPos.y += 300f;
			RequestTweenMoveTo (gameObject, targetPos, moveTime, iTween.EaseType.easeOutCubic);

			var shadowDefaultPos = ShadowImage.rectTransform.localPosition;
			var shadowTargetPos = shadowDefaultPos;
			shadowTargetPos.y -= 181.5f ;
			RequestTweenMoveTo (ShadowImage.gameObject, shadowTargetPos, moveTime, iTween.EaseType.easeOutCubic);
			// The shadow's scale is stored before ScaleTo changes it so the descent can restore
			// it.
			var shadowDefaultScale = ShadowImage.rectTransform.localScale;
			RequestTweenScaleTo (ShadowImage.gameObject, new Vector3 (0.3f, 0.3f, 1f), moveTime, iTween.EaseType.easeOutCubic);

			yield return new WaitForSeconds (moveTime);
			_baseRectTransform.Rotate (Vector3.zero);
			// A 0.1 second pause at the top, then the descent uses easeInCubic, speeding up into
			// the landing where the ascent slowed down.
			yield return new WaitForSeconds (0.1f);
			RequestTweenMoveToWithComplete (gameObject, defaultPos, moveTime, iTween.EaseType.easeInCubic, "ForceMoveInitialPosition");
			RequestTweenMoveTo (ShadowImage.gameObject, shadowDefaultPos, moveTime, iTween.EaseType.easeInCubic);
			RequestTweenScaleTo (ShadowImage.gameObject, shadowDefaultScale, moveTime, iTween.EaseType.easeInCubic);
			yield return new WaitForSeconds (moveTime);
			// The shock effect runs as its own coroutine, so this jump coroutine ends without
			// waiting for its 0.4 second fade.
			StartCoroutine (CreateJumpShockEffect ());
			GameManager.SoundManager.Instance.PlaySE ("6003");
		}

		/// <summary>
		/// ボスの突進アニメーション.
		/// </summary>
		public IEnumerator PlayBossAttackboundAnimation()
		{
			return null;
		}

		/// <summary>
		/// 初期位置にボスを移動させる（暫定対応）.
		/// </summary>
		public void ForceMoveInitialPosition()
		{
			// A result equal to Vector3.zero leaves the current position unchanged.
			var initialPos = GameManager.DataModelManager.Instance.TeamBattlesModel.CalcBossPosition();
			if (initialPos == Vector3.zero) {
				return;
			}
			BaseRectTransform.localPosition = initialPos;
		}

		/// <summary>
		/// 位置を変更するtweenを作成する.
		/// </summary>
		private void RequestTweenMoveTo(GameObject gameObject, Vector3 targetPos, float time, iTween.EaseType easeType)
		{
			// With islocal set, targetPos is read as a local position, matching the localPosition
			// values callers capture.
			iTween.MoveTo (gameObject, iTween.Hash(
				"position", targetPos,
				"islocal", true,
				"time", time,
				"easetype", easeType));
		}

		/// <summary>
		/// 位置を変更するtweenを作成する(動作完了後に指定したコールバック関数を実行).
		/// </summary>
		private void RequestTweenMoveToWithComplete(GameObject gameObject, Vector3 targetPos, float time, iTween.EaseType easeType, string onComplete)
		{
			// iTween invokes oncomplete by method name on the tweened object, so the named method
			// must exist on a component of that object.
			iTween.MoveTo (gameObject, iTween.Hash(
				"position", targetPos,
				"islocal", true,
				"time", time,
				"easetype", easeType,
				"oncomplete", onComplete));
		}

		/// <summary>
		/// 大きさを変更するtweenを作成する.
		/// </summary>
		private void RequestTweenScaleTo(GameObject gameObject, Vector3 targetScale, float time, iTween.EaseType easeType)
		{
			iTween.ScaleTo (gameObject, iTween.Hash(
				"scale", targetScale,
				"time", time,
				"easetype", easeType));
		}
			
		/// <summary>
		/// ボスの腕ジャンプ攻撃決定時の衝撃波を表す画像を作り、フェードアウトしながら消滅させる.
		/// </summary>
		private IEnumerator CreateJumpShockEffect()
		{
			// worldPositionStays false keeps the local size, position and scale set below relative
			// to the boss's base transform.
			var shockImage = new GameObject ().AddComponent<Image> ();
			shockImage.transform.SetParent (_baseRectTransform, false);
			// Sibling index 0 draws the shock image before, so behind, the boss's other children.
			shockImage.rectTransform.SetSiblingIndex (0);
			shockImage.rectTransform.sizeDelta = new Vector2 (1024, 526);
			shockImage.rectTransform.localPosition = new Vector3 (0f, -35f, 0f);
			shockImage.rectTransform.localScale = new Vector3 (0.1f, 0.1f, 1f);
			shockImage.sprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite> ("gve_boss_attack_shock");
			var animationTime = 0.4f;
			// The scale tween and the fade both last 0.4 seconds, so the image grows from 0.1 to 2
			// as it disappears.
			RequestTweenScaleTo (shockImage.gameObject, new Vector3 (2f, 2f, 1f), animationTime, iTween.EaseType.linear);
			yield return StartCoroutine (FadeOutImage (shockImage, animationTime));
			Destroy (shockImage.gameObject);
		}

		/// <summary>
		/// 画像をフェードアウトさせるコルーチン.
		/// </summary>
		private IEnumerator FadeOutImage(Image image, float time)
		{
			var currentColor = image.color;
			// 60fps基準.
			var addAlpha = (0f - currentColor.a) / time / 60;
			while (currentColor.a > 0f) {
				currentColor.a += addAlpha;
				// Clamping makes the last step land exactly on zero, which ends the loop.
				if (currentColor.a < 0f) {
					currentColor.a = 0f;
				}
				image.color = currentColor;
				yield return null;
			}
		}
	}
}
