using System;

namespace Model
{
	/// <summary>
	/// モデルの元となるデータ
	/// オブジェクトベースのモデルに対し、このオブジェクトを元となるデータとして保持します。
	/// </summary>
	public abstract class BaseDataModel
	{
		protected BaseDataModel()
		{}
		
		protected bool _isParseFailure;
		public bool IsParseFailure
		{
			get
			{
				return _isParseFailure;
			}
			set
			{
				_isParseFailure = value;
			}
		}

		protected ResponceData.CommonInfo _commonInfo;

		/// <summary>
		/// This is write-only. ServerTime and ReturnCode read from it, so set it before reading
		/// either.
		/// </summary>
		public ResponceData.CommonInfo CommonInfo
		{
			set
			{
				_commonInfo = value;
			}
		}
		
		/// <summary>
		/// サーバ時間の取得
		/// </summary>
		/// <value>
		/// サーバ時間
		/// </value>
		public long ServerTime
		{
			get
			{
				// Casts to long whatever numeric type the response field holds.
				return (long)_commonInfo.server_time;
			}
		}

		/// <summary>
		/// サーバからのレスポンスコードの取得
		/// </summary>
		/// <value>API側のレスポンスコード</value>
		public int ReturnCode
		{
			get
			{
				return _commonInfo.return_code;
			}
		}

		/// <summary>
		/// APIがエラーなく動作しているかを判定
		/// </summary>
		/// <value>
		/// true : エラーなし,
		/// false : エラーあり
		/// </value>
		public virtual bool IsAPISuccess()
		{
			// Subclasses may override this to widen or narrow what counts as success.
			return ReturnCode == API.ReturnCode.Success;
		}

		/// <summary>
		/// 認証用のハッシュコードを計算する
		/// </summary>
		/// <returns>
		/// 認証用のハッシュコード
		/// </returns>
		/// <param name='paramArray'>
		/// ハッシュコードを作成したい文字列
		/// </param>
		protected static string CreateAuthHashCode(params string[] paramArray)
		{
			// サーバと同一の感覚でハッシュコードを生成する
			string comma = Define.String.AuthHashCode.Separator;
			// Parameters are joined in the order given with the separator, so argument order must
			// match the string the server hashes.
			string sha1_string = string.Join(comma, paramArray);
				
			
			return API.BaseAPI.ConvSHA1(sha1_string);
		}
	}
}
