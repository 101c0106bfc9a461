/// <summary>
/// ゲーフレ用API
/// </summary>
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using GameManager;
using Model;
using Utils;

namespace API
{
	public class RaidBattleAPI : BaseAPI
	{

		/// <summary>
		/// チュートリアルゲーフレ初期化
		/// </summary>
		public void CallInitEscape(Action<RaidBattlesModel> successAct, Action failureAct)
		{
			// Tutorial setup is a GET with is_escape fixed to 1 and the user hash in the query.
			String path = "raid_battles/init_escape?is_escape=1&hash_code=" + EncryptUserHash();

			StartCoroutine(
				GetMessage (
					path,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						UnityEngine.Debug.Log("init escape www: " + www.text);
						RaidBattlesModel raidBattlesModel = new RaidBattlesModel();
						// A parse error only sets IsParseFailure; the new model is still stored
						// and successAct still runs, unlike the battle calls below, whose parse
						// failures go to failureAct.
						try
						{
							raidBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
							JsonData jsonData = JsonMapper.ToObject(www.text);
							// The explicit int cast needs a numeric init_escaped_success; a
							// missing key or a string value throws into the catch.
							raidBattlesModel.RequestSuccess = (int)jsonData["init_escaped_success"];
							raidBattlesModel.IsParseFailure = false;
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError("CallInitEscape JSON parse failure: " + ex.Message);
							raidBattlesModel.IsParseFailure = true;
						}
						DataModelManager.Instance.RaidBattlesModel = raidBattlesModel;
						successAct(raidBattlesModel);
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						failureAct();
					}
				)
			);
		}

