/*
 * Saved team battle state: pending recover and throw bodies, the battle id as a string, the
 * current hooting numbers and the IsGvE flag.
 */
using LitJson;
using UnityEngine;
using SendData;

namespace Utils
{
    public class TeamBattleSaveData : SavableSingleton<TeamBattleSaveData>
    {
        public TeamBattlesRecover TeamBattlesRecover;
        public TeamBattlesThrow TeamBattlesThrow;
        public string HstTeamBattleId;

        public int CurrentAtkHootingNo = 0;
        public int CurrentDefHootingNo = 0;

        public bool IsGvE = false;
	}
}
