/*
 * Defines the link name constant that is matched for a raid battle.
 */
using UnityEngine;

namespace Define.WEB_HOOK
{
	public struct RaidBattle		{ public const string LinkName  = "raid_battle";}
}
