/*
 * Short toast texts for charge success, recovery item use and raid help requests. The two raid
 * help messages have identical text.
 */
namespace Define.Toast
{
	public struct Message
	{
		#region 公開定数定義

		public static readonly string ChargeSuccess = @"ポイントを発行しました！";
        
		public static readonly string ConsumptionUseAlert = @"ステータスが全快だから回復しないぜ！";
		public static readonly string ConsumptionNotFound = @"回復アイテムを持っていないようだぜ！";

		public static readonly string AlreadyRequestedRaidHelp = @"救援の募集に失敗したぜ。";
		public static readonly string RaidHelpReqFailer = @"救援の募集に失敗したぜ。";

		#endregion

	}
}
