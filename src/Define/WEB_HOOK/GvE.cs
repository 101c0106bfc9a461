/*
 * Defines the link name constant that is matched for a GvE battle.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct GvE		{ public const string LinkName  = "gve_battle";}
}
