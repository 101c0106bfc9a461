/*
 * Groups key names as static readonly strings inside structs that have no instance members, one
 * struct per area: sound settings, login data, two sets of purchase records, error details, the
 * last resource catalog and a user info entry. The values are the names that stored or passed data
 * is looked up by. Editing a value makes anything written under the old name unreachable.
 */
namespace Define.DataKey
{
    /// <summary>
    /// Four mute flags come first, then three volume values. There is no volume key to go with
    /// IsVidMuteKey, and boot voice has only a mute key.
    /// </summary>
    public struct Config
    {
        #region 公開定数定義

        public static readonly string IsSEMuteKey    = "IS_SE_MUTE_KEY";
        public static readonly string IsBGMMuteKey   = "IS_BGM_MUTE_KEY";
        public static readonly string IsVidMuteKey   = "IS_VID_MUTE_KEY";
        public static readonly string IsVoiceMuteKey = "IS_VOICE_MUTE_KEY";

        public static readonly string BgmVolumeKey = "BGM_VOLUME_KEY";
        public static readonly string SeVolumeKey  = "SE_VOLUME_KEY";
        public static readonly string VoiceVolumeKey = "VOICE_VOLUME_KEY";

        public static readonly string IsBootVoiceMuteKey = "IS_BOOT_VOICE_MUTE_KEY";

        #endregion
    }

    public struct UserData
    {
        #region 公開定数定義

		public static readonly string UserCodeKey = "USER_CODE_KEY";
		public static readonly string PassWdKey   = "PASS_WD_KEY";

        #endregion
    }

    /// <summary>
    /// One key per receipt field for the IAP flow. BuyIntent below keeps a parallel IAB set with
    /// the same uuid, product id, price and cancel entries.
    /// </summary>
    public struct ReceiptData
    {
        #region 公開定数定義

        public static readonly string IAP_Uuid = "IAP_UUID_KEY";
        public static readonly string IAP_PId  = "IAP_PID_KEY";
        public static readonly string IAP_Receipt = "IAP_RECEIPT_KEY";
        public static readonly string IAP_TranId = "IAP_TRANID_KEY";
        public static readonly string IAP_Price   = "IAP_PRICE_KEY";
        public static readonly string IAP_Cancel  = "IAP_CANCEL_KEY";

        #endregion
    }

    /// <summary>
    /// Unlike ReceiptData, this set adds a signature key and an unconsumed product id key, and
    /// names its data entry Purchase_Data rather than Receipt.
    /// </summary>
    public struct BuyIntent
    {
        #region 公開定数定義

        public static readonly string IAB_Uuid = "IAB_UUID_KEY";
        public static readonly string IAB_PId  = "IAB_PID_KEY";
        public static readonly string IAB_Purchase_Data = "IAB_PURCHASE_DATA_KEY";
        public static readonly string IAB_DATA_SIGNATURE = "IAB_DATA_SIGNATURE_KEY";
        public static readonly string IAB_Price   = "IAB_PRICE_KEY";
        public static readonly string IAB_Unconsumed_PId = "IAB_UNCONSUMED_PID_KEY";
        public static readonly string IAB_Cancel  = "IAB_CANCEL_KEY";

        #endregion
    }

    public struct ErrData
    {
        #region 公開定数定義

        public static readonly string ErrorCode = "ERROR_CODE_KEY";
        public static readonly string ErrorMsg  = "ERROR_MSG_KEY";

        #endregion
    }

    public struct ResouceManagerData
    {
        #region 公開定数定義

        public static readonly string LastCatalog = "LAST_CATALOG_KEY";

        #endregion
    }

    /// <summary>
    /// This is the only value in the file not in the upper-case _KEY form; it is a dotted,
    /// file-like name.
    /// </summary>
    public struct KeyChain
    {
        #region 公開定数定義

        public static readonly string UserInfoKey = "calviria_furyo.info";

        #endregion
    }
}
