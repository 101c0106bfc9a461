/*
 * Holds one battle's results: level-up data, earned rewards, the tutorial step and whether a raid
 * boss was found. It also turns these into experience-gauge values for each level step.
 * LevelupInfo and UserRewards must both be set before any Calc method or reward getter is called.
 * Experience values are treated as running totals, and next_levelup_exps is read as rising level
 * thresholds. CalcLevelupCount counts how many thresholds the new total reaches. The per-step
 * gauge methods take a levelupCount from 0 up to that count.
 */
namespace Model
{
	public class PlayerBattleResultModel : BaseDataModel
	{
		// ============================================================
		// constants and readonly value
		// ============================================================

		private const int GET_STATUS_POINTS = 3;


		// ============================================================
		// private field
		// ============================================================
		/// <summary>
		/// レベルアップ情報
		/// </summary>
		private ResponceData.LevelupInfo _levelupInfo;

		/// <summary>
		/// ユーザーの獲得報酬
		/// </summary>
		private ResponceData.UserRewards _userRewards;

		/// <summary>
		/// チュートリアルステップ
		/// </summary>
		private int _tutorialStep;

		/// <summary>
		/// raid boss を発見したかどうか
		/// </summary>
		private int _isRaidEncountered;

		/// <summary>
		/// raid boss のレベル
		/// </summary>
		private int _raidBossLevel;

		/// <summary>
		/// raid boss 名
		/// </summary>
		private string _raidBossName;


		// ============================================================
		// public property
		// ============================================================
		/// <summary>
		/// レベルアップ情報を取得する
		/// </summary>
		public ResponceData.LevelupInfo LevelupInfo
		{
			get { return _levelupInfo; }
			set { _levelupInfo = value; }
		}

		/// <summary>
		/// ユーザーの獲得報酬を設定する
		/// </summary>
		public ResponceData.UserRewards UserRewards
		{
			get { return _userRewards; }
			set { _userRewards = value; }
		}

		/// <summary>
		/// TutorialStep
		/// </summary>
		public int TutorialStep
		{
			set { _tutorialStep = value; }
		}

		/// <summary>
		/// タワーボスのレベル
		/// </summary>
		public int RaidBossLevel
		{
			get { return _raidBossLevel; }
			set { _raidBossLevel = value; }
		}

		/// <summary>
		/// タワーボスの名前
		/// </summary>
		public string RaidBossName
		{
			get { return _raidBossName; }
			set { _raidBossName = value; }
		}

		/// <summary>
		/// 獲得経験値
		/// </summary>
		public int GetExp
		{
			// Reads through _userRewards, so UserRewards must be set first.
			get { return _userRewards.get_exp; }
		}

		/// <summary>
		/// 獲得ゴールド
		/// </summary>
		public int GetGold
		{
			get { return _userRewards.get_gold; }
		}

		/// <summary>
		/// 獲得コイン
		/// </summary>
		public int GetCoin
		{
			get { return _userRewards.get_coin; }
		}

		/// <summary>
		/// 獲得アイテム数
		/// </summary>
		public int ItemCount
		{
			get { return _userRewards.get_items.Count; }
		}


		// ============================================================
		// public method
		// ============================================================
		/// <summary>
		/// タワーボス情報を解析する
		/// </summary>
		public void ParseRaidBossJSON(LitJson.JsonData jsonData)
		{
			try
			{
				// On failure, the catch block resets the flag to 0. The level and name fields then
				// keep whatever they held before.
				_isRaidEncountered = (int)jsonData["is_raid_encountered"];
				if (_isRaidEncountered == 1)
				{
					// The boss level and name are read only when the flag is 1.
					_raidBossLevel = (int)jsonData["mst_raid_boss"]["level"];
					_raidBossName = jsonData["mst_raid_boss"]["name"].ToString();
				}
			}
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogError("ParseRaidBossJSON failure: " + e.Message);
				_isRaidEncountered = 0;
			}
		}

		/// <summary>
		/// レベルアップしたかどうか
		/// </summary>
		public bool IsLevelup()
		{
			// Worked example: user_exp 120 and get_exp 100 give a total of 220. With thresholds
			// [150, 250, 400], only 150 is reached, so the count is 1 and this returns true.
			return this.CalcLevelupCount() > 0;
		}

		/// <summary>
		/// 次のシーンはチュートリアルのマイページかどうか
		/// </summary>
		public bool IsGoToMypge()
		{
			return _tutorialStep == 2;
		}

		/// <summary>
		/// タワーボスを発見したかどうか
		/// </summary>
		public bool IsRaidEncountered()
		{
			return _isRaidEncountered == 1;
		}

		/// <summary>
		/// 獲得したステータスポイント
		/// </summary>
		public int CalcGetStatusPoints()
		{
			// Each level gained gives 3 points, so the example above gives 3.
			return this.CalcLevelupCount() * GET_STATUS_POINTS;
		}

