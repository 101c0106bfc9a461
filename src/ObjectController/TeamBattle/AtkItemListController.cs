/*
 * Manages the team battle list of attack consumables. It creates one item node per possession,
 * keyed by master item ID, and keeps the counts in step with the team battle model. It loads item
 * icons from the texture cache or downloads them. Each use is confirmed with a select dialog
 * before a throw is requested. Init builds the list once and hides it, and UpdateAndShowList
 * refreshes the counts and removes exhausted items before the base class shows the list.
 */
using System.Collections;
using System.Collections.Generic;
using API;
using GameManager;
using ResponceData;
using UnityEngine;
using Utils;

namespace ObjectController.TeamBattle
{
    public class AtkItemListController : BaseTeamItemListController
    {
        /// <summary>
        /// CreateList returns early after its first call, so repeated Init calls only hide the
        /// list.
        /// </summary>
        public void Init(List<UserTeamOsAtkPossessions> consumptionList)
        {
            CreateList(consumptionList);
            HideList();
        }

        public override void UpdateAndShowList()
        {
            var model = DataModelManager.Instance.TeamBattlesModel;
            var removeIDList = new List<int>();
            // Keys to drop are collected first because removing entries from a Dictionary while
            // enumerating its Keys throws.
            foreach (var key in ItemList.Keys)
            {
                // A count of 2 updates the node's text. A count of 0 marks the node for removal.
                var count = model.CalcAtkConsumptionCount(key);
                if (count > 0)
                {
                    ItemList[key].UpdateTexts(count);
                }
                else
                {
                    removeIDList.Add(key);
                }
            }
            foreach (var key in removeIDList)
            {
                Destroy(ItemList[key].gameObject);
                ItemList.Remove(key);
            }
            base.UpdateAndShowList();
        }

        public override void UseItem(ItemObjController itemObjCtrl)
        {
            var id = itemObjCtrl.MstItemID;
            var useCount = 1;
            var model = DataModelManager.Instance.TeamBattlesModel;
            // When the model returns no log, the list just hides and no dialog opens.
            var sendInfo = model.CreateThrowLog(id, useCount);
            if (sendInfo == null)
            {
                HideList();
                return;
            }
            // The input guard blocks other taps while the dialog is open. Only cancel turns it off
            // here. The use path leaves it on and hides the list.
            InputGuard.SetActive(true);
            // create confirm dialog
            var cacheUrl = Define.Path.Resources.DialogPrefabs + "/ConsumptionConfirmContent";
            var rect = ResourceManager.Instance.LoadAsset<RectTransform>(cacheUrl);
            var content = Instantiate(rect);
            var contentCtrl = content.GetComponent<ConsumptionConfirmContentController>();
            contentCtrl.CreateIcon(itemObjCtrl.GetRectTransform());
            var statusName = DataModelManager.Instance.TeamBattlesModel.CreateRecoveryStatusName(sendInfo.user_consumption_possession.id);
            contentCtrl.SetText(itemObjCtrl.ItemName, useCount, statusName);
            var dialogCtrl = UICtrl.RequestCreateSelectDialog();
            CreateConfirmDialog(dialogCtrl, content, () =>
                                {
                InputGuard.SetActive(false);
            },
                                () =>
            {
                HideList();
                UICtrl.RequestThrow(sendInfo);
            });
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public IEnumerator DownloadConsumptionTextures(List<UserTeamOsAtkPossessions> consumptionList)
        {
            foreach (var possession in consumptionList)
            {
                var uri = possession.item_path;
                // The file name is the SHA1 of the URL, so each URL maps to one stable cache file.
                var hashedFileName = BaseAPI.ConvSHA1(uri);
                // The lookup takes item_updated_at, which is stored again on download. Cache
                // entries are therefore tied to both the hash and the item's update time.
                var cachedTexture = TextureCacheManager.Instance.FindConsumption(hashedFileName, (long)possession.item_updated_at);
                if (cachedTexture != null)
                {
                    SetIconSprite(possession.mst_item_id, SpriteTool.CreateSprite(cachedTexture));
                }
                else
                {
                    // The coroutine yields on each download, so downloads run one after another,
                    // while cached icons are set without waiting. A failed download only logs, and
                    // that item is left without an icon.
                    yield return APIManager.Instance.CommonAPI.DownloadTexture(uri, (www) =>
                    {
                        TextureCacheManager.Instance.AddConsumption(hashedFileName, www, (long)possession.item_updated_at);
                        SetIconSprite(possession.mst_item_id, SpriteTool.CreateSprite(www.texture));
                    }, () => {
                        Debug.Log("dl failur");
                    });
                }
            }
        }

        /// <summary>
        /// IsListCreate makes this a one-time build. A later call keeps the old nodes even if the
        /// possession list has changed.
        /// </summary>
        protected void CreateList(List<UserTeamOsAtkPossessions> consumptionList)
        {
            if (IsListCreate)
            {
                return;
            }
            IsListCreate = true;
            ItemList = new Dictionary<int, ItemObjController>();
            var cacheUrl = Define.Path.Resources.CommonPrefabs + "/ItemNode";
            var itemNode = ResourceManager.Instance.LoadAsset<RectTransform>(cacheUrl);

            foreach (var consumption in consumptionList)
            {
                var createdItem = Instantiate(itemNode);
                createdItem.SetParent(Content.transform, false);
                var itemObjCtrl = createdItem.GetComponent<ItemObjController>();
                itemObjCtrl.Init(this, consumption);
                // Dictionary.Add throws on a duplicate key, so each possession must carry a
                // distinct mst_item_id.
                ItemList.Add(consumption.mst_item_id, itemObjCtrl);
            }
        }
    }
}
