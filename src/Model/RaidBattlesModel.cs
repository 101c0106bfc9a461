/*
 * Holds the client-side state of one raid battle. It parses the server's encounter, enter and
 * update responses into boss, player, battle-detail and consumable data, then serves that state to
 * the battle screen as status flags, remaining time, colored log text and item-use logs. Every
 * parse stores its result code in _requestSuccess, which all Is* flags and Get*FailureMessage
 * methods read, so their meaning depends on which parse ran last. ParseEncounterJson or
 * ParseEnterJson must succeed before ParseUpdateJson, because the update writes into the UserInfo
 * objects those two create. Item-use logs, the battle id and the help flag are kept in the
 * RaidBattleSaveData singleton so they survive a restart.
 */
using System;
using System.Collections.Generic;
using LitJson;
using ResponceData;
using ResponceData.RaidBattles;
using UnityEngine.UI;
using SendData;
using UnityEngine;
using Utils;

namespace Model
{
    public class RaidBattlesModel : BaseDataModel
    {
        /// <summary>
        /// Result code of the last parsed response. For encounter and enter, 0 means success and
        /// negatives are errors. For update, negatives are errors and positives end the battle: 1,
        /// 2 and 3 are read by IsPlayerWin, IsStun and IsTimeOut.
        /// </summary>
        private int _requestSuccess;
        /// <summary>
        /// Set to the server's is_my_encounter value, which IsMyencounter compares with 1; it
        /// therefore also gates IsHelpButtonEnable.
        /// </summary>
        private int _isMyEncounter;

        /// <summary>
        /// Master message templates, searched by id in FindMstRaidDetail when a history row is
        /// turned into log text.
        /// </summary>
        private List<MstRaidBattleDetails> MstRaidBattleDetailList;
        private HstRaidBattle HstRaidBattle;
        /// <summary>
        /// History detail rows from the latest response. The log builders walk it as if ids run in
        /// descending order, and UpdateRaidDetail removes the rows it assigns to the current turn.
        /// </summary>
        private List<HstRaidBattleDetails> HstRaidBattleDetailList;
        private List<JoinedFriends> _joinedFriendList;
        private MstRaidBoss MstRaidBoss;
        /// <summary>
        /// Assigned only in ParseUpdateJson. The evasion, critical and IsAlreadyFinished checks
        /// dereference it, so they need at least one update response first.
        /// </summary>
        private BattleData BattleData;
        private User User;

        /// <summary>
        /// Taken from the user in encounter or enter responses; later update responses overwrite
        /// its hp, mp, act and Damage in place.
        /// </summary>
        private UserInfo _curPlayerUserInfo;
        /// <summary>
        /// Rebuilt by ConvertRaidInfo from the battle history and the boss master data.
        /// </summary>
        private UserInfo _curRaidUserInfo;

        /// <summary>
        /// help_target_kind is split on this character into a numeric id and a name.
        /// </summary>
        private static readonly char[] HELP_TARGET_KIND_SEPARATOR = new char[] { ':' };

        /// <summary>
        /// Highest detail id already turned into log text. Rows with an id at or below it are
        /// treated as already shown.
        /// </summary>
        private int CurBattleDetailsId;
        /// <summary>
        /// Detail rows of the current update attributed to the player's attack, in the order they
        /// appear in HstRaidBattleDetailList.
        /// </summary>
        private List<HstRaidBattleDetails> CurPlayerBattleDetailList;
        /// <summary>
        /// Detail rows of the current update attributed to the boss's attack, filled the same way
        /// as the player list.
        /// </summary>
        private List<HstRaidBattleDetails> CurRaidBattleDetailsList;
        /// <summary>
        /// Set when the entered battle has status 2, by UpdateReqestHelpStatus, or restored by
        /// LoadRaidBattleData. While true, the help button stays disabled.
        /// </summary>
        private bool IsRequestedHelp;
        private bool _onRaidBattle;
        /// <summary>
        /// Elapsed battle seconds. UpdateBattleTime seeds it and AddDeltaTimeToBattleTime advances
        /// it each frame.
        /// </summary>
        private double CurrentSec;
        /// <summary>
        /// Stat restored by the last applied item together with the clamped amount in
        /// _lastRecoveryValue, for display after RecoveryByConsumption.
        /// </summary>
        private ItemRecoveryType _lastRecoveryType;
        private int _lastRecoveryValue;
        private ItemRecoveryType UseConsumptionType;

        private string _helpTargetName;
        /// <summary>
        /// 0 means there is no help target, and IsHelpButtonEnable then returns false.
        /// </summary>
        private int _helpTargetId = 0;

        public int RequestSuccess { set { _requestSuccess = value; } }

        public UserInfo PlayerUserInfo { get { return _curPlayerUserInfo; } }
        public UserInfo RaidUserInfo { get { return _curRaidUserInfo; } }
        public List<JoinedFriends> JoinedFriendList { get { return _joinedFriendList; } }
        public ItemRecoveryType LastItemRecoveryType { get { return _lastRecoveryType; } }
        public int LastItemRecoveryValue { get { return _lastRecoveryValue; } }
        public string HstRaidBattleId { get { return HstRaidBattle.id.ToString(); } }

        /// <summary>
        /// Only meaningful after the encounter or enter parse, where 0 is the only success code.
        /// </summary>
        public bool IsRequestSuccess { get { return (_requestSuccess == 0); } }
        public bool IsMyencounter { get { return (_isMyEncounter == 1); } }

        /// <summary>
        /// Any positive update code counts as the end of the battle, whichever outcome flag it
        /// matches.
        /// </summary>
        public bool IsBattleFinish { get { return (_requestSuccess > 0); } }
        public bool IsPlayerWin { get { return (_requestSuccess == 1); } }
        public bool IsStun { get { return (_requestSuccess == 2); } }
        public bool IsTimeOut { get { return (_requestSuccess == 3); } }
        /// <summary>
        /// Also true when the update carried no user attack record; it requires BattleData to have
        /// been set by an update.
        /// </summary>
        public bool IsAlreadyFinished { get { return (BattleData.user == null || BattleData.user.damage <= 0); } }

