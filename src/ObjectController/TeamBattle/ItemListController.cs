/*
 * Consumable item list for team battle. Showing the list refreshes each entry's remaining count
 * from the model and destroys entries that have reached zero. Using an item opens a confirmation
 * dialog; on yes, it hides the list and asks the UIController to recover with one unit. Start
 * makes the shortcut button non-interactable unless one of the two item IDs below is among the
 * consumptions.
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
	/// アイテムリストコントローラ
	/// </summary>
	public class ItemListController : BaseTeamItemListController
	{

		private const int CHICKEN_ITEM_ID = 6002001;
		private const int OLD_CHICKEN_ITEM_ID = 6002002;
		[SerializeField]
		private Button ItemShortcutButton;

		public override void UpdateAndShowList()
		{
			TeamBattlesModel teamBattlesModel = DataModelManager.Instance.TeamBattlesModel;
			// Keys are collected here and removed after the loop, because removing from a
			// Dictionary while enumerating it throws.
			List<int> deleteKeys = new List<int>();
			foreach (KeyValuePair<int, ItemObjController> item in this.ItemList)
			{
				int remCount = teamBattlesModel.CalcConsumptionCount(item.Key);
				if (remCount > 0)
				{
					this.ItemList[item.Key].UpdateTexts(remCount);
				}
				else
				{
					deleteKeys.Add(item.Key);
				}
			}
			foreach (int itemId in deleteKeys)
			{
				Destroy(this.ItemList[itemId].gameObject);
				this.ItemList.Remove(itemId);
			}
			base.UpdateAndShowList();
		}

		public override void UseItem(ItemObjController itemObjCtrl)
		{
			int itemId = itemObjCtrl.MstItemID;
			int itemUseCount = 1;
			// Blocks other input while the dialog is open; only the no path lowers the guard again
			// here.
			this.InputGuard.SetActive(true);

			string prefabPath = Define.Path.Resources.DialogPrefabs + "/ConsumptionConfirmContent";
			RectTransform prefab = ResourceManager.Instance.LoadAsset<RectTransform>(prefabPath);
			RectTransform rtContent = Instantiate(prefab);
			ConsumptionConfirmContentController contentCtrl = rtContent.GetComponent<ConsumptionConfirmContentController>();
			contentCtrl.CreateIcon(itemObjCtrl.GetRectTransform());
			contentCtrl.SetText(itemObjCtrl.ItemName,
				itemUseCount,
				DataModelManager.Instance.TeamBattlesModel.CreateRecoveryStatusName(itemId));

			SelectDialogObjController selDialogCtrl = this.UICtrl.RequestCreateSelectDialog();
			this.CreateConfirmDialog(selDialogCtrl,
				rtContent,
				//no
				() =>
				{
					this.InputGuard.SetActive(false);
				},
				//yes
				() =>
				{
					this.HideList();
					// itemUseCount is fixed at 1, so each confirmation consumes a single item.
					this.UICtrl.RequestRecover(itemId, itemUseCount);
				});
		}

		/// <summary>
		/// アイテムショートカットボタン
		/// </summary>
		public void OnClickItemShortcut()
		{
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void Start()
		{
			base.Start();
			this.DisableItemShortcutButton();
			this.BackGround.GetComponent<Image>().sprite = ResourceManager.Instance.LoadAsset<Sprite>("gvg_option_dialog");
		}

		/// <summary>
		/// アイテムショートカットボタン無効状態化
		/// </summary>
		private void DisableItemShortcutButton()
		{
			TeamBattlesModel dataModel = DataModelManager.Instance.TeamBattlesModel;
			// If either item is present, the button stays enabled; it is disabled only when
			// neither is found.
			if (dataModel.IsFindConsumption(OLD_CHICKEN_ITEM_ID))
			{
				return;
			}
			if (dataModel.IsFindConsumption(CHICKEN_ITEM_ID))
			{
				return;
			}
			this.ItemShortcutButton.interactable = false;
		}
	}
}
