/*
 * Holds the live state of one player-versus-enemy battle and changes it as attacks, skills, items
 * and elapsed time are applied. This state covers both sides' stats, the auto-recovery timers, the
 * battle clock, the attack log and the status. Nearly every change ends in SaveData, which writes
 * the persisted fields into the BattleSaveData singleton, and RestoreBattleInfoFromSaveData
 * rebuilds a battle from the same set. Time is kept as server seconds in BattleTime.ServerSync:
 * AjustServerTime or ResumeBattle set it and UpdateServerTimeAtDeltaTime advances it, and both the
 * countdown and auto-recovery are derived from it. Item use has two steps: CreateConsumpsionUseLog
 * stores a pending signed request, and RecoveryByConsumption later applies the stats the server
 * returned. CreateBattleResultInfo turns the final state into a hashed result payload.
 */
using System.Collections.Generic;
using API;
using ResponceData;
using SendData;
using UnityEngine;
using Utils;

namespace Model
{
    /// <summary>
    /// One instance models one battle. The fields copied in SaveData and LoadData move as a unit,
    /// so a new field that must survive a restore has to be added to both methods.
    /// </summary>
    public class PlayerBattleInfoModel : BaseDataModel
    {
        #region field

        private ResponceData.PlayerInfo _playerInfo;
        private ResponceData.EnemyInfo _enemyInfo;
        private ResponceData.UserAutoRecoveryTimes _autoRecoverys;
        private BattleParams _battleParams;

        /// <summary>
        /// Each attack overwrites this and the two log builders read it, so a log has to be built
        /// right after the attack it describes. It is not saved.
        /// </summary>
        private string LastUseSkillName;
        /// <summary>
        /// Cleared at the start of every CalcDamage call. An evaded attack returns before
        /// CalcDamage, which leaves the previous value in place, but the log builders check for
        /// zero damage first.
        /// </summary>
        private bool _isCritical;
        /// <summary>
        /// Set by the RecoverPlayer* methods, both from item use and from auto-recovery, so it
        /// reflects whichever recovery ran last.
        /// </summary>
        private ItemRecoveryType _lastRecoveryType;
        private int _lastRecoveryValue;

        /// <summary>
        /// Holds ServerSync, which is fractional because frame deltas are added to it, plus the
        /// battle Start and the whole-second times of the next HP, MP and act recovery tick. It is
        /// persisted.
        /// </summary>
        private BattleTimeStruct BattleTime;
        /// <summary>
        /// Not persisted. Restore and ResumeBattle recompute it from BattleTime.Start, ServerSync
        /// and the battle params.
        /// </summary>
        private float _remaningTime;
        /// <summary>
        /// Counts total turns and the hits landed by each side, and becomes battle_log in the
        /// result payload.
        /// </summary>
        private BattleLog BattleAttackLog;
        /// <summary>
        /// Both counters go up only when the skill hit did damage. CreateBattleResultInfo adds them
        /// onto the first equipped skill's use_count.
        /// </summary>
        private int PlayerSkillUseCount;
        private int EnemySkillUseCount;

        private string _revengeId;

        private ItemRecoveryType UseConsumptionType;

        /// <summary>
        /// Defaults to Initiarizing, the enum's zero value, until StartBattle sets OnBattle.
        /// </summary>
        private BattleStatus Status;
        /// <summary>
        /// Set only after a successful restore. StartBattle reads it to keep the saved start time.
        /// </summary>
        private bool IsSaveDataLoaded;

        #endregion

        #region method

        public PlayerBattleInfoModel()
        {
            Debug.Log("create BattleDataModel instance");
            // A fresh battle gets an empty clock and an empty log. LoadData later replaces both
            // when a save is restored.
            BattleTime = new BattleTimeStruct();
            BattleAttackLog = new BattleLog();
        }

        /// <summary>
        /// Initiarizing is the default value. The last four members are the ones IsFinish treats as
        /// terminal, and CreateBattleResultInfo maps Win, Lose, Escape and TimeOut to result codes
        /// 1 to 4.
        /// </summary>
        public enum BattleStatus
        {
            Initiarizing = 0,
            OnBattle,
            Win,
            Lose,
            Escape,
            TimeOut,
        }

        public ItemRecoveryType LastItemRecoveryType
        {
            get { return _lastRecoveryType; }
        }

        public int LastItemRecoveryValue
        {
            get { return _lastRecoveryValue; }
        }

        public float RemainingTime
        {
            get { return _remaningTime; }
        }

        public string RevengeId
        {
            get { return _revengeId; }
            set { _revengeId = value; }
        }

        #region プレイヤー情報

        public ResponceData.PlayerInfo PlayerInfo
        {
            get { return _playerInfo; }
            set { _playerInfo = value; }
        }

        public ResponceData.UserAutoRecoveryTimes PlayerAutoRecoveryInfo
        {
            get { return _autoRecoverys; }
            set { _autoRecoverys = value; }
        }
        

        /// <summary>
        /// Returns the live list inside _playerInfo, so removing through this property changes the
        /// player's possessions directly.
        /// </summary>
        public List<UserConsumptionPossessions> PlayerItemInfos
        {
            get { return _playerInfo.user_consumption_possessions; }
        }

        public ResponceData.UserInfo PlayerStatusInfo
        {
            get { return _playerInfo.user_info; }
        }

        private List<UserSkillEquipments> PlayerSkillInfos
        {
            get { return _playerInfo.user_skill_equipments; }
        }

        #endregion

        #region 相手情報

        /// <summary>
        /// Write-only. The countdown in the time methods, the damage formula and
        /// CompareAuthHashCode all read the stored value.
        /// </summary>
        public BattleParams BattleParams
        {
            set { _battleParams = value; }
        }

        public EnemyInfo EnemyInfo
        {
            get { return _enemyInfo; }
            set { _enemyInfo = value; }
        }

        public ResponceData.UserInfo EnemyStatusInfo
        {
            get { return _enemyInfo.user_info; }
        }

        private List<UserSkillEquipments> EnemySkillInfos
        {
            get { return _enemyInfo.user_skill_equipments; }
        }

        public string PlayerThumbnailPath
        {
            get { return PlayerInfo.user_info.avatar_path; }
        }

        public string EnemyAvatarPath
        {
            get { return EnemyInfo.user_info.avatar_path; }
        }

        public string EnemyBikePath
        {
            get { return EnemyInfo.user_info.bike_path; }
        }

        public string EnemyBGPath
        {
            get { return EnemyInfo.user_info.bg_path; }
        }

        #endregion

        #region セーブデータ管理

