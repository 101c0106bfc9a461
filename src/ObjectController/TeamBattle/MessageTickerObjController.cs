namespace ObjectController.TeamBattle
{
	using Define;

	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;

	/// <summary>
	/// メッセージテロップオブジェクトコントローラ
	/// </summary>
	public class MessageTickerObjController : MonoBehaviour
	{
		/// <summary>
		/// キャッシュRectTransform
		/// </summary>
		private RectTransform _cachedRectTransform;
		/// <summary>
		/// Fetched on first use and then cached.
		/// </summary>
		private RectTransform CachedRectTransform
		{
			get
			{
				if (this._cachedRectTransform == null)
				{
					this._cachedRectTransform = this.GetComponent<RectTransform>();
				}
				return this._cachedRectTransform;
			}
		}

		/// <summary>
		/// メッセージテキスト
		/// </summary>
		private Text _messageText;
		private Text MessageText
		{
			get
			{
				if (this._messageText == null)
				{
					this._messageText = this.GetComponent<Text>();
				}
				return this._messageText;
			}
		}

		/// <summary>
		/// 活性フラグ
		/// </summary>
		private bool _isActive = false;
		public bool IsActive
		{
			get { return this._isActive; }
		}

		/// <summary>
		/// メッセージ表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="color">色</param>
		/// <param name="pos">出力位置</param>
		public void ShowMessage(string message, Color color, Vector3 pos)
		{
			// The flag goes up before the text is set, so the pool sees this ticker as taken from
			// now on.
			this.gameObject.SetActive(true);
			this._isActive = true;
			this.MessageText.text = message;
			this.MessageText.color = color;
			this.CachedRectTransform.localPosition = pos;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init()
		{
			// Hides the ticker and marks it free for reuse.
			this.gameObject.SetActive(false);
			this._isActive = false;
		}

		/// <summary>
		/// 表示終了
		/// </summary>
		private void OnFinishShow()
		{
			// Called by iTween's oncomplete message by name, so it may be private.
			this.Init();
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}
	}

}
