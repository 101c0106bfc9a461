/*
 * Defines the link name constant that is matched for a back action.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct Back		{ public const string LinkName  = "app_back";}
}
