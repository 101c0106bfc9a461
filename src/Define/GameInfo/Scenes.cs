/*
 * Holds every scene name as a compile-time constant, so scene loads share one spelling instead of
 * repeating string literals across the code.
 */
using UnityEngine;

namespace Define.GameInfo{
	public struct Scenes{
		public const string LoadSceneName="LoadScene";
		public const string WebSceneName="WebScene";
		public const string BattleSceneName="BattleScene";
		public const string ErrorSceneName="ErrorScene";
		public const string TeamBattleSceneName="TeamBattleScene";
		public const string RegistSceneName="RegistScene";
		public const string ToTeamBattleSceneName="ToTeamBattleScene";
		public const string ToWebSceneName="ToWebScene";
	}
}