        /// <summary>
        /// Writes every persisted field into BattleSaveData.Instance and then calls Save.
        /// LastUsedConsumption is not set here; the item methods manage it directly on the
        /// singleton.
        /// </summary>
        private void SaveData()
        {
            var data = BattleSaveData.Instance;
            data.PlayerInfo = _playerInfo;
            data.EnemyInfo = _enemyInfo;
            data.AutoRecoveryTimes = _autoRecoverys;
            data.BattleTime = BattleTime;
            data.BattleAttackLog = BattleAttackLog;
            data.BattleParams = _battleParams;
            data.Status = Status;
            data.PlayerSkillUseCount = PlayerSkillUseCount;
            data.EnemySkillUseCount = EnemySkillUseCount;
            data.RevengeId = _revengeId;
            data.Save();
        }

        /// <summary>
        /// Loads the save and recomputes the clock from server time. For example, with Z 3, Start
        /// 1000, unixTime 1100 and a 2500 ms delay, integer division adds 2 seconds, so ServerSync
        /// becomes 1102 and the remaining time is 180 - 102 = 78. Any exception during loading or
        /// this arithmetic, such as null params from an empty save, makes it return false.
        /// </summary>
        public bool RestoreBattleInfoFromSaveData(long unixTime, long connectionDelay_ms)
        {
            try
            {
                if (LoadData() == false)
                {
                    return false;
                }

                // Lets StartBattle keep the saved Start time instead of restarting the clock.
                IsSaveDataLoaded = true;

                // A finished battle keeps its saved ServerSync, so the remaining time shown is the
                // value at the moment it ended.
                if (IsFinish())
                {
                    // 再開したバトルが終わっていたら、自動回復処理なくていい。
                    _remaningTime = (float)(_battleParams.Z * 60 - (BattleTime.ServerSync - BattleTime.Start));
                    return true;
                }

                // サーバ時刻が中断時刻を過ぎていたら自動回復させる。
                // 待機完了時にはセーブされていないので、古い時間を使うと回復してしまうので気を付ける。
                BattleTime.ServerSync = unixTime + connectionDelay_ms / 1000;
                _remaningTime = (float)(_battleParams.Z * 60 - (BattleTime.ServerSync - BattleTime.Start));
            }
            catch (System.Exception)
            {
                return false;
            }

            // When time ran out while the game was away, the battle is stored as TimeOut and no
            // auto-recovery is granted.
            if (_remaningTime <= 0)
            {
                _remaningTime = 0;
                SaveBattleStatus(BattleStatus.TimeOut);
                return true;
            }

            // The battle is still running, so recovery ticks that fell due during the absence are
            // applied up to the new ServerSync.
            PlayerRecoverAutomatically();

            return true;
        }

