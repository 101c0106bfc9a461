namespace ObjectController.TeamBattle
{
	using Define;

	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;
	
	/// <summary>
	/// 外野情報UIコントローラ
	/// </summary>
	public class OutsiderInfoUIController : MonoBehaviour
	{
		/// <summary>
		/// OSテキストフォーマット
		/// </summary>
		private const string OS_TEXT_FORMAT = "出番まであと{0}人";
		
		/// <summary>
		/// 背景画像
		/// </summary>
		[SerializeField]
		private Image BGImage;
		
		/// <summary>
		/// 友達外野カウントテキスト
		/// </summary>
		[SerializeField]
		private Text FriendOutsiderCountText;
			
		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{
		}
		
		/// <summary>
		/// アウトサイダー更新
		/// </summary>
		/// <param name="selfOrder">自身オーダー</param>
		public void UpdateOutsiderCount(int selfOrder)
		{
			// A positive order shows how many players come before this one; zero or less hides the
			// whole panel.
			if (0 < selfOrder)
			{
				this.FriendOutsiderCountText.text = string.Format(OS_TEXT_FORMAT, selfOrder);
			}
			else
			{
	            this.BGImage.gameObject.SetActive(false);
			}
		}
	}

}
