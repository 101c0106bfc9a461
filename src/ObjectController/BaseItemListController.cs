using UnityEngine;
using UnityEngine.UI;
using SceneController;
using GameManager;
using System.Collections.Generic;
using System;
using System.Collections;
using API;

namespace ObjectController {
	
	/// <summary>
	/// Base for item lists built from the user's consumables. Init creates one ItemNode per
	/// consumable under Content, keyed by master item id in ItemList, and then hides the list;
	/// UpdateAndShowList opens it again. DownloadConsumptionTextures sets icons through ItemList,
	/// so CreateList must have run first. Selecting an item calls UseItem, which subclasses
	/// override.
	/// </summary>
	public class BaseItemListController : MonoBehaviour {
		
		[SerializeField]
		protected GameObject InputField;
		
		[SerializeField]
		protected GameObject InputGuard;
		
		[SerializeField]
		protected GameObject BackGround;
		
		[SerializeField]
		protected GameObject Content;
		
		// アイテムIDとそのコントローラ
		// BattleSceneControllerで、見栄え部分を担うBattleItemListControllerはキャラのコンスーマブルしか管理してないので
		// それはこれでOK
		// プロフィールシーンで、フレンド調査のコンスーマブルを管理するためのやつ
		protected Dictionary<int, ItemObjController> ItemList;
		
		// リストは作成済みか
		protected bool IsListCreate;

		public BaseItemListController()
		{
		}
		
		/// <summary>
		/// リストを作成する
		/// </summary>
		/// <param name='consumptionList'>
		/// 使用可能アイテム一覧
		/// </param>
		public virtual void Init(List<ResponceData.UserConsumptionPossessions> consumptionList) {
			CreateList(consumptionList);
			HideList();
		}
		
		/// <summary>
		/// リストを更新して表示する
		/// </summary>
		public virtual void UpdateAndShowList() {
			// リストを開く
			InputField.SetActive(true);
			BackGround.SetActive(true);
		}

		/// <summary>
		/// 使用可能アイテムを一括ダウンロード
		/// </summary>
		/// <param name='consumptionList'>
		/// 使用可能アイテム一覧
		/// </param>
		public IEnumerator DownloadConsumptionTextures(List<ResponceData.UserConsumptionPossessions> consumptionList) {
			// 使役コンスーマブル
			foreach (ResponceData.UserConsumptionPossessions consumption  in consumptionList) {
				// The cache key comes from the item id and the URL is the item's path. A cached icon
				// is used unless it is older than item_updated_at.
				string cacheKey = "consumption_" + consumption.mst_item_id.ToString();
				string url = consumption.item_path;

				// On a cache hit the icon is set immediately and the download is skipped.
				Texture2D cached = TextureCacheManager.Instance.FindConsumption(cacheKey, (long)consumption.item_updated_at);
				if (cached != null) {
					SetIconSprite(consumption.mst_item_id, Utils.SpriteTool.CreateSprite(cached));
					continue;
				}
				// Each download runs as a separate coroutine, and this method ends at yield break
				// without waiting for them, so icons appear as downloads finish. A failure only
				// logs and leaves the icon unchanged.
				StartCoroutine(APIManager.Instance.CommonAPI.DownloadTexture(url, delegate(WWW www) {
					// キャッシュに追加
					TextureCacheManager.Instance.AddConsumption(cacheKey, www, (long)consumption.item_updated_at);
					
					// リストに追加
					SetIconSprite(consumption.mst_item_id, Utils.SpriteTool.CreateSprite(www.texture));
				}, delegate() {
					Debug.Log("dl failur");
				}));
			}
			
			yield break;
		}

		/// <summary>
		/// アイテムを選択した際、どう挙動するかはサブクラスで実装する
		/// </summary>
		/// <param name='itemObjCtrl'>
		/// アイテムオブジェクトのコントローラー
		/// </param>
		public virtual void UseItem(ItemObjController itemObjCtrl) {
			
		}
		
		protected virtual void Awake() {
			// Awake needs BackGround assigned, because the sprite is loaded into its Image here.
			this.IsListCreate = false;
			// 背景インスペクタからわざと抜いてる、まばたき軽減のため
			BackGround.GetComponent<Image>().sprite = ResourceManager.Instance.LoadAsset<Sprite>("dialog_bg_item");
		}
		
		// Use this for initialization
		protected virtual void Start () {
		}
		
		// Update is called once per frame
		protected virtual void Update () {
		}

		/// <summary>
		/// リストを隠す
		/// </summary>
		public virtual void HideList() {
			this.InputField.SetActive(false);
			BackGround.SetActive(false);
			InputGuard.SetActive(false);
		}
		
		/// <summary>
		/// 確認ダイアログ生成
		/// </summary>
		protected void CreateConfirmDialog(SelectDialogObjController dialogCtrl, RectTransform contentRect, Action okAct, Action cancelAct) {
			dialogCtrl.SetContent(contentRect);
			dialogCtrl.CreateAndSetButtonImages("btn_itemcancel", "btn_itemuse");
			dialogCtrl.SetCallbacks(okAct, cancelAct);
		}
		
		// アイテムリストの作成
		protected void CreateList(List<ResponceData.UserConsumptionPossessions> consumptionList) {
			
			// すでに作られている場合は何もしない
			if (this.IsListCreate == true) return;
			// The flag is set before building, so a second Init keeps the first list and ignores
			// the new consumption list.
			this.IsListCreate = true;
			
			ItemList = new Dictionary<int, ItemObjController>();
			
			// コンテンツプレハブの読み込み
			ResourceManager manager = ResourceManager.Instance;
			string path = Define.Path.Resources.CommonPrefabs + "/ItemNode";
			RectTransform origin = manager.LoadAsset<RectTransform>(path);
			
			// アイテムリストを生成
			foreach (ResponceData.UserConsumptionPossessions consumption  in consumptionList) {
				RectTransform spawnItemObj = UnityEngine.Object.Instantiate(origin) as RectTransform;
				
				spawnItemObj.SetParent(this.Content.transform, false);
				ItemObjController itemObjCtrl = spawnItemObj.GetComponent<ItemObjController>();
				itemObjCtrl.Init(this, consumption);
				// Dictionary.Add throws on a duplicate mst_item_id, which stops the loop partway
				// with IsListCreate already true.
				ItemList.Add(consumption.mst_item_id, itemObjCtrl);
			}
		}

		// リスト内のアイテムアイコンを設定
		protected void SetIconSprite(int id, Sprite sp) {
			try {
				// An id missing from ItemList throws KeyNotFoundException, which is caught here
				// and logged.
				ItemList[id].IconSprite = sp;
			} catch(Exception e) {
				Debug.Log("id: " + id + " & sp: " + sp.name);
				Debug.LogError("SetIconSprite error: " + e.Message);
			}
		}
	}

}
