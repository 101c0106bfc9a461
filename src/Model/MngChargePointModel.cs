using System.Collections.Generic;
using System.Linq;
using API;
using Billing;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Model
{
    /// <summary>
    /// MNG チャージポイントのモデル
    /// Model of the MNG charge point
    /// </summary>
    public class MngChargePointModel : BaseDataModel
    {
        /// <summary>
        /// MNG チャージポイントステータス
        /// </summary>
        private ResponceData.MstBillingStatus _mstBillingStatuse;

        /// <summary>
        /// The result.
        /// </summary>
        private int _result;

        /// <summary>
        /// UUID
        /// </summary>
        private string _uuid;

        /// <summary>
        /// API ハッシュコード
        /// API hash code
        /// </summary>
        private string _authHashCode;

        /// <summary>
        /// GOOGLE SKU情報リスト
        /// Google SKU list
        /// </summary>
        private List<GoogleSkuInfo> _googleSkuInfoList;

        /// <summary>
        /// チャージポイントのモデル
        /// </summary>
        public MngChargePointModel()
        {
        }

        /// <summary>
        /// Androidのマネー購入説明文(仮)
        /// </summary>
        private const string ANDROID_CHARGE_DESCRIPTION =
            "マネーを購入します。通信状況の良い場所で\n購入してください。商品をタップ後、\nGoogle社との通信に１〜２分ほどかかる場合があります。アプリを終了せずお待ちください。\n返金、返品はお受けいたしかねます。ご注意ください。";

        /// <summary>
        /// IOSのマネー購入説明文(仮)
        /// </summary>
        private const string IOS_CHARGE_DESCRIPTION =
            "マネーを購入します。通信状況の良い場所で\n購入してください。商品をタップ後、\nApple社との通信に１〜２分ほどかかる場合があります。アプリを終了せずお待ちください。\n返金、返品はお受けいたしかねます。ご注意ください。";

        /// <summary>
        /// Gets or sets the MNG チャージポイントステータス.
        /// </summary>
        /// <value>The "MNG チャージポイントステータス".</value>
        public ResponceData.MstBillingStatus MstBillingStatus
        {
            get { return _mstBillingStatuse; }
            set { _mstBillingStatuse = value; }
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public ChargeResult GetChargeResult()
        {
            return (ChargeResult) _result;
        }

        /// <summary>
        /// Sets the result.
        /// </summary>
        /// <value>The result.</value>
        public int Result
        {
            set { _result = value; }
        }

        /// <summary>
        /// Gets or sets the UUID.
        /// </summary>
        /// <value>The UUID.</value>
        public string Uuid
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        /// <summary>
        /// Sets the API ハッシュコード.
        /// </summary>
        /// <value>The "API ハッシュコード".</value>
        public string AuthHashCode
        {
            set { _authHashCode = value; }
        }

        /// <summary>
        /// Gets or sets the Google SKU情報リスト.
        /// </summary>
        /// <value>The Google SKU情報リスト.</value>
        public List<GoogleSkuInfo> GoogleSkuInfoList
        {
            get { return _googleSkuInfoList; }
            set { _googleSkuInfoList = value; }
        }

        /// <summary>
        /// 購入可能な状態であることを取得
        /// UnityやGoogleの状態に依存しないAPIの判定
        /// Obtaining the status of being available for purchase
        /// Determination of API that does not depend on the status of Unity or Google
        /// </summary>
        public bool CanCharge()
        {
            return _mstBillingStatuse.status == 1;
        }

        /// <summary>
        /// 中断しているUUIDがあるかどうか
        /// Is there an interrupted UUID?
        /// </summary>
        public bool HasUuid()
        {
            return _uuid.Length > 0;
        }

        /// <summary>
        /// リウォード広告が有効か
        /// Is the reward ad effective
        /// </summary>
        public bool IsRewardEnable()
        {
            return _mstBillingStatuse.reward_status > 0;
        }

        /// <summary>
        /// App Driver広告が有効か
        /// Is the App Driver ad enabled
        /// </summary>
        public bool IsAppDriverEnabule()
        {
            return _mstBillingStatuse.ad_status > 0;
        }

        /// <summary>
        /// CAが有効かどうか
        /// Whether the CA is enabled
        /// </summary>
        public bool IsCARewardEnable()
        {
            return _mstBillingStatuse.ca_status > 0;
        }

        /// <summary>
        /// メタップス広告が有効か
        /// Is Metaps ad enabled?
        /// </summary>
        public bool IsMetapsEnable()
        {
            return _mstBillingStatuse.mt_status > 0;
        }

        /// <summary>
        /// 購入処理中かどうか
        /// Is purchaseing
        /// </summary>
        public bool IsPurchaseInProgress()
        {
            return _result == 2;
        }

        /// <summary>
        /// Gets the プラットホームに合った説明文.
        /// </summary>
        public static string GetChargeDescriptionText()
        {
            // プラットフォーム別に項目情報を切り替え
            // プラットホームに合った説明文を取得する。
#if UNITY_ANDROID
            return ANDROID_CHARGE_DESCRIPTION;
#elif UNITY_IPHONE
            return IOS_CHARGE_DESCRIPTION;
#endif
            return string.Empty;
        }

        /// <summary>
        /// MNG チャージポイントの結果判定
        /// </summary>
        public enum ChargeResult
        {
            /// <summary>
            /// 不正データ
            /// </summary>
            InvalidData = -1,

            /// <summary>
            /// 成功
            /// </summary>
            Success = 0,

            /// <summary>
            /// 購入済み
            /// </summary>
            AlreadyCharged = 1,
        }

        /// <summary>
        /// GoogleIDとPriceをセレクト
        /// Google ID and Price select
        /// </summary>
        /// <param name="productId">商品ID</param>
        /// <returns>Price: 価格</returns>
        public string SelectPriceWithProductId(string productId)
        {
            /* 課金チケット情報 */
            foreach (GoogleSkuInfo skuInfo in _googleSkuInfoList)
            {
                if (skuInfo.productId == productId)
                {
                    long price = skuInfo.priceAmountMicros / 1000000L;
                    return price.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// GoogleIDとPointをセレクト
        /// Google ID and Point select
        /// </summary>
        /// <param name="productId">商品ID</param>
        /// <returns>Point: 購入ポイント</returns>
        public string SelectPointWithProductId(string productId)
        {
            foreach (ResponceData.MstChargePoint billingCharge in _mstBillingStatuse.mst_charge_points)
            {
                if (billingCharge.product_id == productId)
                {
                    return billingCharge.point.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// チャージポイントから、商品IDを全取得
        /// </summary>
        /// <returns>ALl Select Product ID</returns>
        public string[] SelectAllProductIds()
        {
            List<ResponceData.MstChargePoint> mstChargePoints = _mstBillingStatuse.mst_charge_points;
            var productIds = new string[mstChargePoints.Count];

            for (int i = 0; i < mstChargePoints.Count; i++)
            {
                productIds[i] = mstChargePoints[i].product_id;
                Debug.Log("select prodduct id: " + productIds[i]);
            }

            return productIds;
        }

        /// <summary>
        /// 商品価格順に並び変えして返す
        /// It is returned by rearranging it in order of goods price.
        /// </summary>
        /// <returns></returns>
        public List<GoogleSkuInfo> SortProductList()
        {
            // リストの個数が1つの時
            if (_googleSkuInfoList.Count < 2)
            {
                return _googleSkuInfoList;
            }

            long micro = 10000000L;
            // sortできるリストに変換。
            _googleSkuInfoList.Sort(
                (a, b) => (int) (a.priceAmountMicros / micro) - (int) (b.priceAmountMicros / micro)
            );
            return _googleSkuInfoList;
        }

        /// <summary>
        /// AuthHashCodeからAPI通信をしていないと判断
        /// ステータスの認証コードを作成
        /// Judging that API communication is not being performed from AuthHashCode
        /// Create a status authentication code
        /// </summary>
        /// <returns><c>true</c>, if billing status code was compared, <c>false</c> otherwise.</returns>
        public bool CompareBillingStatusCode()
        {
            string connection = Define.String.AuthHashCode.Separator;

            string billingStatus = string.Empty;
            billingStatus += _mstBillingStatuse.reward_status + connection;
            billingStatus += _mstBillingStatuse.status + connection;
            billingStatus += _mstBillingStatuse.ad_status + connection;
            billingStatus += _mstBillingStatuse.ca_status + connection;
            billingStatus += _mstBillingStatuse.mt_status + connection;
            billingStatus += _mstBillingStatuse.at_status + connection;
            billingStatus += _mstBillingStatuse.az_status + connection;
            billingStatus += _mstBillingStatuse.pt_status;

            foreach (ResponceData.MstChargePoint mstChargePoint in _mstBillingStatuse.mst_charge_points)
            {
                billingStatus += connection;
                billingStatus += mstChargePoint.product_id + connection;
                billingStatus += mstChargePoint.point;
            }

            return _authHashCode == BaseAPI.ConvSHA1(billingStatus);
        }

        /// <summary>
        /// 判定コードを作成して返すチャージポイント開始を確認
        /// API確認通信の中身が改ざんされていないか確認する
        /// Create a decision code and return it to check the start of charge point
        /// Check that the contents of the API check communication have not been altered
        /// </summary>
        /// <returns><c>true</c>, if charge point start code was compared, <c>false</c> otherwise.</returns>
        public bool CompareChargePointStartCode()
        {
            string checkAuthCode = CreateAuthHashCode
                (new[] {_mstBillingStatuse.status.ToString(), _uuid});
            return _authHashCode == checkAuthCode;
        }

        /// <summary>
        /// 判定コードを作成して返すチャージポイントキャンセル
        /// 商品購入で何かが起きた場合にライフサイクルになるキャンセルデータの認証
        /// API購入したキャンセルデータが改ざんされていないか確認する
        /// Create a decision code and return it ChargePoint Cancel
        /// Authentication of cancel data that becomes life cycle when something happens in product purchase
        /// Verify that the canceled data of the API purchase has not been tampered with
        /// </summary>
        /// <returns><c>true</c>, if cancel point code was compared, <c>false</c> otherwise.</returns>
        public bool CompareChagePointCancelCode()
        {
            return _authHashCode == BaseAPI.ConvSHA1(_result.ToString());
        }

        /// <summary>
        /// 判定コードを作成して返すチャージポイントレシート
        /// サーバー送信したレシートが改ざんされていないか確認する
        /// Create a decision code and return to ChargePoint Receipt
        /// Check that the receipt sent to the server has not been tampered with
        /// </summary>
        /// <returns><c>true</c>, if charge point receipt code was compared, <c>false</c> otherwise.</returns>
        public bool CompareChargePointReceiptCode()
        {
            return _authHashCode == BaseAPI.ConvSHA1(_result.ToString());
        }
    }
}
