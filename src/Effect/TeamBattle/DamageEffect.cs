using UnityEngine;

namespace Effect.TeamBattle
{
	/// <summary>
	/// ダメージエフェクトクラス（攻撃が当たった位置に出るヒットエフェクト）
	/// </summary>
	public class DamageEffect : MonoBehaviour
	{
		/// <summary>
		/// 再生時間（秒）
		/// </summary>
		private const float PLAY_TIME = 0.5f;

		/// <summary>
		/// 残りの再生時間
		/// </summary>
		private float RemainingTime = 0f;

		/// <summary>
		/// 再生中フラグ。再生中でないものがプールから再利用される
		/// </summary>
		public bool IsActive
		{
			get { return RemainingTime > 0f; }
		}

		/// <summary>
		/// エフェクトの再生
		/// </summary>
		/// <param name="pos">再生位置(ワールド座標)</param>
		public void Play(Vector3 pos)
		{
			transform.position = pos;
			gameObject.SetActive(true);
			RemainingTime = PLAY_TIME;
		}

		private void Update()
		{
			if (RemainingTime <= 0f) { return; }

			// 再生時間が過ぎたら非表示にする
			RemainingTime -= Time.deltaTime;
			if (RemainingTime <= 0f) { gameObject.SetActive(false); }
		}
	}
}
