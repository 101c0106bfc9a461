/*
 * Defines the link name constant that is matched for user reauthorization.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct UserReauthorize	{ public const string LinkName  = "user_reauthorize";}
}
