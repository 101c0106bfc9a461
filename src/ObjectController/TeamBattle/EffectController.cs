/*
 * Plays the team battle's visual effects and their sound effects. Damage hit effects and damage or
 * recovery numbers come from two pools that Awake fills over several frames. A pool grows by one
 * item when every pooled item is active. Leader auras, the player mark, recovery, boost and
 * falling-object effects are made from prefabs loaded through ResourceManager on each request. The
 * latest aura for each team and the latest player mark are kept in fields so the Delete methods
 * can destroy them later. Callers start the returned coroutines and pass the delays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameManager;
using Effect.TeamBattle;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// エフェクトコントローラークラス
	/// </summary>
	public class EffectController : MonoBehaviour
	{ 
		#region インスペクターで設定するメンバ変数
		
		/// <summary>
		/// ダメージエフェクトのテスト用位置
		/// </summary>
		public Vector3 testEffPos;

		/// <summary>
		/// ダメージエフェクトの親トランスフォーム
		/// </summary>
		[SerializeField]
		private Transform DamageEffectParent;

		/// <summary>
		/// ダメージ数値エフェクトの親トランスフォーム
		/// </summary>
		[SerializeField]
		private Transform NumberTextEffectParent;

		/// <summary>
		/// 投擲アイテム空き缶エフェクトスクリプト
		/// </summary>
		[SerializeField]
		private EmptyCanEffect EmptyCanEff;
		
		#endregion

		#region フィールド
		
		/// <summary>
		/// ダメージエフェクトのリスト
		/// </summary>
		private List<DamageEffect> DamageEffectList;

		/// <summary>
		/// ダメージ数値エフェクトのリスト
		/// </summary>
		private List<NumberTextEffect> NumberTextEffectList;

		/// <summary>
		/// プレイヤーチームのリーダーエフェクトスクリプト
		/// </summary>
		private LeaderAuraEffect FriendLeaderEffect;

		/// <summary>
		/// 敵チームのリーダーエフェクトスクリプト
		/// </summary>
		private LeaderAuraEffect EnemyLeaderEffect;

		/// <summary>
		/// プレイヤーマークエフェクトスクリプト
		/// </summary>
		private PlayerMarkEffect PlayerMarkEffect;
		
		#endregion

		/// <summary>
		/// ブーストエフェクトの再生方向
		/// </summary>
		public enum BoostEffectDirection {
			/// <summary>右方向</summary>
			Right,
			/// <summary>左方向</summary>
			Left,
		}
		
		#region 各オブジェクトの初期化
		
		/// <summary>
		/// ACT実行時の初期化
		/// </summary>
		private void Awake()
		{
			// エフェクトオブジェクトの初期化
			DamageEffectList     = new List<DamageEffect>();
			NumberTextEffectList = new List<NumberTextEffect>();
			
			// Warm-up sizes are 10 hit effects and 20 number popups, each made one per frame. A
			// play request that finds no free item adds one more.
			StartCoroutine(CreateDamageEffect(10));
			StartCoroutine(CreateNumberTextEffect(20));
		}
		
		/// <summary>
		/// Makes createCount hit effects from the Attack01 prefab, one per frame, and appends each
		/// to the end of DamageEffectList. PlayDamageEffect relies on the newest item being last.
		/// </summary>
		private IEnumerator CreateDamageEffect(int createCount)
		{
			var resourceMng = ResourceManager.Instance;
			var prefab = resourceMng.LoadAsset<Transform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "Attack01");
			
			for (int i = 0; i < createCount; i++)
			{
				var newDamageEffObj = Instantiate(prefab) as Transform;
				var newDamageEff = newDamageEffObj.GetComponent<DamageEffect>();
				DamageEffectList.Add(newDamageEff);
				yield return null;
			}
		}
		
		/// <summary>
		/// Makes number popups under NumberTextEffectParent, one per frame, and appends them.
		/// worldPositionStays is false, so each popup keeps its local layout under the parent.
		/// </summary>
		private IEnumerator CreateNumberTextEffect(int createCount)
		{
			var resourceMng = ResourceManager.Instance;
			var prefab = resourceMng.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "NumberTextEffect");
			
			for (int i = 0; i < createCount; i++)
			{
				var newNumberTextObj = Instantiate(prefab) as RectTransform;
				newNumberTextObj.SetParent(NumberTextEffectParent, false);
				var newNumberText = newNumberTextObj.GetComponent<NumberTextEffect>();
				NumberTextEffectList.Add(newNumberText);
				// A popup starts inactive so that IsActive reports it as free for
				// PlayNumberTextEffect.
				newNumberTextObj.gameObject.SetActive(false);
				yield return null;
			}
		}
		
		#endregion

		#region ダメージエフェクト	

		/// <summary>
		/// ダメージエフェクトの再生
		/// </summary>
		public IEnumerator PlayDamageEffect(RectTransform rTransform, float delay)
		{
			// The target is checked only after the wait, because it may be destroyed during the
			// delay.
			yield return new WaitForSeconds(delay);
			
			if (rTransform == null) { yield break; }
			
			var soundMng = SoundManager.Instance;
			
			// ダメージエフェクトを再生
			foreach (var damageEff in DamageEffectList)
			{
				// Uses the first pooled effect that is not active. The loop ends after one play.
				if (damageEff.IsActive) { continue; }
				damageEff.Play(rTransform.position);
				// The hit sound starts only when it is not already playing, so several hits at the
				// same moment play one sound.
				if ( soundMng.IsPlayingSE("temp1001") ) { yield break; }
				soundMng.PlaySE("temp1001", false, 0);
				yield break;
			}
			
			// 無い場合は、追加生成
			yield return StartCoroutine(CreateDamageEffect(1));
			
			// 生成したものを使う
			DamageEffectList[DamageEffectList.Count-1].Play(rTransform.position);
			
			if ( soundMng.IsPlayingSE("temp1001") ) { yield break; }
			soundMng.PlaySE("temp1001", false, 0);
		}
		
		#endregion
		
		#region ダメージ数値エフェクト
		
		/// <summary>
		/// ダメージ数値エフェクトの再生
		/// </summary>
		public IEnumerator PlayDamageTextEffect(RectTransform rTransform, int damage, float delay)
		{
			yield return new WaitForSeconds(delay);
			// The position is read after the delay, so a target destroyed during the wait shows
			// no number, as in PlayDamageEffect.
			if (rTransform == null) { yield break; }
			// Damage numbers are red, and recovery numbers from PlayRecoverTextEffect are green.
			StartCoroutine(PlayNumberTextEffect(rTransform.position, damage, new Color(1,0,0)));
		}
		
		/// <summary>
		/// 回復数値エフェクトの再生
		/// </summary>
		public void PlayRecoverTextEffect(Vector3 pos, int recoverVal)
		{
			// Recovery numbers appear 40 units above the given position. Damage numbers use the
			// target's position unchanged.
			pos.y += 40;
			StartCoroutine(PlayNumberTextEffect(pos, recoverVal, new Color(0,1,0)));
		}

		/// <summary>
		/// Uses the first inactive popup. If all popups are active, it waits for one new popup and
		/// plays the last item in the list.
		/// </summary>
		private IEnumerator PlayNumberTextEffect(Vector3 pos, int damage, Color color)
		{
			foreach (var numberTextEffect in NumberTextEffectList)
			{
				if ( numberTextEffect.IsActive ) { continue; }
				numberTextEffect.Play(pos, damage, color);
				yield break;
			}
			
			// 無い場合は、追加生成
			yield return StartCoroutine(CreateNumberTextEffect(1));
			
			// 生成したものを使う
			NumberTextEffectList[NumberTextEffectList.Count - 1].Play(pos, damage, color);
		}
		
		#endregion
		
		#region 投擲アイテムエフェクト
		
		/// <summary>
		/// アイテム投擲のエフェクトの再生
		/// </summary>
		public void PlayThrowEffect(Vector3 targetWorldPos)
		{
			EmptyCanEff.PlayEffect(targetWorldPos);
		}
		#endregion

		#region リーダーエフェクト

		/// <summary>
		/// リーダーエフェクトの生成メソッド
		/// </summary>
		/// <param name="targetRectTransform">追従対象</param>
		/// <param name="isPlayerTeam">プレイヤーチームフラグ</param>
		public void CreateLeaderEffect(RectTransform targetRectTransform, bool isPlayerTeam)
		{
			// targetRectTransformがnullであった場合は、関数を終了する
			if ( targetRectTransform == null ) { return; }
			
			// プレハブのロード
			Transform prefab = null;
			// Team selects the prefab, FriendLeaderAura or EnemyLeaderAura. The aura follows the
			// target through TargetRectTransform and is not parented here.
			if ( isPlayerTeam )
			{
				prefab = ResourceManager.Instance.LoadAsset<Transform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "FriendLeaderAura");
			}
			else
			{
				prefab = ResourceManager.Instance.LoadAsset<Transform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "EnemyLeaderAura");
			}
			
			// エフェクトの生成
			var newEffect = Instantiate(prefab);
			var newEffectScript = newEffect.GetComponent<LeaderAuraEffect>();
			// A second call for the same team overwrites the stored reference. DeleteLeaderEffect
			// then reaches only the newest aura.
			newEffectScript.TargetRectTransform = targetRectTransform;
			
			// エフェクトスクリプト変数の設定
			if ( isPlayerTeam ) { FriendLeaderEffect = newEffectScript; }
			else { EnemyLeaderEffect = newEffectScript; }
		}

		/// <summary>
		/// プレイヤーマークエフェクトの生成メソッド
		/// </summary>
		/// <param name="targetRectTransform">追従対象</param>
		public void CreatePlayerMarkEffect(RectTransform targetRectTransform)
		{
			// targetRectTransformがnullであった場合は、関数を終了する
			if ( targetRectTransform == null ) { return; }
			
			// プレハブのロード
			var prefab = ResourceManager.Instance.LoadAsset<Transform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "MarkEffect");
			
			// エフェクトの生成
			var newEffect = Instantiate(prefab);
			// Only the most recent mark is kept for DeletePlayerMarkEffect.
			PlayerMarkEffect = newEffect.GetComponent<PlayerMarkEffect>();
			PlayerMarkEffect.TargetRectTransform = targetRectTransform;
		}
		

		/// <summary>
		/// 回復エフェクト生成メソッド
		/// </summary>
		/// <param name="targetPos">回復エフェクトの発生位置(ワールド座標)</param>
		public void CreateRecoveryEffect(Vector3 targetPos)
		{
			var resourceMng = ResourceManager.Instance;
			
			// プレハブの取得
			var prefab = resourceMng.LoadAsset<Transform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "Recovery");
			
			// エフェクトの生成
			var newRecoveryEffectObj = Instantiate(prefab) as Transform;
			
			// Parented under this controller, the effect layer, as the fall effects are.
			newRecoveryEffectObj.SetParent(transform, false);
			
			// 生成したエフェクトのそれぞれの値を設定
			newRecoveryEffectObj.position = targetPos;
			
			var soundMng = SoundManager.Instance;
			// The recovery sound plays as a one-shot on every call, unlike the hit sound in
			// PlayDamageEffect, which is checked first.
			soundMng.PlayOneShotSE("1024", 0);
		}

		/// <summary>
		/// ブーストエフェクト生成メソッド
		/// </summary>
		/// <param name="targetRectTransform">エフェクトの追従対象</param>
		/// <param name="direction">エフェクトの再生方向</param>
		public void CreateBoostEffect(RectTransform targetRectTransform, BoostEffectDirection direction)
		{
			// targetRectTransformがnullであった場合は、関数を終了する
			if ( targetRectTransform == null ) { return; }
			
			// プレハブのロード
			Transform prefab          = null;
			Vector3   effectPosOffset = Vector3.zero;
			// The offset points away from the boost direction: a left boost sits 0.2 to the right
			// (+0.2 x), and a right boost 0.2 to the left.
			if ( direction == BoostEffectDirection.Left )
				{ // 左方向にブーストエフェクトを再生する
					prefab          = ResourceManager.Instance.LoadAsset<Transform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "BoostEffectToLeft");
					effectPosOffset = new Vector3(0.2f, 0, 0);
				}
			else
				{ // 右方向にブーストエフェクトを再生する
					prefab          = ResourceManager.Instance.LoadAsset<Transform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "BoostEffectToRight");
					effectPosOffset = new Vector3(-0.2f, 0, 0);
				}
			
			// エフェクトの生成
			var newEffect       = Instantiate(prefab);
			var newEffectScript = newEffect.GetComponent<BoostEffect>();
			
			// エフェクトスクリプト変数の設定
			newEffectScript.TargetRectTransform = targetRectTransform;
			newEffectScript.PosOffset           = effectPosOffset;
			
			// ブーストの効果音を再生する
			SoundManager.Instance.PlayOneShotSE("6001", 0);
		}

		#endregion
		


		#region ガチャ演出エフェクト

		/// <summary>
		/// ガチャ演出エフェクトの再生
		/// </summary>
		public IEnumerator PlayItemFallAttackEffect(float animationTime, float objCreateSpan, float delay)
		{
			// The sound coroutine runs alongside the spawn loop rather than before it.
			yield return new WaitForSeconds(delay);
			
			// Starts a looping sound 0.4 s in and stops it at 1.2 s, however long the spawning
			// lasts.
			StartCoroutine(PlayItemFallSe());
			
			float elapsedTime = 0, spanTime = 0;
			var prefab = ResourceManager.Instance.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/" + "FallObject");
			var sprite = ResourceManager.Instance.LoadAsset<Sprite>("gve_boss_attack_obj_002");
			
			// Spawns one object, then waits whole frames until their summed times reach
			// objCreateSpan. For example, animationTime 1 and span 0.25 gives about four objects,
			// and frame overshoot can trim the count.
			while(elapsedTime < animationTime)
			{
				// 敵の攻撃用オブジェクトを生成
				CreateItemFallAttackEffect(prefab, sprite);
				
				// 次のオブジェクトを生成するまで、待機
				while(spanTime < objCreateSpan)
				{
					// Each pass waits one frame and adds its deltaTime to spanTime, so the inner
					// loop repeats until the summed frame times reach the span.
					yield return null;
					spanTime += Time.deltaTime;
				}
				// elapsedTime grows by the real time waited, which is at least the span, not by
				// the span itself.
				elapsedTime += spanTime;
				spanTime = 0f;
			}
		}

		/// <summary>
		/// ガチャ演出エフェクトの生成
		/// </summary>
		private void CreateItemFallAttackEffect(RectTransform prefab, Sprite sprite)
		{
			// 生成位置の算出
			var basePos = new Vector3(150f, 600f, 0f);			
			// 生成座標幅の決定
			var randomPos = Vector3.zero;
			// The integer Random.Range excludes 6, so x steps through 0 to 500 in steps of 100 and
			// y through 0 to 200 in steps of 40. The local position then falls in 150 to 650 by
			// 600 to 800.
			randomPos.x = Random.Range(0, 6) * 100;
			randomPos.y = Random.Range(0, 6) * 40;
			
			var newObjEffect = Instantiate(prefab) as RectTransform;
			newObjEffect.SetParent(transform, false);
			newObjEffect.localPosition = basePos + randomPos;
			
			newObjEffect.GetComponent<UnityEngine.UI.Image>().sprite = sprite;
			
			// 前に表示されるエフェクトほど、大きく表示する
			var addScale = (200f - randomPos.y * 0.2f) * 0.005f;
			// addScale is 1.0 at y offset 0 and (200 - 40) × 0.005 = 0.8 at y offset 200. Higher
			// spawns are drawn smaller, and the prefab's own scale is multiplied rather than
			// replaced.
			var scale = newObjEffect.localScale;
			scale.x *= addScale;
			scale.y *= addScale;
			newObjEffect.localScale = scale;
		}

		private IEnumerator PlayItemFallSe()
		{
			// ガチャ演出の効果音再生
			yield return new WaitForSeconds(0.4f);
			// The second argument is true here, unlike the hit sound, so StopSE ends the sound
			// after 0.8 s.
			SoundManager.Instance.PlaySE("6003", true, 0);
			
			// 効果音の停止
			yield return new WaitForSeconds(0.8f);
			SoundManager.Instance.StopSE("6003");
		}

		#endregion

		/// <summary>
		/// リーダーエフェクトの削除メソッド
		/// </summary>
		/// <param name="isPlayerTeam">プレイヤーチームフラグ</param>
		public void DeleteLeaderEffect(bool isPlayerTeam)
		{
			// If no aura was created for that team, the null field throws on .gameObject. The
			// catch logs the team flag instead of letting the exception escape.
			try
			{
				if ( isPlayerTeam ) { Destroy(FriendLeaderEffect.gameObject); }
				else { Destroy(EnemyLeaderEffect.gameObject); }
			}
			catch
			{
				Debug.LogError("DeleteLeaderEffect is failure. isPlayerTeam is " + isPlayerTeam);
			}
		}
		
		/// <summary>
		/// プレイヤーマークエフェクトの削除メソッド
		/// </summary>
		public void DeletePlayerMarkEffect()
		{
			try
			{
				// If no mark was created, the access throws, and the catch logs it.
				Destroy(PlayerMarkEffect.gameObject);
			}
			catch
			{
				Debug.LogError("DeletePlayerMarkEffect is failure");
			}
		}
	}
}