        public bool OnRaidBattle { get { return _onRaidBattle; } set { _onRaidBattle = value; } }

        /// <summary>
        /// The same negative code means different things per API; check the flags that belong to
        /// the call whose response was parsed last.
        /// </summary>
        public bool IsEnterTimeOut { get { return (_requestSuccess == -1); } }
        public bool IsEnterFailure { get { return (_requestSuccess == -2 || _requestSuccess == -4); } }

        public bool IsUpdateDataNotFound { get { return (_requestSuccess == -1); } }
        public bool IsUpdateActEmpty { get { return (_requestSuccess == -2); } }

        public bool IsEscapeDataNotFound { get { return (_requestSuccess == -1); } }
        public bool IsHelpDataNotFound { get { return (_requestSuccess == -1); } }
        public bool IsHelpAlready { get { return (_requestSuccess == -2); } }
        public bool IsHelpNotEncounter { get { return (_requestSuccess == -3); } }

        /// <summary>
        /// 救援対象名設定
        /// </summary>
        public string HelpTargetName { get { return _helpTargetName; } set { _helpTargetName = value; } }

        /// <summary>
        /// 救援対象ID設定
        /// </summary>
        public int HelpTargetId { get { return _helpTargetId; } set { _helpTargetId = value; } }

#region APIレスポンスデータ解析

        /// <summary>
        /// 強敵遭遇APIレスポンスのパース
        /// </summary>
        /// <param name="json"></param>
        public bool ParseEncounterJson(string json)
        {
            try
            {
                // The shared and the endpoint-specific fields are both mapped from the same JSON
                // text.
                CommonInfo = JsonMapper.ToObject<CommonInfo>(json);
                EncounterResponsData resData = JsonMapper.ToObject<EncounterResponsData>(json);
                _requestSuccess = resData.encountered_success;

                // A nonzero code is a refusal by the server, not a parse error. The method returns
                // true with _isParseFailure false, so callers read the reason through the Is*
                // flags and leave the battle data untouched.
                if (_requestSuccess != 0)
                {
                    Debug.LogError("ParseEncounterJson is failure");
                    _isParseFailure = false;
                    return true;
                }

                _isMyEncounter = resData.is_my_encounter;
                _joinedFriendList = resData.joined_friends;
                MstRaidBattleDetailList = resData.mst_raid_battle_details;
                HstRaidBattle = resData.hst_raid_battle;
                HstRaidBattleDetailList = resData.hst_raid_battle_details;
                MstRaidBoss = resData.mst_raid_boss;
                User = resData.user;
                // ConvertRaidInfo below reads HstRaidBattle and MstRaidBoss, so they must be
                // assigned first.
                _curPlayerUserInfo = resData.user.user_info;
                ConvertRaidInfo();
                // For example, "3:abc" yields id 3 and name "abc". A missing separator or a
                // non-numeric id throws and is handled by the catch as a parse failure.
                string[] help_targets = resData.help_target_kind.Split(HELP_TARGET_KIND_SEPARATOR);
                _helpTargetId = int.Parse(help_targets[0]);
                _helpTargetName = help_targets[1];

                _isParseFailure = false;
                return true;
            }
            catch (Exception e)
            {
                // Any exception here, including a malformed payload or a null field, marks a parse
                // failure and returns false. Fields assigned before the throw keep their new
                // values.
                Debug.LogError("ParseEncounterJson failure: " + e.Message);
                _isParseFailure = true;
                return false;
            }
        }

        /// <summary>
        /// 強敵参戦APIレスポンスのパース
        /// </summary>
        /// <param name="json"></param>
        public bool ParseEnterJson(string json)
        {
            try
            {
                CommonInfo = JsonMapper.ToObject<CommonInfo>(json);
                EnterResponsData resData = JsonMapper.ToObject<EnterResponsData>(json);
                // Same contract as the encounter parse: 0 continues, and any other code returns
                // true without touching the battle data.
                _requestSuccess = resData.entered_success;

                if (_requestSuccess != 0)
                {
                    Debug.LogError("ParseEnterJson is failure");
                    _isParseFailure = false;
                    return true;
                }

                _isMyEncounter = resData.is_my_encounter;
                _joinedFriendList = resData.joined_friends;
                MstRaidBattleDetailList = resData.mst_raid_battle_details;
                HstRaidBattle = resData.hst_raid_battle;
                HstRaidBattleDetailList = resData.hst_raid_battle_details;
                MstRaidBoss = resData.mst_raid_boss;
                User = resData.user;
                // A battle history with status 2 is treated as one where help was already
                // requested. Other statuses leave the previous IsRequestedHelp value unchanged.
                if (HstRaidBattle.status == 2)
                {
                    IsRequestedHelp = true;
                }
                    
                _curPlayerUserInfo = resData.user.user_info;
                ConvertRaidInfo();
                // Same "id:name" split as in the encounter parse, with the same failure behavior.
                string[] help_targets = resData.help_target_kind.Split(HELP_TARGET_KIND_SEPARATOR);
                _helpTargetId = int.Parse(help_targets[0]);
                _helpTargetName = help_targets[1];

                _isParseFailure = false;
                return true;
            }
            catch (Exception e)
            {
                // Failures leave _isParseFailure set and return false, like the other parse
                // methods.
                Debug.LogError("ParseEnterJson failure: " + e.Message);
                _isParseFailure = true;
                return false;
            }
        }

