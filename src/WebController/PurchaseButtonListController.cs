/*
 * Shows one purchase button per sellable product, filled with a title, a point amount and a price,
 * and passes the product id of a clicked button to PurchaseController. InitButtons first hides
 * every button. It then activates button i only for a product i whose points the model finds, and
 * yields a frame after each one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameManager;
using UnityEngine.UI;

namespace WebController{
	public class PurchaseButtonListController : MonoBehaviour {

		[SerializeField]
		private PurchaseButtonController[] BtnCtrlArray;

		private List<GoogleSkuInfo> GoogleSkuInfoList;

		private PurchaseController PurchaseCtrl;
		
		public IEnumerator InitButtons(PurchaseController purchaseCtrl)
		{
			PurchaseCtrl = purchaseCtrl;

			foreach( PurchaseButtonController ctrl in BtnCtrlArray ){
				ctrl.gameObject.SetActive(false);
			}
			
			Model.MngChargePointModel mngChargePointModel = DataModelManager.Instance.MngChargePointModel;

			// The sorted order decides which button shows which product.
			GoogleSkuInfoList = mngChargePointModel.SortProductList();

			for(int i = 0; i < GoogleSkuInfoList.Count; i++){
				
				string point = mngChargePointModel.SelectPointWithProductId(GoogleSkuInfoList[i].productId);
				
				// A product with no points leaves its button hidden.
				if( point == null ) continue;
				
				char[] separator = {' '};
				string[] splitedTitle = GoogleSkuInfoList[i].title.Split(separator);
				
				string title;
				
				// Titles are split on spaces: "X Y Z" gives "YZ" (the second and third words
				// joined with no space), while "X Y" gives "X".
				if(splitedTitle.Length > 2){
					title = splitedTitle[1] + splitedTitle[2];
					Debug.Log("title length > 2 and title is " + title);
				}else{
					title = splitedTitle[0];
					Debug.Log("title length <= 2 and title is " + title);
				}
				
				BtnCtrlArray[i].gameObject.SetActive(true);
				BtnCtrlArray[i].SetTexts(title, point, GoogleSkuInfoList[i].price);
				
				yield return null;
			}
		}

		public void SetSprite(Sprite sprite){
			foreach( PurchaseButtonController ctrl in BtnCtrlArray ){
				ctrl.SetSprite(sprite);
			}
		}
		
		public void OnClickBye(int id){
			// The id indexes the same sorted list, so button i buys GoogleSkuInfoList[i];
			// InitButtons must have run first.
			PurchaseCtrl.ByePoint(GoogleSkuInfoList[id].productId);
		}
		
	}
}
