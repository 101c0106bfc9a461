/*
 * Key parts and separators for building and encrypting user and auth hash strings. All three
 * structs use the same separator.
 */
namespace Define.String
{
    public struct UserHashCode
    {
        #region 公開定数定義

        /// <summary>
        /// This is also the first part of the key SavableSingleton uses for its saves, so changing
        /// it leaves earlier saves unreadable.
        /// </summary>
        public static readonly string MCRYPT_KEY = "XXXXXXXX"; //8文字
        public static readonly string Separator = "_|_";
        public static readonly string TimeFormt = "yyyyMMdd HH:mm:ss";

        #endregion
    }

    public struct AuthHashCode
    {
        #region 公開定数定義

        public static readonly string Separator = "_|_";

        #endregion
    }

    public struct ExternalInfoCode
    {
        #region 公開定数定義

        public static readonly string MCRYPT_KEY = "YYYYYYYY"; //8文字
        public static readonly string Separator  = "_|_";

        #endregion
    }
}
