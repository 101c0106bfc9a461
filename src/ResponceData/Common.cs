/*
 * Plain data classes for server response data: common status, menus, auth, player and enemy battle
 * info, items, recovery timers, level-up, rewards, billing and team battle notices. LitJson maps
 * public fields by name, so each snake_case field name must match its JSON key exactly. Value
 * fields start at zero, so a missing key leaves zero, while lists and nested objects stay null
 * until filled. Several of these types are kept in BattleSaveData and go through the same mapping
 * there.
 */
using System.Collections.Generic;
using ResponceData;

namespace ResponceData
{
    public class CommonInfo
    {
        public double server_time = 0;
        public int return_code  = 0;
    }

    public class MenuInfo
    {
        public List<MenuInfo_Arr> app_menus;
    }

    public class MenuInfo_Arr
    {
        public string name;
        public string image_file;
        public string link;
    }

    public class AuthInfo
    {
        public string hash_code;
        public string next_page;
        /// <summary>
        /// These flags are ints, not bools, so callers compare them with numbers.
        /// </summary>
        public int    on_tutorial = 0;
        public int    on_battle   = 0;
    }

    /// <summary>
    /// Bundles both fighters with the recovery timers and battle parameters. BattleSaveData keeps
    /// these four parts as separate fields instead.
    /// </summary>
    public class PlayerBattleInfo
    {
        public string               auth_hash_code;
        public PlayerInfo           user;
        public EnemyInfo            enemy_user;
        public UserAutoRecoveryTimes user_auto_recovery_times;
        public BattleParams         battle_params;
    }

    /// <summary>
    /// PlayerInfo and EnemyInfo both carry user_info and skills; only the player side carries
    /// consumable items.
    /// </summary>
    public class PlayerInfo
    {
        public UserInfo                     user_info;
        public List<UserSkillEquipments>    user_skill_equipments;
        public List<UserConsumptionPossessions> user_consumption_possessions;
    }

    public class EnemyInfo
    {
        public UserInfo                user_info;
        public List<UserSkillEquipments> user_skill_equipments;
    }

    /// <summary>
    /// Stats come as current values with max_ partners for hp, mp and act, and as total_ and
    /// battle_ pairs for atk, def, agi and luck.
    /// </summary>
    public class UserInfo
    {
        public string name;
        public int    level     = 0;
        public int    hp        = 0;
        public int    max_hp    = 0;
        public int    mp        = 0;
        public int    max_mp    = 0;
        public int    act       = 0;
        public int    max_act   = 0;
        public int    total_atk   = 0;
        public int    total_def   = 0;
        public int    total_agi   = 0;
        public int    total_luck  = 0;
        public int    battle_atk  = 0;
        public int    battle_def  = 0;
        public int    battle_agi  = 0;
        public int    battle_luck = 0;
        public string avatar_path;
		public string thumb_avatar_path;
        public string bike_path;
        public string bg_path;
		public string effect_path;
        public double agi_rate  = 0.0;
        public double luck_rate = 0.0;
        /// <summary>
        /// Unlike the other fields, this one is in PascalCase, so its JSON key is Damage.
        /// </summary>
        public int    Damage = 0;     // 計算用
    }

    public class UserSkillEquipments
    {
        public string skill_name;
        public string skill_type;
        public int    skill_pow  = 0;
        public int    skill_mp  = 0;
        public int    id       = 0;
        public int    level    = 0;
        public string equipped_position;
        public int    use_count = 0;
    }

    /// <summary>
    /// item_updated_at and expired_at are doubles that default to zero.
    /// </summary>
    public class UserConsumptionPossessions
    {
        public string name;
        public string item_path;
        public double item_updated_at = 0;
        public string effect_type;
        public int    effect_value = 0;
        public int    id           = 0;
        public int    mst_item_id   = 0;
        public int    item_count    = 0;
        public double expired_at   = 0;
    }

    /// <summary>
    /// Three parallel sets, one each for hp, mp and act, each with unit_seconds, per_unit and a
    /// last_recovered_at time.
    /// </summary>
    public class UserAutoRecoveryTimes
    {
        public int    hp_recovery_unit_seconds    = 0;
        public int    hp_recovery_per_unit        = 0;
        public int    mp_recovery_unit_seconds    = 0;
        public int    mp_recovery_per_unit        = 0;
        public int    act_recovery_unit_seconds   = 0;
        public int    act_recovery_per_unit       = 0;
        /// <summary>
        /// The last_recovered_at times are doubles here, while SendAutoRecoveryTime keeps them as
        /// long, so copying between the two needs a conversion.
        /// </summary>
        public double hp_last_recovered_at        = 0;
        public double mp_last_recovered_at        = 0;
        public double act_last_recovered_at        = 0;
    }

    public class BattleParams
    {
        public double A = 0;
        public double B = 0;
        public double C = 0;
        public double D = 0;
        public double E = 0;
        public double F = 0;
        public double G = 0;
        public double H = 0;
        public double I = 0;
        public double J = 0;
        public double K = 0;
        public double L = 0;
        public double Z = 0;
    }

    /// <summary>
    /// next_levelup_exps is a list of one-field objects rather than ints, matching JSON entries
    /// that each hold an exp key.
    /// </summary>
    public class LevelupInfo
    {
        public int user_exp = 0;
        public int current_levelup_exp = 0;
        public List<NextLevelupExp> next_levelup_exps;
    }

    public class NextLevelupExp
    {
        public int exp = 0;
    }

	public class UserRewards
	{
		public int get_coin = 0;
		public int get_exp = 0;
		public int get_gold = 0;
		public List<GetItems> get_items;
	}

	public class GetItems
	{
		public int item_count = 0;
		public string item_path;
		public string name;
	}

	public class ConsumpsionUseInfo
	{
		public string auth_hash_code;
		public UserInfo user_info;
	}

	public class MstBillingStatus
	{
		public int reward_status = 0;
        public int status = 0;
        public int ad_status = 0;
        public int ca_status = 0;
        public int mt_status = 0;
        public int at_status = 0;
        public int az_status = 0;
        public int pt_status = 0;
		public List<MstChargePoint> mst_charge_points;
	}

	public class MstChargePoint
	{
		public string product_id;
		public int point = 0;
	}

    public class MstTeamBattleNotice
    {
        public int id = 0;
        public string message;
    }

    public class Feed
    {
        public int no = 0;
        public int id = 0;
        public string val1;
        public string val2;
        public string val3;
    }

    public class Hooting
    {
        public int no = 0;
        public string message;
    }

	// 持ってるだけで給付が受けられるアイテムの追加パラメータを拡張した型
	public class UserTeamOsAtkPossessions : UserConsumptionPossessions
	{
		/// <summary>
		/// Only these two ints are added, so a list of UserConsumptionPossessions can hold these
		/// items too.
		/// </summary>
		public int effect_period = 0;
		public int effect_time = 0;
	}
}
