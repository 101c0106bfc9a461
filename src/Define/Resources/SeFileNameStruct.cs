/*
 * Maps battle, raid and GvG sound-effect cues to their resource file names as constants, so
 * callers pick a cue by meaning rather than by file name.
 */
using UnityEngine;

namespace Define.Resources
{
	public struct SeFileNameStruct{
		public const string BATTLE_STRIKE	= "temp1001";// 打撃
		public const string BATTLE_SWING	= "free1001";// 攻撃を振った音（空振り etc）
		public const string BATTLE_SKILL_STRIKE	= "3006";	// スキル攻撃
		public const string BATTLE_EVASION		= "3015";	// 回避
		public const string BATTLE_RECOVERY	= "1024";// 回復
		public const string BATTLE_WIN	= "2005";// 勝利
		public const string BATTLE_SHUTTER_DOWN	= "5013";// バトル開始のシャッターが完全に下りた時
		public const string BATTLE_LOSE	= "6003";// バトル敗北
		/// <summary>
		/// Uses the same file as BATTLE_WIN, so both cues play the same sound.
		/// </summary>
		public const string BATTLE_LEVEL_UP	= "2005";// バトル勝利後のレベルアップの音
		public const string RAID_ALERT = "temp1002";

		/// <summary>
		/// GvG cues use names with an se_ prefix, unlike the numbered battle cues.
		/// </summary>
		public const string GVG_CALL = "se_call";
		public const string GVG_IDLING = "se_idling";
		public const string GVG_BOOST = "se_boost";
		public const string GVG_TRUMPET = "se_trumpet";
		public const string GVG_BOSS_DEAD = "se_boss_dead";
		public const string GVG_ATK_NORMAL = "se_boss_atk_normal";
		public const string GVG_EXPLOTION = "6001";
	}
}
