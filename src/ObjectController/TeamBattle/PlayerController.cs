/*
 * Builds and updates the local player's own team on the battle field. Members are split into
 * insiders, which are the nodes on the field, and outsiders, which are waiting members shown in a
 * bench of display slots. CreateCharacters sets the facing from the attacker flag, then creates
 * insiders (moving any arriving outsider across), creates new outsiders, drops those that exited,
 * and fills the outsider slots. Each prefab is chosen from the member key: flag, barricade, the
 * local user's player node, or a friend node. Leader and player mark effects are added through the
 * shared game controller.
 */
namespace ObjectController.TeamBattle
{
	using System.Collections.Generic;
	using Define;

	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;
	using LitJson;
	using System;

	/// <summary>
	/// プレイヤーコントローラ
	/// </summary>
	public class PlayerController : BasePlayerController
	{

		private const float OUTSIDER_BASE_POS_X = -60.0f;

		/// <summary>
		/// 予備移動アニメーションリクエスト
		/// </summary>
		public void RequestPlayReadyMoveAnimation()
		{
			string userCode = DataModelManager.Instance.UserDataModel.UserCode;
			// Runs only when the local user is currently on the field as an insider.
			if (!Insiders.ContainsKey(userCode))
			{
				return;
			}
			StartCoroutine(this.Insiders[userCode].RequestPlayReadyMoveAnimation());
		}

		/// <summary>
		/// キャラクター生成
		/// </summary>
		public void CreateCharacters()
		{
			float direction;
			// IsAttacker 1 faces +1; any other value faces -1.
			if (DataModelManager.Instance.TeamBattlesModel.IsAttacker == 1)
			{
				direction = 1.0f;
			}
			else
			{
				direction = -1.0f;
			}
			bool isPlayerTeam = true;
			// Order matters: CreateInsider moves arriving members out of Outsiders and the display
			// array, and InitOutsiderPosition then fills the freed slots from the outsiders that
			// remain.
			this.CreateInsider(direction, isPlayerTeam);
			this.CreateOutsider(direction, isPlayerTeam);
			this.DeleteExitOutsiders(isPlayerTeam);
			this.InitOutsiderPosition();
		}

		/// <summary>
		/// キャラクター更新
		/// </summary>
		public void UpdateCharacters()
		{
			this.UpdateInsiders(true);
			this.UpdateOutsiders(true);
		}

		/// <summary>
		/// 死亡アクションリクエスト
		/// </summary>
		public void RequestDeadAct()
		{
			// Called from PlayerObjController.Dead; clears the current target and removes the
			// player mark and the target display.
			DataModelManager.Instance.TeamBattlesModel.TargetUserCode = string.Empty;
			BasePlayerController.GameCtrl.RequestDeletePlayerMarkEffect();
			BasePlayerController.GameCtrl.RequestHideTarget();
		}

		/// <summary>
		/// 既存インサイダー生成
		/// </summary>
		/// <param name="direction">プレイヤー向き方向性</param>
		/// <param name="isPlayerTeam">プレイヤーチームフラグ</param>
		protected override void CreateInsider(float direction, bool isPlayerTeam)
		{
			string userCode = DataModelManager.Instance.UserDataModel.UserCode;
			Dictionary<string, JsonData> newMemberData = DataModelManager.Instance.TeamBattlesModel.GetNewArrivalTeamData(isPlayerTeam);
			foreach (KeyValuePair<string, JsonData> item in newMemberData)
			{
				// A member already on the bench is moved into Insiders with its existing node,
				// without hp or escape checks, and its display slot is released.
				if (this.Outsiders.ContainsKey(item.Key))
				{
					this.Insiders.Add(item.Key, Outsiders[item.Key]);
					this.RemoveCurrentOutsiderDispArray(item.Key);
					this.Outsiders.Remove(item.Key);
				}
				else
				{
					// New members with hp 0 or less are skipped, flags and barricades included,
					// because this check comes before the key is classified.
					if ((int)item.Value["hp"] <= 0)
					{
						continue;
					}
					RectTransform rt;
					// Key patterns choose the prefab: a _f suffix is a flag and an atk_b or def_b
					// prefix is a barricade. Anything else is a character, which is skipped if
					// is_esc is positive.
					if (item.Key.EndsWith("_f"))
					{
						rt = Instantiate(PrefabDictionaly[PrefabNames.Flag]);
					}
					else if (item.Key.StartsWith("atk_b") || item.Key.StartsWith("def_b"))
					{
						rt = Instantiate(PrefabDictionaly[PrefabNames.Barricade]);
					}
					else
					{
						if ((int)item.Value["is_esc"] > 0)
						{
							continue;
						}
						if (item.Key == userCode)
						{
							rt = Instantiate(PrefabDictionaly[PrefabNames.Player]);

							// post_id 1 marks a leader, which gets the leader effect; the local
							// user additionally always gets the player mark.
							if ((int)item.Value["post_id"] == 1)
							{
								BasePlayerController.GameCtrl.RequestCreateFriendLeaderEffect(rt.GetComponent<BasePlayerObjController>().AvatarCenterRectTrancform);
							}
							BasePlayerController.GameCtrl.RequestCreatePlayerMarkEffect(rt.GetComponent<BasePlayerObjController>().AvatarCenterRectTrancform);
						}
						else
						{
							rt = Instantiate(PrefabDictionaly[PrefabNames.Friend]);

							if ((int)item.Value["post_id"] == 1)
							{
								BasePlayerController.GameCtrl.RequestCreateFriendLeaderEffect(rt.GetComponent<BasePlayerObjController>().AvatarCenterRectTrancform);
							}
						}
					}
					rt.SetParent(this.transform, false);
					int hp, maxHp;
					float ratio;
					hp = (int)item.Value["hp"];
					maxHp = (int)item.Value["max_hp"];
					// Float division gives the HP bar fraction; for example, hp 300 of max_hp 1200
					// gives 0.25.
					ratio = hp / (float)maxHp;
					string imageConnectedStr = "=1";
					try
					{
						this.BasePlayerInit(item.Key,
							item.Value,
							rt,
							Color.blue,
							direction,
							ratio,
							imageConnectedStr);
					}
					catch
					{
						Debug.Log("BasePlayerInit failure");
					}
				}
			}
		}

