using UnityEngine;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// 敵のオブジェクトコントローラクラス
	/// </summary>
	public class EnemyObjController : BasePlayerObjController {
		
	}
}
