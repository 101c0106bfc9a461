/*
 * Keeps an aura on its leader's RectTransform by copying that position every LateUpdate.
 */
using UnityEngine;

namespace Effect.TeamBattle
{
	/// <summary>
	/// リーダーのオーラエフェクトクラス。追従対象のリーダーに付いて回る
	/// </summary>
	public class LeaderAuraEffect : MonoBehaviour
	{
		/// <summary>
		/// 追従対象
		/// </summary>
		public RectTransform TargetRectTransform { get; set; }

		/// <summary>
		/// LateUpdate runs after every Update of the frame, so the aura follows moves made in this
		/// frame.
		/// </summary>
		private void LateUpdate()
		{
			// 追従対象が消えたら、削除されるまでその場に残る
			if (TargetRectTransform == null) { return; }
			transform.position = TargetRectTransform.position;
		}
	}
}