		/// <summary>
		/// 外野生成
		/// </summary>
		/// <param name="direction">プレイヤー向き方向性</param>
		/// <param name="isPlayerTeam">プレイヤーチームフラグ</param>
		protected override void CreateOutsider(float direction, bool isPlayerTeam)
		{
			string userCode = GameManager.DataModelManager.Instance.UserDataModel.UserCode;
			List<JsonData> osMemberData = GameManager.DataModelManager.Instance.TeamBattlesModel.GetAndDeleteNewArrivalOutsiders(isPlayerTeam);
			// Nothing is added when the model returns null or an empty list.
			if (osMemberData == null || osMemberData.Count <= 0)
			{
				return;
			}
			foreach (JsonData item in osMemberData)
			{
				string userCodeTmp = item["user_code"].ToString();
				if ((int)item["is_esc"] > 0)
				{
					continue;
				}
				RectTransform rt;
				if (item["user_code"].ToString() == userCode)
				{
					rt = Instantiate(PrefabDictionaly[PrefabNames.Player]);
					if ((int)item["post_id"] == 1)
					{
						BasePlayerController.GameCtrl.RequestCreateFriendLeaderEffect(rt.GetComponent<BasePlayerObjController>().AvatarCenterRectTrancform);
					}
					BasePlayerController.GameCtrl.RequestCreatePlayerMarkEffect(rt.GetComponent<BasePlayerObjController>().AvatarCenterRectTrancform);
				}
				else
				{
					rt = Instantiate(PrefabDictionaly[PrefabNames.Friend]);
					if ((int)item["post_id"] == 1)
					{
						BasePlayerController.GameCtrl.RequestCreateFriendLeaderEffect(rt.GetComponent<BasePlayerObjController>().AvatarCenterRectTrancform);
					}
				}
				rt.SetParent(this.transform, false);
				int hp = (int)item["hp"];
				int maxHp = (int)item["max_hp"];
				float ratio = hp / (float)maxHp;
				string imageConnectedStr = "=1";
				try
				{
					// os_order from the data is passed on as the member's bench order.
					this.InitOutsider(userCodeTmp, item,
						rt, Color.blue, direction, ratio, imageConnectedStr,
						(int)item["os_order"]);
				}
				catch
				{
					Debug.LogError("friend outsider init failure");
				}
			}
		}

		/// <summary>
		/// テキスチャロード引数
		/// </summary>
		/// <param name="userCode">ユーザーコード</param>
		/// <param name="status">jsonステータス</param>
		/// <param name="objCtrls">オブジェクトコントローラ</param>
		protected override void LoadTexture(string userCode, JsonData status, Dictionary<string, BasePlayerObjController> objCtrls)
		{
			// Barricade codes, matched anywhere in the string here, use a bundled sprite named by
			// img_p and start animating at once. Flags download img_p unchanged, and characters
			// download img_p with =1 appended.
			if (userCode.IndexOf("atk_b") > -1 ||
				userCode.IndexOf("def_b") > -1)
			{
				objCtrls[userCode].AvatarSprite = ResourceManager.Instance.LoadAsset<Sprite>(status["img_p"].ToString());
				StartCoroutine(objCtrls[userCode].StartAnimation());
				return;
			}
			if (userCode.EndsWith("_f"))
			{
				this.DownloadCharacterTexture(userCode, status["img_p"].ToString(), TextureType.Other);
				return;
			}
			this.DownloadCharacterTexture(userCode, status["img_p"].ToString() + "=1", TextureType.Other);
		}

		/// <summary>
		/// 外野表示準備
		/// </summary>
		protected override void InitOutsiderPosition()
		{
			List<BasePlayerObjController> sortedList = CreateSortedOutsiderListWithOrder();
			int index = 0;
			// Slots are created only on the first call; if the local user is an outsider, their
			// node takes slot 0, and the fill below starts at slot 1.
			if (this.CurrentOutsiderDispArray == null)
			{
				this.CurrentOutsiderDispArray = new BasePlayerObjController[MAX_OUTSIDER_COUNT];

				TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
				if (teamBattlesModel.IsOutsider())
				{
					string userCode = GameManager.DataModelManager.Instance.UserDataModel.UserCode;
					foreach (BasePlayerObjController objCtrl in sortedList)
					{
						if (objCtrl.UserCode != userCode)
						{
							continue;
						}
						StartCoroutine(this.AddCurrentOutsiderDispArray(objCtrl, index, OUTSIDER_BASE_POS_X));
						++index;
						break;
					}
				}
			}
			// Each empty slot takes the first outsider in sorted order whose OutsiderArrayIndex is
			// negative; occupied slots are left alone.
			for (; index < this.CurrentOutsiderDispArray.Length; ++index)
			{
				if (this.CurrentOutsiderDispArray[index] != null)
				{
					continue;
				}
				foreach (BasePlayerObjController objCtrl in sortedList)
				{
					if (objCtrl.OutsiderArrayIndex >= 0)
					{
						continue;
					}
					StartCoroutine(this.AddCurrentOutsiderDispArray(objCtrl, index, OUTSIDER_BASE_POS_X));
					break;
				}
			}
		}
	}

}
