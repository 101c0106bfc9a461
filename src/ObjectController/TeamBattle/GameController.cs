/*
 * Root of the battle view that forwards requests between the scene controller, the player and
 * enemy controllers and the effect controller. Most methods are one-line forwards. Its own work is
 * to order character creation between resource load and release, time damage effects, search both
 * teams for a user code, and shake its own RectTransform. SceneCtrl is taken from the parent in
 * Awake, so scene requests need that parent component.
 */
using UnityEngine;
using Effect.TeamBattle;
using System.Collections;
using GameManager;
using ObjectController.TeamBattle;
using SceneController;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// ゲームのルートオブジェクトクラス
	/// </summary>
	public class GameController : MonoBehaviour
	{
		/// <summary>
		/// PlayerControllerの変数
		/// </summary>
		[SerializeField]
		private PlayerController PlayerCtrl;
		
		/// <summary>
		/// EnemyControllerの変数
		/// </summary>
		[SerializeField]
		private EnemyController EnemyCtrl;
		
		/// <summary>
		/// Effect calls are forwarded here, and their coroutines run on this GameController.
		/// </summary>
		[SerializeField]
		private EffectController EffectCtrl;
		/// <summary>
		/// Set in Awake from the parent object.
		/// </summary>
		private TeamBattleSceneController SceneCtrl;
		
		
		#region メインループ
		//****************************************************************************
		/// <summary>
		/// シーンから、ターゲット情報を更新するようリクエスト
		/// </summary>
		public void RequestUpdateTarget()
		{
			SceneCtrl.RequestUpdateTarget();
		}
		
		/// <summary>
		/// プレイヤー、エネミーの各キャラの生成をリクエストするメソッド
		/// </summary>
		public void RequestCreateCharacters()
		{
			// Both teams are created between the static LoadResources and ReleaseResources calls
			// on the shared base class, so the player and enemy controllers share one loaded set.
			BasePlayerController.LoadResources();
			PlayerCtrl.CreateCharacters();
			EnemyCtrl.CreateCharacters();
			BasePlayerController.ReleaseResources();
		}
		
		/// <summary>
		/// プレイヤー、エネミーの各キャラの更新をリクエストするメソッド
		/// </summary>
		public void RequestUpdateCharacters()
		{
			PlayerCtrl.UpdateCharacters();
			EnemyCtrl.UpdateCharacters();
		}

		/// <summary>
		/// ボスの強制座標移動を行うメソッド
		/// </summary>
		public void RequestForceMoveBossInitialPosition()
		{
			EnemyCtrl.ForceMoveBossInitialPosition();
		}
		#endregion
		
		
		/// <summary>
		/// 対象の GameObject の RecttTransform を探すメソッド
		/// </summary>
		/// <returns>The find game object.</returns>
		/// <param name="userCode">User code.</param>
		public RectTransform RequestFindRectTransform(string userCode)
		{
			// The player side is searched first, so if a code exists on both sides the player's
			// object is returned. Null means neither side has it.
			var retObj = PlayerCtrl.FindChildRectTransform(userCode);
			if (retObj != null) { return retObj; }
			
			retObj = EnemyCtrl.FindChildRectTransform(userCode);
			if (retObj != null) { return retObj; }
			
			Debug.Log("target is not found");
			return null;
		}
		
		public void RequestPlayDamageEffect(RectTransform rTransform, Vector3 textPos, int damage, float bossAtkAnimTime = 0)
		{
			// Hit effect and number share one delay: 1 s plus any boss attack time. For example,
			// bossAtkAnimTime 0.5 delays both by 1.5 s.
			float atkAnimTime = 1f + bossAtkAnimTime;
			
			// エフェクト再生
			StartCoroutine(EffectCtrl.PlayDamageEffect(rTransform, atkAnimTime));
			
			// ダメージテキスト生成
			StartCoroutine(EffectCtrl.PlayDamageTextEffect(rTransform, damage, atkAnimTime));
		}
		
		/// <summary>
		/// 回復エフェクトの再生をリクエストするメソッド
		/// </summary>
		public void RequestPlayRecoverEffect()
		{
			// プレイヤーエフェクトの生成
			var tmpRTransform = PlayerCtrl.FindChildRectTransform(DataModelManager.Instance.UserDataModel.UserCode);
			// Nothing is played when the user's own character is not found.
			if (tmpRTransform == null) { return; }
			EffectCtrl.CreateRecoveryEffect(tmpRTransform.position);
		}
		
		/// <summary>
		/// アイテム投擲のエフェクトの再生をリクエストするメソッド
		/// </summary>
		public void RequestPlayThrowEffect()
		{
			// ターゲットの座標を取得
			var targetRectPos = GameManager.DataModelManager.Instance.TeamBattlesModel.CalcTargetPosition();
			// Vector3.zero from CalcTargetPosition is taken to mean no target, and no throw effect
			// plays.
			if ( targetRectPos == Vector3.zero ) { return; }
			
			EffectCtrl.PlayThrowEffect(targetRectPos);
		}
		
		/// <summary>
		/// プレイヤーチームのリーダーエフェクトの生成をリクエストするメソッド
		/// </summary>
		/// <param name="friendLeaderRT">プレイヤーチームのリーダーのRectTransform</param>
		public void RequestCreateFriendLeaderEffect(RectTransform friendLeaderRT)
		{
			EffectCtrl.CreateLeaderEffect(friendLeaderRT, true);
		}
		
		/// <summary>
		/// 敵チームのリーダーエフェクトの生成をリクエストするメソッド
		/// </summary>
		/// <param name="enemyLeaderRT">敵チームのリーダーのRectTransform</param>
		public void RequestCreateEnemyLeaderEffect(RectTransform enemyLeaderRT)
		{
			EffectCtrl.CreateLeaderEffect(enemyLeaderRT, false);
		}
		
		/// <summary>
		/// プレイヤーマークエフェクトの生成をリクエストするメソッド
		/// </summary>
		/// <param name="playerRT">プレイヤーのRectTransform</param>
		public void RequestCreatePlayerMarkEffect(RectTransform playerRT)
		{
			EffectCtrl.CreatePlayerMarkEffect(playerRT);
		}
		
		/// <summary>
		/// 左方向へのブーストエフェクトの生成をリクエストするメソッド
		/// </summary>
		/// <param name="playerRT">リーダーのRectTransform</param>
		public void RequestCreateBoostEffectToLeft(RectTransform playerRT)
		{
			EffectCtrl.CreateBoostEffect(playerRT, EffectController.BoostEffectDirection.Left);
		}

		/// <summary>
		/// 右方向へのブーストエフェクトの生成をリクエストするメソッド
		/// </summary>
		/// <param name="playerRT">エフェクトの追従対象のRectTransform</param>
		public void RequestCreateBoostEffectToRight(RectTransform playerRT)
		{
			EffectCtrl.CreateBoostEffect(playerRT, EffectController.BoostEffectDirection.Right);
		}
		/// <summary>
		/// プレイヤーチームのリーダーエフェクトを削除するメソッド
		/// </summary>
		public void RequestDeleteFriendLeaderEffect()
		{
			EffectCtrl.DeleteLeaderEffect(true);
		}
		
		/// <summary>
		/// 敵チームのリーダーエフェクトを削除するメソッド
		/// </summary>
		public void RequestDeleteEnemyLeaderEffect()
		{
			EffectCtrl.DeleteLeaderEffect(false);
		}
		
		/// <summary>
		/// プレイヤーマークエフェクトを削除するメソッド
		/// </summary>
		public void RequestDeletePlayerMarkEffect()
		{
			EffectCtrl.DeletePlayerMarkEffect();
		}
		
		
		/// <summary>
		/// アイテム落下のエフェクトの再生をリクエストするメソッド
		/// </summary>
		public void RequestCreateItemFallAttackEffect(float animationTime, float objCreateSpan, float delay)
		{
			StartCoroutine(EffectCtrl.PlayItemFallAttackEffect(animationTime, objCreateSpan, delay));
		}
		

		/// <summary>
		/// プレイヤー攻撃準備待機のアニメーションの再生をリクエストするメソッド
		/// </summary>
		public void RequestPlayReadyMoveAnimation()
		{
			PlayerCtrl.RequestPlayReadyMoveAnimation();
		}
		
		/// <summary>
		/// 戦闘開始の白背景演出アニメーションの再生をリクエストするメソッド
		/// </summary>
		public void RequestPlaryBattleFlashAnimation()
		{
			SceneCtrl.RequestPlayBattleFlashAnimation();
		}
		
		/// <summary>
		/// ボス攻撃弱体アニメーションの再生をリクエストするメソッド
		/// </summary>
		public void RequestPlayBossAttackWeakAnimation(float moveTime = 1f)
		{
			// Both boss animation requests look up the enemy leader's code first, then pass it to
			// EnemyCtrl, which logs a failed lookup.
			var key = DataModelManager.Instance.TeamBattlesModel.FindEnemyLeaderUserCode();
			EnemyCtrl.RequestPlayBossChargeAnimation(key, moveTime);
		}
		
		/// <summary>
		/// ボスのジャンプ時の攻撃アニメーションアニメーションの再生をリクエストするメソッド
		/// </summary>
		public void RequestPlayBossJumpAnimation()
		{
			var key = DataModelManager.Instance.TeamBattlesModel.FindEnemyLeaderUserCode();
			EnemyCtrl.RequestPlayBossJumpAnimation(key);
		}
		
		/// <summary>
		/// 画面を揺らすようにリクエストするメソッド
		/// </summary>
		/// <param name="delay">揺らすための遅延秒数</param>
		/// <param name="animationTime">アニメーションする秒数</param>
		public void RequestPlayShakeAnimation(float delay, float animationTime)
		{
			StartCoroutine(PlayShakeAnimation(delay, animationTime));
		}
		
		/// <summary>
		/// ステータスの表示/非表示をリクエストするメソッド
		/// </summary>
		/// <param name="isShow">ステータスの表示/非表示フラグ</param>
		public void RequestShowOrHideStatus(bool isShow)
		{
			PlayerCtrl.RequestShowOrHideStatus(isShow);
			EnemyCtrl.RequestShowOrHideStatus(isShow);
		}
		
		/// <summary>
		/// シーン上で表示しているグリッドのターゲット表示座標を更新するリクエストを送るメソッド
		/// </summary>
		public void RequestUpdateGridTargetPos()
		{
			SceneCtrl.RequestUpdateGridTargetPos();
		}
		
		/// <summary>
		/// シーン上で行動対象のターゲット表示を非表示にするようにリクエスト
		/// </summary>
		public void RequestHideTarget()
		{
			SceneCtrl.RequestHideTarget();
		}

		public void LoadBgFrontSprite(string fileName)
		{
			// Expects a child named BGFront with an Image. The sprite is replaced by the asset
			// named fileName.
			var bgFront = transform.Find("BGFront").GetComponent<UnityEngine.UI.Image>();
			bgFront.sprite = ResourceManager.Instance.LoadAsset<Sprite>(fileName);
		}

		public void TestEffectBossDead()
		{
			var bossUserCode = DataModelManager.Instance.TeamBattlesModel.FindEnemyLeaderUserCode();
			EnemyCtrl.TestEffectBossDead(bossUserCode);
		}

		private void Awake()
		{
			// SceneCtrl is null until Awake runs, so the scene requests need this component's
			// parent to carry TeamBattleSceneController.
			SceneCtrl = transform.parent.GetComponent<TeamBattleSceneController>();
		}

		private void Start()
		{
		}
		
		private void Update()
		{
		}

		/// <summary>
		/// Once per frame, moves this object to a random offset from its origin for animationTime
		/// seconds after delay, then puts it back at zero.
		/// </summary>
		private IEnumerator PlayShakeAnimation(float delay, float animationTime)
		{
			yield return new WaitForSeconds(delay);
			var rTransform = GetComponent<RectTransform>();
			
			float elapsedTime = 0;
			while (elapsedTime < animationTime)
			{
				// Random.Range(1, 9) on ints gives 1 to 8, so each axis moves 3 to 24 units.
				var posX = Random.Range(1, 9) * 3;
				var posY = Random.Range(1, 9) * 3;
				
				var pos = Vector3.zero;
				// 1 to 10000 against 5000 gives an even chance of a positive or negative direction
				// on each axis.
				if (Random.Range(1, 10001) > 5000) { pos.x = posX; }
				else { pos.x = -posX; }
				if (Random.Range(1, 10001) > 5000) { pos.y = posY; }
				else { pos.y = -posY; }
				
				rTransform.localPosition = pos;

				yield return null;
				
				elapsedTime += Time.deltaTime;
			}
			
			// The final reset assumes the object's resting local position is zero.
			rTransform.localPosition = Vector3.zero;
		}
	}
}
