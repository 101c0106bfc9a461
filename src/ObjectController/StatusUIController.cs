/*
 * Fills the battle status panel from the shared team-battle data model. Init labels both team
 * panels, starts their leader icon downloads, then refreshes every gauge. The Request methods are
 * meant to be called again whenever the model changes. The player's own figures come from the
 * current-user record, falling back to the outsider record.
 */
using UnityEngine;
using GameManager;

namespace ObjectController
{
	namespace TeamBattle
	{
		public class StatusUIController : MonoBehaviour
		{
			[SerializeField] ActGaugeObjController ActionCtrl;
			[SerializeField] StatusGaugeObjController VitalityCtrl;
			[SerializeField] TeamStatusUIController FriendTeamStatusCtrl;
			[SerializeField] TeamStatusUIController EnemyTeamStatusCtrl;
			/// <summary>
			/// Taken from the parent object in Awake, so this component must sit under a
			/// UIController.
			/// </summary>
			UIController UICtrl;

			public void Init()
			{
				var model = DataModelManager.Instance.TeamBattlesModel;

				FriendTeamStatusCtrl.InitFriendStatus(true);
				FriendTeamStatusCtrl.SetTeamName(model.FriendTeamName);
				FriendTeamStatusCtrl.DownloadLeaderIcon(model.FriendTeamLeaderThumbnailPath);

				// The enemy panel is set up in GvE mode as well, which hides its flag slider.
				EnemyTeamStatusCtrl.InitEnemyStatus(true);
				EnemyTeamStatusCtrl.SetTeamName(model.EnemyTeamName);
				EnemyTeamStatusCtrl.DownloadLeaderIcon(model.EnemyTeamLeaderThumbnailPath);

				RequestUpdateActionGauge();
				RequestUpdateVitalityGauge();
				RequestUpdateTeamStatus();
			}

			public void RequestUpdateActionGauge()
			{
				var userData = FindPlayerData();
				// The indexer values are cast straight to int, so a record missing "act" or
				// "max_act" fails here.
				ActionCtrl.UpdateGauge((int)userData["act"], (int)userData["max_act"]);
			}

			public void RequestUpdateVitalityGauge()
			{
				var userData = FindPlayerData();
				int hp = (int)userData["hp"];
				VitalityCtrl.SetValue(hp, (int)userData["max_hp"]);

				// HPが0になったら死亡フラグを立てる
				if (hp <= 0)
				{
					var model = DataModelManager.Instance.TeamBattlesModel;
					// Marks the player dead in the model and disables the attack and item buttons.
					// Nothing in this class re-enables them if hp rises again.
					model.IsDead = 1;
					UICtrl.RequestDisableAttackButton();
					UICtrl.RequestDisableItemButton();
				}
			}

			public void RequestUpdateTeamStatus()
			{
				var teamBattlesModel = DataModelManager.Instance.TeamBattlesModel;
				var friendLeaderData = teamBattlesModel.SearchFriendLeaderData();
				var friendFlagData = teamBattlesModel.SearchFriendFlagData();
				// For the friend panel isPlayerTeam is true, so in GvE the leader gauge shows the
				// flag's HP.
				FriendTeamStatusCtrl.UpdateGauge(friendLeaderData, friendFlagData, true, true);

				var enemyLeaderData = teamBattlesModel.SearchEnemyLeaderData();
				var enemyFlagData = teamBattlesModel.SearchEnemyFlagData();
				EnemyTeamStatusCtrl.UpdateGauge(enemyLeaderData, enemyFlagData, false, true);
			}

			public void RequestShowOrHideLeaderJoinStatus(bool isJoin)
			{
				FriendTeamStatusCtrl.ShowOrHideLeaderJoinStatus(isJoin);
				// Only the friend side follows isJoin; the enemy side is always switched on.
				EnemyTeamStatusCtrl.ShowOrHideLeaderJoinStatus(true);
			}

			static LitJson.JsonData FindPlayerData()
			{
				var userModel = DataModelManager.Instance.UserDataModel;
				var teamModel = DataModelManager.Instance.TeamBattlesModel;
				// Looks in the current-user list first; the ?? falls back to the outsider list
				// only when that lookup returns null.
				return teamModel.FindCurrentUserData(userModel.UserCode) ?? teamModel.FindOutsideUserData(userModel.UserCode);
			}

			void Awake()
			{
				UICtrl = transform.parent.GetComponent<UIController>();
			}
			void Start()
			{
			}

			void Update()
			{
			}
		}
	}
}// namespace ObjectController
