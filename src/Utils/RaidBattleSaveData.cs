/*
 * Saved raid state: a help request flag, the raid battle id as an int (TeamBattleSaveData uses a
 * string), and the last item use.
 */
using LitJson;
using UnityEngine;
using SendData;

namespace Utils
{
    public class RaidBattleSaveData : SavableSingleton<RaidBattleSaveData>
    {
        public bool IsReqestHelp = false;
		public int HstRaidBattleId;

		public ConsumptionPossessionsUse LastUsedConsumption;
	}
}
