/*
 * Holds the dialog prefab path and the dialog message texts as static strings. The messages cover
 * download and update prompts, network and server failures, user registration and login errors,
 * battle and raid failures, and purchase results. Several texts are format strings with numbered
 * placeholders for callers to fill, and two are built from other fields.
 */
namespace Define.Dialog
{
	public struct Path
	{
		#region 公開定数定義

		/// <summary>
		/// This path spells out the same folder as Define.Path.Resources.DialogPrefabs plus the
		/// prefab name instead of building on it, so a change to Resources.Prefabs does not reach
		/// it.
		/// </summary>
		public static string PurchasePrfabPath = "Prefabs/Dialogs/PurchaseDialog";

		#endregion
	}

	public struct Message
	{
		#region 公開定数定義

		public static readonly string Downloading          = @"ダウンロード中";
		public static readonly string AppOptionalUpdate    = "アプリのバージョンアップがあるぜ。\nアップデートするか？";
		public static readonly string AppForceUpdate       = "アプリのアップデートが必要だ。\nアップデートするぜ！";
		public static readonly string HasNotReachability   = "ネットワークに繋がってないとプレイできないぜ！\n電波がビンビンのところでプレイしてくれ！";
		public static readonly string DataDownloadFailure  = "追加データのダウンロードに失敗したぜ。\n電波がビンビンのところでプレイしてくれ！";
		public static readonly string ApiError             = @"サーバーとの通信に失敗したぜ。";
		/// <summary>
		/// Builds on ApiError. Static field initializers run in text order, so ApiError must stay
		/// above this line; otherwise it would still be null here and the message would lose its
		/// first line.
		/// </summary>
		public static readonly string ApiRetry             = ApiError + "\n再送するぜ。";
		public static readonly string NetworkError         = "サーバーとの通信に失敗したぜ。\n再接続するから電波がビンビンのところでプレイしてくれ！";
		public static readonly string ServerMaintenance    = "現在メンテナンス中だ。\nしばらくしてから試してくれ！";
		/// <summary>
		/// Takes one argument, {0}, the user number shown to the player. The two messages after it
		/// also take {1} for the contact.
		/// </summary>
		public static readonly string UserOverwriteConfirm = "既に下記のユーザー番号でプレイされていますが、以前のデータを削除して新しくキャラクターを作成しますか？\n番号：{0}";
		public static readonly string UserOverwriiteCancel = "下記の番号を添えてサポートまでお問い合わせください。\n番号： {0}\n\nお問い合わせ先： {1}";
		public static readonly string UserDataNotFound     = "お客様の情報が見つかりませんでした。\n\nこちらの番号を添えて、下記のアドレスまでお問い合わせください。\n番号：{0}\n\nお問い合わせ先：\n{1}";
		public static readonly string UserRegistFailure    = @"ユーザー登録に失敗したぜ。";
		public static readonly string UserLoginFailure     = @"ユーザー認証に失敗しました。";
		public static readonly string UserReauthorizeFailure = @"ユーザー認証に失敗したぜ。";
		public static readonly string MenuInfoFailure      = @"メニュー情報の取得に失敗したぜ。";
		/// <summary>
		/// Uses only {0}, and here it is the contact, unlike the messages above where the contact
		/// is {1}.
		/// </summary>
		public static readonly string LockDevice	       = "引き継ぎに失敗して端末がロックされたぜ。\n引き継ぎたいキャラの名前を添えてサポートに問い合わせてくれ。\n\nお問い合わせ先： {0}";
		public static readonly string BattleInfoFailure    = @"対戦相手がみつからなかったぜ。";
		public static readonly string BattleResultFailure  = "対戦結果の送信に失敗したぜ。\n電波がビンビンのところで試してくれ！";
		public static readonly string ConsumptionUserFailure = "回復に失敗したぜ。\n電波がビンビンのところで試してくれ！";
		public static readonly string ConsumptionExpired     = @"アイテムの期限が切れてるぜ。";
		public static readonly string RaidBattleInitEscapeFailure = "逃走に失敗したぜ。\n電波がビンビンのところで試してくれ！";
		public static readonly string RaidBattleEncounterFailure  = "強敵はどっか行っちまったみてえだな。\nカチコんでればまた会えるぜ！";
		public static readonly string RaidBattleUpdateFailure     = "サーバーとの通信に失敗したようだ。\n電波がビンビンのところで試してくれ！";
		public static readonly string RaidBattleEscapeFailure     = "逃走に失敗したぜ。\n電波がビンビンのところで試してくれ！";
		/// <summary>
		/// Shares its text with RaidBattleEncounterFailure and, like ApiRetry, depends on that
		/// field being declared first.
		/// </summary>
		public static readonly string RaidBossNotFound            = RaidBattleEncounterFailure;
		public static readonly string ChargeFailure = "購入に失敗したぜ。\nしばらくしてから、電波がビンビンのところでアプリを起動してくれ！";
		public static readonly string ChargeRetry   = "購入に失敗したぜ。\nしばらくしてから、電波がビンビンのところで試してくれ！";
		public static readonly string ChargeCancel  = @"購入をキャンセルしたぜ。";
		public static readonly string CanNotCharge  = "販売を停止しているぜ。\n時間を置いてからまた来てくれ！";
		public static readonly string NoUuid        = "決済番号を発行できなかったぜ。\n時間を置いてからまた来てくれ！";
		public static readonly string ReceiptResendSuccess = @"過去に購入した、未発行のマネーを発行したぜ！";
		public static readonly string ReceiptResendFailure = "過去に購入した、未発行のマネーを発行できなかったぜ。\nアプリを起動し直してくれ！";
		public static readonly string ProductReceiveFailure = "商品一覧を取得できなかったぜ。\n時間を置いてから、電波がビンビンのところで試してくれ！";
		public static readonly string InvalidPurchaseData = "購入データに不備がある可能性があるぜ。\n時間を置いてから、電波がビンビンのところでアプリを起動しなおしてくれ。";
		public static readonly string IABInitFailure = "初期設定に失敗したぜ。\n時間を置いてから、電波がビンビンのところでアプリを起動しなおしてくれ。";
		public static readonly string IABConsumeFailure = "購入完了情報の送信に失敗したぜ。\n電波がビンビンのところで試してくれ！";

		#endregion
	}
}
