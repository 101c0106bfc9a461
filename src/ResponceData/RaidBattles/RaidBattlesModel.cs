/*
 * Data classes for raid battle responses. Encounter and enter replies share every field through
 * CommonJoinResponsData and add only their own success flag. Update replies are a separate shape
 * carrying boss hp, battle data, detail history and current user info. Types such as UserInfo come
 * from the outer ResponceData namespace, which is in scope inside this nested one. As elsewhere,
 * the field names are the JSON keys.
 */
using System.Collections.Generic;
using UnityEngine;
using ResponceData.RaidBattles;
using Utils;
using Model;
using API;

namespace ResponceData.RaidBattles
{
    public class CommonJoinResponsData
    {
        public int                               is_my_encounter;
        public string                            auth_hash_code;
        public string                            help_target_kind;
        public List<MstRaidBattleDetails>        mst_raid_battle_details;
        public HstRaidBattle                     hst_raid_battle;
        public List<HstRaidBattleDetails>        hst_raid_battle_details;
        public List<JoinedFriends>               joined_friends;
        public MstRaidBoss                       mst_raid_boss;
        public User                              user;
    }

    public class EncounterResponsData : CommonJoinResponsData
    {
        public int encountered_success;
    }

    public class EnterResponsData : CommonJoinResponsData
    {
        public int entered_success;
    }

    /// <summary>
    /// updated_success follows the same int-flag form as encountered_success and entered_success.
    /// </summary>
    public class UpdateResponsData
    {
        public int                        updated_success;
        public int                        raid_boss_hp;
        public BattleData                 battle_data;
        public List<HstRaidBattleDetails> hst_raid_battle_details;
        public List<JoinedFriends>        joined_friends;
        public UserInfo                   user_info;
    }

    public class ResultResponsData
    {
    }

    public class MstRaidBattleDetails
    {
        public int    id = 0;
        public string message;
    }

    /// <summary>
    /// Has the same three members as ResponceData.PlayerInfo in a different order, but it is a
    /// separate type, so the two cannot be swapped for each other.
    /// </summary>
    public class User
    {
        public UserInfo                         user_info;
        public List<UserConsumptionPossessions> user_consumption_possessions;
        public List<UserSkillEquipments>        user_skill_equipments;
    }

    public class HstRaidBattle
    {
        public int id          = 0;
        public int hp          = 0;
        public int encounterd_time = 0;
        public int limit_time = 0;
        public int status = 0;
    }

    public class HstRaidBattleDetails
    {
        /// <summary>
        /// A bool here, while BattleDataDitail.is_critical is an int, so the same check is written
        /// differently in the two places.
        /// </summary>
        public bool   is_critical;
        public int    id = 0;
        public int    mst_raid_battle_detail_id = 0;
        public int    damage = 0;
        public string value1;
        public string value2;
        public string value3;
    }

    public class JoinedFriends
    {
        public int    added_damage = 0;
        public string thumb_avatar_path;
        public string name;
    }

    public class MstRaidBoss
    {
        public int    level = 0;
        public int    hp = 0;
        public int    revenge_act = 0;
        public string name;
        public string bg_path;
        public string avatar_path;
        public string bike_path;
        public string message;
    }

    public class BattleData
    {
        public BattleDataDitail raid;
        public BattleDataDitail user;
    }

    public class BattleDataDitail
    {
        public int    damage = 0;
        public int    is_critical = 0;
        /// <summary>
        /// A single string, not a list, even though the name is plural.
        /// </summary>
        public string hst_raid_battle_detail_ids;
    }
}
