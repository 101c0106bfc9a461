using UnityEngine;
using UnityEngine.UI;

namespace Effect.TeamBattle
{
	/// <summary>
	/// ダメージ・回復の数値エフェクトクラス。数値を表示して上に浮かせ、時間が来たら非表示にする
	/// </summary>
	public class NumberTextEffect : MonoBehaviour
	{
		/// <summary>
		/// 表示時間（秒）
		/// </summary>
		private const float PLAY_TIME = 1f;

		/// <summary>
		/// 1秒間に浮く量
		/// </summary>
		private const float RISE_SPEED = 40f;

		/// <summary>
		/// 表示してからの経過時間
		/// </summary>
		private float ElapsedTime = 0f;

		/// <summary>
		/// 表示中フラグ。プールでは非表示のものが再利用される
		/// </summary>
		public bool IsActive
		{
			get { return gameObject.activeSelf; }
		}

		/// <summary>
		/// 数値エフェクトの再生
		/// </summary>
		/// <param name="pos">表示位置(ワールド座標)</param>
		/// <param name="number">表示する数値</param>
		/// <param name="color">文字色</param>
		public void Play(Vector3 pos, int number, Color color)
		{
			var text = GetComponent<Text>();
			text.text = number.ToString();
			text.color = color;
			transform.position = pos;
			ElapsedTime = 0f;
			gameObject.SetActive(true);
		}

		private void Update()
		{
			var pos = transform.localPosition;
			pos.y += RISE_SPEED * Time.deltaTime;
			transform.localPosition = pos;

			ElapsedTime += Time.deltaTime;
			if (ElapsedTime >= PLAY_TIME) { gameObject.SetActive(false); }
		}
	}
}