        /// <summary>
        /// 強敵戦闘更新APIレスポンスのパース
        /// </summary>
        /// <param name="json"></param>
        public bool ParseUpdateJson(string json)
        {
            try
            {
                CommonInfo = JsonMapper.ToObject<CommonInfo>(json);
                UpdateResponsData resData = JsonMapper.ToObject<UpdateResponsData>(json);
                // Unlike encounter and enter, positive codes here are outcomes, not errors.
                _requestSuccess = resData.updated_success;

                // Only negative codes skip the data update. A win, stun or timeout still carries
                // final stats and detail rows that must be applied.
                if (_requestSuccess < 0)
                {
                    Debug.LogError("ParseUpdateJson is failure");
                    _isParseFailure = false;
                    return true;
                }

                _joinedFriendList = resData.joined_friends;
                HstRaidBattleDetailList = resData.hst_raid_battle_details;
                BattleData = resData.battle_data;
                // These writes mutate objects created by an earlier encounter or enter parse.
                // Without one, _curPlayerUserInfo is null and this throws into the catch.
                _curPlayerUserInfo.hp = resData.user_info.hp;
                _curPlayerUserInfo.mp = resData.user_info.mp;
                _curPlayerUserInfo.act = resData.user_info.act;
                // Only the boss's hp is refreshed; its max_hp and name stay as ConvertRaidInfo set
                // them.
                _curRaidUserInfo.hp = resData.raid_boss_hp;

                // Without both attack records, the damage values and the split of detail rows are
                // skipped. The method returns true without assigning _isParseFailure.
                if (BattleData.raid == null || BattleData.user == null)
                {
                    return true;
                }

                // Each side's Damage takes the value from the opposing side's attack record: the
                // boss's attack sets the player's Damage, and the user's attack sets the boss's.
                _curPlayerUserInfo.Damage = BattleData.raid.damage;
                _curRaidUserInfo.Damage = BattleData.user.damage;

                // Must run after HstRaidBattleDetailList is replaced above, so it splits this
                // response's rows and not older ones.
                UpdateRaidDetail();

                _isParseFailure = false;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("ParseUpdateJson failure: " + e.Message);
                _isParseFailure = true;
                return false;
            }
        }

#endregion

        /// <summary>
        /// アイテム使用時のパラメータ更新
        /// </summary>
        /// <param name="consumpsionInfo"></param>
        public void RecoveryByConsumption(int id, ConsumpsionUseInfo consumpsionInfo)
        {
            //カウント更新・存在しなくなった場合はデータを削除
            UserConsumptionPossessions item = null;
            // Matches the possession row id, not the master item id. An unknown id returns before
            // any stat change and leaves the saved log in place.
            foreach (UserConsumptionPossessions consumption in User.user_consumption_possessions) {
                if (consumption.id != id) continue;
                item = consumption;
                break;
            }
            if (item == null) return;

            // Always one unit is deducted, whatever count the server applied.
            item.item_count--;

            if (item.item_count <= 0)
            {
                // The list is changed only after the search loop has exited through break, so the
                // enumeration is not disturbed.
                User.user_consumption_possessions.Remove(item);
            }

            //アイテム回復後のプレイヤーのステータスを取得
            UserInfo beforePlayerInfo = User.user_info;
            // Post-use stats reported by the server; they are compared with the locally held
            // pre-use stats below.
            UserInfo afterPlayerInfo = consumpsionInfo.user_info;

            // Only one stat is applied, checked in the order HP, MP, act. For example, hp 40
            // before and 70 after calls RecoverPlayerHP(30) even if mp also rose. When neither hp
            // nor mp rose, the act difference is applied even if it is zero or negative.
            if (beforePlayerInfo.hp < consumpsionInfo.user_info.hp)
            {
                RecoverPlayerHP(afterPlayerInfo.hp - beforePlayerInfo.hp);
            }
            else if (beforePlayerInfo.mp < afterPlayerInfo.mp)
            {
                RecoverPlayerMP(afterPlayerInfo.mp - beforePlayerInfo.mp);
            }
            else
            {
                RecoverPlayerAct(afterPlayerInfo.act - beforePlayerInfo.act);
            }

            // The server has confirmed the use, so the pending log is cleared and is not resent by
            // GetLastUsedConsumptionInfo.
            SavableSingleton<RaidBattleSaveData>.Instance.LastUsedConsumption = null;
            SavableSingleton<RaidBattleSaveData>.Instance.Save();
        }

        /// <summary>
        /// 救援要求時のステータス更新
        /// </summary>
        public void UpdateReqestHelpStatus()
        {
            IsRequestedHelp = true;
            // Persisted so that LoadRaidBattleData restores the disabled help button after a
            // restart.
            SavableSingleton<RaidBattleSaveData>.Instance.IsReqestHelp = true;
            SavableSingleton<RaidBattleSaveData>.Instance.Save();
        }

        /// <summary>
        /// 最終アイテム使用情報削除
        /// </summary>
        public void DeleteLastUsedConsumptionInfo()
        {
            // Drops the pending item-use log without applying any recovery or count change.
            SavableSingleton<RaidBattleSaveData>.Instance.LastUsedConsumption = null;
            SavableSingleton<RaidBattleSaveData>.Instance.Save();
        }

        /// <summary>
        /// 装備スキル取得
        /// </summary>
        /// <returns>装備スキル</returns>
        public UserSkillEquipments GetEquippedSkill()
        {
            // Only the first equipped skill is returned; an empty list gives null.
            if (User.user_skill_equipments.Count > 0)
            {
                return User.user_skill_equipments[0];
            }

            return null;
        }

        /// <summary>
        /// 最後に使用したアイテム使用ログ情報を取得する
        /// </summary>
        /// <returns>アイテム使用ログ情報</returns>
        public SendData.ConsumptionPossessionsUse GetLastUsedConsumptionInfo()
        {
            // The pending log is the one RecordConsumptionUseLog saved; it survives restarts until
            // it is cleared.
            ConsumptionPossessionsUse lastUseConsumption = SavableSingleton<RaidBattleSaveData>.Instance.LastUsedConsumption;

            if (lastUseConsumption == null)
            {
                return null;
            }

            // A fresh user hash is generated for each resend, so the auth hash is recomputed from
            // it, the stored token and the stored pre-use hp, mp and act, in the same order
            // RecordConsumptionUseLog uses.
            lastUseConsumption.hash_code = API.BaseAPI.EncryptUserHash();
            lastUseConsumption.auth_hash_code = CreateAuthHashCode(
                lastUseConsumption.hash_code,
                lastUseConsumption.token,
                lastUseConsumption.user_info.hp.ToString(),
                lastUseConsumption.user_info.mp.ToString(),
                lastUseConsumption.user_info.act.ToString()
            );

            return lastUseConsumption;
        }

