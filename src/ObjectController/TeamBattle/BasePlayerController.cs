/*
 * Keeps the on-screen character objects of one team side in two maps keyed by user code, insiders
 * and outsiders, and applies each server update from the team battle model to them. Awake creates
 * the maps and the shared static prefab and sprite tables. LoadResources then fills the tables.
 * Subclasses build objects through CreateInsider and CreateOutsider and the Init helpers, which
 * register each object before its avatar texture is loaded. UpdateInsiders, UpdateOutsiders and
 * DeleteExitOutsiders read the model each turn and start coroutines for HP, damage, moves, death
 * and escape, and they remove finished objects from the maps so later updates skip them.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Define;
using GameManager;
using Model;
using Utils;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// 各結成キャラの参照を持つためのメソッドやオブジェクトをもつ
	/// </summary>
	public abstract class BasePlayerController : MonoBehaviour
	{
		/// <summary>
		/// Image名用の名前
		/// </summary>
		protected enum PrefabNames
		{
			Player,
			Friend,
			Enemy,
			Boss,
			Leader,
			Flag,
			Barricade,
		}

		/// <summary>
		/// Image名用の名前
		/// </summary>
		protected enum SpriteNames
		{
			FlagFriend,
			FlagEnemy,
		}

		/// <summary>
		/// Chooses which cache DownloadCharacterTexture reads and fills; Other skips the cache in
		/// both directions, so those textures are downloaded on every call.
		/// </summary>
		protected enum TextureType {
			Flag,
			GvEBoss,
			Other
		}

		/// <summary>
		/// 支援キャラの最大数
		/// </summary>
		protected const int MAX_OUTSIDER_COUNT = 5;
		/// <summary>
		/// Outsider slots stack upward from this Y: slot index i sits at 20 + 80 * i, so slot 2 is
		/// at 180.
		/// </summary>
		protected const float OUTSIDER_BASE_POS_Y = 20.0f;
		protected const float OUTSIDER_POS_SPAN_Y = 80.0f;

		/// <summary>
		/// ゲーム全体のコントローラ
		/// </summary>
		protected static GameController GameCtrl;

		/// <summary>
		/// キャラの表示順を管理する
		/// </summary>
		protected static CharacterSiblingController CharaSiblingCtrl;

		/// <summary>
		/// 各Image名とImageを紐づける
		/// </summary>
		protected static Dictionary<PrefabNames, RectTransform> PrefabDictionaly;
		
		/// <summary>
		/// 各Image名とImageを紐づける
		/// </summary>
		protected static Dictionary<SpriteNames, Sprite> SpriteDictionary;

		/// <summary>
		/// 各結成キャラ、敵などの参照
		/// </summary>
		protected Dictionary<string, BasePlayerObjController> Insiders;

        /// <summary>
        /// 各支援キャラの参照
        /// </summary>
        protected Dictionary<string, BasePlayerObjController> Outsiders;

        /// <summary>
        /// 画面上に現在表示されている支援キャラ参照
		/// 先頭からの順番、表示されているかどうかは関係なく、都度サーバで蹴られた支援はnullが入る
        /// </summary>
        protected BasePlayerObjController[] CurrentOutsiderDispArray;

        /// <summary>
        /// 結成キャラ用に、自身が生成される
        /// </summary>
        /// <remarks>
        /// 内部でInsidersに参照が追加される
        /// </remarks>
        /// <param name="direction">Direction.</param>
        protected abstract void CreateInsider(float direction, bool isPlayerTeam);

		/// <summary>
		/// 支援キャラ用に、自身が生成される
		/// </summary>
        /// <param name="direction">Direction.</param>
		protected abstract void CreateOutsider(float direction, bool isPlayerTeam);

		/// <summary>
		/// メモリ上にアバターテクスチャが存在しない場合に、ダウンロードからテクスチャを作る
		/// </summary>
		/// <param name="userCode">User code.</param>
		/// <param name="status">Status.</param>
		/// <param name="objCtrls">Object ctrls.</param>
		protected abstract void LoadTexture (string userCode, JsonData status, Dictionary<string, BasePlayerObjController> objCtrls);

        protected abstract void InitOutsiderPosition();

		/// <summary>
		/// 結成キャラの中身を削除する
		/// </summary>
		/// <param name="userCode">User code.</param>
		public void TestEffectBossDead(string userCode) {
            // Starts the death sequence with no boss-animation delay but leaves the entry in
            // Insiders; an unknown user code throws KeyNotFoundException from the indexer.
            StartCoroutine(Insiders[userCode].Dead(0));
		}

		/// <summary>
		/// ターゲットにするUserCodeを設定し、ターゲットの更新をリクエストする
		/// </summary>
		/// <param name="userCode">User code.</param>
		public void SetTarget(string userCode)
		{
			var teamModel = DataModelManager.Instance.TeamBattlesModel;

			// While the local user is an outsider, user codes ending in _f cannot become the
			// target; the call returns without changing the model or requesting a refresh.
			if (teamModel.IsOutsider() && userCode.EndsWith("_f")) {
				return;
			}

			teamModel.TargetUserCode = userCode;
			GameCtrl.RequestUpdateTarget();
		}

        public RectTransform FindChildRectTransform(string userCode)
        {
			// Returns null rather than throwing for codes no longer in Insiders, such as
			// characters already removed after death or escape.
			return Insiders.ContainsKey(userCode) ? Insiders[userCode].AvatarCenterRectTrancform : null;
        }
        
		public BasePlayerObjController FindBasePlayerObjController(string userCode)
        {
			return (Insiders.ContainsKey(userCode)) ? Insiders[userCode] : null;
		}

		public List<BasePlayerObjController> CreateBasePlayerObjCtrlList()
		{
			// A new list is returned, so callers hold a snapshot that later removals from Insiders
			// do not change.
			return new List<BasePlayerObjController>(Insiders.Values);
		}

        public List<BasePlayerObjController> CreateOutsideBasePlayerObjCtrlList()
        {
            return new List<BasePlayerObjController>(Outsiders.Values);
		}

		/// <summary>
		/// Mngrから呼び出し
		/// 結成キャラのステータスUIのオンオフを切り替える
		/// </summary>
		/// <param name="isShow">If set to <c>true</c> is show.</param>
		public void RequestShowOrHideStatus(bool isShow)
		{
            // Covers both maps, so outsiders created inactive already carry the setting when they
            // are shown.
            foreach (var kvp in Insiders)
			{
                kvp.Value.ShowOrHideStatus(isShow);
			}

            foreach (var kvp in Outsiders)
            {
                kvp.Value.ShowOrHideStatus(isShow);
            }
		}

		/// <summary>
		/// Prefabとスプライトをメモリにロードする、Controllerの使用前に呼び出す必要がある
		/// </summary>
		public static void LoadResources()
		{			
			// Must run after Awake, which creates both tables and replaces them on every call, and
			// only once until ReleaseResources, because Dictionary.Add throws ArgumentException on
			// an existing key.
			var resMngr = ResourceManager.Instance;

			// Image
			PrefabDictionaly.Add(
				PrefabNames.Player,
				resMngr.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/Player"));
			
			PrefabDictionaly.Add(
				PrefabNames.Friend,
				resMngr.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/Friend"));
			
			PrefabDictionaly.Add(
				PrefabNames.Enemy,
				resMngr.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/Enemy"));
			
			PrefabDictionaly.Add(
				PrefabNames.Boss,
				resMngr.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/Boss"));
			
			PrefabDictionaly.Add(
				PrefabNames.Flag,
				resMngr.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/Flag"));

			PrefabDictionaly.Add(
					PrefabNames.Barricade,
					resMngr.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/Barricade"));


			// Sprite
			SpriteDictionary.Add(
				SpriteNames.FlagFriend,
				resMngr.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/flag_friends"));
			
			SpriteDictionary.Add(
				SpriteNames.FlagEnemy,
				resMngr.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/flag_enemys"));
		}

		public static void ReleaseResources()
		{			
			// Clears the tables but keeps the instances, so LoadResources can refill them without
			// another Awake.
			PrefabDictionaly.Clear();
			SpriteDictionary.Clear();
		}

		protected virtual void Awake()
		{
			// The GameController must sit on the parent object and the CharacterSiblingController
			// on this one; both go into static fields shared by every instance.
			GameCtrl = transform.parent.GetComponent<GameController>();
			CharaSiblingCtrl = GetComponent<CharacterSiblingController>();

			Insiders = new Dictionary<string, BasePlayerObjController>();
            Outsiders = new Dictionary<string, BasePlayerObjController>();
			// Each Awake replaces the static tables with empty ones, discarding anything
			// LoadResources loaded before it.
			PrefabDictionaly = new Dictionary<PrefabNames, RectTransform>();
			SpriteDictionary = new Dictionary<SpriteNames, Sprite>();
		}

		/// <summary>
		/// 結成キャラの状態を更新する
		/// </summary>
		/// <param name="isPlayerTeam"></param>
		protected void UpdateInsiders(bool isPlayerTeam)
		{
			var model = DataModelManager.Instance.TeamBattlesModel;
			var moveVec3 = Vector3.zero;
            // One delay for the whole update, added to every HP, damage and death timing below so
            // they all wait out the boss attack animation.
            float bossAtkAnimSec = model.CalcBossAttackAnimationSec();
            
			var teamModel = model.GetCurrentTeamData(isPlayerTeam);
			foreach (var kvp in teamModel) {

				// ボス戦で、何かの処理で結成キャラが残っていない場合、DataModel側から来るので無視する
				if (!Insiders.ContainsKey(kvp.Key)) {
					continue;
				}

				// Escape applies only to codes not ending in _f; for those, is_esc 1 destroys the
				// object at once and drops the entry, with no HP or move handling.
				if (! kvp.Key.EndsWith("_f") && (int)kvp.Value["is_esc"] == 1)
				{
					Insiders[kvp.Key].Escape();

					// Dictionaryから削除
					Insiders.Remove(kvp.Key);
				}
				else
				{

					// Unlike the gauge call below, these reads are not guarded, so an exception
					// here propagates out of UpdateInsiders.
					var hp = (int)kvp.Value["hp"];
					var damage = (int)kvp.Value ["damage"];
					// Only this call is guarded: an exception while reading max_hp or starting the
					// coroutine is logged with the entry, and the move and death handling still
					// run.
					try {
                        StartCoroutine(Insiders[kvp.Key].UpdateHpGauge(hp, (int)kvp.Value["max_hp"], bossAtkAnimSec));
					} catch {
						Debug.LogError("kvp:" + kvp.ToString());
					}

					// Computed before the damage effect because that call also receives the new
					// position.
					moveVec3 = model.CalcPosition(kvp.Value);

					if (damage > 0)
                    {
                        // Damage popup and hit animation run only for positive damage, both
                        // delayed by the boss animation time to line up with the gauge update.
                        GameCtrl.RequestPlayDamageEffect(Insiders[kvp.Key].AvatarCenterRectTrancform, moveVec3, damage, bossAtkAnimSec);
                        StartCoroutine(Insiders[kvp.Key].RequestPlayDamageAnimation(bossAtkAnimSec));
                    }

                    var direction = (int)kvp.Value["direction"];
                    // StartMove drops this call if a previous move is still running, and only
                    // plays idle when the position barely changes.
                    StartCoroutine(Insiders[kvp.Key].StartMove(moveVec3, direction, model.IsAttacker));

					// 死ぬ
					if (hp <= 0)
					{
						// The object destroys itself after its fade delay, but the entry is
						// removed below right away so later updates skip it.
						StartCoroutine(Insiders[kvp.Key].Dead(bossAtkAnimSec));
						// post_id 1 also clears the leader mark, on the same delay as the death
						// fade.
						if ((int)kvp.Value["post_id"] == 1) {
							StartCoroutine(RequestDeleteLeaderEffect(isPlayerTeam, bossAtkAnimSec));
						}

						// ターゲットのユーザが死んだら、ユーザの位置を取り直す
						if (kvp.Key == model.TargetUserCode) {
							// When the current target dies, the model takes its grid position and
							// the controller is asked to refresh the grid target.
							model.SetTargetEnemyGridPos(kvp.Value);
							GameCtrl.RequestUpdateGridTargetPos();
						}

						// Removing inside the loop is allowed because the loop walks the model's
						// data, not Insiders.
						Insiders.Remove(kvp.Key);
					}

				}
			}
		}

        /// <summary>
        /// 支援キャラの基礎的なアップデート処理
        /// </summary>
        /// <param name="isPlayerTeam">If set to <c>true</c> is player team.</param>
        protected void UpdateOutsiders(bool isPlayerTeam)
		{
			var model = DataModelManager.Instance.TeamBattlesModel;
            float bossAtkAnimSec = model.CalcBossAttackAnimationSec();
            
            var teamModel = model.GetCurrentOutsiderData(isPlayerTeam);
            // Entries are taken in the model's order; the loop stops at the first user code with
            // no object in Outsiders, so entries after it get no update this turn.
            foreach (var json in teamModel) {
                string userCode = json["user_code"].ToString();
                // 支援キャラが残っていない場合は処理を終える
                if (!Outsiders.ContainsKey(userCode))  {
                    break;
                }

                // Outsiders get only an HP update here, with no damage, move or death handling.
                StartCoroutine(Outsiders[userCode].UpdateHpGauge((int)json["hp"], (int)json["max_hp"], bossAtkAnimSec));
            }
        }

        /// <summary>
        /// 支援キャラの削除
        /// </summary>
        /// <param name="isPlayerTeam"></param>
        protected void DeleteExitOutsiders(bool isPlayerTeam)
		{
			var model = DataModelManager.Instance.TeamBattlesModel;
            var exitOutsidersList = model.GetAndDeleteExitOutsiders(isPlayerTeam);
            if (exitOutsidersList == null || exitOutsidersList.Count <= 0)
            {
                return;
            }
            
            foreach (var json in exitOutsidersList) {

                // Only entries with is_esc above zero are destroyed and removed; the rest stay in
                // Outsiders.
                if ((int)json["is_esc"] <= 0) {
                    continue;
                }

                // The Outsiders lookup that follows throws KeyNotFoundException for a code never
                // created or already removed.
                string userCode = json["user_code"].ToString();

                // 支援キャラの処理
                Outsiders[userCode].Escape();
                
                // Dictionaryから削除
                Outsiders.Remove(userCode);
            }	
            
		}        

		/// <summary>
		/// 結成キャラオブジェクトの共通初期化
		/// </summary>
		/// <param name="userCode">User code.</param>
		/// <param name="status">Status.</param>
		/// <param name="rect">Rect.</param>
		/// <param name="direction">Direction.</param>
		protected virtual void BasePlayerInit (
			string userCode, 
			JsonData status,
			RectTransform rect,
			Color color,
			float direction,
			float hpBarRatio,
			string imagePathSuffix)
		{		
			var model = DataModelManager.Instance.TeamBattlesModel;
			
			// The start position comes from the status through the model, so the object appears at
			// its grid spot without a move animation.
			var pos = model.CalcPosition(status);

			var obj = rect.GetComponent<BasePlayerObjController>();

			obj.Init(userCode, status["name"].ToString(), color, pos, direction, model.IsAttacker, hpBarRatio);
            obj.UpdateHpGauge((int)status["hp"], (int) status ["max_hp"]);
			obj.ShowOrHideStatus(model.IsShowStatus);

			// Registered before LoadTexture so sprite creation, which finds objects by user code,
			// can reach it; Add throws on a duplicate user code.
			Insiders.Add(userCode, obj);

			LoadTexture(userCode, status, Insiders);
		}

		/// <summary>
		/// 支援キャラに対し、一度raycast無しに各オブジェクトの初期化を行っておく
		/// </summary>
		/// <param name="userCode">User code.</param>
		/// <param name="status">Status.</param>
		/// <param name="rect">Rect.</param>
		/// <param name="color">Color.</param>
		/// <param name="direction">Direction.</param>
		/// <param name="hpBarRatio">Hp bar ratio.</param>
		/// <param name="imagePathSuffix">Image path suffix.</param>
		protected void InitOutsider(
			string userCode,
			JsonData status,
			RectTransform rect,
			Color color,
			float direction,
			float hpBarRatio,
			string imagePathSuffix,
			int osOrder)
		{
            var model = DataModelManager.Instance.TeamBattlesModel;

            BasePlayerObjController obj = rect.GetComponent<BasePlayerObjController>();
            try {
                // Outsiders start at the origin and inactive; AddCurrentOutsiderDispArray later
                // gives them a slot position and shows them.
                obj.Init(userCode, status["name"].ToString(), color, Vector3.zero, direction, model.IsAttacker, hpBarRatio);
                obj.OutsiderOrder = osOrder;
                obj.gameObject.SetActive(false);
            } catch {
                Debug.LogError("outside init failure");
            }

            obj.UpdateHpGauge((int)status["hp"], (int)status["max_hp"]);
            obj.ShowOrHideStatus(model.IsShowStatus);

			// Added before LoadTexture for the same reason as in BasePlayerInit; a duplicate user
			// code throws.
			Outsiders.Add(userCode, obj);

			LoadTexture(userCode, status, Outsiders);
		}

		/// <summary>
		/// キャラ一人ひとりのテクスチャをサーバからダウンロードする
		/// </summary>
		/// <returns>The character texture.</returns>
		/// <param name="userCode">User code.</param>
		/// <param name="path">Path.</param>
		protected void DownloadCharacterTexture(string userCode, string path,
			TextureType textureType = TextureType.Other)
		{
			// Flag and GvEBoss look in their own caches; Other leaves texture null and always
			// downloads.
			var texture = (Texture2D) null;
			switch(textureType) {
				case TextureType.Flag:
					texture = TextureCacheManager.Instance.FindFlag(userCode);
					break;
				case TextureType.GvEBoss:
					texture = TextureCacheManager.Instance.FindGvEBoss(userCode);
					break;
			}

			if (texture != null) {
				// A cache hit builds the sprite at once, inside this call.
				CreateSprite(userCode, texture);

			} else {
				// The download runs as a coroutine on this object, so it stops if the object is
				// destroyed or disabled first; the failure callback does nothing, leaving the
				// avatar unchanged.
				StartCoroutine(
					APIManager.Instance.CommonAPI.DownloadTexture(path
						, www => {
							switch(textureType) {
								case TextureType.Flag:
									// Cached under the user code before use, so the next request
									// for the same code and type is a cache hit.
									TextureCacheManager.Instance.AddFlagTexture(userCode, www);
									break;
								case TextureType.GvEBoss:
									TextureCacheManager.Instance.AddGvEBossTexture(userCode, www);
									break;
							}
							
							CreateSprite(userCode, www.texture);
						}, () => {
						}));
			}
		}

        protected List<BasePlayerObjController> CreateSortedOutsiderListWithOrder()
        {
            List<BasePlayerObjController> sortedList = new List<BasePlayerObjController>(Outsiders.Values);
            // Ascending OutsiderOrder; objects never given an order keep the Awake default of 999
            // and sort last. Example: orders 3, 999, 1 come out as 1, 3, 999.
            sortedList.Sort((a, b) => {
                return a.OutsiderOrder - b.OutsiderOrder;
            });

            return sortedList;
		}


		protected System.Collections.IEnumerator AddCurrentOutsiderDispArray(BasePlayerObjController player, int index, float basePosX)
		{
			// Index and position are set at once, but the object stays inactive for 4 seconds
			// before it is shown and animated. Example: index 1 gives Y = 20 + 80 = 100. The index
			// must lie inside CurrentOutsiderDispArray.
			player.OutsiderArrayIndex = index;
			player.LocalPosition = new Vector3(basePosX ,OUTSIDER_BASE_POS_Y + OUTSIDER_POS_SPAN_Y * index, 0f);
			CurrentOutsiderDispArray[index] = player;


			// WAIT: 全体が見えてから支援のキャラクターを一覧に表示する激アツ演出
			yield return new WaitForSeconds(4);

			

			player.gameObject.SetActive(true);
			StartCoroutine(player.StartAnimation());
		}

		protected void RemoveCurrentOutsiderDispArray(string removeUserCode)
		{
            // Clears only the first slot holding the code and leaves the others in place, so the
            // remaining outsiders keep their indices.
            for (int i = 0; i < CurrentOutsiderDispArray.Length; i++)
            {
				if (CurrentOutsiderDispArray[i] == null) {
					// A slot emptied by a server kick is skipped, so a code placed after the gap
					// is still found.
					continue;
				} else if (CurrentOutsiderDispArray[i].UserCode == removeUserCode) {
					CurrentOutsiderDispArray[i] = null;
					return;
				}
            }
		}

		/// <summary>
		/// 結成キャラの頭二頭身化をし始めたら、sortSiblingIndexをする予約。
		/// 本当は頭二頭身化への切り替え中にスプライトのSortingLayerを更新すると負荷になってしまうので、
		/// 負荷の少ないタイミングにこのメソッドを呼ぶ
		/// </summary>
		/// <returns>The update order container.</returns>
		protected System.Collections.IEnumerator RequestSortSiblingIndex()
		{
			// Waits a fixed 1.1 seconds, then asks the sibling controller to re-sort the draw
			// order.
			var waitTime = 1.1f;
			yield return new WaitForSeconds(waitTime);
			CharaSiblingCtrl.SortSiblingIndex();
		}

		/// <summary>
		/// スプライトを作成し、該当するオブジェクトにセットする
		/// </summary>
		/// <param name="userCode">User code.</param>
		/// <param name="tex2D">Tex2 d.</param>
		private void CreateSprite(string userCode, Texture2D tex2D)
		{
			// A code found in neither map, such as a character removed before its download
			// finished, gets no sprite and no animation; Insiders is checked first.
			var sprite = SpriteTool.CreateSprite(tex2D);
		
			if (Insiders.ContainsKey(userCode)) {
				Insiders[userCode].AvatarSprite = sprite;
				StartCoroutine(Insiders[userCode].StartAnimation());
				
			} else if (Outsiders.ContainsKey(userCode)) {
				Outsiders[userCode].AvatarSprite = sprite;
				StartCoroutine(Outsiders[userCode].StartAnimation());
			}
		}

		/// <summary>
		/// リーダーの隊長マークを削除する
		/// </summary>
		/// <returns>The delete leader effect.</returns>
		/// <param name="isPlayerTeam">If set to <c>true</c> is player team.</param>
		private System.Collections.IEnumerator RequestDeleteLeaderEffect(bool isPlayerTeam, float bossAtkAnimSec)
		{
			// Waits the same time Dead waits before its animation, so the mark goes as the
			// character fades; with bossAtkAnimSec 0.8 that is 1.5 + 0.8 = 2.3 seconds.
			yield return new WaitForSeconds(BasePlayerObjController.BeforeFadeOutTime + bossAtkAnimSec);
			if (isPlayerTeam) {
				GameCtrl.RequestDeleteFriendLeaderEffect();
			} else {
				// GvEの時は何もしない
				if (DataModelManager.Instance.TeamBattlesModel.IsGvE) {
					// On the enemy side in GvE the coroutine ends without removing any mark.
					yield break;
				}

				GameCtrl.RequestDeleteEnemyLeaderEffect();
			}
		}
	}
}
