/*
 * Keeps purchase details in Unity PlayerPrefs so they persist across restarts: the constructor
 * loads every field, each setter updates its property and writes and saves its key at once, and
 * the static DeleteSaveData removes all keys. An empty string, or 0 for the cancel flag, marks a
 * value as absent.
 */
using UnityEngine;

namespace Model
{
	public class BuyIntentModel
	{
		public string Uuid { get; private set; }
		public string Pid { get; private set; }
		public string PurchaseData { get; private set; }
		public string DataSignature { get; private set; }
		public string Price { get; private set; }
		public string UnConsumedPid { get; private set; }
		/// <summary>
		/// Stored as an int because PlayerPrefs has no boolean type; 1 means canceled and the
		/// loaded default is 0.
		/// </summary>
		public int IsCanceled { get; private set; }
		
		public BuyIntentModel()
		{
			Debug.Log("create ReceiptData instance");
			// State is read only here, so later PlayerPrefs writes from elsewhere are not seen by
			// this object.
			LoadData();
		}
		
		public bool HasData()
		{
			// A missing key loads as string.Empty, so this stays false until SetUUID stores a
			// non-empty value.
			return Uuid != string.Empty;
		}
		
		public bool HasUnconsumedProductId()
		{
			return UnConsumedPid != string.Empty;
		}
		
		public bool IsPurchaseCanceled()
		{
			return IsCanceled == 1;
		}
		
		private void LoadData()
		{
			Uuid = PlayerPrefs.GetString(Define.DataKey.BuyIntent.IAB_Uuid, string.Empty);
			Pid = PlayerPrefs.GetString(Define.DataKey.BuyIntent.IAB_PId, string.Empty);
			PurchaseData = PlayerPrefs.GetString(Define.DataKey.BuyIntent.IAB_Purchase_Data, string.Empty);
			DataSignature = PlayerPrefs.GetString(Define.DataKey.BuyIntent.IAB_DATA_SIGNATURE, string.Empty);
			Price = PlayerPrefs.GetString(Define.DataKey.BuyIntent.IAB_Price, string.Empty);
			UnConsumedPid = PlayerPrefs.GetString(Define.DataKey.BuyIntent.IAB_Unconsumed_PId, string.Empty);
			IsCanceled = PlayerPrefs.GetInt(Define.DataKey.BuyIntent.IAB_Cancel, 0);
		}
		
		public void SetUUID(string uuid)
		{
			Debug.Log("SetUUID: " + uuid);
			
			Uuid = uuid;
			PlayerPrefs.SetString(Define.DataKey.BuyIntent.IAB_Uuid, uuid);
			// Saving at once writes the key to disk instead of waiting for a normal application
			// exit, so the value survives if the app is killed first.
			PlayerPrefs.Save();
		}
		
		public void SetProductId(string pid)
		{
			Debug.Log("SetProductId: " + pid);
			
			Pid = pid;
			PlayerPrefs.SetString(Define.DataKey.BuyIntent.IAB_PId, pid);
			PlayerPrefs.Save();
		}
		
		public void SetPurchaseData(string purchaseData)
		{
			Debug.Log("SetPurchaseData: " + purchaseData);
			
			PurchaseData = purchaseData;
			PlayerPrefs.SetString(Define.DataKey.BuyIntent.IAB_Purchase_Data, purchaseData);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// ユーザの購入証明の署名を取得
		/// </summary>
		/// <param name="dataSignature"></param>
		public void SetDataSignature(string dataSignature)
		{
			Debug.Log("SetDataSignature: " + dataSignature);
			
			DataSignature = dataSignature;
			PlayerPrefs.SetString(Define.DataKey.BuyIntent.IAB_DATA_SIGNATURE, dataSignature);
			PlayerPrefs.Save();
		}
		
		public void SetPrice(string price)
		{
			Price = price;
			PlayerPrefs.SetString(Define.DataKey.BuyIntent.IAB_Price, price);
			PlayerPrefs.Save();
		}
		
		public void SetUncosumedProducId(string pid)
		{
			UnConsumedPid = pid;
			PlayerPrefs.SetString(Define.DataKey.BuyIntent.IAB_Unconsumed_PId, pid);
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// Being static, this clears storage only; existing instances keep their old property
		/// values.
		/// </summary>
		public static void DeleteSaveData()
		{
			Debug.Log("DeleteSaveData");
			
			PlayerPrefs.DeleteKey(Define.DataKey.BuyIntent.IAB_Uuid);
			PlayerPrefs.DeleteKey(Define.DataKey.BuyIntent.IAB_PId);
			PlayerPrefs.DeleteKey(Define.DataKey.BuyIntent.IAB_Purchase_Data);
			PlayerPrefs.DeleteKey(Define.DataKey.BuyIntent.IAB_DATA_SIGNATURE);
			PlayerPrefs.DeleteKey(Define.DataKey.BuyIntent.IAB_Price);
			PlayerPrefs.DeleteKey(Define.DataKey.BuyIntent.IAB_Unconsumed_PId);
			PlayerPrefs.DeleteKey(Define.DataKey.BuyIntent.IAB_Cancel);
			PlayerPrefs.Save();
		}
		
		public void PurchaseCancel()
		{
			// Only DeleteSaveData clears this flag; nothing resets it to 0.
			IsCanceled = 1;
			PlayerPrefs.SetInt(Define.DataKey.BuyIntent.IAB_Cancel, IsCanceled);
			PlayerPrefs.Save();
		}
	}
}