        //所持アイテム情報
        public UserConsumptionPossessions FindItemInfo(int mstItemId)
        {
            // Among rows with the same master id, returns the one with the smallest expired_at,
            // and the first seen on ties. A row with expired_at 0 comes before any dated row.
            // Returns null when nothing matches.
            UserConsumptionPossessions rtn = null;

            foreach (UserConsumptionPossessions possession in User.user_consumption_possessions)
            {
                //同じマスタIDのものは、DBに入っている日時の古いものを返す
                if (possession.mst_item_id != mstItemId)continue;

                if( rtn == null )
                {
                    rtn = possession;
                }
                else if( possession.expired_at < rtn.expired_at )
                {
                    rtn = possession;
                }
            }
            return rtn;
        }

        //バトル画面用消費アイテム内容取得
        public List<UserConsumptionPossessions> FindValidConsumptions()
        {
            // The user's own list is edited in place: expired and empty rows are removed from it
            // permanently. The returned list holds merged copies instead of the originals.
            List<UserConsumptionPossessions> list = User.user_consumption_possessions;
            if(list == null)return null;

            List<UserConsumptionPossessions> rtn = new List<UserConsumptionPossessions>();
            // The loop walks backward so RemoveAt does not shift rows that have not been visited
            // yet.
            for(int i = list.Count-1; i >= 0; --i )
            {
                //期限切れ
                if(list[i].expired_at > 0 && list[i].expired_at < Utils.TimeUtil.CurrentTime())
                {
                    list.RemoveAt(i);
                    continue;
                }
                //持ち個数ゼロ
                if(list[i].item_count <= 0)
                {
                    list.RemoveAt(i);
                    continue;
                }

                if(rtn.Count == 0)
                {
                    // CopyConsumption carries over neither id nor expired_at, so the returned
                    // entries describe item types, not specific possession rows.
                    rtn.Add(CopyConsumption(list[i]));
                    continue;
                }
                bool suc = false;
                // Rows sharing a master id are summed into one copy. For example, counts 2 and 3
                // become a single entry with item_count 5, ordered by the last row in the source
                // list.
                foreach(UserConsumptionPossessions newItem in rtn ){
                    if(newItem.mst_item_id == list[i].mst_item_id){
                        newItem.item_count += list[i].item_count;
                        suc = true;
                        break;
                    }
                }
                if(suc)continue;
                rtn.Add(CopyConsumption(list[i]));
                continue;
            }
            return rtn;
        }


        /// <summary>
        /// マスターIDから対応する消費アイテムの所持数を算出
        /// </summary>
        /// <param name="mstItemId"></param>
        public int CalcConsumptionCount(int mstItemId)
        {
            // Purges expired rows first so they are not counted. Rows with zero count stay and add
            // nothing.
            DeleteExpiredConsumptions();

            int totalCount = 0;

            try
            {
                foreach (var comsumption in User.user_consumption_possessions)
                {
                    if (comsumption.mst_item_id != mstItemId) continue;
                    totalCount += comsumption.item_count;
                }
            }
            catch (Exception e)
            {
                // On an exception the error is logged and the total gathered so far is returned.
                Debug.LogError("CalcConsumptionCount failure: " + e.Message);
            }

            return totalCount;
        }

        /// <summary>
        /// 使用アイテムの情報から回復パラメータ名を生成する
        /// </summary>
        /// <param name="mstItemId">マスターアイテムID</param>
        /// <returns>回復パラメータ名</returns>
        public string CreateRecoveryStatusName(int mstItemId)
        {
            // The label comes from the effect_type prefix of the earliest-expiring matching row.
            // An unknown prefix gives the generic status label, and no matching row gives an empty
            // string.
            UserConsumptionPossessions consumptionInfo = FindItemInfo(mstItemId);
            if (consumptionInfo == null)
            {
                return string.Empty;
            }

            if (consumptionInfo.effect_type.StartsWith("hp_"))
            {
                return "HP";
            }
            else if (consumptionInfo.effect_type.StartsWith("mp_"))
            {
                return "気合";
            }
            else if (consumptionInfo.effect_type.StartsWith("act_"))
            {
                return "行動力";
            }
            else
            {
                return "ステータス";
            }
        }

        /// <summary>
        /// アイテム使用情報のログを作る
        /// </summary>
        /// <param name="mstItemId">使用するアイテムのマスターID</param>
        /// <param name="useCount">使用数</param>
        /// <returns>作成したログ</returns>
        public SendData.ConsumptionPossessionsUse CreateConsumpsionUseLog(int mstItemId, int useCount)
        {
            UserConsumptionPossessions useItem = FindItemInfo(mstItemId);
            if (useItem == null)
            {
                return null;
            }

            UserInfo playerInfo = User.user_info;

            // effect_type is expected as a prefix and a suffix separated by '_'; for example,
            // "hp_..." selects the HP branch. The numbers 1, 2 and 3 passed below become the first
            // characters of the log token.
            string[] effectValues = useItem.effect_type.Split('_');
            switch (effectValues[0])
            {
                case "hp":
                    UseConsumptionType = ItemRecoveryType.HPRecovery;
                    // If the stat is already at max, null is returned and no log is saved, so the
                    // caller can skip the request.
                    if (playerInfo.hp >= playerInfo.max_hp)
                    {
                        return null;
                    }
                    return RecordConsumptionUseLog(useItem, useCount, 1);
                case "mp":
                    UseConsumptionType = ItemRecoveryType.MPRecovery;
                    if (playerInfo.mp >= playerInfo.max_mp)
                    {
                        return null;
                    }
                    return RecordConsumptionUseLog(useItem, useCount, 2);
                case "act":
                    UseConsumptionType = ItemRecoveryType.ActRecovery;
                    if (playerInfo.act >= playerInfo.max_act)
                    {
                        return null;
                    }
                    return RecordConsumptionUseLog(useItem, useCount, 3);
            }

            // An unknown prefix produces no log.
            return null;
        }

