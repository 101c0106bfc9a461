/*
 * Holds one Unity tag name as a string constant.
 */
namespace Define.Unity
{
	public struct Tag
	{
		#region 公開定数定義

		public static readonly string SceneController = "SceneController";

		#endregion
	}
}
