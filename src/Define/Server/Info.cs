/*
 * Server endpoints: the API domain, a separate asset domain with the Android asset bundle base,
 * page names on the server, the site top address and the billing license key.
 */
namespace Define.Server
{
	class Info
	{
		#region 公開定数定義

		public static readonly string Domain = @"http://game.example";     // アクセスするドメイン名

		public static readonly string AssetDomain = @"http://game.example"; 
		/// <summary>
		/// Ends with a slash, so a bundle name can follow directly.
		/// </summary>
		public static readonly string ResourceLoadBase = AssetDomain + "/asset_bundles/android/";

		public static readonly string TopPageFileName = @"top_pages";
		public static readonly string MyPageFileName = @"my_pages";
		public static readonly string SearchEnemyPageFileName = @"player_battles";
		/// <summary>
		/// The only page name here that includes a sub-path.
		/// </summary>
		public static readonly string StatusUpPageFileName = @"user_status/edit";
		public static readonly string TeamPageFileName = @"teams";
		public static readonly string RaidResultPageFileName = @"hst_raid_battles";

		#endregion
	}

	class Site
	{
		#region 公開定数定義
	
		public static readonly string TopUrl = @"http://site.example/sp/";

		#endregion
	}

	class Purchase
	{
		public static readonly string IABLicenseKey = @"YOUR_GOOGLE_PLAY_LICENSE_KEY";
	}
}
