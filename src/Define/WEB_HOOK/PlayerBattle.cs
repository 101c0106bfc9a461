/*
 * Defines a link name plus its user-code and revenge-id query parameter keys.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct PlayerBattle { public const string LinkName  = "player_battle";
		public const string ParamUserCode = "user_code";
		public const string ParamRevengeId = "revenge_id";
	}
}
