/// <summary>
/// 課金ポイント利用API
/// </summary>
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using GameManager;
using Model;
using Utils;

namespace API
{
    public class ChargePointAPI : BaseAPI
    {

		/// <summary>
		/// 課金ポイントマスタ取得
		/// </summary>
		public void APIMstBillingStatuses(Action<MngChargePointModel> successAct, Action failureAct)
		{
			// The master is fetched with a GET whose only parameter is the user hash in the query
			// string; unlike the POST calls below, no auth_hash_code is sent.
			string path = "mst_billing_statuses.json?hash_code=" + EncryptUserHash ();
			StartCoroutine(
				GetMessage (
					path,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						MngChargePointModel mngChargePointModel = new MngChargePointModel();
						// A new model is built on every call. Exceptions while reading the body
						// are caught and only recorded in IsParseFailure, so successAct still runs
						// on a malformed response.
						try
						{
							mngChargePointModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
							mngChargePointModel.MstBillingStatus = JsonMapper.ToObject<ResponceData.MstBillingStatus>(www.text);
							// A missing auth_hash_code key throws here and lands in the catch, so
							// IsParseFailure becomes true even when the two typed reads above
							// succeeded.
							mngChargePointModel.AuthHashCode = JsonMapper.ToObject(www.text) ["auth_hash_code"].ToString();
							mngChargePointModel.IsParseFailure = false;
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError("APIMstBillingStatuses JSON parse failure: " + ex.Message);
							mngChargePointModel.IsParseFailure = true;
						}
						// Stored before the callback because the start, cancel and data signature
						// calls read DataModelManager.Instance.MngChargePointModel instead of
						// creating a model, so they work on this instance.
						DataModelManager.Instance.MngChargePointModel = mngChargePointModel;
						successAct(mngChargePointModel);
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						UnityEngine.Debug.Log( "APIMstBillingStatuses failure" );
						failureAct();
					}
				)
			);
		}


