/*
 * Two fixed external destinations: a store listing link and a support contact.
 */
namespace Define.ExternalServer
{
	public struct Store
	{
		public static readonly string URL = @"market://details?id=com.example.game";
	}

	public struct Support
	{
		public static readonly string URL = @"support@game.example";
	}
}
