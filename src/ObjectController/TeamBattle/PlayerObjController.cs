/*
 * Player-team avatar node with shadow images that trail the avatar. The sprite setter copies the
 * avatar sprite onto every shadow, and StartAnimation tints them in fading steps. StartMove
 * spreads the shadows behind the avatar during a boosted move and gathers them back at the end.
 * Dead hands off to the base death, tells the parent PlayerController to clear targeting, and
 * hides the front-line marker after the fade delay, so this node must be a direct child of a
 * PlayerController.
 */
namespace ObjectController.TeamBattle
{

	using System.Collections;
	using System.Collections.Generic;
	using Define;
	
	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;

	/// <summary>
	/// プレイヤーオブジェクトコントローラ
	/// </summary>
	public class PlayerObjController : BasePlayerObjController
	{
		
		/// <summary>
		/// 影画像配列
		/// </summary>
		[SerializeField]
		private Image[] ShadowImageArray;
		
		/// <summary>
		/// 最前線マーカー画像
		/// </summary>
		[SerializeField]
		private Image TopMarkerImage;

		/// <summary>
		/// アバター画像設定
		/// </summary>
		/// <value>画像</value>
		public override Sprite AvatarSprite 
		{
			set 
			{ 
				base.AvatarSprite = value;
				foreach (Image img in this.ShadowImageArray)
				{
					img.sprite = value;
				}
			} 
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="userCode">ユーザーコード</param>
		/// <param name="name">プレイヤー名.</param>
		/// <param name="color">プレイヤーノード枠色</param>
		/// <param name="pos">プレイヤーノード位置</param>
		/// <param name="direction">プレイヤー向き方向性</param>
		/// <param name="isAttacker">攻撃者フラグ</param>
		/// <param name="hpBarRatio">プレイヤーHPバー割合比</param>
		public override void Init(string userCode, string name, Color color, Vector3 pos, float direction, int isAttacker, float hpBarRatio)
		{
			base.Init(userCode, name, color, pos, direction, isAttacker, hpBarRatio);
		}
		
		/// <summary>
		/// プレイヤー移動開始
		/// </summary>
		/// <returns>プレイヤー移動処理</returns>
		/// <param name="pos">プレイヤーノード位置</param>
		/// <param name="direction">プレイヤー向き方向性</param>
		/// <param name="isAttacker">攻撃者フラグ</param>
		public override IEnumerator StartMove(Vector3 pos, float direction, int isAttacker)
		{
			// A move requested while one is in progress is ignored, not queued.
			if (this.OnMove)
			{
				yield break;
			}
			this.OnMove = true;

			if (direction != 0.0f)
			{
				Vector3 scale = Vector3.one;
				// For facing, attackers use direction as the x scale and defenders use its
				// negation; direction 0 keeps the current scale.
				if (isAttacker == 1)
				{
					scale.x = direction;
				}
				else
				{
					scale.x = -direction;
				}
				this.AvatarRectTransform.localScale = scale;
			}

			Vector3 move = pos - this.BaseRectTransform.localPosition;
			// Moves of 0.1 units or less skip the animation, sound and wait, and just return to
			// idling.
			if (move.magnitude <= 0.1f)
			{
				this.PlayIdlingAnimation();
				this.OnMove = false;
				yield break;
			}
			this.PlayReadyMoveAnimation();
			// Boost is read before the wait, so a change during BEFORE_MOVE_TIME does not affect
			// this move.
			bool isBoost = DataModelManager.Instance.TeamBattlesModel.IsBoost;
			yield return new WaitForSeconds(BEFORE_MOVE_TIME);
			SoundManager.Instance.PlaySE("se_boost", false, 0.0f);
			
			Vector3 basePos = this.AvatarImage.rectTransform.localPosition;
			if (isBoost)
			{
				Vector3 shadowDelayMoveValue = new Vector3(-10.0f, 0.0f, 0.0f);
				for (int i = 0; i < this.ShadowImageArray.Length; ++i)
				{
					// Shadow i is offset by -10 × (i+1) in x from the avatar, giving -10, -20 and
					// -30 for three shadows.
					ShadowImageArray[i].rectTransform.localPosition = basePos + shadowDelayMoveValue * (i + 1);
				}
			}
			float time = 0.0f;
			while (time < ON_MOVE_TIME)
			{
				yield return null;
				// Per-frame steps of move × deltaTime / ON_MOVE_TIME add up to about the full
				// distance; the last frame can overshoot, and the assignment after the loop
				// corrects this.
				this.BaseRectTransform.localPosition += move * Time.deltaTime / ON_MOVE_TIME;
				time += Time.deltaTime;
			}
			this.BaseRectTransform.localPosition = pos;
			for (int i = 0; i < this.ShadowImageArray.Length; ++i)
			{
				ShadowImageArray[i].rectTransform.localPosition = basePos;
			}
			this.PlayIdlingAnimation();
			this.OnMove = false;
		}
		
		/// <summary>
		/// 死亡
		/// </summary>
		/// <returns>死亡処理.</returns>
		/// <param name="bossAtkAnimSec">ボス攻撃アニメタイム</param>
		public override IEnumerator Dead(float bossAtkAnimSec = 0.0f)
		{
			// The base death runs as a separate coroutine and is not awaited; the marker is hidden
			// after BeforeFadeOutTime plus the boss attack time.
			StartCoroutine(base.Dead(bossAtkAnimSec));
			this.transform.parent.GetComponent<PlayerController>().RequestDeadAct();
			yield return new WaitForSeconds(BeforeFadeOutTime + bossAtkAnimSec);
			this.TopMarkerImage.gameObject.SetActive(false);
			yield return null;
		}

		/// <summary>アニメーション開始</summary>
		/// <returns>アニメーション処理</returns>
		public override IEnumerator StartAnimation()
		{
			yield return base.StartCoroutine(base.StartAnimation());

			Color avatarColor = Color.white;
			this.AvatarImage.color = avatarColor;
			foreach (Image img in this.ShadowImageArray)
			{
				// Each shadow halves the previous colour, alpha included; starting from white, the
				// values are 0.5, 0.25 and 0.125.
				avatarColor.r *= 0.5f;
				avatarColor.g *= 0.5f;
				avatarColor.b *= 0.5f;
				avatarColor.a *= 0.5f;
				img.color = avatarColor;
			}
		}

		/// <summary>
		/// ダメージアニメーション再生
		/// </summary>
		protected override void PlayDamageAnimation()
		{
			this.MyAnimator.Play("Damage_Player");
		}

		/// <summary>
		/// フェードアウト開始
		/// </summary>
		/// <returns>フェードアウト処理</returns>
		protected override IEnumerator StartFadeout()
		{
			// Shadows become fully transparent before the base fade-out starts.
			foreach (Image img in this.ShadowImageArray)
			{
				img.color = Color.clear;
			}
			yield return StartCoroutine(base.StartFadeout());
		}
	}

}
