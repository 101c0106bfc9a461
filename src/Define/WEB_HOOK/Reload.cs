/*
 * Defines the link name constant that is matched for a reload request.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct Reload		{ public const string LinkName  = "app_reload";}
}
