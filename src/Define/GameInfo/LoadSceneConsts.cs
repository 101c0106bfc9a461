/*
 * Keeps the file name of the boot video as one string constant.
 */
namespace Define.GameInfo
{
    public struct LoadSceneConsts
    {
        #region 公開定数定義

        public static readonly string BOOT_MOVIE_NAME = "oirando_fixed-640-2.m4v";
        #endregion
    }
}
