/*
 * Request bodies for battle results with their attack log and recovery times, for item use, and
 * for user registration and reauthorization. Each wrapper carries an auth_hash_code beside its
 * nested payload, mirroring the JSON structure.
 */
using System.Collections.Generic;

namespace SendData
{
	public class BattleResultInfos
	{
		public string hash_code; 
		public string auth_hash_code;
		public int result                          = 0;
		public SendAutoRecoveryTime user_auto_recovery_times;
		public BattleLog battle_log;
		public SendUserInfo user_info;
		public string revenge_id;

		/// <summary>
		/// Creates the nested objects up front so callers can set fields such as user_info.hp
		/// directly. revenge_id and both hash strings stay null.
		/// </summary>
		public BattleResultInfos()
		{
			user_auto_recovery_times = new SendAutoRecoveryTime();
			battle_log = new BattleLog();
			user_info = new SendUserInfo();
		}
	}

    public class BattleLog
    {
		public int total_turn = 0;
		public UserBattleLog enemy_user;
		public UserBattleLog user;

		public BattleLog ()
		{
			enemy_user = new UserBattleLog();
			user = new UserBattleLog();
		}
    }

	public class UserBattleLog
	{
		/// <summary>
		/// The empty constructor does not create this list, so it stays null until one is assigned.
		/// </summary>
		public int total_attack_count = 0;
		public List<SendSkillEquipments> user_skill_equipments;

		public UserBattleLog ()
		{
		}
	}

	public class SendUserInfo
	{
		public int act = 0;
		public int mp  = 0;
		public int hp  = 0;

		public SendUserInfo ()
		{
		}
	}

	public class SendSkillEquipments
	{
		public int id        = 0;
		public int use_count = 0;

		public SendSkillEquipments ()
		{
		}
	}

	public class SendAutoRecoveryTime
	{
		/// <summary>
		/// Times are long here, unlike the doubles in UserAutoRecoveryTimes. The int-to-long
		/// importer in SavableSingleton lets them load back from small JSON numbers.
		/// </summary>
		public long hp_last_recovered_at = 0;
		public long mp_last_recovered_at = 0;
		public long act_last_recovered_at = 0;

		public SendAutoRecoveryTime ()
		{
		}
	}

	public class ConsumptionPossessionsUse
	{
		public string auth_hash_code;
		public string hash_code;
		public string token;
		public SendUserInfo user_info;
		public SendConsumptionPossession user_consumption_possession;

		/// <summary>
		/// Unlike BattleResultInfos, this constructor leaves user_info and
		/// user_consumption_possession null, so both must be assigned before use.
		/// </summary>
		public ConsumptionPossessionsUse()
		{
		}
	}

	public class SendConsumptionPossession
	{
		public int id = 0;
		public int use_item_count = 0;

		public SendConsumptionPossession()
		{
		}
	}

	public class SenduserRegists
	{
		public string auth_hash_code;
		public SendUserRegistsUser user_info;
	}

	public class SendUserRegistsUser
	{
		public string name;
		public string os_div;
		public string device_hash;
		public string bike_type;
		public string gender;
	}

	public class SendUserReauthorizes
	{
		public string auth_hash_code;
		public ReauthorizeParam user_info;
	}
	
	public class ReauthorizeParam
	{
		public string user_code;
		public string reauthorize_code;
		public string os_div;
		public string device_hash;
	}
}