		/// <summary>
		/// 課金ポイント利用開始
		/// </summary>
		public void APIMngChargePointsStart( Action<MngChargePointModel> successAct, Action failureAct )
		{
			string path = "mng_charge_points/start.json";
			string hashCode = EncryptUserHash();
			string step = "1";
			// This class sends step 1 for start, 2 for data signature and 4 for cancel. Each call
			// builds its auth value from an array with its own contents and order; here it is the
			// hash code, then the step.
			string authHashCode = MakePostAuthParam(new string[]{hashCode, step});
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add( "auth_hash_code", authHashCode );
			param.Add( "hash_code", hashCode );
			param.Add( "step", step );
			string json = CreateJsonString (param);
			StartCoroutine(
				PostMessage (
					path,
					json,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						JsonData jsonData = JsonMapper.ToObject(www.text);
						// Reuses the model stored by APIMstBillingStatuses; its MstBillingStatus
						// must already exist, since the status write below goes into it.
						MngChargePointModel mngChargePointModel = DataModelManager.Instance.MngChargePointModel;
						// The body was parsed into jsonData before this try, so a response that is
						// not JSON at all does not become IsParseFailure here; only the field
						// reads are guarded.
						try
						{
							mngChargePointModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
							mngChargePointModel.AuthHashCode = jsonData["auth_hash_code"].ToString();
							// The status from this response replaces the master value before
							// CanCharge is checked.
							mngChargePointModel.MstBillingStatus.status = (int)jsonData["status"];
							// When charging is not allowed, the uuid is not read and the method
							// returns early, so successAct runs once here and the call at the end
							// is skipped.
							if (!mngChargePointModel.CanCharge())
							{
								successAct(mngChargePointModel);
								mngChargePointModel.IsParseFailure = false;
								return;
							}
							// Read only on the allowed path; a missing uuid key throws and sets
							// IsParseFailure.
							mngChargePointModel.Uuid = jsonData["uuid"].ToString();
							mngChargePointModel.IsParseFailure = false;
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError("APIMngChargePointsStart JSON parse failure: " + ex.Message);
							mngChargePointModel.IsParseFailure = true;
						}
						successAct(mngChargePointModel);
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						UnityEngine.Debug.Log( "APIMngChargePointsStart failure" );
						failureAct();
					}
				)
			);
		}

		/// <summary>
		///	課金ポイント利用キャンセル
		/// </summary>
		public void APIMngChargePointsCancel(string uuid, Action<MngChargePointModel> successAct, Action failureAct)
		{
			string path = "mng_charge_points/cancel.json";
			string hashCode = EncryptUserHash();
			string step = "4";
			// Cancel adds the uuid as the third element of the auth array, after the hash code and
			// step, and also sends it as its own field.
			string authHashCode = MakePostAuthParam(new string[]{hashCode, step, uuid});
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add( "auth_hash_code", authHashCode );
			param.Add( "hash_code", hashCode );
			param.Add( "step", step );
			param.Add( "uuid", uuid );
			string json = CreateJsonString (param);

			StartCoroutine(
				PostMessage (
					path,
					json,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						JsonData jsonData = JsonMapper.ToObject(www.text);
						MngChargePointModel mngChargePointModel = DataModelManager.Instance.MngChargePointModel;
						try
						{
							mngChargePointModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
							mngChargePointModel.AuthHashCode = jsonData["auth_hash_code"].ToString();
							// The explicit int cast needs a numeric JSON value; a string result
							// throws and is recorded as a parse failure, whereas the data
							// signature call parses the text.
							mngChargePointModel.Result = (int)jsonData["result"];
							mngChargePointModel.IsParseFailure = false;
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError("APIMngChargePointsCancel JSON parse failure: " + ex.Message);
							mngChargePointModel.IsParseFailure = true;
						}
						successAct(mngChargePointModel);
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						UnityEngine.Debug.Log( "APIMngChargePointsStart failure" );
						failureAct();
					}
				)
			);
		}


		/// <summary>
		///	課金ポイント利用レシート
		/// </summary>
		public void APIMngChargePointsDataSignature( Action<MngChargePointModel> successAct, Action failureAct )
		{
			string path = "mng_charge_points/data_signature.json";
			BuyIntentModel buyIntentModel = DataModelManager.Instance.BuyIntentModel;
			string hashCode = EncryptUserHash();
			string step = "2";
			String price = buyIntentModel.Price;
			string iabdata = StringUtil.ToBase64Strubg(buyIntentModel.PurchaseData);
			string signature = StringUtil.ToBase64Strubg(buyIntentModel.DataSignature);
			// The auth array order is hash code, price, step, uuid, purchase data, signature,
			// which is not the order in which the fields are added to the dictionary below.
			string authHashCode = MakePostAuthParam(new string[]{hashCode, price, step, buyIntentModel.Uuid, iabdata, signature});
			Dictionary<string, string> param = new Dictionary<string, string>();
			param.Add( "auth_hash_code", authHashCode );
			param.Add( "hash_code", hashCode );
			param.Add( "price", price );
			param.Add( "step", step );
			param.Add( "uuid", buyIntentModel.Uuid );
			param.Add ("iab_data", iabdata);
			param.Add ("signature", signature);
			string json = CreateJsonString (param);

			StartCoroutine(
				PostMessage (
					path,
					json,
					(WWW www) => {
						// リクエスト処理が完了したら呼び出されます。
						JsonData jsonData = JsonMapper.ToObject(www.text);
						MngChargePointModel mngChargePointModel = DataModelManager.Instance.MngChargePointModel;
						try
						{
							mngChargePointModel.CommonInfo = JsonMapper.ToObject<ResponceData.CommonInfo>(www.text);
							mngChargePointModel.AuthHashCode = jsonData["auth_hash_code"].ToString();
							// Converting to text and then parsing accepts result whether the JSON
							// holds it as a number or as a digit string; anything else throws and
							// sets IsParseFailure.
							mngChargePointModel.Result = int.Parse(jsonData["result"].ToString());
							mngChargePointModel.IsParseFailure = false;
						}
						catch (Exception ex)
						{
							UnityEngine.Debug.LogError("APIMngChargePointsDataSignature JSON parse failure: " + ex.Message);
							mngChargePointModel.IsParseFailure = true;
						}
						successAct(mngChargePointModel);
					},
					(WWW www) => {
						// リクエスト失敗時の処理です。
						UnityEngine.Debug.Log( "APIMngChargePointsReceipt failure" );
						failureAct();
					}
				)
			);
		}
    }
}
