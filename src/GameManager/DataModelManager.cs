/*
 * Keeps one instance of each shared data model, created by a plain C# singleton that is not tied
 * to any scene or GameObject. The first Instance access runs the constructor, which builds every
 * model, so no property is null unless a caller sets it so. The setters are public, so any screen
 * may replace a model, and every reader sees the replacement from then on.
 */
using Model;

namespace GameManager
{
    /// <summary>
    /// 各画面で共有するデータモデルを保持するシングルトン
    /// </summary>
    public class DataModelManager
    {
        #region SINGLETON

        private static DataModelManager _instance;

        /// <summary>
        /// The constructor is private, so Instance is the only way to get the models.
        /// </summary>
        private DataModelManager()
        {
            UserDataModel = new UserDataModel();
            UserLoginModel = new UserLoginModel();
            APPMenusModel = new APPMenusModel();
            PlayerBattleInfoModel = new PlayerBattleInfoModel();
            PlayerBattleResultModel = new PlayerBattleResultModel();
            UserConsumptionPossessionsUseModel = new UserConsumptionPossessionsUseModel();
            RaidBattlesModel = new RaidBattlesModel();
            TeamBattlesModel = new TeamBattlesModel();
            MngChargePointModel = new MngChargePointModel();
            BuyIntentModel = new BuyIntentModel();
        }

        public static DataModelManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataModelManager();
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Each property returns the same object to every screen until it is replaced.
        /// </summary>
        public UserDataModel UserDataModel { get; set; }
        public UserLoginModel UserLoginModel { get; set; }
        public APPMenusModel APPMenusModel { get; set; }
        public PlayerBattleInfoModel PlayerBattleInfoModel { get; set; }
        public PlayerBattleResultModel PlayerBattleResultModel { get; set; }
        public UserConsumptionPossessionsUseModel UserConsumptionPossessionsUseModel { get; set; }
        public RaidBattlesModel RaidBattlesModel { get; set; }
        public TeamBattlesModel TeamBattlesModel { get; set; }
        public MngChargePointModel MngChargePointModel { get; set; }
        public BuyIntentModel BuyIntentModel { get; set; }
    }
}
