/*
 * Drives the point purchase panel. Start fills in the description and hides the panel. Init, run
 * as a coroutine, shows a spinner and loads the purchase and reward button sprites together, then
 * applies them. It next sets up the purchase buttons and then the reward buttons, waiting for each
 * in turn, before it dismisses the spinner. Purchases and closing go through the Android billing
 * singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using GameManager;

namespace WebController{
	public class PurchaseController : MonoBehaviour {
		
		[SerializeField]
		private Text DescriptionText;
		[SerializeField]
		private PurchaseButtonListController BtnListCtrl;
		[SerializeField]
		private RewardButtonListController RewardListCtrl;
		
		/// <summary>
		/// Mirrors the active state set by Show and Hide.
		/// </summary>
		private bool _isShown = false;

		public bool IsShown{ get {return _isShown;} }
		
		void Start () {
			DescriptionText.text = Model.MngChargePointModel.GetChargeDescriptionText();
			
			Hide();
		}
		
		public IEnumerator Init(){
			
			DialogManager.Instance.ShowSpinnerDialog("読み込んでます...", false);
			
			ResourceManager resourceMng = ResourceManager.Instance;
			
			RMAsyncLoadHelper<string> rmAsyncLoadHelper = new RMAsyncLoadHelper<string>();
            
            string moneyBtnName = "btn_money";
            string rewordBtnName = "btn_reword";

            rmAsyncLoadHelper.Add(moneyBtnName, resourceMng.LoadAssetAsync<Sprite>(moneyBtnName));
            rmAsyncLoadHelper.Add(rewordBtnName, resourceMng.LoadAssetAsync<Sprite> (rewordBtnName));

            // Waits until both sprites have loaded before applying them.
            while ( !rmAsyncLoadHelper.IsDone )
            {
                yield return null;
			}

            BtnListCtrl.SetSprite(rmAsyncLoadHelper.Get<Sprite>(moneyBtnName).GetAsset());
            RewardListCtrl.SetSprite(rmAsyncLoadHelper.Get<Sprite>(rewordBtnName).GetAsset());

			// Both lists receive this controller so that their buttons can call ByePoint.
			yield return StartCoroutine(BtnListCtrl.InitButtons(this));
			
			yield return StartCoroutine(RewardListCtrl.InitButtons(this));
			
			DialogManager.Instance.DissmissSpinnerDialog();
		}
		
		public void Show(){
			_isShown = true;
			gameObject.SetActive(true);
		}
		
		public void Hide(){
			_isShown = false;
			gameObject.SetActive(false);
		}
		
		public void ByePoint(string productId){
			Billing.IABAndroidBilling.Instance.RequestPurchase(productId);
		}
		
		public void OnCrickClose(){
			// While billing reports IsProcessed, closing does nothing; otherwise the billing
			// process is finished.
			if( Billing.IABAndroidBilling.Instance.IsProcessed )
				return;
			
			Billing.IABAndroidBilling.Instance.FinishProcess();
		}
	}
}
