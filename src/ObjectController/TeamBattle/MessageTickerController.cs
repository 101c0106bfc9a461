/*
 * Slides feed messages across the screen using a fixed pool of ticker objects plus one dedicated
 * hooting ticker. CreateTickers must finish first: it creates 10 pooled tickers, one per frame,
 * then the hooting ticker, all starting inactive. ShowMessage hands each entry of the model's
 * ticker feed to a free pooled ticker every 0.2 seconds. Each ticker moves in from x 900 to 0 in
 * 0.1 seconds, then OnCompleteMoveToCenter holds it for 1.8 seconds and moves it to -900. Finally
 * the ticker's own OnFinishShow deactivates it, returning it to the pool.
 */
namespace ObjectController.TeamBattle
{

	using System.Collections;
	using System.Collections.Generic;
	using Define;

	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;

	/// <summary>
	/// メッセージテロップコントローラ
	/// </summary>
	public class MessageTickerController : MonoBehaviour
	{

		/// <summary>
		/// guild_vs_guild_ticker_dialogParent
		/// </summary>
		[SerializeField]
		private RectTransform FeedMstParent;

		/// <summary>
		/// HootingMsgParent
		/// </summary>
		[SerializeField]
		private RectTransform HootingMsgParent;

		/// <summary>
		/// メッセージテロップオブジェクトリスト
		/// </summary>
		private List<MessageTickerObjController> MessageTickerList;

		/// <summary>
		/// ヒューティングメッセージテロップ
		/// </summary>
		private MessageTickerObjController HootingMessageTicker;

		private void Awake()
		{
			this.MessageTickerList = new List<MessageTickerObjController>();
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		/// <summary>メッセージ表示更新</summary>
		/// <returns>表示待ち時間</returns>
		public IEnumerator ShowMessage()
		{
			TeamBattlesModel model = DataModelManager.Instance.TeamBattlesModel;
			var feedList = model.CreateMessageTickerInfos();
			// A null or empty feed ends the coroutine without showing anything.
			if (feedList == null || feedList.Count <= 0)
			{
				yield break;
			}

			int index = 0;
			for (int i = 0; i < feedList.Count; )
			{
				// Finds the first inactive ticker; if all are busy, i is not advanced, and the
				// same entry is retried after the 0.2 second wait.
				for (int j = index; j < this.MessageTickerList.Count; ++j)
				{
					if (this.MessageTickerList[j].IsActive)
					{
						continue;
					}
					this.PrepareShow(this.MessageTickerList[j], feedList[i], i);
					++i;
					if (index >= this.MessageTickerList.Count)
					{
						index = 0;
					}
					break;
				}

				yield return new WaitForSeconds(0.2f);
			}
		}

		/// <summary>ヒューティングメッセージ表示</summary>
		public void ShowHootingMessage()
		{
			// A hooting message that arrives while the previous one is still on screen is dropped,
			// not queued.
			if (this.HootingMessageTicker.IsActive)
			{
				return;
			}
			this.PrepareShowHooting();
		}

		/// <summary>メッセージテロップ生成</summary>
		public IEnumerator CreateTickers()
		{
			ResourceManager resourcesMng = ResourceManager.Instance;
			RectTransform prefab = resourcesMng.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/Ticker");
			for (int i = 0; i < 10; ++i)
			{
				RectTransform rt = Instantiate(prefab);
				rt.SetParent(this.FeedMstParent, false);
				this.MessageTickerList.Add(rt.GetComponent<MessageTickerObjController>());
				this.MessageTickerList[i].Init();
				// Yields after each instantiation, spreading the 10 creations over separate
				// frames.
				yield return null;
			}

			RectTransform hootingRT = Instantiate(prefab);
			hootingRT.SetParent(this.HootingMsgParent, false);
			this.HootingMessageTicker = hootingRT.GetComponent<MessageTickerObjController>();
			this.HootingMessageTicker.Init();
		}

		/// <summary>
		/// テロップ表示準備
		/// </summary>
		/// <param name="messageTicker">メッセージテロップ</param>
		/// <param name="messageInfo">メッセージ情報</param>
		/// <param name="count">行数</param>
		private void PrepareShow(MessageTickerObjController messageTicker, MessageTickerInfoStruct messageInfo, int count)
		{
			// Rows stack downward by feed index, always entering from x 900: entry 0 starts at y
			// -100 and entry 2 at y -160.
			messageTicker.ShowMessage(messageInfo.message,
				messageInfo.color,
				new Vector3(900.0f, -30.0f * count - 100.0f, 0.0f));
			Hashtable hash = new Hashtable();
			hash.Add("x", 0.0f);
			hash.Add("time", 0.1f);
			hash.Add("islocal", true);
			// iTween calls this method by name on this object when the slide finishes, so the
			// string must match OnCompleteMoveToCenter.
			hash.Add("oncomplete", "OnCompleteMoveToCenter");
			hash.Add("oncompletetarget", this.gameObject);
			hash.Add("oncompleteparams", messageTicker.gameObject);
			hash.Add("easetype", iTween.EaseType.linear);
			iTween.MoveTo(messageTicker.gameObject, hash);
		}

		/// <summary>
		/// ヒューティングメッセージ表示準備
		/// </summary>
		private void PrepareShowHooting()
		{
			MessageTickerInfoStruct messageInfo = DataModelManager.Instance.TeamBattlesModel.CreateCurrentHootingMessage();
			// If there is no current hooting message, nothing is shown.
			if (string.IsNullOrEmpty(messageInfo.message))
			{
				return;
			}
			this.HootingMessageTicker.ShowMessage(messageInfo.message,
				messageInfo.color,
				new Vector3(900.0f, 150.0f, 0.0f));
			Hashtable hash = new Hashtable();
			hash.Add("x", 0.0f);
			hash.Add("time", 0.1f);
			hash.Add("islocal", true);
			hash.Add("oncomplete", "OnCompleteMoveToCenter");
			hash.Add("oncompletetarget", this.gameObject);
			hash.Add("oncompleteparams", this.HootingMessageTicker.gameObject);
			hash.Add("easetype", iTween.EaseType.linear);
			iTween.MoveTo(this.HootingMessageTicker.gameObject, hash);
		}

		/// <summary>
		/// 中央移動完了時処理
		/// </summary>
		/// <param name="messageTicker">メッセージテロップ</param>
		private void OnCompleteMoveToCenter(GameObject messageTicker)
		{
			// Total time on screen is 0.1 s moving in, 1.8 s of delay and 0.1 s moving out;
			// OnFinishShow is called on the ticker itself and resets it to inactive.
			Hashtable hash = new Hashtable();
			hash.Add("x", -900.0f);
			hash.Add("time", 0.1f);
			hash.Add("delay", 1.8f);
			hash.Add("islocal", true);
			hash.Add("oncomplete", "OnFinishShow");
			hash.Add("oncompletetarget", messageTicker);
			hash.Add("easetype", iTween.EaseType.linear);
			iTween.MoveTo(messageTicker, hash);
		}
	}

}
