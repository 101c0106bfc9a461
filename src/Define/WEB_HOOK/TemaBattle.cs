/*
 * Defines the link name constant that is matched for a team battle.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct TemaBattle		{ public const string LinkName  = "team_battle";}
}
