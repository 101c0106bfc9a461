/*
 * Defines the link name constant that is matched for user registration.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct UserRegist        { public const string LinkName  = "user_regist";}
}
