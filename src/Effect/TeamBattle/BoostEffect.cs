using UnityEngine;

namespace Effect.TeamBattle
{
	/// <summary>
	/// ブーストエフェクトクラス。追従対象に付いて一度再生し、終わったら自身を削除する
	/// </summary>
	public class BoostEffect : MonoBehaviour
	{
		/// <summary>
		/// 再生時間（秒）
		/// </summary>
		private const float PLAY_TIME = 1f;

		/// <summary>
		/// 再生してからの経過時間
		/// </summary>
		private float ElapsedTime = 0f;

		/// <summary>
		/// 追従対象
		/// </summary>
		public RectTransform TargetRectTransform { get; set; }

		/// <summary>
		/// 追従対象からのずれ(再生方向の逆側にずらす)
		/// </summary>
		public Vector3 PosOffset { get; set; }

		private void LateUpdate()
		{
			ElapsedTime += Time.deltaTime;
			// 再生が終わったか、追従対象が消えたら削除する
			if (ElapsedTime >= PLAY_TIME || TargetRectTransform == null)
			{
				Destroy(gameObject);
				return;
			}
			transform.position = TargetRectTransform.position + PosOffset;
		}
	}
}
