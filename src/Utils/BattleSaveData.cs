/*
 * Holds an ongoing battle's state as one saved singleton: fighters, timers, parameters, status,
 * timing, attack log, last item use, skill counts and revenge id. Nothing reaches storage until
 * Save is called.
 */
using ResponceData;
using Model;
using SendData;

namespace Utils
{
    public class BattleSaveData : SavableSingleton<BattleSaveData>
    {
        public PlayerInfo              PlayerInfo;
        public EnemyInfo               EnemyInfo;
        public UserAutoRecoveryTimes   AutoRecoveryTimes;
        public BattleParams            BattleParams;

        public PlayerBattleInfoModel.BattleStatus Status;
        public BattleTimeStruct        BattleTime;

        public BattleLog               BattleAttackLog;
        public ConsumptionPossessionsUse LastUsedConsumption;

        public int                     PlayerSkillUseCount;
        public int                     EnemySkillUseCount;

        public string                  RevengeId;
    }
}
