/*
 * Keeps the client-side state of one team battle: both sides' members keyed by user code, the
 * outsider (onlooker) lists of each side, item possessions, battle and boss-attack timers, and the
 * result code of the last request. Each poll response goes through
 * UpdateAttackerInfo/UpdateDefenderInfo and UpdateAtkOutsidersInfo/UpdateDefOutsidersInfo, which
 * compare it with the previous snapshot and sort entries into current, new-arrival and exit sets.
 * The view then drains new arrivals and exits through the GetAndDelete methods, which also move
 * arrivals into the current outsider lists. Friend and enemy accessors map onto the attacking and
 * defending sets through IsAttacker == 1. ServerSyncTime is set by AjustServerTime and advanced
 * each frame, and it drives the countdown and boss warnings; item-use requests are built, signed
 * and kept in the TeamBattleSaveData singleton until the matching Reduce method clears them.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Utils;
using ResponceData;
using API;
using Define;

namespace Model
{		
	/// <summary>
	/// One instance holds both sides at once, and which side counts as "friend" is decided only by
	/// IsAttacker, so that value must be set before any friend/enemy, player-team or position
	/// method is called.
	/// </summary>
	public class TeamBattlesModel : BaseDataModel
	{
		/// <summary>
		/// Size of one grid cell in screen units; a cell's centre is cell * 20 + 10, so cell 3 maps
		/// to 70.
		/// </summary>
		public const int GRID_SIZE = 20;
		/// <summary>
		/// Used to mirror a column for the defending player as 45 - x, so column 10 becomes 35 and
		/// back again; CalcGridPos clamps a touched column to 44.
		/// </summary>
		public const int MAX_GRID_X = 45;
		/// <summary>
		/// CalcGridPos clamps a touched row to 18, one below this value.
		/// </summary>
		public const int MAX_GRID_Y = 19;
		/// <summary>
		/// Seconds of lead time for the boss-attack warnings: IsAlartBossAttackNormal/Special turn
		/// true once the next attack is less than this far ahead of the synced clock.
		/// </summary>
		public const int WARNING_ANIMATION_TIME = 7;
		/// <summary>
		/// Both flag keys end in "_f", which is the only thing SearchFlagData checks.
		/// </summary>
		public const string ATTACKER_FLAG_NAME = "atk_f";
		public const string DEFENDER_FLAG_NAME = "def_f";
		/// <summary>
		/// Keys read from each member's JsonData by CalcPosition and SetTargetEnemyGridPos.
		/// </summary>
		public const string POS_X_KEY = "x";
		public const string POS_Y_KEY = "y";
		/// <summary>
		/// Written into a member's JsonData by the Update*Info methods: 1 when x grew since the
		/// last poll, -1 when it shrank, 0 when unchanged.
		/// </summary>
		public const string DIRECTION_KEY = "direction";
		public const string IMAGE_PATH_KEY = "img_p";
		
        /// <summary>
        /// Confirmation text for leaving a battle; it warns that a battle left once cannot be
        /// joined again.
        /// </summary>
        public const string ESCAPE_DIALOG_MESSAGE = "抗争から離脱しますか？（離脱した抗争には再度参戦できません）";
		
		/// <summary>
		/// Result code of the last request: 0 is read as success, -1 as "resend", -10 and -11 as
		/// "data not found"; the Get*FailureMessage methods turn other negative codes into text per
		/// request type.
		/// </summary>
		private int _requestedSuccess;		
		/// <summary>
		/// 1 when the player is on the attacking side; IsWon also tests for 0, and the other checks
		/// only compare with 1.
		/// </summary>
		private int _isAttacker;
		/// <summary>
		/// Restored from the save data by LoadModelData and written by SaveHstTeamBattleId.
		/// </summary>
		private string _hstTeamBattleId;
		private bool _isGvE;
		
		/// <summary>
		/// Empty means no member is targeted; setting a member clears the grid target and setting a
		/// grid cell clears this, so only one kind of target is active at a time.
		/// </summary>
		private string _targetUserCode = string.Empty;
		private int _bossSpecialAttackId;
		/// <summary>
		/// Next boss attack times in server seconds; both stay 0 until the first Update call, and 0
		/// disables the warnings.
		/// </summary>
		private long NextBossAttackNormalSec;
		private long NextBossAttackSpecialSec;
		/// <summary>
		/// One-shot flags raised when a later attack time replaces an earlier nonzero one, and
		/// cleared when read through IsBossAttackNormal/Special.
		/// </summary>
		private bool _isBossAttackNormal;
		private bool _isBossAttackSpecial;
		private int _boostUseAct;
		
		private float _pollingIntervalSec;
		private long _battleStartSec;
		private long _battleEndSec;
		/// <summary>
		/// Local estimate of the server clock in seconds, corrected by AjustServerTime and advanced
		/// by UpdateRemainingTimeAtDeltaTime between polls.
		/// </summary>
		private double ServerSyncTime;
		private bool _isBoost;
		private bool _isRecovery;
		private bool _isShowStatus;		
		
		/// <summary>
		/// Battle end state: 1 is read by OnBattleFinishTransaction, anything above 1 by
		/// IsBattleFinished, and 3 also pins the clock and zeroes the countdown.
		/// </summary>
		private int _team_battle_end;
		private int _isDead;
		private int _result;
		private int _targetGridPosX;
		private int _targetGridPosY;
		
		private string _friendTeamName;
		private string _friendLeaderThumbnailPath;
		private string _enemyTeamName;
		private string _enemyLeaderThumbnailPath;
		private string _bgFileKey;
		/// <summary>
		/// Highest feed number already turned into a ticker message; lower or equal numbers are
		/// skipped.
		/// </summary>
		private int _currentFeedNo;
		/// <summary>
		/// Highest hooting numbers already shown per list; persisted so they survive LoadModelData.
		/// </summary>
		private int CurrentAtkHootingNo;
		private int CurrentDefHootingNo;
		
		/// <summary>
		/// Members seen in both the previous and the latest poll, with "damage" and "direction"
		/// filled in; members seen for the first time stay in the new-arrival dictionaries until
		/// the next update merges them.
		/// </summary>
		private Dictionary<string, JsonData> CurrentAttackers = new Dictionary<string,JsonData>();
		private Dictionary<string, JsonData> CurrentDefenders = new Dictionary<string,JsonData>();
		/// <summary>
		/// Snapshot of the previous poll (current plus new arrivals) that the next update compares
		/// against.
		/// </summary>
		private Dictionary<string, JsonData> OldAttackers;
		private Dictionary<string, JsonData> OldDefenders;
		private Dictionary<string, JsonData> NewArrivalAttackers;
		private Dictionary<string, JsonData> NewArrivalDefenders;
		
		/// <summary>
		/// Outsiders in server order, each with a client-assigned "os_order"; arrivals join these
		/// lists only when drained through GetAndDeleteNewArrivalOutsiders.
		/// </summary>
		private List<JsonData> CurrentAtkOutsiders = new List<JsonData>();
		private List<JsonData> CurrentDefOutsiders = new List<JsonData>();
		private List<JsonData> NewArrivalAtkOutsiders;
		private List<JsonData> NewArrivalDefOutsiders;
		private List<JsonData> ExitAtkOutsiders;
		private List<JsonData> ExitDefOutsiders;
		/// <summary>
		/// Next os_order to hand out per side; it starts at 1 and is never reset in this class.
		/// </summary>
		private int CurrentAtkOutsiderOrder = 1;
		private int CurrentDefOutsiderOrder = 1;
		
		/// <summary>
		/// Possession lists supplied through the setters; the Reduce, FindValid and DeleteExpired
		/// methods change these lists in place.
		/// </summary>
		private List<UserConsumptionPossessions> _userConsumptionPossessionsList;
		private List<UserTeamOsAtkPossessions> _userTeamOsAtkPossessions;
		private List<MstTeamBattleNotice> _mstTeamBattleNoticesList;
		private List<string> _userHootingMessageList;
		private List<Feed> _feedList;
		private List<Hooting> _atkHootingList;
		private List<Hooting> _defHootingList;

		public TeamBattlesModel () 
		{
			_isShowStatus = true;
			// Default poll interval of two seconds until a caller sets PollingIntervalSec.
			_pollingIntervalSec = 2.0f;
		}

        #region フィールド
		public bool IsBoost {
			get { return _isBoost; }
			set { _isBoost = value; }
		}
		
		public bool IsRecovery {
			get { return _isRecovery; }
			set { _isRecovery = value; }
		}
		
		public bool IsShowStatus {
			get { return _isShowStatus; }
			set { _isShowStatus = value; }
		}
		
		public int RequestedSuccess {
			get { return _requestedSuccess; }
			set { _requestedSuccess = value; }
		}
		
		public int IsAttacker {
			get { return _isAttacker; }
			set { _isAttacker = value; }
		}
		
		public string HstTeamBattleId {
			get { return _hstTeamBattleId; }
		}
		
		public bool IsGvE {
			get { return _isGvE; }
		}
		
		/// <summary>
		/// Takes an int but stores it as a long; the end time below does the same.
		/// </summary>
		public int BattleStartSec {
			set { _battleStartSec = value; }
		}
		
		public int BattleEndSec {
			set { _battleEndSec = value; }
		}
		
		public int TeamBattleEnd {
			get { return _team_battle_end; }
			set { _team_battle_end = value; }
		}
		
		public int IsDead {
			get { return _isDead; }
			set { _isDead = value; }
		}
		
		public int Result {
			set { _result = value; }
		}
		
		/// <summary>
		/// Setting a member target resets the grid target to cell (0, 0).
		/// </summary>
		public string TargetUserCode {
			get { return _targetUserCode; }
			set {
				_targetUserCode = value;
				_targetGridPosX = 0;
				_targetGridPosY = 0;
			}
		}
		
		public int TargetGridPosX {
			get { return _targetGridPosX; }
		}
		
		public int TargetGridPosY {
			get { return _targetGridPosY; }
		}
		
		public string FriendTeamName {
			get { return _friendTeamName; }
			set { _friendTeamName = value; }
		}
		
		public string FriendTeamLeaderThumbnailPath {
			get { return _friendLeaderThumbnailPath; }
			set { _friendLeaderThumbnailPath = value; }
		}
		
		public string EnemyTeamName {
			get { return _enemyTeamName; }
			set { _enemyTeamName = value; }
		}
		
		public string EnemyTeamLeaderThumbnailPath {
			get { return _enemyLeaderThumbnailPath; }
			set { _enemyLeaderThumbnailPath = value; }
		}
		
		public string BgFileKey {
			get { return _bgFileKey; }
			set { _bgFileKey = value; }
		}
		
		public List<UserConsumptionPossessions> UserConsumpsionPossessionList {
			set { _userConsumptionPossessionsList = value; }
		}
		
		public List<UserTeamOsAtkPossessions> UserTeamOsAtkPossessionsList {
			set { _userTeamOsAtkPossessions = value; }
		}
		
		public List<MstTeamBattleNotice> MstTeamBattleNoticeList {
			set { _mstTeamBattleNoticesList = value; }
		}
		
		public List<string> UserHootingMessageList {
			get { return _userHootingMessageList; }
			set { _userHootingMessageList = value; }
		}
		
		public List<Feed> FeedList {
			set { _feedList = value; }
		}
		
		public List<Hooting> AtkHootingList {
			get { return _atkHootingList; }
			set { _atkHootingList = value; }
		}
		
		public List<Hooting> DefHootingList {
			get { return _defHootingList; }
			set { _defHootingList = value; }
		}
		
		public int BossSpecialAttackId {
			get { return _bossSpecialAttackId; }
			set { _bossSpecialAttackId = value; }
		}
		
		public int CurrentFeedNo {
			get { return _currentFeedNo; }
			set { _currentFeedNo = value; }
		}		
		
		public int BoostUseAct {
			get { return _boostUseAct; }
			set { _boostUseAct = value; }
		}

		public float PollingIntervalSec {
			get { return _pollingIntervalSec; }
			set { _pollingIntervalSec = value; }
		}
        #endregion

        #region 公開メソッド

        /// <summary>
        /// 味方陣地の情報を更新
        /// </summary>
        public void UpdateAttackerInfo(JsonData attackers)
		{
			// The previous current set plus the previous new arrivals form the baseline, so a
			// member who first appeared last poll is compared normally this time; the two sets
			// never share a key, since each code goes into exactly one of them per update.
			OldAttackers = CurrentAttackers;
			// Null only before the first call.
			if (NewArrivalAttackers != null) {
				foreach (KeyValuePair<string, JsonData> info in NewArrivalAttackers) {
					OldAttackers.Add(info.Key, info.Value);
				}
			}
			// New dictionaries are built rather than cleared, so any dictionary a caller obtained
			// earlier keeps the old contents.
			CurrentAttackers = new Dictionary<string, JsonData>();
			NewArrivalAttackers = new Dictionary<string, JsonData>();
			
			// Members missing from this poll are simply not carried over; no exit set is kept for
			// combatants.
			foreach (string userCode in attackers.Keys) {
				if (!OldAttackers.ContainsKey(userCode)) {
					// NG：前回情報なし
					NewArrivalAttackers.Add(userCode, attackers[userCode]);
				} else {
					// A member whose is_esc flag went from 1 back to 0, or whose hp rose from 0 or
					// below to above 0, is treated as a fresh arrival so the view can create it
					// again instead of updating it.
					if ((int)OldAttackers[userCode]["is_esc"] == 1 && (int)attackers[userCode]["is_esc"] == 0) {
						// NG：生き返った
						NewArrivalAttackers.Add(userCode, attackers[userCode]);
					} else if ((int)OldAttackers[userCode]["hp"] <= 0 && (int)attackers[userCode]["hp"] > 0) {
						// NG：死なないように逃げた
						NewArrivalAttackers.Add(userCode, attackers[userCode]);
					} else {
						// OK：同じ場所にいた
						attackers[userCode]["damage"] = (int)OldAttackers[userCode]["hp"] - (int)attackers[userCode]["hp"];
						
						// 向きをセット
						if ((int)OldAttackers[userCode]["x"] < (int)attackers[userCode]["x"]) {
							attackers[userCode][DIRECTION_KEY] = 1;
						} else if ((int)OldAttackers[userCode]["x"] > (int)attackers[userCode]["x"]) {
							attackers[userCode][DIRECTION_KEY] = -1;
						} else {
							attackers[userCode][DIRECTION_KEY] = 0;
						}
						CurrentAttackers.Add(userCode, attackers[userCode]);
					}
				}
			}
		}
		
		/// <summary>
		/// 敵陣地の情報を更新
		/// </summary>
		public void UpdateDefenderInfo(JsonData defender)
		{
			// Same classification as UpdateAttackerInfo, run on the defending side's members and
			// dictionaries.
			OldDefenders = CurrentDefenders;
			if (NewArrivalDefenders != null) {
				foreach (KeyValuePair<string, JsonData> info in NewArrivalDefenders) {
					OldDefenders.Add(info.Key, info.Value);
				}
			}
			CurrentDefenders = new Dictionary<string, JsonData>();
			NewArrivalDefenders = new Dictionary<string, JsonData>();
			
			foreach (string userCode in defender.Keys) {
				if (!OldDefenders.ContainsKey(userCode)) {
					// NG：前回情報なし
					NewArrivalDefenders.Add(userCode, defender[userCode]);
				} else {
					if ((int)OldDefenders[userCode]["is_esc"] == 1 && (int)defender[userCode]["is_esc"] == 0) {
						// 生き返った
						NewArrivalDefenders.Add(userCode, defender[userCode]);
					} else if ((int)OldDefenders[userCode]["hp"] <= 0 && (int)defender[userCode]["hp"] > 0) {
						// NG：死なないように逃げた
						NewArrivalDefenders.Add(userCode, defender[userCode]);
					} else {
						// OK：同じ場所にいた
						defender[userCode]["damage"] = (int)OldDefenders[userCode]["hp"] - (int)defender[userCode]["hp"];
						
						// 向きをセット
						if ((int)OldDefenders[userCode]["x"] < (int)defender[userCode]["x"]) {
							defender[userCode][DIRECTION_KEY] = 1;
						} else if ((int)OldDefenders[userCode]["x"] > (int)defender[userCode]["x"]) {
							defender[userCode][DIRECTION_KEY] = -1;
						} else {
							defender[userCode][DIRECTION_KEY] = 0;
						}
						CurrentDefenders.Add(userCode, defender[userCode]);
					}
				}
			}
		}
		
		/// <summary>
		/// 味方陣地の野次馬情報を更新
		/// </summary>
		public void UpdateAtkOutsidersInfo(JsonData attackers) {
			// 野次馬不在の場合のフォロー
			if (attackers.Count == 0) {
				// An empty poll turns every current outsider into an exit; if there were none, the
				// exit list and any undrained arrivals are left as they were.
				if (CurrentAtkOutsiders.Count > 0) {
					// 野次馬が全員帰った時
					ExitAtkOutsiders = CurrentAtkOutsiders;
					CurrentAtkOutsiders = new List<JsonData>();
				}
				return;
			}
			
			// Two-pointer walk that expects the server to keep earlier outsiders in the same
			// relative order and to append newcomers. Example: current [A,B,C] and incoming
			// [A,C,D]: A matches, B is marked as exit, C matches, and D at index 2 becomes a new
			// arrival.
			int currentOutsiderIndex = 0;
			ExitAtkOutsiders = new List<JsonData>();
			
			for (int i=0; i<CurrentAtkOutsiders.Count; i++) {
				if (currentOutsiderIndex >= attackers.Count || CurrentAtkOutsiders[i]["user_code"].ToString() != attackers[currentOutsiderIndex]["user_code"].ToString()) {
					ExitAtkOutsiders.Add(CurrentAtkOutsiders[i]);
				} else {
					// The incoming object replaces the stored one, but the os_order given when
					// that outsider first arrived is copied over so their order does not change.
					int curOutsiderOrder = (int)CurrentAtkOutsiders[i]["os_order"];
					CurrentAtkOutsiders[i] = attackers[currentOutsiderIndex];
					CurrentAtkOutsiders[i]["os_order"] = curOutsiderOrder;
					currentOutsiderIndex++;
				}
			}
			
			// Exits are removed only after the walk so the indices used in the walk stay valid.
			for (int i=0; i<ExitAtkOutsiders.Count; i++) {
				CurrentAtkOutsiders.Remove(ExitAtkOutsiders[i]);
			}
			
			// Arrivals not drained since the last update are not in the current list, so they come
			// back here as new arrivals and get fresh os_order values.
			NewArrivalAtkOutsiders = new List<JsonData>();
			if (currentOutsiderIndex < attackers.Count) {
				// 通常の新規分
				for (int i=currentOutsiderIndex; i<attackers.Count; i++) {
					// 参戦順はクライアント側で保持する
					attackers[i]["os_order"] = CurrentAtkOutsiderOrder;
					NewArrivalAtkOutsiders.Add(attackers[i]);
					CurrentAtkOutsiderOrder++;
				}
			}
		}
		
		/// <summary>
		/// Same matching as UpdateAtkOutsidersInfo, run on the defending side's outsider lists and
		/// counter.
		/// </summary>
		public void UpdateDefOutsidersInfo(JsonData defenders) {
			// 野次馬不在の場合のフォロー
			if (defenders.Count == 0) {
				if (CurrentDefOutsiders.Count > 0) {
					// 野次馬が全員帰った時
					ExitDefOutsiders = CurrentDefOutsiders;
					CurrentDefOutsiders = new List<JsonData>();
				}
				return;
			}
			
			int currentOutsiderIndex = 0;
			ExitDefOutsiders = new List<JsonData>();
			
			for (int i=0; i<CurrentDefOutsiders.Count; i++) {
				if (currentOutsiderIndex >= defenders.Count || CurrentDefOutsiders[i]["user_code"].ToString() != defenders[currentOutsiderIndex]["user_code"].ToString()) {
					ExitDefOutsiders.Add(CurrentDefOutsiders[i]);
				} else {
					int curOutsiderOrder = (int)CurrentDefOutsiders[i]["os_order"];
					CurrentDefOutsiders[i] = defenders[currentOutsiderIndex];
					CurrentDefOutsiders[i]["os_order"] = curOutsiderOrder;
					currentOutsiderIndex++;
				}
			}
			
			for (int i=0; i<ExitDefOutsiders.Count; i++) {
				CurrentDefOutsiders.Remove(ExitDefOutsiders[i]);
			}
			
			NewArrivalDefOutsiders = new List<JsonData>();
			if (currentOutsiderIndex < defenders.Count) {
				// 通常の新規分
				for (int i=currentOutsiderIndex; i<defenders.Count; i++) {
					// 参戦順はクライアント側で保持する
					defenders[i]["os_order"] = CurrentDefOutsiderOrder;
					NewArrivalDefOutsiders.Add(defenders[i]);
					CurrentDefOutsiderOrder++;
				}
			}
		}
		
		/// <summary>
		/// アイテムの所持情報を更新するメソッド
		/// </summary>
		public void ReduceConsumptionPossession(int id, int usedCount)
		{
			// Looks up the stack by possession id, not by master item id.
			UserConsumptionPossessions usedConsumption = null;
			foreach (UserConsumptionPossessions possession in _userConsumptionPossessionsList) {
				if (possession.id == id) {
					usedConsumption = possession;
					break;
				}
			}
			// When the id is not held, the method returns before clearing the pending recover
			// record.
			if (usedConsumption == null)
				return;
			usedConsumption.item_count -= usedCount;
			// A stack whose count falls to zero or below is dropped from the list.
			if (usedConsumption.item_count <= 0) {
				_userConsumptionPossessionsList.Remove(usedConsumption);
			}
			
			// Clears the recover request that RecordRecoverLog persisted, so
			// GetLastUsedConsumptionInfo returns null from then on.
			SavableSingleton<TeamBattleSaveData>.Instance.TeamBattlesRecover = null;
			SavableSingleton<TeamBattleSaveData>.Instance.Save();
		}
		
		/// <summary>
		/// アイテムの所持情報を更新するメソッド
		/// </summary>
		public void ReduceAtkConsumptionPossession(int id, int usedCount)
		{
			// Same as ReduceConsumptionPossession for attack items; here the pending throw record
			// is cleared instead.
			UserTeamOsAtkPossessions usedConsumption = null;
			foreach (UserTeamOsAtkPossessions possession in _userTeamOsAtkPossessions) {
				if (possession.id == id) {
					usedConsumption = possession;
					break;
				}
			}
			if (usedConsumption == null)
				return;
			usedConsumption.item_count -= usedCount;
			if (usedConsumption.item_count <= 0) {
				_userTeamOsAtkPossessions.Remove(usedConsumption);
			}
			
			SavableSingleton<TeamBattleSaveData>.Instance.TeamBattlesThrow = null;
			SavableSingleton<TeamBattleSaveData>.Instance.Save();
		}
		
		/// <summary>
		/// 自分のターゲットを敵の総長に設定
		/// </summary>
		public void TargetEnemyLeader()
		{
			TargetUserCode = FindEnemyLeaderUserCode();
		}
		
		/// <summary>
		/// 次の総長の通常攻撃時刻の設定
		/// </summary>
		public void UpdateNextBossAttackNormalTime(int nextAtkSec)
		{
			// Times not later than the stored one are ignored. Example: stored 0 and 100 arrives,
			// so 100 is stored with no flag; 100 again is ignored; 130 then raises the one-shot
			// flag and stores 130.
			if (nextAtkSec <= NextBossAttackNormalSec) {
				return;
			}
			if (NextBossAttackNormalSec > 0) {
				_isBossAttackNormal = true;
			}
			NextBossAttackNormalSec = nextAtkSec;
		}
		
		/// <summary>
		/// 次の総長の特殊攻撃時刻の設定
		/// </summary>
		public void UpdateNextBossAttackSpecialTime(int nextAtkSec)
		{
			// Same rule as the normal attack, applied to the special attack time and its flag.
			if (nextAtkSec <= NextBossAttackSpecialSec) {
				return;
			}
			if (NextBossAttackSpecialSec > 0) {
				_isBossAttackSpecial = true;
			}
			NextBossAttackSpecialSec = nextAtkSec;
		}
		
		/// <summary>
		/// Sets a cell target from the JSON x and y as given, without mirroring, and clears the
		/// member target.
		/// </summary>
		public void SetTargetEnemyGridPos(JsonData targetData)
		{
			_targetGridPosX = (int)targetData[POS_X_KEY];
			_targetGridPosY = (int)targetData[POS_Y_KEY];
			_targetUserCode = string.Empty;
		}
		
		/// <summary>
		/// Looks in the current sets before the new arrivals, attacking side first; when the code
		/// is not in a current set, the new-arrival dictionaries must already exist, since they are
		/// null until both Update*Info methods have run.
		/// </summary>
		public JsonData FindCurrentUserData(string userCode)
		{
			if (CurrentAttackers.ContainsKey(userCode)) {
				return CurrentAttackers[userCode];
			} else if (CurrentDefenders.ContainsKey(userCode)) {
				return CurrentDefenders[userCode];
			} else if (NewArrivalAttackers.ContainsKey(userCode)) {
				return NewArrivalAttackers[userCode];
			} else if (NewArrivalDefenders.ContainsKey(userCode)) {
				return NewArrivalDefenders[userCode];
			}
			return null;
		}
		
		/// <summary>
		/// Also searches the exit lists, so an outsider who just left is still found until
		/// GetAndDeleteExitOutsiders drains them.
		/// </summary>
		public JsonData FindOutsideUserData(string userCode)
		{
			JsonData userData = FindOutsideUserData(userCode, CurrentAtkOutsiders);
			if (userData != null) {
				return userData;
			} 
			userData = FindOutsideUserData(userCode, CurrentDefOutsiders);
			if (userData != null) {
				return userData;
			}
			userData = FindOutsideUserData(userCode, NewArrivalAtkOutsiders);
			if (userData != null) {
				return userData;
			}
			userData = FindOutsideUserData(userCode, NewArrivalDefOutsiders);
			if (userData != null) {
				return userData;
			}
			userData = FindOutsideUserData(userCode, ExitAtkOutsiders);
			if (userData != null) {
				return userData;
			}
			userData = FindOutsideUserData(userCode, ExitDefOutsiders);
			if (userData != null) {
				return userData;
			}
			return null;
		}
		
		/// <summary>
		/// Maps the player's team or the enemy team to the attacking or defending set through
		/// IsAttacker, and returns the live dictionary without clearing it.
		/// </summary>
		public Dictionary<string,JsonData> GetNewArrivalTeamData(bool isPlayerTeam)
		{	
			if (isPlayerTeam) {
				if (IsAttacker == 1) {
					return NewArrivalAttackers;
				}
				return NewArrivalDefenders;
			}
			if (IsAttacker == 1) {
				return NewArrivalDefenders;
			}
			return NewArrivalAttackers;
		}

		public Dictionary<string,JsonData> GetCurrentTeamData(bool isPlayerTeam)
		{		
			if (isPlayerTeam) {
				if (IsAttacker == 1) {
					return CurrentAttackers;
				}
				return CurrentDefenders;
			}
			if (IsAttacker == 1) {
				return CurrentDefenders;
			}
			return CurrentAttackers;
		}
		
		/// <summary>
		/// Returns only outsiders already drained into the current list; pending arrivals are not
		/// included.
		/// </summary>
		public List<JsonData> GetCurrentOutsiderData(bool isPlayerTeam)
		{
			if (isPlayerTeam) {
				if (IsAttacker == 1) {
					return CurrentAtkOutsiders;
				}
				return CurrentDefOutsiders;
			}
			if (IsAttacker == 1) {
				return CurrentDefOutsiders;
			}
			return CurrentAtkOutsiders;
		}
		
		/// <summary>
		/// Hands over the pending arrivals of the chosen side, appends them to that side's current
		/// list and nulls the pending list, so a second call returns null until the next update.
		/// </summary>
		public List<JsonData> GetAndDeleteNewArrivalOutsiders(bool isPlayerTeam)
		{
			if (isPlayerTeam) {
				if (IsAttacker == 1) {
					List<JsonData> return_NewArrivalAtkOutsiders = NewArrivalAtkOutsiders;
					if (return_NewArrivalAtkOutsiders == null) {
						return null;
					}
					CurrentAtkOutsiders.AddRange(return_NewArrivalAtkOutsiders);
					NewArrivalAtkOutsiders = null;
					return return_NewArrivalAtkOutsiders;
				}
				List<JsonData> return_NewArrivalDefOutsiders = NewArrivalDefOutsiders;
				if (return_NewArrivalDefOutsiders == null) {
					return null;
				}
				CurrentDefOutsiders.AddRange(return_NewArrivalDefOutsiders);
				NewArrivalDefOutsiders = null;
				return return_NewArrivalDefOutsiders;
			}
			if (IsAttacker == 1) {
				List<JsonData> return_NewArrivalDefOutsiders = NewArrivalDefOutsiders;
				if (return_NewArrivalDefOutsiders == null) {
					return null;
				}
				CurrentDefOutsiders.AddRange(return_NewArrivalDefOutsiders);
				NewArrivalDefOutsiders = null;
				return return_NewArrivalDefOutsiders;
			}
			List<JsonData> return_EnemyNewArrivalAtkOutsiders = NewArrivalAtkOutsiders;
			if (return_EnemyNewArrivalAtkOutsiders == null) {
				return null;
			}
			CurrentAtkOutsiders.AddRange(return_EnemyNewArrivalAtkOutsiders);
			NewArrivalAtkOutsiders = null;
			return return_EnemyNewArrivalAtkOutsiders;
		}
		
		/// <summary>
		/// Hands over and nulls the chosen side's exit list; exits were already removed from the
		/// current list during the update.
		/// </summary>
		public List<JsonData> GetAndDeleteExitOutsiders(bool isPlayerTeam)
		{
			if (isPlayerTeam) {
				if (IsAttacker == 1) {
					List<JsonData> return_ExitAtkOutsiders = ExitAtkOutsiders;
					if (return_ExitAtkOutsiders == null) {
						return null;
					}
					ExitAtkOutsiders = null;
					return return_ExitAtkOutsiders;
				}
				List<JsonData> return_ExitDefOutsiders = ExitDefOutsiders;
				if (return_ExitDefOutsiders == null) {
					return null;
				}
				ExitDefOutsiders = null;
				return return_ExitDefOutsiders;
			}
			if (IsAttacker == 1) {
				List<JsonData> return_ExitDefOutsiders = ExitDefOutsiders;
				if (return_ExitDefOutsiders == null) {
					return null;
				}
				ExitDefOutsiders = null;
				return return_ExitDefOutsiders;
			}
			List<JsonData> return_EnemyExitAtkOutsiders = ExitAtkOutsiders;
			if (return_EnemyExitAtkOutsiders == null) {
				return null;
			}
			ExitAtkOutsiders = null;
			return return_EnemyExitAtkOutsiders;
		}
		
		/// <summary>
		/// Reads the recover request persisted by RecordRecoverLog, which can still be present
		/// after a restart. It then refreshes hash_code, and because hash_code is one of the signed
		/// fields it recomputes auth_hash_code.
		/// </summary>
		public SendData.TeamBattlesRecover GetLastUsedConsumptionInfo()
		{
			SendData.TeamBattlesRecover info = SavableSingleton<TeamBattleSaveData>.Instance.TeamBattlesRecover;
			if (info == null) {
				return null;
			}
			info.hash_code = BaseAPI.EncryptUserHash();
			info.auth_hash_code = TeamBattlesRecoveryAuthCode(info);
			return info;
		}
		
		/// <summary>
		/// Same as GetLastUsedConsumptionInfo for the persisted throw request.
		/// </summary>
		public SendData.TeamBattlesThrow GetLastUsedAtkConsumptionInfo()
		{
			SendData.TeamBattlesThrow info = SavableSingleton<TeamBattleSaveData>.Instance.TeamBattlesThrow;
			if (info == null) {
				return null;
			}
			info.hash_code = BaseAPI.EncryptUserHash();
			info.auth_hash_code = TeamBattlesThrowAuthCode(info);
			return info;
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not skip entries. Stacks that have expired (expired_at
		/// above 0 and before now; 0 is never treated as expired), have no count left, or have an
		/// effect type starting with "mp" are removed from the model's own list.
		/// </summary>
		public List<UserConsumptionPossessions> FindValidConsumptions()
		{
			List<UserConsumptionPossessions> ownConsumptionList = _userConsumptionPossessionsList;
			List<UserConsumptionPossessions> retConsumptionList = new List<UserConsumptionPossessions>();
			
			for (int i = ownConsumptionList.Count-1; i>=0; i--) {
				if ((ownConsumptionList[i].expired_at > 0.0 && 
					ownConsumptionList[i].expired_at < TimeUtil.CurrentTime()) ||
					ownConsumptionList[i].item_count <= 0 ||
					ownConsumptionList[i].effect_type.StartsWith("mp")) {
					Debug.Log("delete mst_item_id is " + ownConsumptionList[i].mst_item_id);
					ownConsumptionList.RemoveAt(i);
				} else {						
						// Survivors are merged by master id into copies, so the model's counts are
						// not touched: two stacks of item 7 holding 2 and 3 give one entry of 5.
						// Because of the backwards walk, the result comes out in reverse list
						// order.
						if (retConsumptionList.Count == 0) {
							Debug.Log("add first mst_item_id is " + ownConsumptionList[i].mst_item_id);
							retConsumptionList.Add(CopyConsumption(ownConsumptionList[i]));
						} else {
							bool is_add = false;
							foreach (UserConsumptionPossessions pos in retConsumptionList) {
								if (pos.mst_item_id == ownConsumptionList[i].mst_item_id) {
									Debug.Log("add item_count at " + pos.mst_item_id); 
									pos.item_count = pos.item_count + ownConsumptionList[i].item_count;
									is_add = true;
									break;
								} 
							}
							if (!is_add) {
								Debug.Log("add consumption is " + ownConsumptionList[i].mst_item_id); 
								retConsumptionList.Add(CopyConsumption(ownConsumptionList[i]));
							}
						}
				}
			}
			return retConsumptionList;
		}

		/// <summary>
		/// Same as FindValidConsumptions for attack items, without the "mp" filter.
		/// </summary>
		public List<UserTeamOsAtkPossessions> FindValidAtkConsumptions()
		{
			List<UserTeamOsAtkPossessions> ownConsumptionList = _userTeamOsAtkPossessions;
			List<UserTeamOsAtkPossessions> retConsumptionList = new List<UserTeamOsAtkPossessions>();
			
			for (int i = ownConsumptionList.Count-1; i>=0; i--) {
				if ((ownConsumptionList[i].expired_at > 0.0 && 
					ownConsumptionList[i].expired_at < TimeUtil.CurrentTime()) ||
					ownConsumptionList[i].item_count <= 0) {
					Debug.Log("delete mst_item_id is " + ownConsumptionList[i].mst_item_id);
					ownConsumptionList.RemoveAt(i);
				} else {						
						if (retConsumptionList.Count == 0) {
							Debug.Log("add first mst_item_id is " + ownConsumptionList[i].mst_item_id);
							retConsumptionList.Add(CopyConsumption(ownConsumptionList[i]));
						} else {
							bool is_add = false;
							foreach (UserTeamOsAtkPossessions pos in retConsumptionList) {
								if (pos.mst_item_id == ownConsumptionList[i].mst_item_id) {
									Debug.Log("add item_count at " + pos.mst_item_id); 
									pos.item_count = pos.item_count + ownConsumptionList[i].item_count;
									is_add = true;
									break;
								} 
							}
							if (!is_add) {
								Debug.Log("add consumption is " + ownConsumptionList[i].mst_item_id); 
								retConsumptionList.Add(CopyConsumption(ownConsumptionList[i]));
							}
						}
				}
			}
			return retConsumptionList;
		}
		
		#region 判定メソッド
		
		public JsonData SearchFriendLeaderData()
		{
			// Falls back to the new arrivals when the current set is empty, as on the first poll,
			// when every member is still a new arrival.
			if (_isAttacker == 1) {
				if (CurrentAttackers.Count > 0) {
					return SearchLeaderData(CurrentAttackers);
				}
				return SearchLeaderData(NewArrivalAttackers);
			}
			if (CurrentDefenders.Count > 0) {
				return SearchLeaderData(CurrentDefenders);
			}
			return SearchLeaderData(NewArrivalDefenders);
		}
		
		public JsonData SearchFriendFlagData()
		{
			if (_isAttacker == 1) {
				if (CurrentAttackers.Count > 0) {
					return SearchFlagData(CurrentAttackers);
				}
				return SearchFlagData(NewArrivalAttackers);
			}
			if (CurrentDefenders.Count > 0) {
				return SearchFlagData(CurrentDefenders);
			}
			return SearchFlagData(NewArrivalDefenders);
		}
		
		public JsonData SearchEnemyLeaderData()
		{
			if (_isAttacker == 1) {
				if (CurrentDefenders.Count > 0) {
					return SearchLeaderData(CurrentDefenders);
				}
				return SearchLeaderData(NewArrivalDefenders);
			}
			if (CurrentAttackers.Count > 0) {
				return SearchLeaderData(CurrentAttackers);
			}
			return SearchLeaderData(NewArrivalAttackers);
		}
		
		public JsonData SearchEnemyFlagData()
		{
			if (_isAttacker == 1) {
				if (CurrentDefenders.Count > 0) {
					return SearchFlagData(CurrentDefenders);
				}
				return SearchFlagData(NewArrivalDefenders);
			}
			if (CurrentAttackers.Count > 0) {
				return SearchFlagData(CurrentAttackers);
			}
			return SearchFlagData(NewArrivalAttackers);
		}

		/// <summary>
		/// Boss entries are found by a key prefix of "boss", not by post_id.
		/// </summary>
		public JsonData SearchEnemyBossData()
		{
			if (_isAttacker == 1) {
				if (CurrentDefenders.Count > 0) {
					return SearchBossData(CurrentDefenders);
				}
				return SearchBossData(NewArrivalDefenders);
			}
			if (CurrentAttackers.Count > 0) {
				return SearchBossData(CurrentAttackers);
			}
			return SearchBossData(NewArrivalAttackers);
		}

		public int GetFriendOutsiderCount()
		{
			// Counts drained outsiders plus the arrivals still pending for the player's side.
			if (_isAttacker == 1) {				
				if (CurrentAtkOutsiders == null) {
					return 0;
				}
				int count = CurrentAtkOutsiders.Count;
				if(NewArrivalAtkOutsiders == null) {
					return count;
				}
				return count + NewArrivalAtkOutsiders.Count;
			}
			if (CurrentDefOutsiders == null) {
				return 0;
			}
			int defCount = CurrentDefOutsiders.Count;
			if(NewArrivalDefOutsiders == null) {
				return defCount;
			}
			return defCount + NewArrivalDefOutsiders.Count;
		}
		
		public int GetEnemyOutsiderCount()
		{
			if (_isAttacker == 1) {
				if (CurrentDefOutsiders == null) {
					return 0;
				}
				int count = CurrentDefOutsiders.Count;
				if(NewArrivalDefOutsiders == null) {
					return count;
				}
				return count + NewArrivalDefOutsiders.Count;
			}
			if (CurrentAtkOutsiders == null) {
				return 0;
			}
			int atkCount = CurrentAtkOutsiders.Count;
			if(NewArrivalAtkOutsiders == null) {
				return atkCount;
			}
			return atkCount + NewArrivalAtkOutsiders.Count;
		}
		
		/// <summary>
		/// Returns the zero vector when no member is targeted or the target is in neither the
		/// current nor the new-arrival sets.
		/// </summary>
		public Vector3 CalcTargetPosition()
		{
			string targetUserCode = _targetUserCode;
			if (string.IsNullOrEmpty(targetUserCode)) {
				return new Vector3();
			}
			JsonData targetData = FindCurrentUserData(targetUserCode);
			if (targetData == null) {
				return new Vector3();
			}
			return CalcPosition(targetData);
		}
		
		public Vector3 CalcPosition(JsonData status)
		{
			Vector3 pos = new Vector3();
			int gridPosX = (int)status[POS_X_KEY];		
			int gridPosY = (int)status[POS_Y_KEY];
			// For a defending player every column except 23 is mirrored: x 10 becomes 35, giving a
			// screen x of 35 * 20 + 10 = 710; y 4 gives 90 with no mirroring.
			if (_isAttacker != 1 && gridPosX != 23) {
				gridPosX = TeamBattlesModel.MAX_GRID_X - gridPosX;
			}
			pos.x = gridPosX * TeamBattlesModel.GRID_SIZE + TeamBattlesModel.GRID_SIZE/2;
			pos.y = gridPosY * TeamBattlesModel.GRID_SIZE + TeamBattlesModel.GRID_SIZE/2;
			return pos;
		}

		/// <summary>
		/// Only the current defending set is searched; a boss still in the new arrivals yields the
		/// zero vector.
		/// </summary>
		public Vector3 CalcBossPosition()
		{
			foreach (KeyValuePair<string, JsonData> data in CurrentDefenders) {
				if (data.Key.StartsWith("boss")) {
					return CalcPosition(data.Value);
				}
			}
			return new Vector3();
		}
		
		public void CalcGridPos(Vector2 touchedPos)
		{
			// Outsiders cannot pick a cell.
			if (IsOutsider()) {
				return;
			}
			// The float is cast to int before the integer division, so a touch at x 95.7 gives 95
			// / 20 = column 4. Only the upper bound is clamped.
			_targetGridPosX = (int)touchedPos.x / GRID_SIZE;
			if (_targetGridPosX > 44) {
				_targetGridPosX = 44;
			}
			_targetGridPosY = (int)touchedPos.y / GRID_SIZE;
			if (_targetGridPosY > 18) {
				_targetGridPosY = 18;
			}
			_targetUserCode = string.Empty;
		}
		
		/// <summary>
		/// 送信用のグリッド座標Xを計算
		/// </summary>
		public int CalcSendGridPosX()
		{
			// Undoes the mirroring of CalcPosition for a defending player, since 45 - (45 - x) =
			// x: local column 35 is sent as 10.
			if (IsAttacker == 1 || _targetGridPosX == 23) {
				return _targetGridPosX;
			}
			return TeamBattlesModel.MAX_GRID_X - _targetGridPosX;
		}
		
		/// <summary>
		/// バトル開始までの残り時間を計算
		/// </summary>
		public float CalcBattleRemainingSeconds()
		{
			// Before the start this is the seconds left until the start (start 1000, clock 990.4
			// gives 1000 - 990 = 10); after the start it is the seconds left until the end, never
			// below 0, and 0 once the end state is 3.
			if (_battleStartSec > (long)ServerSyncTime) {
				return _battleStartSec - (long) ServerSyncTime;
			} else {
				if (_team_battle_end == 3) {
					return 0.0f;
				}
				float remaining = _battleEndSec - (long)ServerSyncTime;
				if (remaining < 0.0f) {
					return 0.0f;
				}
				return remaining;
			}
		}
		
		/// <summary>
		///  回復アイテム個数を計算
		/// </summary>
		public int CalcConsumptionCount(int mstItemId)
		{
			// First removes expired stacks from the model's list, then adds up the counts of every
			// stack with that master id.
			List<UserConsumptionPossessions> consumptions = DeleteExpiredConsumptions();
			int count = 0;
			foreach (UserConsumptionPossessions consumption in consumptions) {
				if (consumption.mst_item_id == mstItemId) {
					count += consumption.item_count;
				}
			}
			return count;
		}
		
		/// <summary>
		///  攻撃アイテム個数を計算
		/// </summary>
		public int CalcAtkConsumptionCount(int mstItemId)
		{
			List<UserTeamOsAtkPossessions> consumptions = DeleteExpiredAtkConsumptions();
			int count = 0;
			foreach (UserTeamOsAtkPossessions consumption in consumptions) {
				if (consumption.mst_item_id == mstItemId) {
					count += consumption.item_count;
				}
			}
			return count;
		}

		/// <summary>
		/// Gives the player's 1-based position among the own side's outsiders, counting drained
		/// ones first and then pending ones: with current [A,B] and pending [self] the result is 3.
		/// A user who is not an outsider gets 0.
		/// </summary>
		public int CalcSeltOutsiderOrder()
		{
			if (!IsOutsider()) {
				return 0;
			}
			string selfUserCode = GameManager.DataModelManager.Instance.UserDataModel.UserCode;
			if (_isAttacker == 1) {
				if (CurrentAtkOutsiders == null) {
					return 0;
				}
				int order = 1;
				foreach (JsonData outsider in CurrentAtkOutsiders) {
					if (outsider["user_code"].ToString() == selfUserCode) {
						return order;
					} 
					order++;
				}
				if (NewArrivalAtkOutsiders == null) {
					return order;
				}
				foreach (JsonData outsider in NewArrivalAtkOutsiders) {
					if (outsider["user_code"].ToString() == selfUserCode) {
						return order;
					} 
					order++;
				}
			} else {
				if (CurrentDefOutsiders == null) {
					return 0;
				}
				int order = 1;
				foreach (JsonData outsider in CurrentDefOutsiders) {
					if (outsider["user_code"].ToString() == selfUserCode) {
						return order;
					} 
					order++;
				}
				if (NewArrivalDefOutsiders == null) {
					return 0;
				}
				foreach (JsonData outsider in NewArrivalDefOutsiders) {
					if (outsider["user_code"].ToString() == selfUserCode) {
						return order;
					} 
					order++;
				}
			}
			// Reached when the player is not in either list even though IsOutsider found them,
			// which can happen while they sit only in an undrained exit list.
			Debug.LogError("self outsider data not found");
			return 0;
		}
		
		/// <summary>
		/// Reads the boss flags without clearing them, so it must be called before
		/// IsBossAttackNormal/Special consume them. A normal attack takes precedence, and special
		/// attack ids 1 to 3 choose the length, with 1.8 seconds for any other id.
		/// </summary>
		public float CalcBossAttackAnimationSec()
		{
			if (!_isGvE) {
				return 0.0f;
			}
			if (_isBossAttackNormal) {
				return 3.0f;
			}
			if (_isBossAttackSpecial) {
				switch (_bossSpecialAttackId) {
				case 1:
					return 1.8f;
				case 2:
					return 3.0f;
				case 3:
					return 2.0f;
				default:
					return 1.8f;
				}
			}
			return 0.0f;
		}
		
		public List<MessageTickerInfoStruct> CreateMessageTickerInfos()
		{
			// Null means the feed list was never set; an empty list means nothing new.
			if (_feedList == null) {
				return null;
			}
			
			List<MessageTickerInfoStruct> infoStructList = new List<MessageTickerInfoStruct>();
			foreach (Feed feed in _feedList) {
				// Feeds are read in list order and the watermark moves to each emitted feed's
				// number; feeds without notice text are skipped and do not move it. The notice
				// list must be set before this runs.
				if (feed.no <= _currentFeedNo) {
					continue;
				}
				
				string noticeString = FindNoticeString(feed.id);
				if (noticeString == string.Empty) {
					continue;
				}

				MessageTickerInfoStruct info;
				info.message = noticeString
					.Replace("%VAL1%", feed.val1)
					.Replace("%VAL2%", feed.val2)
					.Replace("%VAL3%", feed.val3);
				// Even notice ids are coloured red and odd ones blue.
				if (feed.id % 2 == 0) {
					info.color = new Color(1.0f, 0.0f, 0.0f);
				} else {
					info.color = new Color(0.0f, 0.0f, 1.0f);
				}
				infoStructList.Add(info);
				
				_currentFeedNo = feed.no;
			}
			return infoStructList;
		}
		
		public MessageTickerInfoStruct CreateCurrentHootingMessage()
		{
			MessageTickerInfoStruct info = new MessageTickerInfoStruct();
			
			// Random.Range with int bounds returns 1 to 9999, so about half the calls take the
			// attacking side's list and the rest the defending side's list.
			if (UnityEngine.Random.Range(1, 10000) > 5000) {
				// Shows the first entry past the last number shown from that list and persists the
				// new number. If the chosen list is used up, a default struct with no message is
				// returned without trying the other list.
				foreach (Hooting hooting in _atkHootingList) {
					if (hooting.no <= CurrentAtkHootingNo) {
						continue;
					}
					CurrentAtkHootingNo = hooting.no;
					SavableSingleton<TeamBattleSaveData>.Instance.CurrentAtkHootingNo = hooting.no;
					SavableSingleton<TeamBattleSaveData>.Instance.Save();
					info.message = hooting.message;
					// A message from the player's own side is blue and one from the other side is
					// red.
					if (_isAttacker == 1) {
						info.color = new Color(0.0f, 0.0f, 1.0f);
					} else {
						info.color = new Color(1.0f, 0.0f, 0.0f);
					}
					return info;
				}
			} else {
				foreach (Hooting hooting in _defHootingList) {
					if (hooting.no <= CurrentDefHootingNo) {
						continue;
					}
					CurrentDefHootingNo = hooting.no;
					SavableSingleton<TeamBattleSaveData>.Instance.CurrentDefHootingNo = hooting.no;
					SavableSingleton<TeamBattleSaveData>.Instance.Save();
					info.message = hooting.message;
					if (_isAttacker == 1) {
						info.color = new Color(1.0f, 0.0f, 0.0f);
					} else {
						info.color = new Color(0.0f, 0.0f, 1.0f);
					}
					return info;
				}
			}
			
			return info;
		}
		
		/// <summary>
		/// 回復ログを生成
		/// </summary>
		public SendData.TeamBattlesRecover CreateRecoveryLog(
			int mstItemId, int useCount)
		{
			// Uses the stack of that master id with the smallest expired_at, and looks the player
			// up among outsiders or members depending on IsOutsider.
			UserConsumptionPossessions useItem = FindItemInfo(mstItemId);
			if (useItem == null) {
				return null;
			}
			
			string selfUserCode = GameManager.DataModelManager.Instance.UserDataModel.UserCode;
			JsonData self;
			if (IsOutsider()) {
				self = FindOutsideUserData(selfUserCode);
			} else {
				self = FindCurrentUserData(selfUserCode);
			}
			if (self == null) {
				return null;
			}
			
			// Only the part of effect_type before the first underscore counts: "hp" gives type
			// code 1 and "act" gives 3, each refused when the stat is already at its maximum; any
			// other prefix, "mp" included, yields null.
			string[] effectTypes = useItem.effect_type.Split('_');
			switch (effectTypes[0]) {
			case "hp":
				if ((int)self["hp"] >= (int)self["max_hp"]) {
					return null;
				}
				return RecordRecoverLog(useItem, useCount, 1);
			case "act":
				if ((int)self["act"] >= (int)self["max_act"]) {
					return null;
				}
				return RecordRecoverLog(useItem, useCount, 3);
			}
			return null;
		}

		/// <summary>
		/// 攻撃ログを生成
		/// </summary>
		public SendData.TeamBattlesThrow CreateThrowLog(
			int mstItemId, int useCount)
		{
			// Needs a member target; a grid-cell target leaves the code empty and yields null.
			UserTeamOsAtkPossessions useItem = FindAtkItemInfo(mstItemId);
			if (useItem == null) {
				return null;
			}
			string targetUserCode = _targetUserCode;
			if (string.IsNullOrEmpty(targetUserCode)) {
				return null;
			}

			return RecordThrowLog(useItem, useCount, targetUserCode);
		}
		
		/// <summary>
		/// 回復ステータス名を生成
		/// </summary>
		public string CreateRecoveryStatusName(int mstItemId)
		{
			UserConsumptionPossessions useItem = FindItemInfo(mstItemId);
			if (useItem == null) {
				return string.Empty;
			}

			// Maps the item's effect-type prefix to the label shown for the stat it restores, with
			// a generic label for anything else.
			if (useItem.effect_type.StartsWith("hp_")) {
				return "HP";
			}
			if (useItem.effect_type.StartsWith("mp_")) {
				return "気合";
			}
			if (useItem.effect_type.StartsWith("act_")) {
				return "行動力";
			}
			return "ステータス";
		}
		
		/// <summary>
		/// 抗争リザルトページのURLを生成
		/// </summary>
		public string CreateResultPageUrl()
		{
			// Builds the result page address from the server domain, the battle id and the
			// encrypted user hash as a query parameter.
			return Define.Server.Info.Domain + "/hst_gve_battles/result/" + _hstTeamBattleId + "?hash_code=" + BaseAPI.EncryptUserHash();
		}
		
		/// <summary>
		/// 保存メソッド
		/// </summary>
		public void SaveHstTeamBattleId(string hstTeamBattleId)
		{
			// Kept in memory and in the save data so LoadModelData can restore it after a restart.
			_hstTeamBattleId = hstTeamBattleId;
			SavableSingleton<TeamBattleSaveData>.Instance.HstTeamBattleId = hstTeamBattleId;
			SavableSingleton<TeamBattleSaveData>.Instance.Save();
		}
		
		/// <summary>
		/// 保存メソッド
		/// </summary>
		public void SaveGvEFlag(bool isGvE)
		{
			_isGvE = isGvE;
			SavableSingleton<TeamBattleSaveData>.Instance.IsGvE = isGvE;
			SavableSingleton<TeamBattleSaveData>.Instance.Save();
		}
		
		/// <summary>
		/// 保存データ読込ム
		/// </summary>
		public TeamBattlesModel LoadModelData()
		{
			// Restores only the battle id, the GvE flag and the two hooting watermarks, and
			// returns this so the call can be chained.
			_hstTeamBattleId = SavableSingleton<TeamBattleSaveData>.Instance.HstTeamBattleId;
			_isGvE = SavableSingleton<TeamBattleSaveData>.Instance.IsGvE;
			CurrentAtkHootingNo = SavableSingleton<TeamBattleSaveData>.Instance.CurrentAtkHootingNo;
			CurrentDefHootingNo = SavableSingleton<TeamBattleSaveData>.Instance.CurrentDefHootingNo;
			return this;
		}
		
		/// <summary>
		/// 抗争で使ったデータを消去
		/// </summary>
		public void DeleteTeamBattleData()
		{
			// Resets only the saved data; the in-memory fields of this instance keep their values.
			SavableSingleton<TeamBattleSaveData>.Instance.Reset();
		}
		
		public void AjustServerTime(long connectionDelay)
		{
			// When the end state is 3 the clock is first set to the battle end, and the drift
			// check below then compares against that value.
			if (_team_battle_end == 3) {
				ServerSyncTime = _battleEndSec;
			}
			// Adds half the round-trip delay as an estimate of the one-way delay, using long
			// division, so a delay of 3 adds 1.
			double current = ServerTime + (connectionDelay/2);
			// Drift under a second is ignored so the countdown does not jump: a clock of 1000.4
			// against 1001.0 is kept.
			if (Mathf.Abs((float)(current - ServerSyncTime)) < 1.0f) {
				return;
			}
			ServerSyncTime = current;
		}
		
		/// <summary>
		/// Called each frame with the frame time so the clock keeps moving between polls.
		/// </summary>
		public void UpdateRemainingTimeAtDeltaTime(float deltaTime)
		{
			ServerSyncTime += deltaTime;
		}
		
		/// <summary>
		/// 抗争api通信リトライ判定
		/// </summary>
		public bool IsNeedResendApi()
		{	
			return (_requestedSuccess == -1);
		}
		
		public bool IsRequestSuccess()
		{
			return (_requestedSuccess == 0);
		}
		
		public bool IsDataNotFound()
		{
			return (_requestedSuccess == -10 ||
				_requestedSuccess == -11);
		}
		
		/// <summary>
		/// ステータスがフルか判定
		/// </summary>
		public bool IsStatusFull(int mstItemId)
		{
			// Finds the player only among members, not outsiders, and returns false when the item
			// or the player is not found.
			UserConsumptionPossessions useItem = FindItemInfo(mstItemId);
			if (useItem == null) {
				return false;
			}
			JsonData self = FindCurrentUserData(GameManager.DataModelManager.Instance.UserDataModel.UserCode);
			if (self == null) {
				return false;
			}
			
			if (useItem.effect_type.StartsWith("hp") &&
				(int)self["hp"] >= (int)self["max_hp"]) {
				return true;
			}
			if (useItem.effect_type.StartsWith("mp") &&
				(int)self["mp"] >= (int)self["max_mp"]) {
				return true;
			}
			if (useItem.effect_type.StartsWith("act") &&
				(int)self["act"] >= (int)self["max_act"]) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Counts a player found nowhere as having no act left.
		/// </summary>
		public bool IsActEmptiy()
		{
			string selfUserCode = 
				GameManager.DataModelManager.Instance.UserDataModel.UserCode;
			JsonData self = FindCurrentUserData(selfUserCode);
			if (self == null) {
				self = FindOutsideUserData(selfUserCode);
				if (self == null) {
					return true;
				}
			}
			return (int)self["act"] <= 0;
		}
		
		/// <summary>
		/// Boost needs at least BoostUseAct act; a player found nowhere cannot boost.
		/// </summary>
		public bool CanBoost()
		{
			string selfUserCode = 
				GameManager.DataModelManager.Instance.UserDataModel.UserCode;
			JsonData self = FindCurrentUserData(selfUserCode);
			if (self == null) {
				self = FindOutsideUserData(selfUserCode);
				if (self == null) {
					return false;
				}
			}
			
			if ((int)self["act"] < _boostUseAct) {
				return false;
			}
			
			return true;
		}
		
		public bool IsLeader()
		{
			string selfUserCode = GameManager.DataModelManager.Instance.UserDataModel.UserCode;
			JsonData selfData = FindCurrentUserData(selfUserCode);
			if (selfData == null) {
				selfData = FindOutsideUserData(selfUserCode);
				if (selfData == null) {
					return false;
				}
			}
			return ((int)selfData["post_id"] == 1);
		}
		
		/// <summary>
		/// Also true while the player sits in an exit list that has not been drained yet.
		/// </summary>
		public bool IsOutsider()
		{
			return (FindOutsideUserData(GameManager.DataModelManager.Instance.UserDataModel.UserCode) != null);
		}
		
		public bool IsBeforeBattle()
		{
			return (ServerSyncTime < _battleStartSec);
		}
		
		public bool OnBattleFinishTransaction()
		{
			return (_team_battle_end == 1);
		}
		
		public bool IsBattleFinished()
		{
			return (_team_battle_end > 1);
		}
		
		/// <summary>
		/// In GvE the battle counts as won once the enemy member with post_id 1 has hp 0 or less,
		/// and as not won if that member cannot be found. Otherwise the result must be 3 for an
		/// attacking player or 4 for a defending one.
		/// </summary>
		public bool IsWon()
		{
			if (_isGvE) {
				JsonData bossData = FindCurrentUserData(FindEnemyLeaderUserCode());
				if (bossData == null) {
					return false;
				}
				if ((int)bossData["hp"] <= 0) {
					return true;
				}
				return false;
			}
			return ((_isAttacker == 1 && _result == 3) ||
			 (_isAttacker == 0 && _result == 4));
		}
		
		public bool IsTimeOut()
		{
			if (_isGvE) {
				return _team_battle_end == 3;
			}
			return _result == 5;
		}
		
		/// <summary>
		/// Looks only at the single stack FindItemInfo picks, the one with the smallest expired_at.
		/// </summary>
		public bool IsFindConsumption(int mstItemId)
		{
			UserConsumptionPossessions useItem = FindItemInfo(mstItemId);
			if (useItem != null && useItem.item_count > 0) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Only the current set is checked, so a leader still among the new arrivals counts as
		/// absent; the first post_id 1 entry found decides the answer.
		/// </summary>
		public bool IsFriendLeaderJoin()
		{
			Dictionary<string, JsonData> targetTeam;
			if (IsAttacker == 1) {
				targetTeam = CurrentAttackers;
			} else {
				targetTeam = CurrentDefenders;
			}
			if (targetTeam == null) {
				return false;
			}
			foreach (KeyValuePair<string, JsonData> userInfo in targetTeam) {
				if ((int)userInfo.Value["post_id"] == 1) {
					if ((int)userInfo.Value["hp"] > 0) {
						return true;
					} else {
						return false;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Read-and-clear: true at most once for each raised flag.
		/// </summary>
		public bool IsBossAttackNormal()
		{
			if (!_isBossAttackNormal) {
				return false;
			}
			_isBossAttackNormal = false;
			return true;
		}

		/// <summary>
		/// Consuming the special flag also drops any pending normal flag, so a special attack hides
		/// a normal one raised in the same interval.
		/// </summary>
		public bool IsBossAttackSpecial()
		{
			if (!_isBossAttackSpecial) {
				return false;
			}
			_isBossAttackNormal = false;
			_isBossAttackSpecial = false;
			return true;
		}

		/// <summary>
		/// Example: next attack at 105 with a clock of 99.5 gives 99 + 7 = 106 &gt; 105, so the
		/// warning is on.
		/// </summary>
		public bool IsAlartBossAttackNormal()
		{
			if (NextBossAttackNormalSec <= 0) {
				return false;
			}
			
			return NextBossAttackNormalSec < (long)ServerSyncTime + TeamBattlesModel.WARNING_ANIMATION_TIME;
		}

		public bool IsAlartBossAttackSpecial()
		{
			if (NextBossAttackSpecialSec <= 0) {
				return false;
			}
			
			return NextBossAttackSpecialSec < (long)ServerSyncTime + TeamBattlesModel.WARNING_ANIMATION_TIME;
		}
		
		/// <summary>
		/// Turns the code from a join request into a message; -3 and -10 share the same text and
		/// unknown codes get a generic one.
		/// </summary>
		public string GetRegisterFailureMessage()
		{
			switch (_requestedSuccess) {
			case -1: 
				return Define.Dialog.Message.ApiRetry;
			case -2:
				return "抗争参加受付時間が終了したため、参戦できませんでした。";
			case -3:
				return "すでに抗争が終了しているため、参戦できませんでした。";
			case -4:
				return "一度抗争から逃亡しているため、参戦できませんでした。";
			case -5:
				return "気絶中は参戦できません。";
			case -10:
				return "すでに抗争が終了しているため、参戦できませんでした。";
			case -11:
				return "チームから破門されているため、参戦できませんでした。";
			}
			return "抗争に参戦できませんでした。";
		}
		
		public string GetEscapeFailureMessage()
		{
			switch (_requestedSuccess) {
			case -1: 
				return Define.Dialog.Message.ApiRetry;
			case -2:
				return "総長は抗争から逃走できません。";
			}
			return "逃走に失敗しました。";
		}

		public string GetRecoverFailureMessage()
		{
			switch (_requestedSuccess) {
			case -1: 
				return Define.Dialog.Message.ApiRetry;
			case -2:
				return "アイテムを所持していないため、回復できませんでした。";
			}
			return "回復に失敗しました。";
		}
		
		public string GetUpdateFailureMessage()
		{
			switch (_requestedSuccess) {
			case -1: 
				return Define.Dialog.Message.ApiRetry;
			case -10:
				return "すでに抗争が終了しているため、更新に失敗しました。";
			}
			return "更新に失敗しました。";
		}

		public string GetResultFailureMessage()
		{
			switch (_requestedSuccess) {
			case -10: 
				return "すでに抗争が終了しています。";
			case -11:
				return "チームから破門されています。";
			}
			return "抗争結果の送信に失敗しました。";
		}

		/// <summary>
		/// The same code can mean something different per request: here -1 gets the "battle already
		/// over" text instead of the retry message.
		/// </summary>
		public string GetResumeFailureMessage()
		{
			switch (_requestedSuccess) {
			case -1: 
				return "すでに抗争が終了しているため、参戦できませんでした。";
			case -4:
				return "一度抗争から逃亡しているため、参戦できませんでした。";
			case -10:
				return "すでに抗争が終了しているため、参戦できませんでした。";
			case -11:
				return "チームから破門されているため、参戦できませんでした。";
			}
			return "抗争に参戦できませんでした。";
		}

		#endregion
		
		#endregion
		
		#region 非公開メソッド
		
		/// <summary>
		/// ターゲットの敵総長を探す。見つからなければstring.Empty。
		/// </summary>
		public string FindEnemyLeaderUserCode()
		{
			// The empty dictionary is always replaced. The current enemy set is preferred, with
			// the new arrivals as fallback, and an empty string is returned when no post_id 1
			// member exists, which TargetEnemyLeader then stores as "no target".
			Dictionary<string, JsonData> targetTeam = new Dictionary<string, JsonData>();
			if (IsAttacker == 1) {
				if (CurrentDefenders.Count > 0) {
					targetTeam = CurrentDefenders;
				} else {
					targetTeam = NewArrivalDefenders;
				}
			} else {
				if (CurrentAttackers.Count > 0) {
					targetTeam = CurrentAttackers;
				} else {
					targetTeam = NewArrivalAttackers;
				}
			}
			foreach (KeyValuePair<string, JsonData> userInfo in targetTeam) {
				if ((int)userInfo.Value["post_id"] == 1) {
					return userInfo.Key;
				}
			}
			return string.Empty;
		}
		
		/// <summary>
		/// フィードのメッセージを検索
		/// </summary>
		private string FindNoticeString(int id)
		{
			// The first notice with a matching id wins, and an empty result makes
			// CreateMessageTickerInfos skip the feed.
			foreach (MstTeamBattleNotice notice in _mstTeamBattleNoticesList) {
				if (notice.id == id) {
					return notice.message;
				}
			}
			return string.Empty;
		}
		
		private static JsonData FindOutsideUserData(string userCode, List<JsonData> outsiderList)
		{
			// Null and empty lists both give null, so callers can pass pending or exit lists that
			// were already drained.
			if (outsiderList == null || outsiderList.Count <=0) {
				return null;
			}
			foreach (JsonData outsider in outsiderList) {
				if (outsider["user_code"].ToString() == userCode) {
					return outsider;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the first post_id 1 entry in dictionary enumeration order.
		/// </summary>
		private JsonData SearchLeaderData(Dictionary<string, JsonData> dict)
		{
			foreach (KeyValuePair<string, JsonData> pair in dict) {
				if ((int)pair.Value["post_id"] == 1) {
					return pair.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches any key ending in "_f", so the first such key found is returned.
		/// </summary>
		private JsonData SearchFlagData(Dictionary<string, JsonData> dict)
		{
			foreach (KeyValuePair<string, JsonData> pair in dict) {
				if (pair.Key.EndsWith("_f")) {
					return pair.Value;
				}
			}
			return null;
		}
		
		private JsonData SearchBossData(Dictionary<string, JsonData> dict)
		{
			foreach (KeyValuePair<string, JsonData> pair in dict) {
				if (pair.Key.StartsWith("boss")) {
					return pair.Value;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Among stacks with the master id, keeps the one with the smallest expired_at; since
		/// expired_at is compared directly, a stack with 0 comes before any stack with a date.
		/// </summary>
		private UserConsumptionPossessions FindItemInfo(int mstItemId)
		{
			UserConsumptionPossessions useItem = null;
			foreach (UserConsumptionPossessions consumption in _userConsumptionPossessionsList) {
				if(consumption.mst_item_id != mstItemId) {
					continue;
				}
				if (useItem == null) {
					useItem = consumption;
				} else {
					if (consumption.expired_at < useItem.expired_at) {
						useItem = consumption;
					}
				}
			}
			return useItem;
		}
		
		/// <summary>
		/// Looks up a stack by possession id rather than by master id.
		/// </summary>
		private UserConsumptionPossessions FindConsumptionWithId(int targetId)
		{
			foreach (UserConsumptionPossessions cs in _userConsumptionPossessionsList) {
				if (cs.id == targetId) {
					return cs;
				}
			}
			return null;
		}

		/// <summary>
		/// アイテム所持情報を取得。該当する所持アイテムが無ければnullを返します。
		/// </summary>
		private UserTeamOsAtkPossessions FindAtkItemInfo(int mstItemId)
		{
			UserTeamOsAtkPossessions useItem = null;
			foreach (UserTeamOsAtkPossessions consumption in _userTeamOsAtkPossessions) {
				if(consumption.mst_item_id != mstItemId) {
					continue;
				}
				if (useItem == null) {
					useItem = consumption;
				} else {
					if (consumption.expired_at < useItem.expired_at) {
						useItem = consumption;
					}
				}
			}
			return useItem;
		}
		
		/// <summary>
		/// 期限切れのアイテムを削除
		/// </summary>
		private List<UserConsumptionPossessions> DeleteExpiredConsumptions()
		{
			// Changes the model's own list and returns that same list, not a copy.
			List<UserConsumptionPossessions> consumptions = _userConsumptionPossessionsList;
			for(int i = consumptions.Count-1 ; i >= 0 ; i--) {
				if (consumptions[i].expired_at > 0.0 && 
					consumptions[i].expired_at < TimeUtil.CurrentTime()) {
					consumptions.RemoveAt(i);
				}
			}
			return consumptions;
		}
		
		/// <summary>
		/// 期限切れのアイテムを削除
		/// </summary>
		private List<UserTeamOsAtkPossessions> DeleteExpiredAtkConsumptions()
		{
			List<UserTeamOsAtkPossessions> consumptions = _userTeamOsAtkPossessions;
			for(int i = consumptions.Count-1 ; i >= 0 ; i--) {
				if (consumptions[i].expired_at > 0.0 && 
					consumptions[i].expired_at < TimeUtil.CurrentTime()) {
					consumptions.RemoveAt(i);
				}
			}
			return consumptions;
		}
		
		/// <summary>
		/// Copies the display fields and the count; id and expired_at are not copied.
		/// </summary>
		private UserConsumptionPossessions CopyConsumption(UserConsumptionPossessions origin)
		{
			UserConsumptionPossessions ret = new UserConsumptionPossessions();
			ret.mst_item_id = origin.mst_item_id;
			ret.item_count = origin.item_count;
			ret.item_path = origin.item_path;
			ret.item_updated_at = origin.item_updated_at;
			ret.name = origin.name;
			ret.effect_value = origin.effect_value;
			ret.effect_type = origin.effect_type;
			return ret;
		}

		private UserTeamOsAtkPossessions CopyConsumption(UserTeamOsAtkPossessions origin)
		{
			UserTeamOsAtkPossessions ret = new UserTeamOsAtkPossessions();
			ret.mst_item_id = origin.mst_item_id;
			ret.item_count = origin.item_count;
			ret.item_path = origin.item_path;
			ret.item_updated_at = origin.item_updated_at;
			ret.name = origin.name;
			ret.effect_value = origin.effect_value;
			ret.effect_type = origin.effect_type;
			ret.effect_period = origin.effect_period;
			ret.effect_time = origin.effect_time;
			return ret;
		}
		
		/// <summary>
		/// 回復リクエストデータを生成
		/// </summary>
		private SendData.TeamBattlesRecover RecordRecoverLog(
			UserConsumptionPossessions useItem, int useCount, int effectTypeCode)
		{
			// Builds the request, signs it, and persists it before returning so
			// GetLastUsedConsumptionInfo can rebuild it for a resend.
			SendData.TeamBattlesRecover teamBattlesRecover = new SendData.TeamBattlesRecover();
			SendData.SendConsumptionPossession userConsumptionPossession = new SendData.SendConsumptionPossession();
			userConsumptionPossession.id = useItem.id;
			userConsumptionPossession.use_item_count = useCount;
			teamBattlesRecover.user_consumption_possession = userConsumptionPossession;
			teamBattlesRecover.hash_code = BaseAPI.EncryptUserHash();
			teamBattlesRecover.hst_team_battle_id = _hstTeamBattleId;
			teamBattlesRecover.is_attacker = _isAttacker.ToString();
			// The token is the effect type code followed by the current milliseconds, so code 1 at
			// 1234567 gives "11234567".
			teamBattlesRecover.token = string.Empty + effectTypeCode + TimeUtil.CurrentTimeMillis();
			teamBattlesRecover.auth_hash_code = TeamBattlesRecoveryAuthCode(teamBattlesRecover);

			SavableSingleton<TeamBattleSaveData>.Instance.TeamBattlesRecover = teamBattlesRecover;
			SavableSingleton<TeamBattleSaveData>.Instance.Save();
			return teamBattlesRecover;
		}

		/// <summary>
		/// 攻撃リクエストデータを生成
		/// </summary>
		private SendData.TeamBattlesThrow RecordThrowLog(
			UserConsumptionPossessions useItem, int useCount, string targetUserCode)
		{
			// Same as RecordRecoverLog for a throw at the target member; the token is just the
			// current milliseconds.
			SendData.TeamBattlesThrow teamBattlesThrow = new SendData.TeamBattlesThrow();
			SendData.SendConsumptionPossession userConsumptionPossession = new SendData.SendConsumptionPossession();
			userConsumptionPossession.id = useItem.id;
			userConsumptionPossession.use_item_count = useCount;
			teamBattlesThrow.user_consumption_possession = userConsumptionPossession;
			teamBattlesThrow.hash_code = BaseAPI.EncryptUserHash();
			teamBattlesThrow.hst_team_battle_id = _hstTeamBattleId;
			teamBattlesThrow.is_attacker = _isAttacker.ToString();
			teamBattlesThrow.target_user_code = targetUserCode;
			teamBattlesThrow.token = string.Empty + TimeUtil.CurrentTimeMillis();
			teamBattlesThrow.auth_hash_code = TeamBattlesThrowAuthCode(teamBattlesThrow);

			SavableSingleton<TeamBattleSaveData>.Instance.TeamBattlesThrow = teamBattlesThrow;
			SavableSingleton<TeamBattleSaveData>.Instance.Save();
			return teamBattlesThrow;
		}

		/// <summary>
		/// Signs the fields in this fixed order; any later change to one of them, such as the
		/// hash_code refresh in GetLastUsedConsumptionInfo, needs a new signature.
		/// </summary>
		private static string TeamBattlesRecoveryAuthCode(SendData.TeamBattlesRecover teamBattlesRecover) {
			return CreateAuthHashCode(new string[] {
				teamBattlesRecover.hash_code,
				teamBattlesRecover.hst_team_battle_id,
				teamBattlesRecover.is_attacker,
				teamBattlesRecover.token,
				teamBattlesRecover.user_consumption_possession.id.ToString(),
				teamBattlesRecover.user_consumption_possession.use_item_count.ToString() });
		}

		/// <summary>
		/// Same as TeamBattlesRecoveryAuthCode, with the target user code added after is_attacker.
		/// </summary>
		private static string TeamBattlesThrowAuthCode(SendData.TeamBattlesThrow teamBattlesThrow) {
			return CreateAuthHashCode(new string[] {
				teamBattlesThrow.hash_code,
				teamBattlesThrow.hst_team_battle_id,
				teamBattlesThrow.is_attacker,
				teamBattlesThrow.target_user_code,
				teamBattlesThrow.token,
				teamBattlesThrow.user_consumption_possession.id.ToString(),
				teamBattlesThrow.user_consumption_possession.use_item_count.ToString() });
		}

        #endregion
	}
}
