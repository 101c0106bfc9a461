using UnityEngine;
using UnityEngine.UI;
using SceneController;
using Model;
using GameManager;
using ResponceData;


namespace ObjectController {
	/// <summary>
	/// One entry in an item list. Init stores the owning list, the master item id and the name from
	/// the consumable data, and shows the owned count. Clicking the entry hands it back to the
	/// list's UseItem, and the list sets its icon through IconSprite.
	/// </summary>
	public class ItemObjController : MonoBehaviour {
		
		// アイテムアイコン
		[SerializeField]
		protected Image Icon;
		
		// 持ってる数
		[SerializeField]
		protected Text PossessionCnt;
		
		// 自身のRectTransform
		protected RectTransform MyRectTransform;
		
		// リストコントローラー作成済みフラグ
		protected bool IsInit = false;
		
		// アイテム名
		protected string _itemName;
		
		// セーブデータで使う
		protected int _mstItemID;
		
		// アイテムのリスト！
		protected BaseItemListController ItemListCtrl;

		public ItemObjController ()
		{
		}

		public int MstItemID {
			get { return _mstItemID; }
		}

		public string ItemName {
			get { return _itemName; }
		}

		/// <summary>
		/// アイコン画像を設定
		/// </summary>
		/// <value>The icon sprite.</value>
		public Sprite IconSprite {
			set {
				Icon.sprite = value;
			}
		}

		/// <summary>
		/// 各パラメータ初期化
		/// </summary>
		/// <param name='consumption'>
		/// コンスーマブルのデータ
		/// </param>
		public virtual void Init(BaseItemListController itemListCtrl, UserConsumptionPossessions consumption) {
			// Only the first Init takes effect, so the id, name and list from that call are kept.
			if (IsInit == true) return;
			IsInit = true;
			
			// アイテムリストのコントローラ
			this.ItemListCtrl = itemListCtrl;
			
			// データからParse
			_mstItemID = consumption.mst_item_id;
			_itemName = consumption.name;
			
			// 所持してる数を表示
			UpdateTexts(consumption.item_count);
		}

		/// <summary>
		/// <para>RectTransformを取得</para>
		/// </summary>
		/// <returns>RectTransform</returns>
		public RectTransform GetRectTransform() {
			// Looked up on the first call and reused afterwards.
			if (MyRectTransform == null) {
				MyRectTransform = this.GetComponent<RectTransform>();
			}
			return MyRectTransform;
		}

		/// <summary>
		/// アイテムを選択した際の挙動
		/// </summary>
		public void OnClickUseItem() {
			// Init must have run first, otherwise ItemListCtrl is null.
			ItemListCtrl.UseItem(this);
		}

		/// <summary>
		/// アイテムの所持数表示を更新
		/// </summary>
		/// <param name='possessionCnt'>
		/// 所持数
		/// </param>
		public void UpdateTexts(int possessionCnt) {
			// 桁数に応じてフォントサイズを変える
			int fontsize;
			// The font shrinks as digits grow: up to 99 uses 28, 100 to 999 uses 22, and 1000 and
			// above uses 16; for example, 150 is shown at 22.
			if (possessionCnt > 999) {
				fontsize = 16;
			} else if (possessionCnt > 99) {
				fontsize = 22;
			} else {
				fontsize = 28;
			}
			
			PossessionCnt.fontSize = fontsize;
			PossessionCnt.text = possessionCnt.ToString();
		}
	}
}