		/// <summary>
		/// 経験値ゲージアニメーション開始地点のexpを計算する
		/// </summary>
		public int CalcTweenBeginExp(int levelupCount)
		{
			// A zero or negative stored exp starts the gauge empty.
			if (_levelupInfo.user_exp <= 0)
			{
				return 0;
			}

			// Only the first step starts partway along the gauge. In the example this is 120 - 100
			// = 20. Every later step starts at 0.
			if (levelupCount <= 0)
			{
				// 1回目のレベルアッブ
				return _levelupInfo.user_exp - _levelupInfo.current_levelup_exp;
			}

			return 0;
		}

		/// <summary>
		/// 経験値ゲージアニメーション終了地点のexpを計算する
		/// </summary>
		public int CalcTweenEndExp(int levelupCount)
		{
			// The result is capped at the step's width. In the example, step 0 returns 50 and step
			// 1 returns 70.
			int addedExp = this.CalcAddedExp(levelupCount);
			int nextExp = this.CalcNextExp(levelupCount);
			if (addedExp >= nextExp)
			{
				return nextExp;
			}
			return addedExp;
		}

		/// <summary>
		/// 獲得した経験値の値を計算する
		/// </summary>
		public int CalcAddedExp(int levelupCount)
		{
			// Step 0 measures from the start of the current level. In the example this is 220 -
			// 100 = 120.
			if (levelupCount == 0)
			{
				return _levelupInfo.user_exp + _userRewards.get_exp - _levelupInfo.current_levelup_exp;
			}
			// A later step measures from the threshold before it. In the example, step 1 gives 220
			// - 150 = 70.
			return _levelupInfo.user_exp + _userRewards.get_exp - _levelupInfo.next_levelup_exps[levelupCount - 1].exp;
		}

		/// <summary>
		/// 次のlvに上がるために必要な経験値を計算する
		/// </summary>
		public int CalcNextExp(int levelupCount)
		{
			if (levelupCount == 0)
			{
				// levelupCount must be below next_levelup_exps.Count, because that index is read
				// here.
				return _levelupInfo.next_levelup_exps[0].exp - _levelupInfo.current_levelup_exp;
			}
			// Each step's width is the gap between two thresholds in a row. In the example, step 1
			// gives 250 - 150 = 100.
			return _levelupInfo.next_levelup_exps[levelupCount].exp - _levelupInfo.next_levelup_exps[levelupCount - 1].exp;
		}

		/// <summary>
		/// 経験値ゲージの割合を計算する
		/// </summary>
		public float CalcTweenBeginExpPercentage(int levelupCount)
		{
			if (_levelupInfo.user_exp <= 0)
			{
				return 0;
			}

			float todayExp;
			float nextExp;
			if (levelupCount <= 0)
			{
				// 1回目のレベルアッブ
				todayExp = _levelupInfo.user_exp - _levelupInfo.current_levelup_exp;
				nextExp = _levelupInfo.next_levelup_exps[0].exp - _levelupInfo.current_levelup_exp;
				// Both operands are float, so the division keeps the fraction. In the example this
				// is 20 / 50 = 0.4.
				return todayExp / nextExp;
			}
			return 0;
		}

		/// <summary>
		/// 経験値ゲージの割合を計算する
		/// </summary>
		public float CalcTweenEndExpPercentage(int levelupCount)
		{
			int addedExp = this.CalcAddedExp(levelupCount);
			int nextExp = this.CalcNextExp(levelupCount);
			// A step that was passed fills the gauge. In the example, step 0 gives 1 and step 1
			// gives 70 / 100 = 0.7.
			if (addedExp >= nextExp)
			{
				return 1f;
			}
			return (float)addedExp / (float)nextExp;
		}

		/// <summary>
		/// 次のレベルまでに必要な残り経験値を計算する
		/// </summary>
		public int CalcRemainingExp()
		{
			int curLvExp = _levelupInfo.user_exp + _userRewards.get_exp;
			// Returns the gap to the first threshold above the new total. In the example this is
			// 250 - 220 = 30.
			for (int i = 0; i < _levelupInfo.next_levelup_exps.Count; i++)
			{
				int nextLvExp = _levelupInfo.next_levelup_exps[i].exp;
				if (nextLvExp > curLvExp)
				{
					return nextLvExp - curLvExp;
				}
			}
			// Returns 0 when every threshold is already reached, or when the list is empty.
			return 0;
		}


		// ============================================================
		// private method
		// ============================================================
		/// <summary>
		/// 何レベルupしたか
		/// </summary>
		private int CalcLevelupCount()
		{
			// Thresholds equal to the total count as reached, because the test is strictly
			// greater.
			int curLvExp = _levelupInfo.user_exp + _userRewards.get_exp;
			for (int i = 0; i < _levelupInfo.next_levelup_exps.Count; i++)
			{
				int nextLvExp = _levelupInfo.next_levelup_exps[i].exp;
				if (nextLvExp > curLvExp)
				{
					return i;
				}
			}
			// If every threshold is reached, the count equals the list length. An empty list gives
			// 0.
			return _levelupInfo.next_levelup_exps.Count;
		}
	}
}
