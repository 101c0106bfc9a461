namespace ObjectController.TeamBattle
{
	using Define;

	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;

	/// <summary>
	/// ヒューティングメッセージオブジェクトコントローラ
	/// </summary>
	public class HootingMessageObjController : MonoBehaviour
	{
		/// <summary>
		/// ヒューティングメッセージコントローラ
		/// </summary>
		private static HootingMessageController HootingMsgCtrl = null;

		/// <summary>
		/// ヒューティングメッセージテキスト
		/// </summary>
		[SerializeField]
		private Text HootingMessageText;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="hootingMsgCtrl">ヒューティングメッセージコントローラ</param>
		/// <param name="message">メッセージ</param>
		public void Init(HootingMessageController hootingMsgCtrl, string message)
		{
			// The field is static, so every node shares whichever controller called Init last.
			HootingMsgCtrl = hootingMsgCtrl;
			this.HootingMessageText.text = message;
		}

		/// <summary>メッセージクリック</summary>
		public void OnClickMessage()
		{
			// Sends the text shown on the node, which is the preset message given to Init.
			HootingMsgCtrl.RequestShotMessage(this.HootingMessageText.text);
		}
	}

}
