/*
 * Shows or hides the reward buttons according to model flags. With rewards off, every button is
 * hidden and the coroutine stops. Otherwise the first button is shown if IsAppDriverEnabule is
 * true and the second if IsCARewardEnable is true, one frame apart.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameManager;

namespace WebController{
	public class RewardButtonListController : MonoBehaviour {
		
		[SerializeField]
		private RewardButtonController[] BtnCtrlArray;
		
		private PurchaseController PurchaseCtrl;
		
		public IEnumerator InitButtons(PurchaseController purchaseCtrl)
		{
			PurchaseCtrl = purchaseCtrl;
			Model.MngChargePointModel mngChargePointModel = DataModelManager.Instance.MngChargePointModel;
			
			if( !mngChargePointModel.IsRewardEnable() ){
				foreach(RewardButtonController ctrl in BtnCtrlArray){
					ctrl.gameObject.SetActive(false);
				}
				
				yield break;
			}
			
			
			// The array needs at least two entries; a button whose flag is false keeps its current
			// active state.
			if( mngChargePointModel.IsAppDriverEnabule() ){
				BtnCtrlArray[0].gameObject.SetActive(true );
			}
			
			yield return null;
			
			if( mngChargePointModel.IsCARewardEnable() ){
				BtnCtrlArray[1].gameObject.SetActive(true );
			}
		}
		
		public void SetSprite(Sprite sprite){
			foreach( RewardButtonController ctrl in BtnCtrlArray ){
				ctrl.SetSprite(sprite);
			}
		}
	}
}
