/*
 * Flag controller whose Init passes every argument unchanged to BasePlayerObjController.Init.
 */
using UnityEngine;

namespace ObjectController.TeamBattle
{
	/// <summary>
	/// 旗のオブジェクトコントローラクラス
	/// </summary>
	public class FlagObjController : BasePlayerObjController
	{
		public override void Init(string userCode, string name, Color color, Vector3 pos, float direction, int isAttacker, float hpBarRatio)
		{
			// 基底クラスの初期化
			base.Init(userCode, name, color, pos, direction, isAttacker, hpBarRatio);
		}
	}
}