        /// <summary>
        /// 救援バトルログ生成
        /// </summary>
        /// <returns></returns>
        public string CreateFriendsBattleLogs()
        {
            // The same list is reused across calls, so only rows newer than the last one shown are
            // logged.
            if (HstRaidBattleDetailList.Count <= 0)
            {
                return "";
            }

            string battleLogs = "";
            // Walks newest first and stops at the first row already shown. For example, with
            // CurBattleDetailsId 10 and ids 13, 12, 11, 10, it logs 13, 12, 11 in that order and
            // sets CurBattleDetailsId to 13.
            foreach(HstRaidBattleDetails raidBattleDetail in HstRaidBattleDetailList)
            {
                //挙げられたリストはDetailIDが降順になっている・1コール分のログ保存完了後
                if (raidBattleDetail.id <= CurBattleDetailsId)
                {
                    break;
                }

                battleLogs += ReplaceRaidBattleDetail(raidBattleDetail);
            }

            // Marks the top row as shown even when no new row was found.
            CurBattleDetailsId = HstRaidBattleDetailList[0].id;
            return battleLogs;
        }

        /// <summary>
        /// プレイヤーの攻撃情報取得
        /// </summary>
        /// <returns></returns>
        public string CreatePlayerAttackLog()
        {
            // The list is built by UpdateRaidDetail during the last successful update; it is null
            // before any update.
            if (CurPlayerBattleDetailList == null || CurPlayerBattleDetailList.Count <= 0)
            {
                return "";
            }

            string playerAttackLogs = "";
            foreach (HstRaidBattleDetails playerBattleDetail in CurPlayerBattleDetailList)
            {
                playerAttackLogs += ReplaceRaidBattleDetail(playerBattleDetail);
            }

            // The first entry has the highest id. Each of the three log builders overwrites
            // CurBattleDetailsId, so the order in which they are called decides which id later
            // filters rows.
            CurBattleDetailsId = CurPlayerBattleDetailList[0].id;
            return playerAttackLogs;
        }

        /// <summary>
        /// レイドの攻撃情報取得
        /// </summary>
        /// <returns></returns>
        public string CreateRaidAttackLog()
        {
            if (CurRaidBattleDetailsList == null || CurRaidBattleDetailsList.Count <= 0)
            {
                return "";
            }

            string raidAttackLogs = "";
            foreach (HstRaidBattleDetails raidBattleDetail in CurRaidBattleDetailsList)
            {
                raidAttackLogs += ReplaceRaidBattleDetail(raidBattleDetail);
            }

            CurBattleDetailsId = CurRaidBattleDetailsList[0].id;
            return raidAttackLogs;
        }

#region セーブデータ操作

