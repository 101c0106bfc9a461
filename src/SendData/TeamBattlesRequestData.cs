/*
 * Team battle request bodies. The throw body is the recover body plus a target user code, and the
 * ids and the attacker flag are strings.
 */
namespace SendData
{
	public class TeamBattlesRecover
	{
		public string auth_hash_code;
		public string hash_code;
		public string hst_team_battle_id;
		public string is_attacker;
		public string token;
		public SendConsumptionPossession user_consumption_possession;
	}

	public class TeamBattlesThrow : TeamBattlesRecover
	{
		public string target_user_code;
	}
}