        /// <summary>
        /// Copies each persisted field back from the singleton. If an assignment throws, the fields
        /// already assigned stay overwritten and false is returned.
        /// </summary>
        private bool LoadData()
        {
            try
            {
                var data = BattleSaveData.Instance;
                _playerInfo = data.PlayerInfo;
                _enemyInfo = data.EnemyInfo;
                _autoRecoverys = data.AutoRecoveryTimes;
                BattleTime = data.BattleTime;
                BattleAttackLog = data.BattleAttackLog;
                _battleParams = data.BattleParams;
                Status = data.Status;
                PlayerSkillUseCount = data.PlayerSkillUseCount;
                EnemySkillUseCount = data.EnemySkillUseCount;
                _revengeId = data.RevengeId;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        public void DeleteSaveData()
        {
            // Clears only the singleton. The fields held in memory by this instance are left
            // unchanged.
            BattleSaveData.Instance.Reset();
        }

        private void SaveBattleStatus(BattleStatus status)
        {
            // Each status change is persisted at once, so a restart right after a win, loss,
            // escape or timeout still sees the battle as over.
            Status = status;
            SaveData();
        }

        /**
         * ステータス確認
         */

        public bool IsFinish()
        {
            // Initiarizing and OnBattle are the only non-terminal states.
            if (Status == BattleStatus.Win ||
                Status == BattleStatus.Lose ||
                Status == BattleStatus.Escape ||
                Status == BattleStatus.TimeOut)
            {
                return true;
            }

            return false;
        }

        public bool IsEscape()
        {
            if (Status == BattleStatus.Escape)
            {
                return true;
            }

            return false;
        }

        public bool IsTimeOut()
        {
            if (Status == BattleStatus.TimeOut)
            {
                return true;
            }

            return false;
        }

        public bool IsPlayerWin()
        {
            if (Status == BattleStatus.Win)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only reports whether some stat is below its maximum and its next tick time has been
        /// reached. Applying the recovery is left to PlayerRecoverAutomatically.
        /// </summary>
        public bool IsPlayerRecoveryAutomatically()
        {
            if (PlayerStatusInfo.hp < PlayerStatusInfo.max_hp)
            {
                if (BattleTime.ServerSync >= BattleTime.NextHPRecovery)
                {
                    return true;
                }
            }

            if (PlayerStatusInfo.mp < PlayerStatusInfo.max_mp)
            {
                if (BattleTime.ServerSync >= BattleTime.NextMPRecovery)
                {
                    return true;
                }
            }

            if (PlayerStatusInfo.act < PlayerStatusInfo.max_act)
            {
                if (BattleTime.ServerSync >= BattleTime.NextActRecovery)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the Damage stored by the last enemy attack. It is 0 after an evasion, and it is
        /// also 0 when the player's hp was already 0.
        /// </summary>
        public bool IsPlayerEvasion()
        {
            return _playerInfo.user_info.Damage <= 0 ? true : false;
        }

        public bool IsEnemyEvasion()
        {
            return _enemyInfo.user_info.Damage <= 0 ? true : false;
        }

        public bool IsAttackCritical()
        {
            return _isCritical;
        }

        #endregion

        #region サーバー時間管理

        // 時間の調整を行う
        public void AjustServerTime(long connectionDelay_ms)
        {
            // The delay in milliseconds is integer-divided, so 1999 ms adds only 1 second, and the
            // int cast drops any fraction of ServerTime. Start is reset to this moment, which
            // restarts the battle clock.
            BattleTime.ServerSync = (int)(ServerTime + connectionDelay_ms / 1000);
            BattleTime.Start = BattleTime.ServerSync;

            // Needs _autoRecoverys to be set already, and _battleParams is needed for the next
            // line.
            CalcNextAutoRecoveryTimes();

            _remaningTime = (float)_battleParams.Z * 60;

            SaveData();
        }

        private void CalcNextAutoRecoveryTimes()
        {
            // Each next tick is the last recovery time, truncated to int, plus its span. For
            // example, hp_last_recovered_at 1000 with a 300-second span gives NextHPRecovery 1300.
            BattleTime.NextHPRecovery = (int)_autoRecoverys.hp_last_recovered_at +
                                        _autoRecoverys.hp_recovery_unit_seconds;
            BattleTime.NextMPRecovery = (int)_autoRecoverys.mp_last_recovered_at +
                                        _autoRecoverys.mp_recovery_unit_seconds;
            BattleTime.NextActRecovery = (int)_autoRecoverys.act_last_recovered_at +
                                         _autoRecoverys.act_recovery_unit_seconds;
        }

        public void UpdateServerTimeAtDeltaTime(float deltaTime)
        {
            // ServerSync advances on every call, even after the battle ends, so recovery timing
            // keeps tracking real time.
            BattleTime.ServerSync += deltaTime;

            if (Status == BattleStatus.OnBattle)
            {
                // The countdown runs only while OnBattle. Reaching zero clamps the value and
                // persists TimeOut once, because the status then stops matching OnBattle.
                _remaningTime -= deltaTime;

                if (_remaningTime <= 0)
                {
                    _remaningTime = 0;
                    SaveBattleStatus(BattleStatus.TimeOut);
                }
            }
        }

        /// <summary>
        /// Recomputes ServerSync and the remaining time from a fresh server time. Unlike a restore,
        /// it does no timeout check or auto-recovery here, so the value can be negative until the
        /// next UpdateServerTimeAtDeltaTime clamps it while OnBattle.
        /// </summary>
        public void ResumeBattle(long unixTime, long connectionDelay_ms)
        {
            BattleTime.ServerSync = unixTime + connectionDelay_ms / 1000;
            _remaningTime = (float)(_battleParams.Z * 60 - (BattleTime.ServerSync - BattleTime.Start));
        }

        #endregion

        #region バトルフロー管理
        /// <summary>
        /// ServerSync has to be set first, by AjustServerTime or a restore. Otherwise Start would
        /// copy an unset time.
        /// </summary>
        public void StartBattle()
        {
            // セーブデータがあるなら開始時刻が決まってるので調整しない
            if (!IsSaveDataLoaded)
            {
                // A restored battle already has its real Start, and overwriting it would give back
                // time that had already elapsed.
                BattleTime.Start = BattleTime.ServerSync;
            }

            SaveBattleStatus(BattleStatus.OnBattle);
        }

        public void IncrementTotalTurn()
        {
            // Only counts turns. The callers decide when a turn ends.
            BattleAttackLog.total_turn++;
        }


        public bool JudgePlayerAttackFirst()
        {
            // The side with the higher total_agi acts first.
            int speedBalance = PlayerInfo.user_info.total_agi - EnemyInfo.user_info.total_agi;
            if (speedBalance > 0)
            {
                return true;
            }
            else if (speedBalance < 0)
            {
                return false;
            }
            else // 敏捷が同じならランダム
            {
                // Range with int arguments excludes the maximum, so the draw is 1 to 10000. Values
                // 5001 to 10000 win, which is exactly half.
                bool isFirstAtter = UnityEngine.Random.Range(1, 10001) > 5000;
                return isFirstAtter;
            }
        }

        private static bool JudgeEvasion(ResponceData.UserInfo info)
        {
            // The sum of agi_rate and luck_rate is passed as the success rate of one roll, and
            // success means the attack misses this unit.
            float evasionRate = (float)(info.agi_rate + info.luck_rate);
            return Utils.Random.Instance.CheckSuccess(evasionRate);
        }

        public UserSkillEquipments FindPlayerSkillInfo()
        {
            if (_playerInfo.user_skill_equipments == null || _playerInfo.user_skill_equipments.Count <= 0)
            {
                return null;
            }

            // Only the first equipped skill is ever used by the player, even when several are
            // equipped.
            return PlayerInfo.user_skill_equipments[0];
        }

        public void StrikeEnemy()
        {
            // A zero-power, zero-cost skill sends a plain attack through the same path as skills.
            // It still spends one act.
            var skill = new UserSkillEquipments();
            skill.skill_pow = 0;
            skill.skill_mp = 0;

            UpdateWithAttackEnemy(skill);
            LastUseSkillName = "一撃";

            SaveData();
        }

        public UserSkillEquipments UsePlayersSkill()
        {
            if (_playerInfo.user_skill_equipments == null || _playerInfo.user_skill_equipments.Count <= 0)
            {
                return null;
            }

            // While MP is full the recovery clock is not advancing usefully, so it is restarted
            // from now. That makes the first refill after spending come one full span later
            // instead of at once from an old time.
            if (PlayerStatusInfo.mp >= PlayerStatusInfo.max_mp)
            {
                _autoRecoverys.mp_last_recovered_at = BattleTime.ServerSync;
                BattleTime.NextMPRecovery = (int)BattleTime.ServerSync + _autoRecoverys.mp_recovery_unit_seconds;
            }

            var skillInfo = FindPlayerSkillInfo();
            UpdateWithAttackEnemy(skillInfo);
            LastUseSkillName = skillInfo.skill_name + "Lv" + skillInfo.level;
            // Counted only when the skill actually did damage. An evaded skill still costs MP and
            // act.
            if (_enemyInfo.user_info.Damage > 0)
            {
                PlayerSkillUseCount++;
            }

            SaveData();
            return skillInfo;
        }

        private void UpdateWithAttackEnemy(ResponceData.UserSkillEquipments skill)
        {
            // 攻撃するなら行動力回復について考慮する必要がある
            if (PlayerStatusInfo.act >= PlayerStatusInfo.max_act)
            {
                _autoRecoverys.act_last_recovered_at = BattleTime.ServerSync;
                BattleTime.NextActRecovery = (int)BattleTime.ServerSync + _autoRecoverys.act_recovery_unit_seconds;
            }

            // The enemy's hp is resolved first. MP and act are then deducted whether or not the
            // attack was evaded.
            ReduceEnemyHP(skill.skill_pow);
            PlayerStatusInfo.mp -= skill.skill_mp;
            PlayerStatusInfo.act--;
        }

        public void AttackPlayer()
        {
            // An enemy with no skills always uses the plain attack.
            if (_enemyInfo.user_skill_equipments == null || _enemyInfo.user_skill_equipments.Count <= 0)
            {
                ReducePlayerHP();
                LastUseSkillName = "一撃";
                SaveData();
                return;
            }

            // The draw is 1 to 9999, and the modulo picks a plain attack when the result is 0.
            // With one skill, the modulo is 2, so the 4999 even draws are plain attacks and the
            // 5000 odd ones use the skill.
            var randomNum = UnityEngine.Random.Range(1, 10000);
            int randomSkill = randomNum % (EnemySkillInfos.Count + 1);
            if (randomSkill == 0)
            {
                ReducePlayerHP();
                LastUseSkillName = "一撃";
                SaveData();
                return;
            }

            // Whatever nonzero value was drawn, the enemy always uses its first skill.
            var skillInfo = _enemyInfo.user_skill_equipments[0];
            ReducePlayerHP(skillInfo.skill_pow);
            LastUseSkillName = skillInfo.skill_name + "Lv" + skillInfo.level;
            if (_playerInfo.user_info.Damage > 0)
            {
                EnemySkillUseCount++;
            }

            SaveData();
        }

        private void ReducePlayerHP(int skillPow = 0)
        {
            // On an evasion the recorded Damage is set to 0 and nothing else changes: no attack
            // count and no hp change.
            if (JudgeEvasion(PlayerInfo.user_info))
            {
                PlayerInfo.user_info.Damage = 0;
                return;
            }

            BattleAttackLog.enemy_user.total_attack_count++;

            // Same reasoning as for MP and act: if hp was full before this hit, the hp recovery
            // clock restarts from now.
            if (PlayerStatusInfo.hp >= PlayerStatusInfo.max_hp)
            {
                _autoRecoverys.hp_last_recovered_at = BattleTime.ServerSync;
                BattleTime.NextHPRecovery = (int)BattleTime.ServerSync + _autoRecoverys.hp_recovery_unit_seconds;
            }

            // Players below level 3 are passed as low-level, which rules out enemy critical hits
            // against them in CalcDamage.
            bool isLowLevelPlayer = false;
            if (_playerInfo.user_info.level < 3)
            {
                isLowLevelPlayer = true;
            }

            var damage = CalcDamage(EnemyStatusInfo, PlayerStatusInfo, skillPow, isLowLevelPlayer);
            // Damage equal to or above the remaining hp is lethal. Damage then records the hp
            // actually lost, hp becomes 0 and Lose is persisted.
            if (PlayerInfo.user_info.hp > damage)
            {
                PlayerInfo.user_info.hp -= damage;
                PlayerInfo.user_info.Damage = damage;
            }
            else
            {
                PlayerInfo.user_info.Damage = PlayerInfo.user_info.hp;
                PlayerInfo.user_info.hp = 0;
                SaveBattleStatus(BattleStatus.Lose);
            }
        }

        private void ReduceEnemyHP(int skillPow = 0)
        {
            // Mirrors ReducePlayerHP, but it has no low-level exemption, and a lethal hit persists
            // Win.
            if (JudgeEvasion(EnemyInfo.user_info))
            {
                EnemyInfo.user_info.Damage = 0;
                return;
            }

            BattleAttackLog.user.total_attack_count++;

            var damage = CalcDamage(PlayerStatusInfo, EnemyStatusInfo, skillPow);
            if (EnemyInfo.user_info.hp > damage)
            {
                EnemyInfo.user_info.hp -= damage;
                EnemyInfo.user_info.Damage = damage;
            }
            else
            {
                EnemyInfo.user_info.Damage = EnemyInfo.user_info.hp;
                EnemyInfo.user_info.hp = 0;
                SaveBattleStatus(BattleStatus.Win);
            }
        }

        /// <summary>
        /// Damage is (attack plus skill power) / A minus defence / B, times a random factor between
        /// C and D, rounded up. For example, atk 100, pow 20, A 2, def 40, B 4 and a factor of 1.1
        /// give (60 - 10) × 1.1 = 55. A result of zero or below returns 1 before the critical
        /// check.
        /// </summary>
        private int CalcDamage(ResponceData.UserInfo attacker, ResponceData.UserInfo defender, int skillPow,bool isLowLevel=false)
        {
            _isCritical = false;

            float attackerAtk = attacker.battle_atk + skillPow;
            float defenderDef = defender.battle_def;
            // The float overload of Random.Range includes both ends of the range.
            float random = UnityEngine.Random.Range((float)_battleParams.C, (float)_battleParams.D);
            float damage = ((attackerAtk / (float)_battleParams.A - defenderDef / (float)_battleParams.B) * random);
            if (damage <= 0)
            {
                return 1;
            }
            // Casting hp to float before dividing avoids integer division. Otherwise any hp below
            // the maximum would give 0 percent.
            float hpMaxxRate = ((float)attacker.hp / attacker.max_hp) * 100;
            // No critical roll happens while the attacker's hp percentage is above E, or for a
            // low-level defender. For example, 30 of 100 hp is 30, which rolls only if E is 30 or
            // more.
            if (hpMaxxRate > (float)_battleParams.E || isLowLevel)
            {
                return Mathf.CeilToInt(damage);
            }
            else
            {
                // The chance is F plus the attacker's luck_rate. On success the damage is
                // multiplied by a factor between G and H before being rounded up.
                var criticalRate = (float)(_battleParams.F + attacker.luck_rate);
                bool isCritical = Utils.Random.Instance.CheckSuccess(criticalRate);
                if (!isCritical)
                {
                    return Mathf.CeilToInt(damage);
                }

                _isCritical = true;
                float multiplyValue = UnityEngine.Random.Range((float)_battleParams.G, (float)_battleParams.H);
                return Mathf.CeilToInt(damage * multiplyValue);
            }
        }

        /// <summary>
        /// Builds Unity rich-text lines from the enemy's recorded Damage, the shared critical flag
        /// and the last skill name. Zero damage gives the evasion message.
        /// </summary>
        public string CreatePlayerAttackLog()
        {
            var damage = EnemyInfo.user_info.Damage;
            var player = $"<color=#6699ff>{PlayerStatusInfo.name}</color>";
            var enemy = $"<color=#ff3333>{EnemyStatusInfo.name}</color>";

            if (damage <= 0)
            {
                return $"{player}の攻撃が{enemy}にギリギリかわされた…\n";
            }

            if (_isCritical)
            {
                return $"{player}の{LastUseSkillName}！\n" + $"  急所に当たった！\n" + $"  {enemy}に{damage}のダメージを与えた！\n";
            }
            else
            {
                return $"{player}の{LastUseSkillName}！\n" + $"  {enemy}に{damage}のダメージを与えた！\n";
            }
        }

        /// <summary>
        /// Same as the player log but reads the player's Damage, so it has to run right after
        /// AttackPlayer.
        /// </summary>
        public string CreateEnemyAttackLog()
        {
            var damage = PlayerInfo.user_info.Damage;
            var player = $"<color=#6699ff>{PlayerStatusInfo.name}</color>";
            var enemy = $"<color=#ff3333>{EnemyStatusInfo.name}</color>";

            if (damage <= 0)
            {
                return $"{enemy}の攻撃を{player}が華麗にかわした！\n";
            }

            if (_isCritical)
            {
                return $"{enemy}の{LastUseSkillName}！\n" + $"  急所に当たった！\n" +
                       $"  {player}が{damage}のダメージを受けた！\n";
            }
            else
            {
                return $"{enemy}の{LastUseSkillName}！\n" + $"  {player}が{damage}のダメージを受けた！\n";
            }
        }

        /// <summary>
        /// Chooses the stack that expires soonest through FindItemInfo and the stat from the
        /// effect_type prefix. It returns null when the item is missing, the stat is already full
        /// or the prefix is not recognised. Stats and counts are left unchanged until
        /// RecoveryByConsumption runs.
        /// </summary>
        public ConsumptionPossessionsUse CreateConsumpsionUseLog(int mstItemId, int useCount)
        {
            var info = FindItemInfo(mstItemId);
            if (info == null)
            {
                return null;
            }

            var player = _playerInfo.user_info;

            // Only the text before the first underscore is compared, so a value like "hp_10"
            // selects the hp case.
            string[] effectTypeCode = info.effect_type.Split('_');
            switch (effectTypeCode[0])
            {
                case "hp":
                    UseConsumptionType = ItemRecoveryType.HPRecovery;
                    if (player.hp >= player.max_hp)
                    {
                        return null;
                    }

                    // The code 1, 2 or 3 passed here becomes the first character of the request
                    // token.
                    return RecordConsumptionUseLog(info, useCount, 1);

                case "mp":
                    UseConsumptionType = ItemRecoveryType.MPRecovery;
                    if (player.mp >= player.max_mp)
                    {
                        return null;
                    }

                    return RecordConsumptionUseLog(info, useCount, 2);

                case "act":
                    UseConsumptionType = ItemRecoveryType.ActRecovery;
                    if (player.act >= player.max_act)
                    {
                        return null;
                    }

                    return RecordConsumptionUseLog(info, useCount, 3);
            }

            return null;
        }

        /// <summary>
        /// Returns the pending item request persisted by RecordConsumptionUseLog, so it can be sent
        /// again after a restart. The user hash is refreshed and the auth hash is rebuilt over the
        /// same five values, using the stored stat snapshot and not the current stats.
        /// </summary>
        public ConsumptionPossessionsUse GetLastUsedConsumptionInfo()
        {
            var logInfo = BattleSaveData.Instance.LastUsedConsumption;
            if (logInfo == null)
            {
                return null;
            }

            logInfo.hash_code = BaseAPI.EncryptUserHash();
            logInfo.auth_hash_code = CreateAuthHashCode(new[]
            {
                logInfo.hash_code, logInfo.token,
                logInfo.user_info.hp.ToString(), logInfo.user_info.mp.ToString(), logInfo.user_info.act.ToString()
            });
            return logInfo;
        }

        public void DeleteLastUsedConsumptionInfo()
        {
            // Clears the pending request and then saves the rest of the battle with it.
            BattleSaveData.Instance.LastUsedConsumption = null;
            SaveData();
        }

        /// <summary>
        /// id is the possession row id, matched by FindConsumptionWithId, not the master item id.
        /// One item is taken from that stack, and the stack is removed when it reaches zero. Only
        /// then is the server's returned state applied.
        /// </summary>
        public void RecoveryByConsumption(int id, ResponceData.ConsumpsionUseInfo consumpsionInfo)
        {
            ResponceData.UserConsumptionPossessions useInfo = null;
            useInfo = FindConsumptionWithId(id);

            // ズル防止で先に消費してから回復
            if (useInfo == null)
            {
                return;
            }

            useInfo.item_count--;
            if (useInfo.item_count <= 0)
            {
                PlayerItemInfos.Remove(useInfo);
            }

            var player = _playerInfo.user_info;
            var resultInfo = consumpsionInfo.user_info;
            // The first stat, checked in the order hp, mp, act, that the server reports higher
            // than the local value is raised by the difference. The RecoverPlayer* methods then
            // clamp it to the maximum. When neither hp nor mp differs, the act difference is used.
            if (player.hp < consumpsionInfo.user_info.hp)
            {
                RecoverPlayerHP(resultInfo.hp - player.hp);
            }
            else if (player.mp < resultInfo.mp)
            {
                RecoverPlayerMP(resultInfo.mp - player.mp);
            }
            else
            {
                RecoverPlayerAct(resultInfo.act - player.act);
            }

            // The request has been settled, so the pending copy is dropped and the whole battle is
            // saved.
            BattleSaveData.Instance.LastUsedConsumption = null;
            SaveData();
        }

        /// <summary>
        /// Returns false while the stat matching the item's prefix is still below its maximum. When
        /// the stat is full, or the prefix is none of the three, it drops the pending request,
        /// saves and returns true.
        /// </summary>
        public bool IsStatusRecovered(ResponceData.UserConsumptionPossessions itemInfo)
        {
            if (itemInfo.effect_type.StartsWith("hp"))
            {
                if (_playerInfo.user_info.hp < _playerInfo.user_info.max_hp)
                {
                    return false;
                }
            }
            else if (itemInfo.effect_type.StartsWith("mp"))
            {
                if (_playerInfo.user_info.mp < _playerInfo.user_info.max_mp)
                {
                    return false;
                }
            }
            else if (itemInfo.effect_type.StartsWith("act"))
            {
                if (_playerInfo.user_info.act < _playerInfo.user_info.max_act)
                {
                    return false;
                }
            }

            BattleSaveData.Instance.LastUsedConsumption = null;
            SaveData();
            return true;
        }

        #endregion

        public ResponceData.UserConsumptionPossessions FindItemInfo(int mstItemId)
        {
            ResponceData.UserConsumptionPossessions use = null;

            // Among stacks of the given master id, the one with the smallest expired_at wins, and
            // the first one found wins a tie. A stack with expired_at 0 compares lower than any
            // positive value, so it is preferred.
            foreach (var item in PlayerItemInfos)
            {
                if (item.mst_item_id == mstItemId)
                {
                    if (use == null)
                    {
                        use = item;
                    }
                    else if (item.expired_at < use.expired_at)
                    {
                        use = item;
                    }
                }
            }

            return use;
        }

        #region 回復アイテム管理

        private void DeleteExpiredConsumptions()
        {
            var consumptions = _playerInfo.user_consumption_possessions;
            // Walking backwards lets RemoveAt run without shifting elements that have not been
            // checked yet. A stack is removed only when expired_at is positive and earlier than
            // the current time.
            for (int i = consumptions.Count - 1; i >= 0; i--)
            {
                if (consumptions[i].expired_at > 0 && consumptions[i].expired_at < TimeUtil.CurrentTime())
                {
                    consumptions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes expired and empty stacks from the player's real list. It returns fresh copies
        /// merged by master item id, with counts summed, so the summing leaves the real stacks
        /// untouched. For example, stacks of the same item with counts 2 and 3 give one entry with
        /// count 5.
        /// </summary>
        public List<UserConsumptionPossessions> FindValidConsumptions()
        {
            var consumptions = _playerInfo.user_consumption_possessions;
            var retList = new List<UserConsumptionPossessions>();
            for (int i = consumptions.Count - 1; i >= 0; i--)
            {
                // 有効期限切れと中身切れも削除
                if ((consumptions[i].expired_at > 0 && consumptions[i].expired_at < TimeUtil.CurrentTime()) || consumptions[i].item_count <= 0)
                {
                    consumptions.RemoveAt(i);
                }
                else if (retList.Count == 0)
                {
                    // Because the loop runs from the end, each merged entry keeps the other fields
                    // of the last matching stack in the list.
                    retList.Add(CopyConsumption(consumptions[i]));
                }
                else // 同じアイテムを一つにカウントしようとしている
                {
                    bool wasFound = false;
                    foreach (var item in retList)
                    {
                        if (item.mst_item_id == consumptions[i].mst_item_id)
                        {
                            item.item_count += consumptions[i].item_count;
                            wasFound = true;
                            break;
                        }
                    }

                    if (wasFound)
                    {
                        continue;
                    }

                    retList.Add(CopyConsumption(consumptions[i]));
                    
                }
            }
            
            return retList;
        }

        public string CreateRecoveryStatusName(int mstItemId)
        {
            var info = FindItemInfo(mstItemId);
            if (info == null)
            {
                return string.Empty;
            }

            // The prefixes here include the underscore. An unrecognised type falls back to a
            // generic status label.
            if (info.effect_type.StartsWith("hp_"))
            {
                return "HP";
            }
            else if (info.effect_type.StartsWith("mp_"))
            {
                return "気合";
            }
            else if (info.effect_type.StartsWith("act_"))
            {
                return "行動力";
            }

            return "ステータス";
        }

        public int CalcConsumptionCount(int mstItemId)
        {
            // Expired stacks are removed first, so they are not counted. The counts of every
            // remaining stack with that master id are added together.
            DeleteExpiredConsumptions();

            int totalValue = 0;
            foreach (var consumpsion in _playerInfo.user_consumption_possessions)
            {
                if (consumpsion.mst_item_id == mstItemId)
                {
                    totalValue += consumpsion.item_count;
                }
            }

            return totalValue;
        }

        /// <summary>
        /// Linear search by row id. It returns null when no stack matches.
        /// </summary>
        private ResponceData.UserConsumptionPossessions FindConsumptionWithId(int targetId)
        {
            foreach (var info in _playerInfo.user_consumption_possessions)
            {
                if (info.id == targetId)
                {
                    return info;
                }
            }

            return null;
        }

        private UserConsumptionPossessions CopyConsumption(UserConsumptionPossessions origin)
        {
            // Copies only the fields used for display and counting. id and expired_at keep their
            // default values in the copy.
            return new UserConsumptionPossessions
            {
                mst_item_id = origin.mst_item_id,
                item_count = origin.item_count,
                item_path = origin.item_path,
                item_updated_at = origin.item_updated_at,
                name = origin.name,
                effect_value = origin.effect_value,
                effect_type = origin.effect_type
            };
        }

        private void RecoverPlayerHP(int recoverValue)
        {
            // Clamps to the maximum. For example, hp 90 of 100 with 30 requested recovers 10, and
            // 10 is the value recorded as the last recovery.
            if (PlayerStatusInfo.hp + recoverValue > PlayerStatusInfo.max_hp)
            {
                recoverValue = PlayerStatusInfo.max_hp - PlayerStatusInfo.hp;
            }

            PlayerStatusInfo.hp += recoverValue;
            _lastRecoveryType = ItemRecoveryType.HPRecovery;
            _lastRecoveryValue = recoverValue;
        }

        private void RecoverPlayerMP(int recoverValue)
        {
            if (PlayerStatusInfo.mp + recoverValue > PlayerStatusInfo.max_mp)
            {
                recoverValue = PlayerStatusInfo.max_mp - PlayerStatusInfo.mp;
            }

            PlayerStatusInfo.mp += recoverValue;
            _lastRecoveryType = ItemRecoveryType.MPRecovery;
            _lastRecoveryValue = recoverValue;
        }

        private void RecoverPlayerAct(int recoverValue)
        {
            if (PlayerStatusInfo.act + recoverValue > PlayerStatusInfo.max_act)
            {
                recoverValue = PlayerStatusInfo.max_act - PlayerStatusInfo.act;
            }

            PlayerStatusInfo.act += recoverValue;
            _lastRecoveryType = ItemRecoveryType.ActRecovery;
            _lastRecoveryValue = recoverValue;
        }

        public void PlayerRecoverAutomatically()
        {
            // Each stat is handled separately. A stat that gains anything has its last-recovery
            // time set to the current ServerSync, and the ref call has already moved its next tick
            // forward.
            int hpRecovery = CalcRecoveryValue(ref BattleTime.NextHPRecovery,
                _autoRecoverys.hp_recovery_unit_seconds, _autoRecoverys.hp_recovery_per_unit,
                PlayerStatusInfo.hp, PlayerStatusInfo.max_hp);
            if (hpRecovery > 0)
            {
                _autoRecoverys.hp_last_recovered_at = BattleTime.ServerSync;
                RecoverPlayerHP(hpRecovery);
            }

            int mpRecovery = CalcRecoveryValue(ref BattleTime.NextMPRecovery,
                _autoRecoverys.mp_recovery_unit_seconds, _autoRecoverys.mp_recovery_per_unit,
                PlayerStatusInfo.mp, PlayerStatusInfo.max_mp);
            if (mpRecovery > 0)
            {
                _autoRecoverys.mp_last_recovered_at = BattleTime.ServerSync;
                RecoverPlayerMP(mpRecovery);
            }

            int actRecovery = CalcRecoveryValue(ref BattleTime.NextActRecovery,
                _autoRecoverys.act_recovery_unit_seconds, _autoRecoverys.act_recovery_per_unit,
                PlayerStatusInfo.act, PlayerStatusInfo.max_act);
            if (actRecovery > 0)
            {
                _autoRecoverys.act_last_recovered_at = BattleTime.ServerSync;
                RecoverPlayerAct(actRecovery);
            }

            // Persists both the new stats and the advanced tick times, so a restart does not grant
            // the same ticks again.
            SaveData();
        }

        /// <summary>
        /// Adds one unit for each span that has elapsed and moves nextRecovery forward through the
        /// ref parameter. For example, next 1000, span 300, unit 5, time 1650 and status 80 of 100
        /// give 15, with next 1900. With status 92 it stops at the second tick, returns 8 and
        /// leaves next at 1600.
        /// </summary>
        private int CalcRecoveryValue(ref int nextRecovery, int recoverySpan_sec, int recoveryUnit, int currentStatus,
            int maxStatus)
        {
            // Truncated to whole seconds to match the integer tick times.
            var currentTime = (int)BattleTime.ServerSync;
            if (nextRecovery > currentTime)
            {
                return 0;
            }

            int recoveryTotalValue = 0;
            while (nextRecovery <= currentTime)
            {
                recoveryTotalValue += recoveryUnit;
                nextRecovery += recoverySpan_sec;

                bool isFullRecovery = (currentStatus + recoveryTotalValue) >= maxStatus;
                if (isFullRecovery)
                {
                    // Stops as soon as the stat would reach its maximum and returns the exact
                    // amount that fills it. Any remaining overdue ticks stay queued in
                    // nextRecovery.
                    return maxStatus - currentStatus;
                }
            }

            return recoveryTotalValue;
        }

        #endregion

        // ゲーム中に中断した場合。
        public void Escape()
        {
            // Persists Escape, after which IsFinish reports the battle as over.
            SaveBattleStatus(BattleStatus.Escape);
        }

        //サーバーからの初期化情報を弄っていないか判別するために、比較用のハッシュコードを作成する
        public bool CompareAuthHashCode(string authHashCode)
        {
            // user_info.paramAを連結した文字列
            var playerStatus = _playerInfo.user_info;
            // Joins, with the separator, the player's stats and skill values, the enemy's stats
            // and skill values, the recovery fields, and battle params A to L followed by Z with
            // no trailing separator. The string is hashed with BaseAPI.ConvSHA1 and compared to
            // the given code. It has to run before any stat changes, and the field order has to
            // match the code's producer exactly.
            var enemyStatus = _enemyInfo.user_info;
            var enemySkills = _enemyInfo.user_skill_equipments;
            var playerSkills = _playerInfo.user_skill_equipments;

            var auth = string.Empty;
            var sep = Define.String.AuthHashCode.Separator;

            auth += playerStatus.hp + sep;
            auth += playerStatus.mp + sep;
            auth += playerStatus.act + sep;
            auth += playerStatus.total_atk + sep;
            auth += playerStatus.total_def + sep;
            auth += playerStatus.total_agi + sep;
            auth += playerStatus.battle_atk + sep;
            auth += playerStatus.battle_def + sep;
            auth += playerStatus.battle_agi + sep;
            auth += playerStatus.agi_rate + sep;
            auth += playerStatus.luck_rate + sep;

            // user_skill_equipments.paramA + user_skill_equipments.paramB の連結
            if (playerSkills.Count > 0)
            {
                var skillParam = ExtractSkillAuthParams(playerSkills);
                // Two entries per skill, MP cost then power, in the order ExtractSkillAuthParams
                // returns them.
                for (int i = 0; i < playerSkills.Count * 2; i++)
                {
                    auth += skillParam[i] + sep;
                }
            }

            // enemy も同様
            auth += enemyStatus.hp + sep;
            auth += enemyStatus.mp + sep;
            auth += enemyStatus.act + sep;
            auth += enemyStatus.total_atk + sep;
            auth += enemyStatus.total_def + sep;
            auth += enemyStatus.total_agi + sep;
            auth += enemyStatus.battle_atk + sep;
            auth += enemyStatus.battle_def + sep;
            auth += enemyStatus.battle_agi + sep;
            auth += enemyStatus.agi_rate + sep;
            auth += enemyStatus.luck_rate + sep;

            // user_skill_equipments.paramA + user_skill_equipments.paramB の連結
            if (enemySkills.Count > 0)
            {
                var skillParam = ExtractSkillAuthParams(enemySkills);
                for (int i = 0; i < enemySkills.Count * 2; i++)
                {
                    auth += skillParam[i] + sep;
                }
            }

            // user_auto_recovery_times.paramA を連結
            auth += _autoRecoverys.hp_last_recovered_at + sep;
            auth += _autoRecoverys.hp_recovery_per_unit + sep;
            auth += _autoRecoverys.hp_recovery_unit_seconds + sep;
            auth += _autoRecoverys.mp_last_recovered_at + sep;
            auth += _autoRecoverys.mp_recovery_per_unit + sep;
            auth += _autoRecoverys.mp_recovery_unit_seconds + sep;
            auth += _autoRecoverys.act_last_recovered_at + sep;
            auth += _autoRecoverys.act_recovery_per_unit + sep;
            auth += _autoRecoverys.act_recovery_unit_seconds + sep;

            // battle_params.paramA を連結する
            auth += _battleParams.A + sep;
            auth += _battleParams.B + sep;
            auth += _battleParams.C + sep;
            auth += _battleParams.D + sep;
            auth += _battleParams.E + sep;
            auth += _battleParams.F + sep;
            auth += _battleParams.G + sep;
            auth += _battleParams.H + sep;
            auth += _battleParams.I + sep;
            auth += _battleParams.J + sep;
            auth += _battleParams.K + sep;
            auth += _battleParams.L + sep;
            auth += _battleParams.Z; // 最後以外にはSepをつける

            var createAuthHashCode = BaseAPI.ConvSHA1(auth);
            if (authHashCode == createAuthHashCode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A single skill is used as it is. Otherwise only the ids of the first two entries decide
        /// whether the whole list is read forwards or backwards, so it comes out in ascending id
        /// order. For example, ids [9, 4] are read as 4 then 9.
        /// </summary>
        private string[] ExtractSkillAuthParams(List<UserSkillEquipments> list)
        {
            var skillParams = new string[list.Count * 2];
            int index = 0;
            if (list.Count == 1) // スキルセットしていないならIDは見なくていい
            {
                skillParams[index++] = list[0].skill_mp.ToString();
                skillParams[index++] = list[0].skill_pow.ToString();
            }
            else if (list[0].id < list[1].id) // スキルセットしていてIDの番号が若い順なら
            {
                for (int i = 0; i < list.Count; i++)
                {
                    skillParams[index++] = list[i].skill_mp.ToString();
                    skillParams[index++] = list[i].skill_pow.ToString();
                }
            }
            else
            {
                for (int i = list.Count; i > 0; i--) // スキルセットしていてIDの番号が逆の順なら
                {
                    skillParams[index++] = list[i - 1].skill_mp.ToString();
                    skillParams[index++] = list[i - 1].skill_pow.ToString();
                }
            }

            return skillParams;
        }

        public BattleResultInfos CreateBattleResultInfo()
        {
            // A status of Initiarizing or OnBattle matches no case, so result keeps its default
            // value.
            var info = new BattleResultInfos();

            info.hash_code = BaseAPI.EncryptUserHash();
            switch (Status)
            {
                case BattleStatus.Win:
                    info.result = 1;
                    break;
                case BattleStatus.Lose:
                    info.result = 2;
                    break;
                case BattleStatus.Escape:
                    info.result = 3;
                    break;
                case BattleStatus.TimeOut:
                    info.result = 4;
                    break;
            }

            info.user_auto_recovery_times.act_last_recovered_at = (long)_autoRecoverys.act_last_recovered_at;
            info.user_auto_recovery_times.hp_last_recovered_at = (long)_autoRecoverys.hp_last_recovered_at;
            info.user_auto_recovery_times.mp_last_recovered_at = (long)_autoRecoverys.mp_last_recovered_at;

            // This adds the battle's skill uses onto the stored skill objects themselves, so
            // calling it a second time adds the counts again.
            if ( _enemyInfo.user_skill_equipments != null && _enemyInfo.user_skill_equipments.Count > 0)
            {
                _enemyInfo.user_skill_equipments[0].use_count += EnemySkillUseCount;
            }

            if (_playerInfo.user_skill_equipments != null && _playerInfo.user_skill_equipments.Count > 0)
            {
                _playerInfo.user_skill_equipments[0].use_count += PlayerSkillUseCount;
            }

            // Each side's equipped skills are attached as id and use_count pairs. A side with no
            // skills gets null.
            info.battle_log = BattleAttackLog;
            info.battle_log.enemy_user.user_skill_equipments = RecordEquippedSkillLog(_enemyInfo.user_skill_equipments);
            info.battle_log.user.user_skill_equipments = RecordEquippedSkillLog(_playerInfo.user_skill_equipments);

            info.user_info.act = _playerInfo.user_info.act;
            info.user_info.hp = _playerInfo.user_info.hp;
            info.user_info.mp = _playerInfo.user_info.mp;

            info.revenge_id = _revengeId;

            // Must run last, because the hash covers the fields filled in above.
            CreatAuthHashCode(info);

            return info;
        }

        /// <summary>
        /// Hashes the user hash, result, revenge id, the three recovery times, hp, mp, act and
        /// total turns. Player skills are appended only when present: one skill as id and
        /// use_count, two as the same pairs in ascending id order. Any skills after the second are
        /// left out.
        /// </summary>
        private void CreatAuthHashCode(BattleResultInfos info)
        {
            string auth = string.Empty;
            string sep = Define.String.AuthHashCode.Separator;

            auth += info.hash_code + sep;
            auth += info.result + sep;
            auth += info.revenge_id + sep;
            auth += info.user_auto_recovery_times.hp_last_recovered_at + sep;
            auth += info.user_auto_recovery_times.mp_last_recovered_at + sep;
            auth += info.user_auto_recovery_times.act_last_recovered_at + sep;
            auth += info.user_info.hp + sep;
            auth += info.user_info.mp + sep;
            auth += info.user_info.act + sep;
            auth += info.battle_log.total_turn;

            // Without player skills, no separator is added after total_turn, so the string ends on
            // the turn count.
            if (info.battle_log.user.user_skill_equipments == null ||
                info.battle_log.user.user_skill_equipments.Count <= 0)
            {
                // Skillがなくっても認証できるようにStringだけで認証
                info.auth_hash_code = BaseAPI.ConvSHA1(auth);
                return;
            }

            auth += sep;

            if (info.battle_log.user.user_skill_equipments.Count == 1)
            {
                auth += info.battle_log.user.user_skill_equipments[0].id + sep;
                auth += info.battle_log.user.user_skill_equipments[0].use_count;
                info.auth_hash_code = BaseAPI.ConvSHA1(auth);
                return;
            }

            var skill1 = info.battle_log.user.user_skill_equipments[0];
            var skill2 = info.battle_log.user.user_skill_equipments[1];
            // Swapping puts the lower id first, so the hash does not depend on the order in the
            // list.
            if (skill1.id > skill2.id)
            {
                var temp = skill2;
                skill2 = skill1;
                skill1 = temp;
            }

            auth += skill1.id + sep;
            auth += skill1.use_count + sep;
            auth += skill2.id + sep;
            auth += skill2.use_count;

            info.auth_hash_code = BaseAPI.ConvSHA1(auth);
        }

        private List<SendSkillEquipments> RecordEquippedSkillLog(List<ResponceData.UserSkillEquipments> skills)
        {
            // Returns null rather than an empty list, which CreatAuthHashCode treats as having no
            // skills.
            if (skills == null || skills.Count <= 0)
            {
                return null;
            }

            var result = new List<SendSkillEquipments>();
            foreach (var skill in skills)
            {
                var newSkill = new SendSkillEquipments();
                newSkill.id = skill.id;
                newSkill.use_count = skill.use_count;
                result.Add(newSkill);
            }

            return result;
        }

        private ConsumptionPossessionsUse RecordConsumptionUseLog(UserConsumptionPossessions useItem, int useCount,
            int effectTypeCode)
        {
            var logInfo = new ConsumptionPossessionsUse();
            var consumption = new SendConsumptionPossession();

            consumption.id = useItem.id;
            consumption.use_item_count = useCount;
            logInfo.user_consumption_possession = consumption;

            logInfo.hash_code = BaseAPI.EncryptUserHash();
            // The token is the effect code digit followed by the current milliseconds. For
            // example, code 2 at 12345 ms gives "212345".
            logInfo.token = string.Empty + effectTypeCode + TimeUtil.CurrentTimeMillis();

            // The snapshot is taken before any recovery, so the hash signs the stats the request
            // was made from.
            var playerInfo = _playerInfo.user_info;
            var info = new SendUserInfo();
            info.hp = playerInfo.hp;
            info.mp = playerInfo.mp;
            info.act = playerInfo.act;
            logInfo.user_info = info;

            var authCode = CreateAuthHashCode(new[]
            {
                logInfo.hash_code, logInfo.token,
                playerInfo.hp.ToString(), playerInfo.mp.ToString(), playerInfo.act.ToString()
            });

            logInfo.auth_hash_code = authCode;
            // Saved immediately with Save, not SaveData, so the pending request survives a restart
            // without rewriting the other battle fields.
            BattleSaveData.Instance.LastUsedConsumption = logInfo;
            BattleSaveData.Instance.Save();
            return logInfo;
        }

        #endregion
    }
}