        /// <summary>
        /// 強敵参戦ステータス保存
        /// </summary>
        /// <returns></returns>
        public bool SaveHstRaidBattleId()
        {
            try
            {
                // Only the battle id is stored here; the help flag is saved separately by
                // UpdateReqestHelpStatus.
                SavableSingleton<RaidBattleSaveData>.Instance.HstRaidBattleId = HstRaidBattle.id;
                SavableSingleton<RaidBattleSaveData>.Instance.Save();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("SaveHstRaidBattleId error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 強敵参戦ステータス読み込み
        /// </summary>
        /// <returns></returns>
        public bool LoadRaidBattleData()
        {
            try
            {
                // Creates an empty battle object so the saved id can be held before any response
                // arrives; its other fields keep their defaults.
                if (HstRaidBattle == null)
                {
                    HstRaidBattle = new HstRaidBattle();
                }

                HstRaidBattle.id = SavableSingleton<RaidBattleSaveData>.Instance.HstRaidBattleId;
                // A saved id of 0 or below means no battle is in progress. IsRequestedHelp is then
                // left unchanged.
                if (HstRaidBattle.id <= 0)
                {
                    return false;
                }

                IsRequestedHelp = SavableSingleton<RaidBattleSaveData>.Instance.IsReqestHelp;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("LoadRaidBattleData error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 強敵参戦ステータス削除
        /// </summary>
        public void DeleteHstRaidBattleId()
        {
            try
            {
                // Errors are logged and not rethrown, so callers cannot tell whether the reset was
                // saved.
                SavableSingleton<RaidBattleSaveData>.Instance.Reset();
                SavableSingleton<RaidBattleSaveData>.Instance.Save();
            }
            catch(Exception e)
            {
                Debug.LogError("DeleteHstRaidBattleId error: " + e.Message);
            }
        }

#endregion

        /// <summary>
        /// 強敵との戦闘経過時間更新(サーバータイム)
        /// </summary>
        /// <param name="connectionDelay_ms"></param>
        public void UpdateBattleTime(long connectionDelay_ms)
        {
            //通信時間(往復分)の前半分を加算して補正する
            CurrentSec = ServerTime +  ( connectionDelay_ms / 1000.0 / 2);
        }

        /// <summary>
        /// 強敵バトルカウント更新(フレーム毎に呼び出し)
        /// </summary>
        public void AddDeltaTimeToBattleTime(float deltaTime)
        {
            // deltaTime is in seconds, so it matches the unit of CurrentSec.
            CurrentSec += deltaTime;
        }

        /// <summary>
        /// 強敵バトルタイマー描画用データ生成
        /// </summary>
        /// <returns></returns>
        public float CalcBattleRemainingSec()
        {
            // CurrentSec is truncated to whole seconds before subtracting. For example, limit_time
            // 1300 and CurrentSec 1000.9 give 300. The result goes negative once the limit has
            // passed.
            return this.HstRaidBattle.limit_time - (int)CurrentSec;
        }

        /// <summary>
        /// 救援ボタンの有効判定
        /// </summary>
        /// <returns></returns>
        public bool IsHelpButtonEnable()
        {
            // All three must hold: the encounter is the player's own, help was not yet requested,
            // and a help target id exists.
            return IsMyencounter && !IsRequestedHelp && _helpTargetId != 0;
        }

        /// <summary>
        /// プレイヤー回避判定
        /// </summary>
        /// <returns></returns>
        public bool IsPlayerEvasion()
        {
            // raid.damage is the damage from the boss's attack; zero or less counts as the player
            // evading it.
            return (BattleData.raid.damage <= 0);
        }

        /// <summary>
        /// レイド回避判定
        /// </summary>
        /// <returns></returns>
        public bool IsRaidEvasion()
        {
            // user.damage is the damage from the player's attack; zero or less counts as the boss
            // evading it.
            return (BattleData.user.damage <= 0);
        }

        /// <summary>
        /// プレイヤークリティカル判定
        /// </summary>
        /// <returns></returns>
        public bool IsPlayerCritical()
        {
            // The server flags critical hits with 1; any other value counts as not critical.
            return (BattleData.user.is_critical == 1);
        }

        /// <summary>
        /// レイドクリティカル判定
        /// </summary>
        /// <returns></returns>
        public bool IsRaidCritical()
        {
            return (BattleData.raid.is_critical == 1);
        }

        /// <summary>
        /// Returns false while the item's stat is still below max. Otherwise, including for unknown
        /// prefixes, it treats the stat as recovered and clears the pending log. Prefixes are
        /// matched here without the underscore that CreateRecoveryStatusName uses.
        /// </summary>
        public bool IsStatusRecovered(UserConsumptionPossessions itemInfo)
        {
            if (itemInfo.effect_type.StartsWith("hp"))
            {
                if (User.user_info.hp < User.user_info.max_hp)
                {
                    return false;
                }
            }
            else if (itemInfo.effect_type.StartsWith("mp"))
            {
                if (User.user_info.mp < User.user_info.max_mp)
                {
                    return false;
                }
            }
            else if (itemInfo.effect_type.StartsWith("act"))
            {
                if (User.user_info.act < User.user_info.max_act)
                {
                    return false;
                }
            }

            SavableSingleton<RaidBattleSaveData>.Instance.LastUsedConsumption = null;
            SavableSingleton<RaidBattleSaveData>.Instance.Save();

            return true;
        }

        /// <summary>
        /// 冐険失敗時のメッセージ取得処理
        /// </summary>
        /// <returns>冐険失敗メッセージ</returns>
        public string GetEnterFailureMessage()
        {
            // Codes -1 and -4 share the time-limit message, and any code not listed gets the
            // generic message.
            switch (_requestSuccess)
            {
                case -1:
                    return "制限時間を過ぎているから参戦できなかったぜ。";
                case -2:
                    return "強敵が見つからなかったから、参戦できなかったぜ。";
                case -3:
                    return "行動力が足りなくて参戦できなかったぜ。";
                case -4:
                    return "制限時間を過ぎているから参戦できなかったぜ。";
                case -5:
                    return "HPが足りなくて参戦できなかったぜ。";
                default:
                    return "参戦できなかったぜ。";
            }
        }

        /// <summary>
        /// 戦闘更新失敗時のメッセージ取得処理
        /// </summary>
        /// <returns>戦闘更新失敗メッセージ</returns>
        public string GetUpdateFailureMessage()
        {
            // Codes other than -1 and -2 fall back to the same message that
            // GetEscapeFailureMessage returns by default.
            switch (_requestSuccess)
            {
                case -1:
                    return "強敵のデータ取得に失敗したぜ。";
                case -2:
                    return "行動力が足りなくて攻撃できなかったぜ。";
                default:
                    return "逃走に失敗したぜ。";
            }
        }
        
        /// <summary>
        /// 戦闘終了処理時の逃走にメッセージ取得
        /// </summary>
        /// <returns>逃走失敗メッセージ</returns>
        public string GetEscapeFailureMessage()
        {
            // Only -1 has its own message here.
            switch (_requestSuccess)
            {
                case -1:
                    return "強敵のデータ取得に失敗したぜ。";
                default:
                    return "逃走に失敗したぜ。";
            }
        }

        /// <summary>
        /// 救援依頼に失敗した時のメッセージ取得
        /// </summary>
        /// <returns>救援依頼失敗メッセージ</returns>
        public string GetHelpFailureMessage()
        {
            // Codes -2 and -3 match IsHelpAlready and IsHelpNotEncounter.
            switch (_requestSuccess)
            {
                case -1:
                    return "強敵のデータ取得に失敗したぜ。";
                case -2:
                    return "既に救援を頼んでるぜ。";
                case -3:
                    return "自分が遭遇した強敵じゃないと救援を頼めねえぜ。";
                default:
                    return "救援を頼めなかったぜ。";
            }
        }

        /// <summary>
        /// UserInfoデータからRaidの情報を取得する
        /// </summary>
        private void ConvertRaidInfo()
        {
            // A new object is created on each call, so values from a previous battle do not carry
            // over. Current hp comes from the battle history, max_hp from the master data, and
            // without master data only hp is set.
            _curRaidUserInfo = new UserInfo();
            _curRaidUserInfo.hp = HstRaidBattle.hp;
            
            if (MstRaidBoss == null)
            {
                return;
            }
            
            _curRaidUserInfo.max_hp = MstRaidBoss.hp;
            _curRaidUserInfo.name = MstRaidBoss.name;
            _curRaidUserInfo.level = MstRaidBoss.level;
            _curRaidUserInfo.avatar_path = MstRaidBoss.avatar_path;
            _curRaidUserInfo.bike_path = MstRaidBoss.bike_path;
            _curRaidUserInfo.bg_path = MstRaidBoss.bg_path;
        }

        /// <summary>
        /// 強敵の攻撃情報を取得する
        /// </summary>
        private void UpdateRaidDetail()
        {
            CurRaidBattleDetailsList = new List<HstRaidBattleDetails>();
            CurPlayerBattleDetailList = new List<HstRaidBattleDetails>();
            // Both attack records list their detail ids as comma-separated text, for example
            // "15,14". The ids are compared as strings with each row's id.
            string[] raidDetailIds = BattleData.raid.hst_raid_battle_detail_ids.Split(',');
            string[] playerDetailIds = BattleData.user.hst_raid_battle_detail_ids.Split(',');
            if (HstRaidBattleDetailList == null)
            {
                return;
            }

            // Stops at the first row already shown, so only rows from this update are split.
            for( int i = 0; i < HstRaidBattleDetailList.Count; i++)
            {
                //前回呼ばれたIDになったらブレーク
                if (HstRaidBattleDetailList[i].id <= CurBattleDetailsId)
                {
                    break;
                }

                // The outer loop runs in list order, so each per-side list follows
                // HstRaidBattleDetailList order, not the order of the id text.
                for (int j = (raidDetailIds.Length - 1); j >= 0; j--)
                {
                    //受け取ったデータと対応しているデータかチェック
                    if (HstRaidBattleDetailList[i].id.ToString() != raidDetailIds[j])
                    {
                        continue;
                    }

                    //Listに入っているIDはDetailIDの降順・戦闘表示用データへの変換は上から行なう
                    CurRaidBattleDetailsList.Add(HstRaidBattleDetailList[i]);
                }

                for (int j = (playerDetailIds.Length - 1); j >= 0; j--)
                {
                    //受け取ったデータと対応しているデータかチェック
                    if (HstRaidBattleDetailList[i].id.ToString() != playerDetailIds[j])
                    {
                        continue;
                    }
                   
                    //Listに入っているIDはDetailIDの降順・戦闘表示用データへの変換は上から行なう
                    CurPlayerBattleDetailList.Add(HstRaidBattleDetailList[i]);
                }
            }

            // Assigned rows are removed from the shared list, so CreateFriendsBattleLogs later
            // sees only rows belonging to neither attack.
            foreach (HstRaidBattleDetails curDetail in CurRaidBattleDetailsList)
            {
                HstRaidBattleDetailList.Remove(curDetail);
            }

            foreach (HstRaidBattleDetails curDetail in CurPlayerBattleDetailList)
            {
                HstRaidBattleDetailList.Remove(curDetail);
            }
        }

        /// <summary>
        /// 戦闘表示テキスト用の文字列生成
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        private string ReplaceRaidBattleDetail(HstRaidBattleDetails detail)
        {
            // Returns an empty string for a null row, a master id not found, or an empty template,
            // so callers can always concatenate the result.
            if (detail == null)
            {
                return "";
            }

            MstRaidBattleDetails mstDetail = FindMstRaidDetail(detail.mst_raid_battle_detail_id);
            if (mstDetail == null)
            {
                return "";
            }

            string battleLog = mstDetail.message;
            if ( String.IsNullOrEmpty(battleLog))
            {
                return "";
            }

            const string MY_VALUE_FORMAT = "<color=#6699ff>{0}</color>";
            const string OTHER_VALUE_FORMAT = "<color=#ff3333>{0}</color>";
            const string SUPPORT_VALUE_FORMAT = "<color=yellow>{0}</color>";
            string expectedFormat;
            string unexpectedFormat;

            //返されるDetailidの2種の配列があるため、ログ種別に合わせて表示情報を変更する
            if (mstDetail.id < 5 || mstDetail.id == 7 || mstDetail.id == 9)
            {
                if (mstDetail.id % 2 == 0)
                {
                    expectedFormat = OTHER_VALUE_FORMAT;
                    unexpectedFormat = MY_VALUE_FORMAT;
                }
                else
                {
                    expectedFormat = MY_VALUE_FORMAT;
                    unexpectedFormat = OTHER_VALUE_FORMAT;
                }
            }
            else
            {
                if (mstDetail.id % 2 == 0)
                {
                    expectedFormat = MY_VALUE_FORMAT;
                    unexpectedFormat = OTHER_VALUE_FORMAT;
                }
                else
                {
                    expectedFormat = OTHER_VALUE_FORMAT;
                    unexpectedFormat = MY_VALUE_FORMAT;
                }
            }

            // Inserted just before the %VAL2% marker on a critical hit; the trailing ideographic
            // space indents the line that follows.
            const string CRITICAL_NAME = "急所に当たった！\n\u3000";

            //タグの部分抜けている場合は置換処理を行なわない/エラー防止
            if (detail.value1 != null)
            {
                // Markers whose value is null stay in the text as they are.
                battleLog = battleLog.Replace("%VAL1%", string.Format(expectedFormat, detail.value1));
            }

            if (detail.value2 != null)
            {
                if (detail.is_critical)
                {
                    int criticalIndex = battleLog.IndexOf("%VAL2%");
                    battleLog = battleLog.Insert(criticalIndex, CRITICAL_NAME);
                }
                // VAL2 always takes the opposite format to VAL1.
                battleLog = battleLog.Replace("%VAL2%", string.Format(unexpectedFormat, detail.value2));
            }

            if (detail.value3 != null)
            {
                // VAL3 is inserted as plain text, without a color tag.
                battleLog = battleLog.Replace("%VAL3%", detail.value3);
            }

            if (battleLog.IndexOf("%DAMAGE%") > -1)
            {
                // The damage value always uses the SUPPORT format, regardless of group.
                battleLog = battleLog.Replace("%DAMAGE%", string.Format(SUPPORT_VALUE_FORMAT, detail.damage));
            }

            if (battleLog.IndexOf("%br%") > -1)
            {
                // Each %br% becomes a newline followed by two spaces.
                battleLog = battleLog.Replace("%br%", "\n  ");
            }

            // Each entry ends with a newline so that concatenated logs stack line by line.
            return battleLog + "\n";
        }

        /// <summary>
        /// Linear search over the master list; returns null when no entry has the id.
        /// </summary>
        private MstRaidBattleDetails FindMstRaidDetail(int id)
        {
            foreach(MstRaidBattleDetails detail in MstRaidBattleDetailList)
            {
                if (detail.id == id)
                {
                    return detail;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up a possession by row id and returns null when it is absent.
        /// </summary>
        private UserConsumptionPossessions FindConsumptionWithId(int targetId)
        {
            foreach(UserConsumptionPossessions possesion in User.user_consumption_possessions)
            {
                if (possesion.id == targetId)
                {
                    return possesion;
                }
            }

            return null;
        }

        /// <summary>
        /// 消費アイテム情報のコピーを返す
        /// </summary>
        /// <param name="origin">コピー元</param>
        /// <returns>コピーした消費アイテム情報</returns>
        private UserConsumptionPossessions CopyConsumption(UserConsumptionPossessions origin)
        {
            // Only the fields listed here are copied; id and expired_at keep their defaults.
            return new UserConsumptionPossessions()
            {
                mst_item_id = origin.mst_item_id,
                item_count = origin.item_count,
                item_path = origin.item_path,
                item_updated_at = origin.item_updated_at,
                name = origin.name,
                effect_value = origin.effect_value,
                effect_type = origin.effect_type
            };
        }

        /// <summary>
        /// 期限切れアイテムを削除する
        /// </summary>
        private void DeleteExpiredConsumptions()
        {
            List<UserConsumptionPossessions> consumptions = User.user_consumption_possessions;
            // The loop walks backward so removals do not skip rows. expired_at 0 means no expiry,
            // as in FindValidConsumptions.
            for(int i = consumptions.Count - 1; i >= 0; --i)
            {
                if(consumptions[i].expired_at > 0 && consumptions[i].expired_at < Utils.TimeUtil.CurrentTime())
                {
                    consumptions.RemoveAt(i);
                }
            }
        }

        private void RecoverPlayerHP(int recoverValue)
        {
            // Clamps to max. For example, hp 80, max 100 and a gain of 30 give a gain of 20, which
            // is stored as _lastRecoveryValue.
            if ((User.user_info.hp + recoverValue) > User.user_info.max_hp)
            {
                recoverValue = User.user_info.max_hp - User.user_info.hp;
            }

            User.user_info.hp += recoverValue;
            _lastRecoveryType = ItemRecoveryType.HPRecovery;
            _lastRecoveryValue = recoverValue;
        }

        private void RecoverPlayerMP(int recoverValue)
        {
            // Same clamp as for HP, applied to mp and max_mp.
            if ((User.user_info.mp + recoverValue) > User.user_info.max_mp)
            {
                recoverValue = User.user_info.max_mp - User.user_info.mp;
            }

            User.user_info.mp += recoverValue;
            _lastRecoveryType = ItemRecoveryType.MPRecovery;
            _lastRecoveryValue = recoverValue;
        }

        private void RecoverPlayerAct(int recoverValue)
        {
            // Same clamp, applied to act and max_act.
            if ((User.user_info.act + recoverValue) > User.user_info.max_act)
            {
                recoverValue = User.user_info.max_act - User.user_info.act;
            }

            User.user_info.act += recoverValue;
            _lastRecoveryType = ItemRecoveryType.ActRecovery;
            _lastRecoveryValue = recoverValue;
        }

        /// <summary>
        /// 使用アイテムログの記録
        /// </summary>
        /// <param name="useItem">使用するアイテム情報</param>
        /// <param name="useCount">使用数</param>
        /// <param name="effectTypeCode">効果対象コード</param>
        /// <returns>作成したログ</returns>
        private SendData.ConsumptionPossessionsUse RecordConsumptionUseLog(UserConsumptionPossessions useItem, int useCount, int effectTypeCode)
        {
            /* SendDataログ作成 */
            SendData.ConsumptionPossessionsUse conUse = new SendData.ConsumptionPossessionsUse();
            SendConsumptionPossession conPoss = new SendConsumptionPossession();
            conPoss.id = useItem.id;
            conPoss.use_item_count = useCount;
            conUse.user_consumption_possession = conPoss;

            conUse.hash_code = API.BaseAPI.EncryptUserHash();
            // The token is the effect code followed by the current time in milliseconds; for
            // example, code 2 and 12345 give "212345".
            conUse.token = string.Empty + effectTypeCode + Utils.TimeUtil.CurrentTimeMillis();

            // Captures the stats before use; they are sent and hashed with the user hash and token
            // in the order hash, token, hp, mp, act.
            UserInfo beforeUserInfo = User.user_info;
            SendUserInfo sendUserInfo = new SendUserInfo();
            sendUserInfo.hp = beforeUserInfo.hp;
            sendUserInfo.mp = beforeUserInfo.mp;
            sendUserInfo.act = beforeUserInfo.act;
            conUse.user_info = sendUserInfo;

            string auth = CreateAuthHashCode(conUse.hash_code, conUse.token, beforeUserInfo.hp.ToString(), beforeUserInfo.mp.ToString(), beforeUserInfo.act.ToString());
            conUse.auth_hash_code = auth;

            /* SavableSingleton保存 */
            SavableSingleton<RaidBattleSaveData>.Instance.LastUsedConsumption = conUse;
            // Saved before returning, so if no reply arrives the same log can be resent through
            // GetLastUsedConsumptionInfo. It is cleared by RecoveryByConsumption,
            // DeleteLastUsedConsumptionInfo or IsStatusRecovered.
            SavableSingleton<RaidBattleSaveData>.Instance.Save();
            return conUse;
        }
    }
}