		/// <summary>
		/// チュートリアルゲーフレエンカウント
		/// </summary>
		public void CallEncounter(Action<RaidBattlesModel> successAct, Action failureAct)
		{
			String path = "raid_battles/encounter?hash_code=" + EncryptUserHash();

			// Captured before the request starts, so the duration passed to UpdateBattleTime
			// covers the whole round trip; a start at 1000 ms and a response at 1350 ms gives 350.
			long apiStartMs = TimeUtil.CurrentTimeMillis();

			StartCoroutine(
				GetMessage (
					path,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						UnityEngine.Debug.Log("encounter www: " + www.text);
						RaidBattlesModel raidBattlesModel = new RaidBattlesModel();
						// Stored before parsing, so after a failed parse DataModelManager still
						// holds this new, partly filled model while failureAct runs.
						DataModelManager.Instance.RaidBattlesModel = raidBattlesModel;

						// ParseEncounterJson reports success as a bool; false sends control to
						// failureAct, so parse errors and request errors look the same to the
						// caller.
						if (raidBattlesModel.ParseEncounterJson(www.text))
						{
							long durationMs = TimeUtil.CurrentTimeMillis() - apiStartMs;
							raidBattlesModel.UpdateBattleTime(durationMs);
							successAct(raidBattlesModel);
						}
						else
						{
							failureAct();
						}
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						failureAct();
					}
				)
			);
		}

		/// <summary>
		/// ゲーフレバトルエンター
		/// </summary>
		public void CallEnter(string hstRaidBattleId, Action<RaidBattlesModel> successAct, Action failureAct)
		{
			String path = "raid_battles/enter";
			String hashCode = EncryptUserHash();
			// Only the hash code and battle id go into the auth array, in that order.
			String authHashCode = MakePostAuthParam(new string[]{hashCode, hstRaidBattleId});
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add( "auth_hash_code", authHashCode );
			param.Add( "hash_code", hashCode );
			param.Add ("hst_raid_battle_id", hstRaidBattleId);
			string json = CreateJsonString (param);

			long apiStartMs = TimeUtil.CurrentTimeMillis();

			// The trailing 1 and true passed to PostMessage sit in the same positions as
			// retryCount and showDialog in CallUpdate.
			StartCoroutine(
				PostMessage (
					path,
					json,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						UnityEngine.Debug.Log("enter www: " + www.text);
						RaidBattlesModel raidBattlesModel = new RaidBattlesModel();
						DataModelManager.Instance.RaidBattlesModel = raidBattlesModel;

						if (raidBattlesModel.ParseEnterJson(www.text))
						{
							long durationMs = TimeUtil.CurrentTimeMillis() - apiStartMs;
							raidBattlesModel.UpdateBattleTime(durationMs);
							successAct(raidBattlesModel);
						}
						else
						{
							failureAct();
						}
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						failureAct();
					},
					1, true)
			);
		}

		/// <summary>
		/// ゲーフレバトルアップデート
		/// </summary>
		public IEnumerator CallUpdate(string isAttack, string userSkillPossessionId, Action<RaidBattlesModel> successAct, Action failureAct)
		{
			String path = "raid_battles/update";
			// The stored model from enter or encounter supplies the battle id and is updated in
			// place by ParseUpdateJson; no new model is made here, so one of those calls must have
			// stored one first.
			RaidBattlesModel raidBattlesModel = DataModelManager.Instance.RaidBattlesModel;
			String hashCode = EncryptUserHash();
			String hstRaidBattleId = raidBattlesModel.HstRaidBattleId;
			// The auth array order is hash code, battle id, attack flag, skill possession id,
			// matching the order of the body fields.
			String authHashCode = MakePostAuthParam(new string[]{hashCode, hstRaidBattleId, isAttack, userSkillPossessionId});
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add( "auth_hash_code", authHashCode );
			param.Add( "hash_code", hashCode );
			param.Add ("hst_raid_battle_id", hstRaidBattleId);
			param.Add ("is_attack", isAttack);
			param.Add("user_skill_possession_id", userSkillPossessionId);
			string json = CreateJsonString (param);

			long apiStartMs = TimeUtil.CurrentTimeMillis();

			int retryCount = 1;
			bool showDialog = false;

			yield return StartCoroutine (

				PostMessage (
					path,
					json,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						UnityEngine.Debug.Log("update www: " + www.text);

						// UpdateBattleTime runs only when parsing succeeds.
						if (raidBattlesModel.ParseUpdateJson(www.text))
						{
							long durationMs = TimeUtil.CurrentTimeMillis() - apiStartMs;
							raidBattlesModel.UpdateBattleTime(durationMs);
							// 通信処理完了
							successAct(raidBattlesModel);
						}
						else
						{
							// パースに失敗しているとき
							failureAct();
						}
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						failureAct();
					},
					retryCount, showDialog)
			);
		}

		/// <summary>
		/// ゲーフレバトル終了（逃げる）
		/// </summary>
		public void CallEscape(Action<RaidBattlesModel> successAct, Action failureAct)
		{
			String path = "raid_battles/escape";
			// Escape and help both write into the stored model rather than a fresh one, so the
			// battle state from enter or update stays in place apart from the fields set here.
			RaidBattlesModel raidBattlesModel = DataModelManager.Instance.RaidBattlesModel;
			String hashCode = EncryptUserHash();
			String hstRaidBattleId = raidBattlesModel.HstRaidBattleId;
			String authHashCode = MakePostAuthParam(new string[]{hashCode, hstRaidBattleId});
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add( "auth_hash_code", authHashCode );
			param.Add( "hash_code", hashCode );
			param.Add ("hst_raid_battle_id", hstRaidBattleId);
			string json = CreateJsonString (param);

			StartCoroutine(
				PostMessage (
					path,
					json,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						UnityEngine.Debug.Log("escape www: " + www.text);

						try
						{
							raidBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
							JsonData jsonData = JsonMapper.ToObject(www.text);
							// escaped_success must be numeric for the int cast; otherwise the
							// catch sets IsParseFailure.
							raidBattlesModel.RequestSuccess = (int)jsonData["escaped_success"];
							raidBattlesModel.IsParseFailure = false;
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError(" JSON parse failure: " + ex.Message);
							raidBattlesModel.IsParseFailure = true;
						}
						// The outcome is chosen by IsEscapeDataNotFound, not by the parse flag
						// directly: when it is true, failureAct runs; otherwise successAct runs.
						if (raidBattlesModel.IsEscapeDataNotFound)
						{
							UnityEngine.Debug.LogError("CallEscape failure");
							failureAct();
						}
						else
						{
							// 通信処理完了
							successAct(raidBattlesModel);
						}

					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						failureAct();
					}
				)
			);
		}

		/// <summary>
		/// 救援要請のみ
		/// </summary>
		public void CallRequestHelp(Action<RaidBattlesModel> successAct, Action failureAct)
		{
			String path = "raid_battles/request_help";
			RaidBattlesModel raidBattlesModel = DataModelManager.Instance.RaidBattlesModel;
			String hashCode = EncryptUserHash();
			String hstRaidBattleId = raidBattlesModel.HstRaidBattleId;
			// help_target_id is sent in the body but is not part of the auth array, which holds
			// only the hash code and battle id.
			String authHashCode = MakePostAuthParam(new string[]{hashCode, hstRaidBattleId});
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add( "auth_hash_code", authHashCode );
			param.Add( "hash_code", hashCode );
			// HelpTargetId must already be set on the stored model; it is sent in its string form.
			param.Add ("help_target_id", raidBattlesModel.HelpTargetId.ToString());
			param.Add ("hst_raid_battle_id", hstRaidBattleId);
			string json = CreateJsonString (param);

			StartCoroutine(
				PostMessage (
					path,
					json,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						UnityEngine.Debug.Log("reqest help www: " + www.text);

						try
						{
							raidBattlesModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
							JsonData jsonData = JsonMapper.ToObject(www.text);
							raidBattlesModel.RequestSuccess = (int)jsonData["requested_success"];
							raidBattlesModel.IsParseFailure = false;
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError(" JSON parse failure: " + ex.Message);
							raidBattlesModel.IsParseFailure = true;
						}
						// As with escape, IsHelpDataNotFound decides between failureAct and
						// successAct after the parse attempt.
						if (raidBattlesModel.IsHelpDataNotFound)
						{
							UnityEngine.Debug.LogError("CallRequestHelp failure");
							failureAct();
						}
						else
						{
							// 通信処理完了
							successAct(raidBattlesModel);
						}
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						failureAct();
					}
				)
			);
		}
    }
}
