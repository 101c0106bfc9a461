/*
 * Flies a thrown can in a straight line from where it was placed in the scene to a target, over
 * FLIGHT_TIME seconds, then hides it. Awake records that start point and hides the object, so
 * PlayEffect has to re-activate it before a coroutine can run on it.
 */
using UnityEngine;
using System.Collections;

namespace Effect.TeamBattle
{
	/// <summary>
	/// 投擲アイテム(空き缶)のエフェクトクラス。投げた位置からターゲットまで飛んで消える
	/// </summary>
	public class EmptyCanEffect : MonoBehaviour
	{
		/// <summary>
		/// ターゲットまで飛ぶ時間（秒）
		/// </summary>
		private const float FLIGHT_TIME = 0.5f;

		/// <summary>
		/// 投げ始める位置(シーンに置かれた位置)
		/// </summary>
		private Vector3 StartPos;

		/// <summary>
		/// エフェクトの再生
		/// </summary>
		/// <param name="targetWorldPos">ターゲットの位置(ワールド座標)</param>
		public void PlayEffect(Vector3 targetWorldPos)
		{
			gameObject.SetActive(true);
			// Stopping any flight still running makes a new throw restart from StartPos and not
			// fight the old coroutine.
			StopAllCoroutines();
			StartCoroutine(Fly(targetWorldPos));
		}

		private void Awake()
		{
			StartPos = transform.position;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// 投げた位置からターゲットまで一定速度で飛ばし、着いたら非表示にする
		/// </summary>
		private IEnumerator Fly(Vector3 targetPos)
		{
			var move = targetPos - StartPos;
			for (float elapsedTime = 0f; elapsedTime < FLIGHT_TIME; elapsedTime += Time.deltaTime)
			{
				// Position is linear in elapsed time, e.g. at 0.25 s of 0.5 s the can is halfway
				// along move.
				transform.position = StartPos + move * (elapsedTime / FLIGHT_TIME);
				yield return null;
			}
			transform.position = targetPos;
			gameObject.SetActive(false);
		}
	}
}
