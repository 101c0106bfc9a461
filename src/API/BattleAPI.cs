/*
 * Sends battle-related calls: fetching player-versus-player battle info, posting the battle result
 * and using a consumable item. Battle info must run first, because the result call builds its
 * request from the PlayerBattleInfoModel that info stores in DataModelManager. Info reports a
 * parse failure or a hash mismatch through failureAct. The other two calls always call successAct
 * with IsParseFailure set as needed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using LitJson;

namespace API
{
    public class BattleAPI : BaseAPI
    {
        public BattleAPI()
        {

        }

        /// <summary>
        /// Joined with info.json or result.json to form player_battle_info.json and
        /// player_battle_result.json.
        /// </summary>
        protected static readonly string PlayerBattleAPIPathPrefix = "player_battle_";

        /// <summary>
        /// paramDict must contain user_code, or the indexer throws before any request is sent.
        /// revenge_id is optional and becomes 0 when absent.
        /// </summary>
        public void APIPlayerBattleInfo(Dictionary<string, string> paramDict, Action<Model.PlayerBattleInfoModel> successAct, Action failureAct)
        {
            var querys = new Dictionary<string, string>();
            querys.Add("enemy_user_code", paramDict["user_code"]);
            querys.Add("hash_code", EncryptUserHash());
            var path = PlayerBattleAPIPathPrefix + "info.json" + ToQueryString(querys);

            long apiStartMs = Utils.TimeUtil.CurrentTimeMillis();
            StartCoroutine(GetMessage(path, (www) =>
            {
                Debug.Log("json: " + www.text);

                var playerBattleInfoModel = new Model.PlayerBattleInfoModel();
                // The model is registered before parsing, so after a parse failure the manager
                // still holds this partly filled instance.
                GameManager.DataModelManager.Instance.PlayerBattleInfoModel = playerBattleInfoModel;

                try
                {
                    ResponceData.PlayerBattleInfo playerBattleInfo = ParseJSON<ResponceData.PlayerBattleInfo>(www.text, "player_battle_info");
                    playerBattleInfoModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
                    playerBattleInfoModel.PlayerInfo = playerBattleInfo.user;
                    playerBattleInfoModel.EnemyInfo = playerBattleInfo.enemy_user;
                    playerBattleInfoModel.PlayerAutoRecoveryInfo = playerBattleInfo.user_auto_recovery_times;
                    playerBattleInfoModel.BattleParams = playerBattleInfo.battle_params;
                    playerBattleInfoModel.IsParseFailure = false;

                    if(paramDict.ContainsKey("revenge_id"))
                    {
                        playerBattleInfoModel.RevengeId = paramDict["revenge_id"];
                    }
                    else
                    {
                        playerBattleInfoModel.RevengeId = "0";
                    }

                    // Passes the milliseconds elapsed since the request began, retries included,
                    // for server time adjustment.
                    playerBattleInfoModel.AjustServerTime(Utils.TimeUtil.CurrentTimeMillis() - apiStartMs);

                    //認証ハッシュの比較
                    if(playerBattleInfoModel.CompareAuthHashCode(playerBattleInfo.auth_hash_code))
                    {
                        // successAct runs inside the try, so an exception it throws is caught
                        // below and also ends in failureAct.
                        successAct(playerBattleInfoModel);
                    }
                    else
                    {
                        // A mismatch with the returned auth_hash_code counts as failure even
                        // though parsing succeeded.
                        failureAct();
                    }
                }
                catch(Exception e)
                {
                    Debug.LogError("APIPlayerBattleInfo JSON parse failure: " + e.Message);
                    playerBattleInfoModel.IsParseFailure = true;
                    failureAct();
                }
            },
                (www) => {
                    failureAct();
                }, maxRetryCount: 1, showDialog: true)
            );
        }

        /// <summary>
        /// Requires APIPlayerBattleInfo to have stored a PlayerBattleInfoModel first, because the
        /// request body is built from it. One attempt is made with no spinner.
        /// </summary>
        public void APIPlayerBattleResult(Action<Model.PlayerBattleResultModel> successAct, Action failureAct)
        {
            string path = PlayerBattleAPIPathPrefix + "result.json";

            Model.PlayerBattleInfoModel playerBattleInfoModel = GameManager.DataModelManager.Instance.PlayerBattleInfoModel ;
            SendData.BattleResultInfos battleResultInfos = playerBattleInfoModel.CreateBattleResultInfo();
            string json = JsonMapper.ToJson(battleResultInfos);

            Debug.Log("send json: " + json);

            int retry = 1;
            bool showDialog = false;
            StartCoroutine(PostMessage(path, json, (www) =>
            {
                Debug.Log("res json: " + www.text);

                var playerBattleResultModel = new Model.PlayerBattleResultModel();

                try
                {
                    playerBattleResultModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
                    playerBattleResultModel.LevelupInfo = ParseJSON<ResponceData.LevelupInfo>(www.text, "levelup_info");
                    playerBattleResultModel.UserRewards = ParseJSON<ResponceData.UserRewards>(www.text, "user_rewards");

                    JsonData jsonData = JsonMapper.ToObject(www.text);
                    // tutorial_step is cast from JsonData to int; a missing or non-integer field
                    // throws and marks a parse failure.
                    playerBattleResultModel.TutorialStep = (int)jsonData["tutorial_step"];
                    playerBattleResultModel.ParseRaidBossJSON(jsonData);

                    playerBattleResultModel.IsParseFailure = false;
                }
                catch(Exception e)
                {
                    Debug.LogError("APIPlayerBattleResult JSON parse failure: " + e.Message);
                    playerBattleResultModel.IsParseFailure = true;
                }

                // Stored and passed on even when parsing failed, so callers must check
                // IsParseFailure.
                GameManager.DataModelManager.Instance.PlayerBattleResultModel = playerBattleResultModel;

                successAct(playerBattleResultModel);
            },
                (www) =>
                {
                    failureAct();
                }, retry, showDialog));
        }

        /// <summary>
        /// Posts sendInfo as JSON with one attempt and no spinner. Like the result call, it stores
        /// the model first and then always calls successAct.
        /// </summary>
        public void APIUserConsumpsionPossessionsUse(SendData.ConsumptionPossessionsUse sendInfo, 
                                                    Action<Model.UserConsumptionPossessionsUseModel> successAct, Action failureAct)
        {
            string path = "user_consumption_possessions/use.json";

            int retry = 1;
            bool showDialog = false;
            StartCoroutine(PostMessage(path, JsonMapper.ToJson(sendInfo), (www) =>
            {
                var userConsumptionPossessionsUseModel = new Model.UserConsumptionPossessionsUseModel();

                try
                {
                    userConsumptionPossessionsUseModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
                    userConsumptionPossessionsUseModel.ConsumpsionUseInfo = JsonMapper.ToObject<ResponceData.ConsumpsionUseInfo>(www.text);
                    userConsumptionPossessionsUseModel.IsParseFailure = false;
                }
                catch(Exception e)
                {
                    Debug.LogError("APIUserConsumpsionPossessionsUse JSON parse failure: " + e.Message);
                    userConsumptionPossessionsUseModel.IsParseFailure = true;
                }

                GameManager.DataModelManager.Instance.UserConsumptionPossessionsUseModel = userConsumptionPossessionsUseModel;

                successAct(userConsumptionPossessionsUseModel);
            },
                (www) =>
                {
                    failureAct();
                }, retry, showDialog));
        }
    }
}
