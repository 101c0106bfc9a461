using UnityEngine;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// 味方のオブジェクトコントローラクラス
	/// </summary>
	public class FriendObjController : BasePlayerObjController {
	}
}
