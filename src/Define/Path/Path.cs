/*
 * Names the parts of the save location for auth info, and the resource folder paths that textures
 * and prefabs are grouped under.
 */
namespace Define.Path
{
    public struct UserInfoSave
    {
        #region 公開定数定義

        /// <summary>
        /// The prefix begins with a slash and the file name with a dot, so the parts are meant to
        /// be joined without adding separators.
        /// </summary>
        public static readonly string AuthInfoSavePathPrefix = "/.bakutora";
        public static readonly string AuthInfoFileName       = ".conf";

        #endregion
    }

    public struct Resources
    {
        #region 公開定数定義

        public static readonly string Textures      = "Textures";
        public static readonly string Prefabs       = "Prefabs";
        /// <summary>
        /// Each prefab folder below is Prefabs plus a subfolder, so renaming Prefabs moves them
        /// all. They rely on Prefabs being declared above them.
        /// </summary>
        public static readonly string CommonPrefabs = Prefabs + @"/Common";
        public static readonly string MenuBarPrefabs = Prefabs + @"/MenuBar";
        public static readonly string DialogPrefabs = Prefabs + @"/Dialogs";
        public static readonly string BattlePrefabs = Prefabs + @"/Battle";
		public static readonly string TeamBattlePrefabs = Prefabs + @"/TeamBattle";
		public static readonly string RaidBattlePrefabs = Prefabs + @"/RaidBattle";

        #endregion
    }
}
