/*
 * Shows a selectable list of preset hooting messages and sends the one the user picks. Start loads
 * the dialog background sprite, builds one node per entry of the team battle model's user message
 * list, and hides the dialog. Clicking a node calls RequestShotMessage. That method disables the
 * hooting button through the parent's UIController, sends the text, hides the dialog and starts a
 * 2 second countdown. Update re-enables the button when the countdown runs out.
 */
namespace ObjectController.TeamBattle
{
	using System.Collections.Generic;
	using Define;

	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;

	/// <summary>
	/// ヒューティング選択コントローラ
	/// </summary>
	public class HootingMessageController : MonoBehaviour
	{

		/// <summary>
		/// 入力欄
		/// </summary>
		[SerializeField]
		private GameObject InputField;

		/// <summary>
		/// 背景
		/// </summary>
		[SerializeField]
		private GameObject BackGround;

		/// <summary>
		/// 内容
		/// </summary>
		[SerializeField]
		private GameObject Content;

		/// <summary>
		/// UIコントローラ
		/// </summary>
		private UIController UICtrl;

		/// <summary>
		/// ボタン無効待ち時間（秒）
		/// </summary>
		private float ButtonDisableSec = 0.0f;

		/// <summary>
		/// ヒューティング選択オブジェクトコントローラリスト
		/// </summary>
		private List<HootingMessageObjController> HootingMsgObjCtrlList = null;

		// Use this for initialization
		private void Awake()
		{
			// This object must sit directly under an object carrying UIController, because every
			// request here goes through it.
			this.UICtrl = this.transform.parent.GetComponent<UIController>();
		}

		// Use this for initialization
		void Start()
		{
			// The order is sprite, then list, then hide, so the dialog starts closed until
			// ShowList is called.
			this.LoadSprite();
			this.CreateList();
			this.HideList();
		}

		// Update is called once per frame
		void Update()
		{
			if (this.ButtonDisableSec > 0.0f)
			{
				this.ButtonDisableSec -= Time.deltaTime;
				// Enable is requested only on the frame the countdown drops below zero; after that
				// the outer check fails, so it fires once per send.
				if (this.ButtonDisableSec < 0.0f)
				{
					this.UICtrl.RequestEnableHootingButton();
				}
			}
		}

		/// <summary>
		/// 非表示
		/// </summary>
		public void HideList()
		{
			this.InputField.SetActive(false);
			this.BackGround.SetActive(false);
		}

		/// <summary>リスト生成</summary>
		private void CreateList()
		{
			this.HootingMsgObjCtrlList = new List<HootingMessageObjController>();
			TeamBattlesModel teamBattlesModel = DataModelManager.Instance.TeamBattlesModel;
			ResourceManager resourceMng = ResourceManager.Instance;
			RectTransform prefab = resourceMng.LoadAsset<RectTransform>(Define.Path.Resources.TeamBattlePrefabs + "/HootingNode");
			for (int i = 0; i < teamBattlesModel.UserHootingMessageList.Count; ++i)
			{
				RectTransform rt;

				rt = Instantiate(prefab);
				rt.SetParent(this.Content.transform, false);
				this.HootingMsgObjCtrlList.Add(rt.GetComponent<HootingMessageObjController>());
				// Each iteration adds exactly one controller, so index i in the list matches
				// message i in the model.
				this.HootingMsgObjCtrlList[i].Init(this, teamBattlesModel.UserHootingMessageList[i]);
			}
		}

		/// <summary>スプライトロード</summary>
		private void LoadSprite()
		{
			ResourceManager resourceMng = ResourceManager.Instance;
			this.BackGround.GetComponent<Image>().sprite = resourceMng.LoadAsset<Sprite>("gvg_hooting_dialog");
		}

		/// <summary>
		/// 表示
		/// </summary>
		public void ShowList()
		{
			this.InputField.SetActive(true);
			this.BackGround.SetActive(true);
		}

		/// <summary>ヒューティングリクエスト</summary>
		/// <param name="message">メッセージ</param>
		public void RequestShotMessage(string message)
		{
			this.UICtrl.RequestDisableHootingButton();
			this.ButtonDisableSec = 2.0f;
			this.UICtrl.RequestSendHootingMessage(message);
			this.HideList();
		}
	}

}
