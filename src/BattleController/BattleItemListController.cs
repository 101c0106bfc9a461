/*
 * Battle item list. After the base refresh, it recomputes each item's remaining count from the
 * battle or raid model, updates its text, and removes entries at zero or below. UseItem asks the
 * scene controller to build a status name; the scene then calls ShowConfirmDialog, and pressing OK
 * hides the list and starts the recovery phase. SceneCtrl must be assigned before UseItem or
 * ShowConfirmDialog is called.
 */
using UnityEngine;
using System.Collections.Generic;

using Model;
using ObjectController;
using SceneController;

namespace BattleController
{
	public class BattleItemListController : BaseItemListController
	{
		private BaseBattleSceneController _sceneCtrl;
		/// <summary>
		/// This is write-only and is the only way _sceneCtrl gets set.
		/// </summary>
		public BaseBattleSceneController SceneCtrl
		{
			set { _sceneCtrl = value; }
		}

		private BattleSubPanelController SubPanelCtrl;

		protected override void Awake()
		{
			// The sub panel is taken from the parent before base.Awake runs.
			SubPanelCtrl = transform.parent.GetComponent<BattleSubPanelController>();
			base.Awake();
		}

		public void UpdateAndShowList(PlayerBattleInfoModel battleModel)
		{
			// 基底の更新＋表示処理
			base.UpdateAndShowList();

			// 所持数 - 消費数 <= 0 の場合は消去する
			List<int> deleteList = new List<int>();
			// Keys are collected first and removed after the loop, because ItemList cannot be
			// changed while foreach is enumerating it.
			foreach(var data in ItemList) {
				int calcValue = battleModel.CalcConsumptionCount(data.Key);
				if(calcValue > 0) {
					ItemList[data.Key].UpdateTexts(calcValue);
				} else {
					deleteList.Add(data.Key);
				}
			}
			DeleteElements(deleteList);
		}

		public void UpdateAndShowList(RaidBattlesModel raidBattlesModel)
		{
			base.UpdateAndShowList();

			List<int> deleteList = new List<int>();
			foreach(var data in ItemList) {
				int calcValue = raidBattlesModel.CalcConsumptionCount(data.Key);
				if(calcValue > 0) {
					ItemList[data.Key].UpdateTexts(calcValue);
				} else {
					deleteList.Add(data.Key);
				}
			}

			DeleteElements(deleteList);
		}

		public override void UseItem(ItemObjController itemObjCtrl)
		{
			// Each use consumes exactly one item.
			int itemUseCount = 1;
			_sceneCtrl.RequestCreateRecoveryStatusName(itemUseCount, itemObjCtrl);
		}

		public void ShowConfirmDialog(int itemUseCount, ItemObjController itemObjCtrl, string statusName)
		{
			// Input is blocked while the dialog is built and unblocked in the dialog's first
			// callback.
			InputGuard.SetActive(true);

			string prefabPath = Define.Path.Resources.DialogPrefabs + "/ConsumptionConfirmContent";
			var content = GameManager.ResourceManager.Instance.LoadAsset<RectTransform>(prefabPath);
			var obj = GameObject.Instantiate(content);

			var ContentCtrl = obj.GetComponent<ConsumptionConfirmContentController>();
			ContentCtrl.CreateIcon(itemObjCtrl.GetRectTransform());
			ContentCtrl.SetText(itemObjCtrl.ItemName, itemUseCount, statusName);
			var DialogCtrl = _sceneCtrl.CallCreateSelectDialog();
			CreateConfirmDialog(
				DialogCtrl,
				obj.GetComponent<RectTransform>(),
				() =>
				{
					// 開始時はダイアログの生成のみ
					InputGuard.SetActive(false);
				}, () =>
				{
					// OKを押したら回復する
					HideList();
					_sceneCtrl.StartRecoveryPhase(itemObjCtrl.MstItemID, itemUseCount);
				}
			);
		}

		public override void HideList()
		{
			// BlocksRaycastsを外してタップしても何も起こらないようにする
			base.HideList();
			SubPanelCtrl.BlocksRaycasts = false;
		}

		private void DeleteElements(List<int> deleteKeyList)
		{
			foreach(var key in deleteKeyList) {
				// Both the element's GameObject and its key are removed, so ItemList keeps no
				// destroyed entries.
				Destroy(ItemList[key].gameObject);
				ItemList.Remove(key);
			}
		}
	}
}
