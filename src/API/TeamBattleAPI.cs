/*
 * Sends team battle requests to the server and copies each JSON reply into a TeamBattlesModel. The
 * requests cover register, polling update, escape, item recover and throw, result, resume, hoot,
 * dead and a debug recover. Each call builds a request body, mostly from EncryptUserHash plus a
 * MakePostAuthParam hash over the same values it sends, then starts PostMessage as a coroutine
 * with a success lambda and a failure lambda. Register and resume create or fill the model and
 * store it in GameManager.DataModelManager; most other calls read that stored model, so one must
 * already be there. Server-side refusals still arrive through successAct with RequestedSuccess
 * set, while failureAct runs from PostMessage's failure lambda and, in resume, for a
 * team_battle_end of -1.
 */
namespace API {
	using System;
	using System.Collections.Generic;
	using LitJson;
	using UnityEngine;

	/// <summary>
	/// The hashing, JSON building and transport come from inherited helpers (EncryptUserHash,
	/// MakePostAuthParam, CreateJsonString, CreateNoEncodingJsonString, PostMessage, ParseJSON);
	/// this class only picks endpoints and fields and maps reply keys onto the model.
	/// </summary>
	public class TeamBattleAPI : BaseAPI
	{
		public TeamBattleAPI () {}

		#region 登録

