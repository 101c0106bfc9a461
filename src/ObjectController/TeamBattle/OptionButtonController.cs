namespace ObjectController.TeamBattle
{
	using Define;

	using GameManager;
	using UnityEngine;
	using UnityEngine.UI;
	using Model;

	/// <summary>
	/// オプションボタンコントローラ
	/// </summary>
	public class OptionButtonController : MonoBehaviour
	{
		/// <summary>
		/// UIコントローラ
		/// </summary>
		private UIController UICtrl;

		/// <summary>
		/// 撤退ボタン
		/// </summary>
		[SerializeField]
		private Button EscapeButton;

		[SerializeField]
		private Button StatusDispButton;

		private void Awake()
		{
			// Assumes the parent holds the UIController.
			this.UICtrl = this.transform.parent.GetComponent<UIController>();
			// Starts on the "hide" image, matching the status display being shown.
			this.StatusDispButton.GetComponent<Image>().sprite = ResourceManager.Instance.LoadAsset<Sprite>("btn_gvg_status_hide");
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		/// <summary>
		/// 撤退ボタン無効化
		/// </summary>
		public void DisableEscapeButton()
		{
			this.EscapeButton.interactable = false;
		}

		/// <summary>
		/// 撤退ボタンクリック
		/// </summary>
		public void OnClickEscape()
		{
			this.UICtrl.RequestShowEscapeDialog();
		}

		/// <summary>
		/// ステータスボタンクリック
		/// </summary>
		public void OnClickStatusShowOrHide()
		{
			// The returned flag picks the sprite: true shows the "hide" image, false the "show"
			// image.
			if (this.UICtrl.RequestkStatusShowOrHide())
			{
				this.StatusDispButton.GetComponent<Image>().sprite = ResourceManager.Instance.LoadAsset<Sprite>("btn_gvg_status_hide");
			}
			else
			{
				this.StatusDispButton.GetComponent<Image>().sprite = ResourceManager.Instance.LoadAsset<Sprite>("btn_gvg_status_show");
			}
		}

	}

}
