/*
 * Builds and refreshes the enemy side of the team battle on top of BasePlayerController. Newly
 * arrived inside members are created from TeamBattlesModel data, or taken over from Outsiders when
 * already present there. Newly arrived outsiders are created and placed into free display slots
 * starting from OUTSIDER_BASE_POS_X. Members with post_id 1 use the Boss prefab, are set as
 * target, and get an enemy leader aura through GameCtrl. Boss animations are run by looking up
 * Insiders by user code.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using GameManager;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// 敵のオブジェクトコントローラクラス
	/// </summary>
	public class EnemyController : BasePlayerController
	{
		#region クラス定数
		
		/// <summary>
		/// アウトサイダーの初期生成座標
		/// </summary>
		private const float OUTSIDER_BASE_POS_X = 960f;
		
		#endregion
		
		/// <summary>
		/// キャラクターを生成
		/// </summary>
		public void CreateCharacters()
		{
			// Enemies face 1 by default and -1 when IsAttacker is 1. The same value goes to both
			// creation steps.
			var direction = 1f;
			if ( GameManager.DataModelManager.Instance.TeamBattlesModel.IsAttacker == 1 )
				{ direction = -1f; }
			const bool isPlayerTeam = false;
			
			// インサイダーを作成
			CreateInsider(direction, isPlayerTeam);
			
			// アウトサイダーを作成
			CreateOutsider(direction, isPlayerTeam);
			
			// Exit済みのアウトサイダーを削除
			DeleteExitOutsiders(isPlayerTeam);
			
			// unitmのキャラクアウトサイダーを「OUTSIDER_BASE_POS_X」から順に並べる
			InitOutsiderPosition();
		}
		
		/// <summary>
		/// キャラクターを更新
		/// </summary>
		public void UpdateCharacters()
		{			
			// インサイダーを更新
			UpdateInsiders(false);
			
			// アウトサイダーを更新
			UpdateOutsiders(false);
			
			// ソートするタイミングは、攻撃が全部終わった後にしないと前後関係がおかしくなるので
			// hierarchy上のオブジェクトを番号順にソート
			StartCoroutine(RequestSortSiblingIndex());
		}

		/// <summary>
		/// 座標を強制的に移動させる
		/// </summary>
		public void ForceMoveBossInitialPosition()
		{
			foreach (var member in Insiders)
			{
				// Only the first insider whose key starts with "boss" is moved. Further matches
				// are not visited.
				if (!member.Key.StartsWith("boss")) { continue;}
				
				var boss = member.Value as BossObjController;
				boss.ForceMoveInitialPosition();
				break;
			}
		}

		#region ボス専用
		
		/// <summary>
		/// ボスの攻撃力ダウンアニメーションの再生
		/// </summary>
		/// <param name="userCode">ボスの userCode</param>
		public void RequestPlayBossChargeAnimation(string userCode, float moveTime)
		{
			// A missing user code throws KeyNotFoundException and a non-boss controller throws
			// InvalidCastException. Both are logged and no animation starts.
			try
			{
				var bossObjCtrl = (BossObjController)Insiders[userCode];
				StartCoroutine(bossObjCtrl.PlayBossChargeAnimation(moveTime));
			}
			catch(System.Exception ex)
			{
				Debug.LogError("RequestPlayBossAttackWeakAnimation failure: " + ex.Message);
			}
		}

		/// <summary>
		/// ボスのジャンプ攻撃のアニメーションの再生
		/// </summary>
		/// <param name="userCode">ボスの userCode</param>
		public void RequestPlayBossJumpAnimation(string userCode)
		{
			try
			{
				var bossObjCtrl = (BossObjController)Insiders[userCode];
				StartCoroutine(bossObjCtrl.PlayBossAttackJumpAnimation());
			}
			catch(System.Exception ex)
			{
				Debug.LogError("RequestPlayBossJumpAnimation failure: " + ex.Message);
			}
		}
		
		#endregion
		
		public void RequestPlayBattleFlashAnimation()
		{
			GameCtrl.RequestPlaryBattleFlashAnimation();
		}

		public void RequestDeleteLeaderEffect()
		{
			GameCtrl.RequestDeleteEnemyLeaderEffect();
		}

		private void Start()
		{
		}

		protected override void CreateInsider(float direction, bool isPlayerTeam)
		{
			var newArrivalTeamDatas = GameManager.DataModelManager.Instance.TeamBattlesModel.GetNewArrivalTeamData(false);
			// A key already in Outsiders moves its existing controller into Insiders without the
			// HP or is_esc checks below. Its display slot is released and the Outsiders entry
			// removed.
			foreach (var data in newArrivalTeamDatas)
			{
				// Outsiderに存在するかチェック
				if (Outsiders.ContainsKey(data.Key))
				{
					// 存在する場合
					Insiders.Add(data.Key, Outsiders[data.Key]);
					// ダミーを追加
					RemoveCurrentOutsiderDispArray(data.Key);
					// Outsiderから削除
					Outsiders.Remove(data.Key);
					continue;
				}
				
				var status = data.Value;
				// HPが0の場合は生成しない
				if ((int)status["hp"] <= 0) { continue; }
				
				// Prefab choice by key: a key ending in "_f" is a flag, and a key starting with
				// "atk_b" or "def_b" is a barricade. Anything else is a boss or an enemy.
				RectTransform instance = null;
				// 旗
				if (data.Key.EndsWith("_f"))
				{
					instance = Instantiate(PrefabDictionaly[PrefabNames.Flag]);
				}
				// バリケード
				else if (data.Key.StartsWith("atk_b") || data.Key.StartsWith("def_b"))
				{
					instance = Instantiate(PrefabDictionaly[PrefabNames.Barricade]);
				}
				else
				{					
					// The is_esc check applies only to enemies and bosses. Flags and barricades
					// are created regardless.
					if ((int)status["is_esc"] > 0) { continue; }
					
					// 敵
					// ボスのプレハブと、それ以外で分ける
					if ((int)status["post_id"] == 1)
					{
						instance = Instantiate(PrefabDictionaly[PrefabNames.Boss]);
						
						var instanceObjCtrl = instance.GetComponent<BasePlayerObjController>();
						// SetTarget runs before BasePlayerInit, so the boss is targeted as soon as
						// it exists.
						SetTarget(data.Key);
						
						// リーダーエフェクトの生成
						GameCtrl.RequestCreateEnemyLeaderEffect(instanceObjCtrl.AvatarCenterRectTrancform);
					}
					else
					{
						instance = Instantiate(PrefabDictionaly[PrefabNames.Enemy]);
					}
				}
				
				// worldPositionStays is false, so the prefab's local layout is kept under this
				// controller.
				instance.SetParent(transform, false);
				
				var nowLife = (int)status["hp"];
				var maxLife = (int)status["max_hp"];
				// ratio is the HP bar fill, for example hp 30 of max_hp 120 gives 0.25. HP of 0 or
				// less was skipped above, so the ratio is above 0.
				var ratio  = (float)nowLife / (float)maxLife;
				var encount = "=2";
				BasePlayerInit(data.Key, status, instance, Color.red, direction, ratio, encount);
			}
		}
		
		protected override void CreateOutsider(float direction, bool isPlayerTeam)
		{
			var newArivalOutsiders = GameManager.DataModelManager.Instance.TeamBattlesModel.GetAndDeleteNewArrivalOutsiders(isPlayerTeam);
			// Returns early on a null or empty list. Otherwise every entry is handled once, and
			// escaped entries (is_esc > 0) are skipped.
			if ((newArivalOutsiders == null) || (newArivalOutsiders.Count <= 0)) { return; }
			
			foreach (var status in newArivalOutsiders)
			{
				var userCode = status["user_code"].ToString();
				
				if ((int)status["is_esc"] > 0) { continue; }
				RectTransform instance = null;
				if ((int)status["post_id"] == 1)
				{
					instance = Instantiate(PrefabDictionaly[PrefabNames.Boss]);
					SetTarget(status["user_code"].ToString());
					
					// リーダーエフェクトの生成
					var bossObjCtrl = instance.GetComponent<BasePlayerObjController>();
					GameCtrl.RequestCreateEnemyLeaderEffect(bossObjCtrl.AvatarCenterRectTrancform);
				}
				else
				{
					instance = Instantiate(PrefabDictionaly[PrefabNames.Enemy]);
				}
				
				instance.SetParent(transform, false);
				
				var nowLife = (int)status["hp"];
				var maxLife = (int)status["max_hp"];
				var ratio = (float)nowLife / maxLife;
				var encount = "=2";
				
// A failing InitOutsider is logged and the loop goes on with the next outsider. The instance is
// already parented by then.
try
{
				InitOutsider(userCode, status, instance, Color.red, direction, ratio, encount, (int)status["os_order"]);
}
catch
{
	Debug.LogError("enemy outsider init failure");
}
			}
		}

		protected override void LoadTexture(string userCode, JsonData status, Dictionary<string, BasePlayerObjController> objCtrls)
		{
			// バリケード
			if (userCode.IndexOf("atk_b") > -1 || userCode.IndexOf("def_b") > -1)
			{
				// IndexOf matches "atk_b" or "def_b" anywhere in the code, while CreateInsider
				// requires the code to start with them.
				objCtrls[userCode].AvatarSprite = ResourceManager.Instance.LoadAsset<Sprite>(status["img_p"].ToString());
				StartCoroutine(objCtrls[userCode].StartAnimation());
			}
			else
			{				
				// Non-boss members get a sprite loaded from resources and start animating at once.
				// post_id 1 members, flags with "_f" included, go through DownloadCharacterTexture
				// with a texture type chosen by the key.
				if ((int)status["post_id"] != 1)
				{
					objCtrls[userCode].AvatarSprite = ResourceManager.Instance.LoadAsset<Sprite>(status["img_p"].ToString());
					StartCoroutine(objCtrls[userCode].StartAnimation());
				}
				else
				{
					// 旗
					if (userCode.EndsWith("_f"))
					{
						DownloadCharacterTexture(userCode, status["img_p"].ToString(), TextureType.Flag);
					}
					// ボス
					else
					{
						DownloadCharacterTexture(userCode, status["img_p"].ToString(), TextureType.GvEBoss);
					}
				}
			}
		}
		
		protected override void InitOutsiderPosition()
		{
			// 順番通りに並べるアウトサイダーのリスト作成
			var orderList = CreateSortedOutsiderListWithOrder();
			
			var index = 0;
			// すでにソート済みであった場合は配列を初期化しない
			if (CurrentOutsiderDispArray == null)
			{
				// An existing array is kept, so earlier placements survive and only null slots are
				// filled.
				CurrentOutsiderDispArray = new BasePlayerObjController[MAX_OUTSIDER_COUNT];
			}
			// Walks slots in index order. Each empty slot takes the first member in the sorted
			// list whose OutsiderArrayIndex is still negative.
			for (; index < CurrentOutsiderDispArray.Length; index++)
			{
				// ソート済みである場合はスキップする
				if (CurrentOutsiderDispArray[index] != null) { continue; }
				
				foreach (var member in orderList)
				{
					// ソート済みである場合はスキップする
					if (member.OutsiderArrayIndex >= 0) { continue; }
					
					StartCoroutine(AddCurrentOutsiderDispArray(member, index, OUTSIDER_BASE_POS_X));
					break;
				}
			}
		}
	}
}