		// register api
		public void CallRegister (string teamId, bool isGvE, Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Joins the battle whose id is teamId and builds a brand-new TeamBattlesModel from the
			// reply, replacing whatever model was stored before.
			string URI;
			if (isGvE) {
				URI = "gve_battles/register.json";
			}
			else {
				URI = "gve_battles/register.json";
			}

			// A fresh user hash is made for each request; it is sent as hash_code and also fed,
			// together with teamId, into MakePostAuthParam, so the body and the auth hash carry
			// the same id text.
			string hashCode = EncryptUserHash ();
			string authHashCode = MakePostAuthParam (hashCode, teamId);
			var dic = new Dictionary<string, string> {
				{"auth_hash_code", authHashCode},
				{"hash_code", hashCode},
				{"hst_team_battle_id", teamId},
			};
			var jsondata = CreateJsonString (dic);
			Debug.Log("json: " + jsondata);

			// time stamp before connection
			var connectStartMs = Utils.TimeUtil.CurrentTimeMillis ();
			// Start process.
			StartCoroutine(PostMessage(URI, jsondata, www => {
				// The new model is stored in DataModelManager before any parsing, so it is already
				// the shared model on the early returns below, which hand it to successAct without
				// battle data.
				Debug.Log("Request Success register: " + www.text);
				var model = new Model.TeamBattlesModel ();
				GameManager.DataModelManager.Instance.TeamBattlesModel = model;
				// store teamBattleId
				model.SaveHstTeamBattleId (teamId);
				// store GvE flag 
				model.SaveGvEFlag (true);
				// parse
				model.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				// The item and notice lists are read from their own top-level keys of the same
				// reply text, before registered_success is checked, so they are filled even when
				// registration is refused.
				model.UserConsumpsionPossessionList = ParseJSON<List<ResponceData.UserConsumptionPossessions>> (www.text, "user_consumption_possessions");
				model.UserTeamOsAtkPossessionsList = ParseJSON<List<ResponceData.UserTeamOsAtkPossessions>> (www.text, "user_team_os_atk_possessions");
				model.MstTeamBattleNoticeList = ParseJSON<List<ResponceData.MstTeamBattleNotice>> (www.text, "mst_team_battle_notices");
				JsonData data = JsonMapper.ToObject (www.text);
				// registered_success decides how far parsing goes: -3 adds only team_battle_end;
				// any other value that IsRequestSuccess rejects returns the model as it is; only
				// an accepted value goes on to read battle_data.
				model.RequestedSuccess = (int)data["registered_success"];
				if (model.RequestedSuccess == -3) { // no battle
					model.TeamBattleEnd = (int)data["team_battle_end"];
					successAct (model);
					return;
				}
				if (!(model.IsRequestSuccess ())) { // failure
					successAct (model);
					return;
				}

				// parse
				model.TeamBattleEnd = (int)data ["team_battle_end"];
				model.IsAttacker = (int)data ["is_attacker"];
				model.BoostUseAct = (int)data ["boost_act"];
				model.BattleStartSec = (int)data ["battle_data"]["st_t"];
				model.BattleEndSec = (int)data ["battle_data"]["ed_t"];
				// The four Update*Info calls receive the raw JsonData subtrees for outsider
				// attackers, outsider defenders, attackers and defenders; the same four calls
				// recur in each handler here that reads battle_data.
				model.UpdateAtkOutsidersInfo (data ["battle_data"]["os_atks"]);
				model.UpdateDefOutsidersInfo (data ["battle_data"]["os_defs"]);
				model.UpdateAttackerInfo (data ["battle_data"]["atks"]);
				model.UpdateDefenderInfo (data ["battle_data"]["defs"]);
				model.BgFileKey = data ["bg_file_key"].ToString ();

				// parse
				JsonData feedsData = data ["battle_data"] ["feeds"];
				// 攻撃側と防御側で対戦相手を格納するデータ
				JsonData oppsData;
				// battle data
				if (model.IsAttacker == 1) { // for attacker
					// IsAttacker equal to 1 selects the attacker's view; any other value is
					// treated as defender. The side decides which feed array is used, which team
					// is friend or enemy, and which subtree holds the opponents.
					int atkCnt = feedsData["atk"].Count;
					if (atkCnt > 0) {
						// With an empty feed array, FeedList and CurrentFeedNo keep the fresh
						// model's defaults. Otherwise CurrentFeedNo becomes the no of the last
						// entry: with three entries atkCnt is 3, and index 2 is read.
						model.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["atk"].ToJson());
						// set next feed no
						model.CurrentFeedNo = (int)feedsData ["atk"] [atkCnt - 1] ["no"];
					}
					// set team name
					model.FriendTeamName = data ["attack_team"] ["name"].ToString ();
					model.EnemyTeamName = data ["defence_team"] ["name"].ToString ();
					model.FriendTeamLeaderThumbnailPath = data ["attack_team"] ["leader_thumb"].ToString();
					model.EnemyTeamLeaderThumbnailPath = data ["defence_team"] ["leader_thumb"].ToString();
					// set opponent data from def
					oppsData = data ["battle_data"] ["defs"];
				} else { // for defender
					int defCnt = feedsData["def"].Count;
					if (defCnt > 0) {
						model.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["def"].ToJson());
						// set next feed no
						model.CurrentFeedNo = (int)feedsData ["def"] [defCnt - 1] ["no"];
					}
					// set team name
					model.FriendTeamName = data ["defence_team"] ["name"].ToString ();
					model.EnemyTeamName = data ["attack_team"] ["name"].ToString ();
					model.FriendTeamLeaderThumbnailPath = data ["defence_team"] ["leader_thumb"].ToString();
					model.EnemyTeamLeaderThumbnailPath = data ["attack_team"] ["leader_thumb"].ToString();
					// set opponent data from atk
					oppsData = data ["battle_data"] ["atks"];
				}

				// set boss attack
				foreach (string memberCode in oppsData.Keys) {
					// search boss
					if (!memberCode.StartsWith ("boss")) {
						// Only opponent member codes starting with "boss" are used. If several
						// match, each overwrites the previous, so the last key in the enumeration
						// order wins.
						continue;
					}
					// set boss
					model.BossSpecialAttackId = (int)oppsData [memberCode] ["sp_effect"];
					// A positive no_inval passes no_next to the normal-attack timer, otherwise 0
					// is passed. sp_inval and sp_next drive the special-attack timer the same way,
					// each independently.
					if ((int)oppsData [memberCode] ["no_inval"] > 0) { // set normal attack time
						model.UpdateNextBossAttackNormalTime ((int)oppsData [memberCode] ["no_next"]);
					} else {
						model.UpdateNextBossAttackNormalTime (0);
					}
					if ((int)oppsData [memberCode] ["sp_inval"] > 0) { // set special attack time
						model.UpdateNextBossAttackSpecialTime ((int)oppsData [memberCode] ["sp_next"]);
					} else {
						model.UpdateNextBossAttackSpecialTime (0);
					}
				}

				// parse
				JsonData msgData = data ["user_hooting_messages"];
				var msgs = new List<string>();
				// Each element of user_hooting_messages adds its message string in array order; an
				// empty array leaves an empty list.
				for (int i = 0; i < msgData.Count; i++) {
					msgs.Add (msgData[i]["message"].ToString());
				}
				// set user hooting list
				model.UserHootingMessageList = msgs;

				// set initial feed
				model.AtkHootingList = new List<ResponceData.Hooting>();
				// Both hooting lists start empty here; CallUpdate and CallHoot later overwrite
				// them from the reply's hooting_messages.
				model.DefHootingList = new List<ResponceData.Hooting>();

				// ajust server time to device time
				long rtt = (Utils.TimeUtil.CurrentTimeMillis () - connectStartMs) / 1000;
				// rtt is the round trip in whole seconds, truncated by integer division. A request
				// started 1,800 ms earlier gives 1, and one under 1,000 ms gives 0. It is passed
				// to AjustServerTime only after every other field is set.
				model.AjustServerTime (rtt);

				// The same instance was already stored at the top, so this assignment leaves
				// DataModelManager pointing at the model successAct receives.
				GameManager.DataModelManager.Instance.TeamBattlesModel = model;
				successAct (model);} , www => {
				// The failure lambda ignores the response and only calls failureAct. CallRegister,
				// CallResume and CallHoot pass literal 1 and true to PostMessage; the other calls
				// pass locals retryTime = 1 and isShowMessage = false.
				failureAct();
			}, 1, true));			
		}
		#endregion

		#region 更新

		// update api
		public void CallUpdate (string isMove, Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Polls the running battle. The model is read once, before sending, and the callback
			// writes into that same instance even if DataModelManager holds another by the time
			// the reply arrives.
			Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
			string URI;
			if (teamBattlesModel.IsGvE) {
				URI = "gve_battles/update.json";
			}
			else {
				URI = "gve_battles/update.json";
			}

			// send data
			string targetPosX = teamBattlesModel.CalcSendGridPosX ().ToString ();
			string targetPosY = teamBattlesModel.TargetGridPosY.ToString ();
			string hashCode = EncryptUserHash ();
			// The auth hash covers the hash code, battle id, side, isMove, target user, x and y in
			// that order. Changing any sent value without the matching argument here makes the two
			// disagree.
			string authHashCode = MakePostAuthParam (hashCode, teamBattlesModel.HstTeamBattleId, teamBattlesModel.IsAttacker.ToString (),
				isMove, teamBattlesModel.TargetUserCode, targetPosX, targetPosY);
			// A JsonData tree is used instead of a string dictionary because target_grid must be a
			// nested object holding string x and y.
			var jsondata = new JsonData ();
			jsondata ["auth_hash_code"] = authHashCode;
			jsondata ["hash_code"] = hashCode;
			jsondata ["hst_team_battle_id"] = teamBattlesModel.HstTeamBattleId;
			jsondata ["is_move"] = isMove; // if not be moved then "0"
			jsondata ["is_attacker"] = teamBattlesModel.IsAttacker.ToString();
			jsondata ["target_user_code"] = teamBattlesModel.TargetUserCode;
			var targetGridData = new JsonData ();
			targetGridData ["x"] = targetPosX;
			targetGridData ["y"] = targetPosY;
			jsondata ["target_grid"] = targetGridData;
			Debug.Log ("semd json is " + jsondata.ToJson());

			// time stamp before connection
			long connectStartMs = Utils.TimeUtil.CurrentTimeMillis ();
			// Start process.
			int retryTime = 1;
			bool isShowMessage = false;
			StartCoroutine(PostMessage(URI, jsondata.ToJson(), www => {
				Debug.Log("Request Success update: " + www.text);
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				// parse
				JsonData data = JsonMapper.ToObject (www.text);
				// updated_success, team_battle_end and all four member groups are stored before
				// any early return, so even a reply that ends the battle refreshes the members.
				teamBattlesModel.RequestedSuccess = (int)data["updated_success"];
				teamBattlesModel.TeamBattleEnd = (int)data ["team_battle_end"];
				teamBattlesModel.UpdateAtkOutsidersInfo (data ["battle_data"]["os_atks"]);
				teamBattlesModel.UpdateDefOutsidersInfo (data ["battle_data"]["os_defs"]);
				teamBattlesModel.UpdateAttackerInfo (data ["battle_data"]["atks"]);
				teamBattlesModel.UpdateDefenderInfo (data ["battle_data"]["defs"]);
				// error or battle end
				if (teamBattlesModel.TeamBattleEnd == -1 || // error
					teamBattlesModel.TeamBattleEnd > 1) { // normal battle end, last hp battle end, quit by player, quit by system
					// A team_battle_end of -1, or any value above 1, returns here; 0 and 1 fall
					// through to polling and feed parsing.
					successAct (teamBattlesModel);
					return;
				}

				// set polling interval
				int pollingWaitTime;
				// Outsiders and registered users get separate waits from the reply, os_po and
				// in_po.
				if (teamBattlesModel.IsOutsider ()) { // for outsier
					pollingWaitTime = (int)data ["os_po"];
				} else { // for registered user
					pollingWaitTime = (int)data ["in_po"];
				}
				// The wait is scaled by 0.001 into PollingIntervalSec, so 2500 becomes 2.5. It is
				// stored before the IsBattleFinished check, so it is kept on that early return
				// too.
				teamBattlesModel.PollingIntervalSec = (float)pollingWaitTime * 0.001f;

				if (teamBattlesModel.IsBattleFinished ()) {
					// if battle is finished, need get any messagt
					successAct (teamBattlesModel); 
					return;
				}

				// parse and store
				JsonData feedsData = data ["battle_data"] ["feeds"];
				// 攻撃側と防御側で対戦相手を格納するデータ
				JsonData oppsData;
				// Unlike register and resume, the side's feed array replaces FeedList even when
				// empty, CurrentFeedNo is not changed, and team names are not read again.
				if (teamBattlesModel.IsAttacker == 1) { // for attacker
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["atk"].ToJson());
					// set opponent data from def
					oppsData = data ["battle_data"] ["defs"];
				} else { // for defender
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["def"].ToJson());
					// set opponent data from atk
					oppsData = data ["battle_data"] ["atks"];
				}

				// set boss attack
				foreach (string memberCode in oppsData.Keys) {
					// search boss
					if (!memberCode.StartsWith ("boss")) {
						continue;
					}
					// set boss
					teamBattlesModel.BossSpecialAttackId = (int)oppsData [memberCode] ["sp_effect"];
					if ((int)oppsData [memberCode] ["no_inval"] > 0) { // set normal attack time
						teamBattlesModel.UpdateNextBossAttackNormalTime ((int)oppsData [memberCode] ["no_next"]);
					} else {
						teamBattlesModel.UpdateNextBossAttackNormalTime (0);
					}
					if ((int)oppsData [memberCode] ["sp_inval"] > 0) { // set special attack time
						teamBattlesModel.UpdateNextBossAttackSpecialTime ((int)oppsData [memberCode] ["sp_next"]);
					} else {
						teamBattlesModel.UpdateNextBossAttackSpecialTime (0);
					}
				}

				// parse
				JsonData hootData = data ["hooting_messages"];
				// Both hooting lists are replaced on every poll by the reply's atk and def arrays.
				teamBattlesModel.AtkHootingList = JsonMapper.ToObject<List<ResponceData.Hooting>> (hootData["atk"].ToJson());
				teamBattlesModel.DefHootingList = JsonMapper.ToObject<List<ResponceData.Hooting>> (hootData["def"].ToJson());

				// ajust server time to device time
				long rtt = (Utils.TimeUtil.CurrentTimeMillis () - connectStartMs) / 1000;
				// The same whole-second round-trip adjustment as in CallRegister, measured from
				// just before this request was started.
				teamBattlesModel.AjustServerTime (rtt);

				successAct (teamBattlesModel);
			} , www => {
				failureAct();
			}, retryTime, isShowMessage));
		}
		#endregion

		#region 逃走

		// escape api
		public void CallEscape (Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Posts the battle id and side, both also covered by the hash. The reply sets
			// team_battle_end, escaped_success and is_dead; no battle_data is parsed.
			string URI = "team_battles/escape.json";
			Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
			string hashCode = EncryptUserHash ();
			string authHashCode = MakePostAuthParam (hashCode, teamBattlesModel.HstTeamBattleId, teamBattlesModel.IsAttacker.ToString());
			var dic = new Dictionary<string, string> {
				{"auth_hash_code", authHashCode}, // 認証コード
				{"hash_code", hashCode}, // パラメータ暗号化コード
				{"hst_team_battle_id", teamBattlesModel.HstTeamBattleId}, // バトルID
				{"is_attacker", teamBattlesModel.IsAttacker.ToString()}, // 攻撃側か参加したかのフラグ
			};
			var jsondata = CreateJsonString (dic);
			Debug.Log("json: " + jsondata);

			// Start process.
			int retryTime = 1;
			bool isShowMessage = false;
			StartCoroutine(PostMessage(URI, jsondata, www => {
				Debug.Log("Request Success escape: " + www.text);
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				// parse
				JsonData data = JsonMapper.ToObject (www.text);
				teamBattlesModel.TeamBattleEnd = (int)data["team_battle_end"];
				teamBattlesModel.RequestedSuccess = (int)data["escaped_success"];
				teamBattlesModel.IsDead = (int)data ["is_dead"];
				successAct(teamBattlesModel);
			} , www => {
				failureAct();
			}, retryTime, isShowMessage));
		}
		#endregion

		// recover by items
		public void CallRecover (SendData.TeamBattlesRecover teamBattlesRecover, Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// The caller's TeamBattlesRecover object is serialized as it is; no hash, battle id or
			// side is added here, only what the object holds.
			string URI = "team_battles/recover.json";
			string jsonData = JsonMapper.ToJson (teamBattlesRecover);
			Debug.Log("json: " + jsonData);

			// Start process.
			int retryTime = 1;
			bool isShowMessage = false;
			StartCoroutine(PostMessage(URI, jsonData, www => {
				Debug.Log("Request Success recover: " + www.text);
				// The shared model is looked up inside the callback, at reply time, not when the
				// request starts.
				Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				// Parse.
				JsonData jsondata = JsonMapper.ToObject (www.text);
				teamBattlesModel.TeamBattleEnd = (int)jsondata["team_battle_end"];
				teamBattlesModel.RequestedSuccess = (int)jsondata["recovered_success"];
				teamBattlesModel.UpdateAtkOutsidersInfo (jsondata ["battle_data"]["os_atks"]);
				teamBattlesModel.UpdateDefOutsidersInfo (jsondata ["battle_data"]["os_defs"]);
				teamBattlesModel.UpdateAttackerInfo (jsondata ["battle_data"]["atks"]);
				teamBattlesModel.UpdateDefenderInfo (jsondata ["battle_data"]["defs"]);

				// parse
				JsonData feedsData = jsondata ["battle_data"] ["feeds"];
				// FeedList is chosen by side as in CallUpdate, replaced even when the array is
				// empty, and CurrentFeedNo is left unchanged.
				if (teamBattlesModel.IsAttacker == 1) { // for attacker
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["atk"].ToJson());
				} else { // for defender
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["def"].ToJson());
				}

				successAct(teamBattlesModel);
			} , www => {
				failureAct();
			}, retryTime, isShowMessage));
		}

		// throw by items
		public void CallThrow (SendData.TeamBattlesThrow teamBattlesThrow, Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Same flow as CallRecover, with threw_success as the status; this reply's
			// team_battle_end is not read, so TeamBattleEnd keeps its previous value.
			string URI = "team_battles/throw.json";
			string jsonData = JsonMapper.ToJson (teamBattlesThrow);
			Debug.Log("json: " + jsonData);

			// Start process.
			int retryTime = 1;
			bool isShowMessage = false;
			StartCoroutine(PostMessage(URI, jsonData, www => {
				Debug.Log("Request Success throw: " + www.text);
				Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				// Parse.
				JsonData jsondata = JsonMapper.ToObject (www.text);
				teamBattlesModel.RequestedSuccess = (int)jsondata["threw_success"];
				teamBattlesModel.UpdateAtkOutsidersInfo (jsondata ["battle_data"]["os_atks"]);
				teamBattlesModel.UpdateDefOutsidersInfo (jsondata ["battle_data"]["os_defs"]);
				teamBattlesModel.UpdateAttackerInfo (jsondata ["battle_data"]["atks"]);
				teamBattlesModel.UpdateDefenderInfo (jsondata ["battle_data"]["defs"]);

				// parse
				JsonData feedsData = jsondata ["battle_data"] ["feeds"];
				if (teamBattlesModel.IsAttacker == 1) { // for attacker
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["atk"].ToJson());
				} else { // for defender
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["def"].ToJson());
				}

				successAct(teamBattlesModel);
			} , www => {
				failureAct();
			}, retryTime, isShowMessage));
		}

		// get result
		public void CallResult (Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Asks for the outcome of the stored battle. The hash covers the battle id and side,
			// which are also sent in the body.
			Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
			string URI;
			if (teamBattlesModel.IsGvE) {
				URI = "gve_battles/result.json";
			}
			else {
				URI = "gve_battles/result.json";
			}

			string hashCode = EncryptUserHash ();
			string authHashCode = MakePostAuthParam (hashCode, teamBattlesModel.HstTeamBattleId, teamBattlesModel.IsAttacker.ToString());
			var dic = new Dictionary<string, string> {
				{"auth_hash_code", authHashCode}, // 認証コード
				{"hash_code", hashCode}, // パラメータ暗号化コード
				{"hst_team_battle_id", teamBattlesModel.HstTeamBattleId}, // バトルID
				{"is_attacker", teamBattlesModel.IsAttacker.ToString ()}, // 攻撃側か参加したか
			};
			var jsondata = CreateJsonString (dic);
			Debug.Log("json: " + jsondata);

			// Start process.
			int retryTime = 1;
			bool isShowMessage = false;
			StartCoroutine(PostMessage(URI, jsondata, www => {
				Debug.Log("Request Success result: " + www.text);
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				JsonData data = JsonMapper.ToObject (www.text);
				// Only resulted_success and result are read back; the meaning of result is left to
				// whoever receives successAct.
				teamBattlesModel.RequestedSuccess = (int)data["resulted_success"];
				teamBattlesModel.Result = (int)data["result"];
				successAct(teamBattlesModel);
			} , www => {
				failureAct();
			}, retryTime, isShowMessage));
		}

		#region 復帰

		public void CallResume (Model.TeamBattlesModel teamBattlesModel, Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Re-enters a battle for the model the caller passes in, which need not be the stored
			// one. On success it is parsed like a fresh registration and then stored as the shared
			// model.
			string URI;
			if (teamBattlesModel.IsGvE) {
				URI = "gve_battles/resume.json";
			}
			else {
				URI = "gve_battles/resume.json";
			}

			// make json data
			string hashCode = EncryptUserHash ();
			// Only the battle id goes into the hash and the body. The side is not sent, because
			// the reply supplies is_attacker further down.
			string authHashCode = MakePostAuthParam (hashCode, teamBattlesModel.HstTeamBattleId);
			var dic = new Dictionary<string, string> {
				{"auth_hash_code", authHashCode},
				{"hash_code", hashCode},
				{"hst_team_battle_id", teamBattlesModel.HstTeamBattleId},
			};
			var jsondata = CreateJsonString (dic);
			Debug.Log("json: " + jsondata);

			// time stamp before connection
			long connectStartMs = Utils.TimeUtil.CurrentTimeMillis ();
			// Start process.
			StartCoroutine(PostMessage(URI, jsondata, www => {
				Debug.Log("Request Success resume: " + www.text);
				// CommonInfo and the item and notice lists are set before any status check, so
				// they are kept even when the resume is refused.
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				// parse
				teamBattlesModel.UserConsumpsionPossessionList = ParseJSON<List<ResponceData.UserConsumptionPossessions>> (www.text, "user_consumption_possessions");
				teamBattlesModel.UserTeamOsAtkPossessionsList = ParseJSON<List<ResponceData.UserTeamOsAtkPossessions>> (www.text, "user_team_os_atk_possessions");
				teamBattlesModel.MstTeamBattleNoticeList = ParseJSON<List<ResponceData.MstTeamBattleNotice>> (www.text, "mst_team_battle_notices");

				// store GvE flag
				teamBattlesModel.SaveGvEFlag (true);

				JsonData data = JsonMapper.ToObject (www.text);
				// Checks run in this order: team_battle_end -1 first, then resume_success -3, then
				// IsRequestSuccess. Only the -1 case clears the stored data through
				// DeleteTeamBattleData and calls failureAct instead of successAct.
				teamBattlesModel.RequestedSuccess = (int)data["resume_success"];
				teamBattlesModel.TeamBattleEnd = (int)data ["team_battle_end"];
				// check battle end
				if (teamBattlesModel.TeamBattleEnd == -1) { // error
					// Delete teamBattleData
					teamBattlesModel.DeleteTeamBattleData ();
					failureAct();
					return;
				}
				if (teamBattlesModel.RequestedSuccess == -3) { // no battle
					teamBattlesModel.TeamBattleEnd = (int)data ["team_battle_end"];
					successAct (teamBattlesModel);
					return;
				}
				if (!(teamBattlesModel.IsRequestSuccess ())) { // failure
					successAct (teamBattlesModel);
					return;
				}

				// parse
				teamBattlesModel.IsAttacker = (int)data ["is_attacker"];
				teamBattlesModel.BoostUseAct = (int)data ["boost_act"];
				teamBattlesModel.BattleStartSec = (int)data ["battle_data"]["st_t"];
				teamBattlesModel.BattleEndSec = (int)data ["battle_data"]["ed_t"];
				teamBattlesModel.UpdateAtkOutsidersInfo (data ["battle_data"]["os_atks"]);
				teamBattlesModel.UpdateDefOutsidersInfo (data ["battle_data"]["os_defs"]);
				teamBattlesModel.UpdateAttackerInfo (data ["battle_data"]["atks"]);
				teamBattlesModel.UpdateDefenderInfo (data ["battle_data"]["defs"]);
				teamBattlesModel.BgFileKey = data ["bg_file_key"].ToString ();

				// parse
				JsonData feedsData = data ["battle_data"] ["feeds"];
				// 攻撃側と防御側で対戦相手を格納するデータ
				JsonData oppsData;
				// battle data
				if (teamBattlesModel.IsAttacker == 1) { // for attacker
					int atkCnt = feedsData["atk"].Count;
					if (atkCnt > 0) {
						teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["atk"].ToJson());
						// set next feed no
						teamBattlesModel.CurrentFeedNo = (int)feedsData ["atk"] [atkCnt - 1] ["no"];
					}
					// set team name
					teamBattlesModel.FriendTeamName = data ["attack_team"] ["name"].ToString ();
					teamBattlesModel.EnemyTeamName = data ["defence_team"] ["name"].ToString ();
					teamBattlesModel.FriendTeamLeaderThumbnailPath = data ["attack_team"] ["leader_thumb"].ToString();
					teamBattlesModel.EnemyTeamLeaderThumbnailPath = data ["defence_team"] ["leader_thumb"].ToString();
					// set opponent data from def
					oppsData = data ["battle_data"] ["defs"];
				} else { // for defender
					int defCnt = feedsData["def"].Count;
					if (defCnt > 0) {
						teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["def"].ToJson());
						// set next feed no
						teamBattlesModel.CurrentFeedNo = (int)feedsData ["def"] [defCnt - 1] ["no"];
					}
					// set team name
					teamBattlesModel.FriendTeamName = data ["defence_team"] ["name"].ToString ();
					teamBattlesModel.EnemyTeamName = data ["attack_team"] ["name"].ToString ();
					teamBattlesModel.FriendTeamLeaderThumbnailPath = data ["defence_team"] ["leader_thumb"].ToString();
					teamBattlesModel.EnemyTeamLeaderThumbnailPath = data ["attack_team"] ["leader_thumb"].ToString();
					// set opponent data from atk
					oppsData = data ["battle_data"] ["atks"];
				}

				// set boss attack
				foreach (string memberCode in oppsData.Keys) {
					// search boss
					if (!memberCode.StartsWith ("boss")) {
						continue;
					}
					// set boss
					teamBattlesModel.BossSpecialAttackId = (int)oppsData [memberCode] ["sp_effect"];
					if ((int)oppsData [memberCode] ["no_inval"] > 0) { // set normal attack time
						teamBattlesModel.UpdateNextBossAttackNormalTime ((int)oppsData [memberCode] ["no_next"]);
					} else {
						teamBattlesModel.UpdateNextBossAttackNormalTime (0);
					}
					if ((int)oppsData [memberCode] ["sp_inval"] > 0) { // set special attack time
						teamBattlesModel.UpdateNextBossAttackSpecialTime ((int)oppsData [memberCode] ["sp_next"]);
					} else {
						teamBattlesModel.UpdateNextBossAttackSpecialTime (0);
					}
				}

				// parse
				JsonData msgData = data ["user_hooting_messages"];
				var msgs = new List<string>();
				for (int i = 0; i < msgData.Count; i++) {
					msgs.Add (msgData[i]["message"].ToString());
				}
				// set user hooting list
				teamBattlesModel.UserHootingMessageList = msgs;

				// set initial feed
				teamBattlesModel.AtkHootingList = new List<ResponceData.Hooting>();
				teamBattlesModel.DefHootingList = new List<ResponceData.Hooting>();

				// ajust server time to device time
				long rtt = (Utils.TimeUtil.CurrentTimeMillis () - connectStartMs) / 1000;
				teamBattlesModel.AjustServerTime (rtt);

				// Storing the passed-in model makes it the instance that CallUpdate, CallHoot and
				// the other calls read next.
				GameManager.DataModelManager.Instance.TeamBattlesModel = teamBattlesModel;
				successAct (teamBattlesModel);} , www => {
				failureAct();
			}, 1, true));			
		}
		#endregion

		// hoot api
		public void CallHoot (string hootingMsg, Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Posts a hooting message for the player's side and takes the refreshed battle state
			// and hooting lists from the reply. The hash is built from the raw hootingMsg.
			string URI = "team_battles/hoot.json";
			Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
			string hashCode = EncryptUserHash ();
			// auth_hash_code must be generated with normaly message
			string authHashCode = MakePostAuthParam (hashCode, teamBattlesModel.HstTeamBattleId, teamBattlesModel.IsAttacker.ToString (),
				                      hootingMsg);
			var dic = new Dictionary<string, string> {
				{"auth_hash_code", authHashCode}, // 認証コード
				{"hash_code", hashCode}, // パラメータ暗号化コード
				{"hst_team_battle_id", teamBattlesModel.HstTeamBattleId}, // バトルID
				{"is_attacker", teamBattlesModel.IsAttacker.ToString()}, // 攻撃側か参加したか
				{"message", hootingMsg}, // 文句
			};
			// in order to avoid InvalidUrl error, use CreateNoEncodingJsonString
			var jsondata = CreateNoEncodingJsonString (dic);
			Debug.Log("json: " + jsondata);

			// Start process.
			StartCoroutine(PostMessage(URI, jsondata, www => {
				// There is no status early return here. team_battle_end and hooted_success are
				// stored, then the members, the side's feed and both hooting lists are replaced
				// before successAct.
				JsonData data = JsonMapper.ToObject (www.text);
				teamBattlesModel.TeamBattleEnd = (int)data["team_battle_end"];
				teamBattlesModel.RequestedSuccess = (int)data["hooted_success"];
				teamBattlesModel.UpdateAtkOutsidersInfo (data ["battle_data"]["os_atks"]);
				teamBattlesModel.UpdateDefOutsidersInfo (data ["battle_data"]["os_defs"]);
				teamBattlesModel.UpdateAttackerInfo (data ["battle_data"]["atks"]);
				teamBattlesModel.UpdateDefenderInfo (data ["battle_data"]["defs"]);

				// parse
				JsonData feedsData = data ["battle_data"] ["feeds"];
				if (teamBattlesModel.IsAttacker == 1) { // for attacker
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["atk"].ToJson());
				} else { // for defender
					teamBattlesModel.FeedList = JsonMapper.ToObject<List<ResponceData.Feed>> (feedsData ["def"].ToJson());
				}

				// parse hooting list
				JsonData hootData = data ["hooting_messages"];
				teamBattlesModel.AtkHootingList = JsonMapper.ToObject<List<ResponceData.Hooting>> (hootData["atk"].ToJson());
				teamBattlesModel.DefHootingList = JsonMapper.ToObject<List<ResponceData.Hooting>> (hootData["def"].ToJson());
				successAct(teamBattlesModel);
			} , www => {
				failureAct();
			}, 1, true));
		}

		// dead api
		public void CallDead (Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Posts the battle id and side to dead.json. Only dead_success is read back, so
			// TeamBattleEnd and the member data keep their previous values.
			string URI = "gve_battles/dead.json";
			Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;
			string hashCode = EncryptUserHash ();
			string authHashCode = MakePostAuthParam (hashCode, teamBattlesModel.HstTeamBattleId, teamBattlesModel.IsAttacker.ToString());
			var dic = new Dictionary<string, string> {
				{"auth_hash_code", authHashCode}, // 認証コード
				{"hash_code", hashCode}, // パラメータ暗号化コード
				{"hst_team_battle_id", teamBattlesModel.HstTeamBattleId}, // バトルID
				{"is_attacker", teamBattlesModel.IsAttacker.ToString()}, // 攻撃側か参加したか
			};
			var jsondata = CreateJsonString (dic);
			Debug.Log("json: " + jsondata);

			// Start process.
			int retryTime = 1;
			bool isShowMessage = false;
			StartCoroutine(PostMessage(URI, jsondata, www => {
				Debug.Log("Request Success Dead: " + www.text);
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				JsonData data = JsonMapper.ToObject (www.text);
				teamBattlesModel.RequestedSuccess = (int)data["dead_success"];
				successAct(teamBattlesModel);
			} , www => {
				failureAct();
			}, retryTime, isShowMessage));
		}

		// recover debug api
		public void CallRecoveryDebug (Action<Model.TeamBattlesModel> successAct, Action failureAct)
		{
			// Posts the battle id and side with a freshly computed hash_code. The reply refreshes
			// only the four member groups, and RequestedSuccess and TeamBattleEnd are left
			// unchanged.
			string URI = "team_battles/recover_debug.json";
			Model.TeamBattlesModel teamBattlesModel = GameManager.DataModelManager.Instance.TeamBattlesModel;

			var dic = new Dictionary<string, string>{
				{"hash_code", EncryptUserHash()},
				{"hst_team_battle_id", teamBattlesModel.HstTeamBattleId},
				{"is_attacker", teamBattlesModel.IsAttacker.ToString()},
			};
			string jsonData = CreateJsonString (dic);
			Debug.Log("json: " + jsonData);

			// Start process.
			int retryTime = 1;
			bool isShowMessage = false;
			StartCoroutine(PostMessage(URI, jsonData, www => {
				Debug.Log("Request Success debug: " + www.text);
				teamBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo> (www.text);
				// Parse.
				JsonData jsondata = JsonMapper.ToObject (www.text);
				teamBattlesModel.UpdateAtkOutsidersInfo (jsondata ["battle_data"]["os_atks"]);
				teamBattlesModel.UpdateDefOutsidersInfo (jsondata ["battle_data"]["os_defs"]);
				teamBattlesModel.UpdateAttackerInfo (jsondata ["battle_data"]["atks"]);
				teamBattlesModel.UpdateDefenderInfo (jsondata ["battle_data"]["defs"]);
				successAct(teamBattlesModel);
			} , www => {
				failureAct();
			}, retryTime, isShowMessage));
		}
	}
}
