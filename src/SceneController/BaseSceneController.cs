/*
 * Brings a scene up to a logged-in state in a fixed order: PreLoadAssetBundleAndLogin stores the
 * success callback, DownloadAssetBundleCatalog checks the network and loads the catalog,
 * PreLoadAssetBundle preloads bundles with an optional progress gauge, and StartLoginPhase logs in
 * and passes the login model to the stored callback. Each step starts the next as a new coroutine,
 * and failures show a retry dialog that restarts only the failed step. RetryLogin offers a second
 * login path that ends in PrepareNextScene, which resumes a saved battle, raid or team battle or
 * opens a web page. The static IsBeforeRegister flag is shared by every scene, and pause and
 * resume events are forwarded to hooks that derived classes implement.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using GameManager;
using Utils;
using Define;
using System.Collections;
using Model;
using API;

namespace SceneController {
	/// <summary>
	/// シーンコントロールの基盤クラス
	/// </summary>
	public abstract class BaseSceneController : MonoBehaviour {

		/// <summary>
		/// ログイン成功のコールバック
		/// </summary>
		protected System.Action<UserLoginModel> LoginSuccessCallback;

		/// <summary>
		/// ダウンロード進行状況コンポーネント
		/// </summary>
		[SerializeField] protected DownloadProgress DownloadProgress;

		/// <summary>
		/// 派生クラスでオーバーライドしてポーズ時の動作を記述する
		/// </summary>
		protected abstract void ExecDerivativePauseAction();

		/// <summary>
		/// 派生クラスでオーバーライドしてレジューム時の動作を記述する
		/// </summary>
		protected abstract void ExecDerivativeResumeAction();

		/// <summary>
		/// トップへ戻る
		/// </summary>
		protected static bool IsBeforeRegister = false;
		/// <summary>
		/// The flag set here is static and only RegistScene clears it. Until then,
		/// PreLoadAssetBundleAndLogin returns at once in every later scene of this run.
		/// </summary>
		protected static void LoadTopPage() {
			IsBeforeRegister = true;

			// The login model is marked as failed only when user data exists; with no user data it
			// is left unchanged.
			if( DataModelManager.Instance.UserDataModel.HasData() ) {
				DataModelManager.Instance.UserLoginModel.IsLoginFailure = true;
			}
		
			// The top page URL is the server domain and the top page file name joined by a single
			// slash.
			WebviewManager.Instance.NextPageURL = Define.Server.Info.Domain + "/" + Define.Server.Info.TopPageFileName;
			SceneLoder.Instance.LoadScene("WebScene");
		}

		/// <summary>
		/// マイページへ戻る
		/// </summary>
		protected static void LoadMyPage() {
			WebviewManager.Instance.NextPageURL = BaseAPI.CreateMyPageUrl();
			SceneLoder.Instance.LoadScene("WebScene");
		}

		/// <summary>
		/// アセットバンドルとデータのプリロードとログインを行う
		/// </summary>
		protected void PreLoadAssetBundleAndLogin(System.Action<UserLoginModel> successAct) {
			// An early return leaves LoginSuccessCallback as it was and starts nothing, so
			// successAct is never called for this request.
			if( IsBeforeRegister ) { return; }
			// StartLoginPhase calls this callback on success, so it has to be stored before the
			// coroutine chain reaches login.
			LoginSuccessCallback = successAct;

			StartCoroutine(DownloadAssetBundleCatalog());
		}

		/// <summary>
		/// アセットバンドルのカタログをダウンロードする
		/// </summary>
		protected IEnumerator DownloadAssetBundleCatalog() {

            // While offline, any dialog button (the argument is ignored) restarts this coroutine
            // from the top, and nothing else in the chain runs until then.
            if ( !DeviceInfoUtil.Instance.IsConnectNetwork() ) {
                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.HasNotReachability, (b) => {
                    StartCoroutine(DownloadAssetBundleCatalog());
                });
                yield break;
            }

            // This spinner is dismissed on catalog failure, in PreLoadAssetBundle when a gauge
            // replaces it, or at the end of preloading.
            DialogManager.Instance.ShowSpinnerDialog(Define.Dialog.Message.Downloading, false);

            ResourceManager resourceMng = ResourceManager.Instance;
			resourceMng.StartLoadCatalog();
			// Polls once per frame; the loop exits only when the catalog finishes or the failure
			// flag is set.
			while( !resourceMng.IsFinishCatalogLoad ) {
				if( resourceMng.IsCatalogLoadFailure ) {
					DialogManager.Instance.DissmissSpinnerDialog();
					DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
					DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.DataDownloadFailure, (b) => {
						StartCoroutine(DownloadAssetBundleCatalog());
					});
					yield break;
				}
				yield return null;
			}

			// Started as a separate coroutine instead of being yielded, so this coroutine ends
			// here.
			StartCoroutine( PreLoadAssetBundle() );
		}

		/// <summary>
		/// アセットバンドルたちをプリロードする
		/// </summary>
		protected IEnumerator PreLoadAssetBundle() {
			ResourceManager resourceMng = ResourceManager.Instance;
			// A retry restarts this whole coroutine, so StartPreLoad is called again on each
			// attempt.
			resourceMng.StartPreLoad();

			// ダウンロードのゲージを表示(設定がされている場合のみ。なければ最後まで何も起こらない)
			if( DownloadProgress != null ) {
				// When a gauge exists it replaces the spinner; without one, the spinner from the
				// catalog step stays up until preloading ends.
				DownloadProgress.Show();
				DialogManager.Instance.DissmissSpinnerDialog();
			}

			while( !resourceMng.IsFinishPreLoad ) {
				if( resourceMng.IsPreLoadFailure ) {
					DialogManager.Instance.DissmissSpinnerDialog();

					// ダウンロードのゲージを非表示
					if( DownloadProgress != null ) {
						DownloadProgress.Hide();
					}

					DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
					DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.DataDownloadFailure, (b) => {
						// The retry shows the spinner again, and the restarted coroutine hides it
						// once more if a gauge is assigned.
						DialogManager.Instance.ShowSpinnerDialog(Define.Dialog.Message.Downloading, false);
						StartCoroutine(PreLoadAssetBundle());
					});
					yield break;
				}
				if( DownloadProgress != null ) {
					// Progress is passed through unchanged each frame, so the gauge uses the same
					// scale as PreLoadProgress.
					DownloadProgress.SetNowValue(resourceMng.PreLoadProgress);
				}
				yield return null;
			}

			if( DownloadProgress != null ) {
				// 最後に100％まで見せる
				DownloadProgress.SetNowValue(resourceMng.PreLoadProgress);
				// The 0.1 second wait keeps the final value on screen briefly before the gauge is
				// hidden.
				yield return new WaitForSeconds(0.1f);
				// ダウンロードのゲージを非表示
				DownloadProgress.Hide();
			}

			// 完全にプリロードは終了しているので不要なキャッシュをクリアする
			resourceMng.ClearLoadPool();
			// Needed for the case without a gauge, where the spinner is still showing.
			DialogManager.Instance.DissmissSpinnerDialog();

			StartCoroutine( StartLoginPhase() );
			yield break;
		}

		/// <summary>
		/// ログイン処理を開始する
		/// </summary>
		protected virtual IEnumerator StartLoginPhase() {
			ApplicationControllAPI api = APIManager.Instance.ApplicationControllAPI;
			// The first callback receives the parsed login model; the second runs on a request
			// error, and only Forbidden and NotFound lead to the retry dialog here.
			api.APIUserLogin(
				(loginModel) => {

					// ログイン失敗の場合
					if( !loginModel.IsAPISuccess() || loginModel.IsParseFailure ) {
						// LoginSuccessCallback is not called; the dialog's retry restarts
						// StartLoginPhase.
						ExecLoginFailureAction();
						return;
					}

					// ログイン成功後の処理を実行する
					LoginSuccessCallback.Invoke(loginModel);
				},
				() => {
					if( api.APIErrorStatus == APIErrorStatus.Forbidden ) {
						// 会員専用ページが要求された。
						// ログインの再試行を促す
						ExecLoginFailureAction();
						return;
					}
					if( api.APIErrorStatus == APIErrorStatus.NotFound ) {
						// ユーザーが存在しない
						// ログインの再試行を促す
						ExecLoginFailureAction();
						return;
					}
				}
			);

			// The coroutine ends right after sending the request, and the result arrives only
			// through the callbacks.
			yield return null;
		}

		/// <summary>
		/// ログインのリトライ
		/// </summary>
		protected IEnumerator RetryLogin(int retryCount = 0) {
			// The count is incremented before the check, so a chain started with 0 makes two
			// attempts: the calls with 0 and 1 become 1 and 2 and log in, and the call with 2
			// becomes 3 and loads the top page.
			retryCount++;
			if( retryCount > 2 ) {
				LoadTopPage();
				yield break;
			}

			// Each attempt waits half a second first.
			yield return new WaitForSeconds(0.5f);

			ApplicationControllAPI api = APIManager.Instance.ApplicationControllAPI;

			api.APIUserLogin(
				(loginModel) => {
					// ログイン失敗の場合
					if( !loginModel.IsAPISuccess() || loginModel.IsParseFailure ) {
						StartCoroutine(RetryLogin(retryCount));
						return;
					}
					// Unlike StartLoginPhase, success here goes to PrepareNextScene rather than
					// LoginSuccessCallback.
					StartCoroutine(PrepareNextScene(loginModel));
				},
				() => {
					if( api.APIErrorStatus == APIErrorStatus.Forbidden ) {
						// 会員専用ページが要求された。
						// UserToken等が無効なのでログインができないので
						// リトライ処理を開始
						StartCoroutine(RetryLogin(retryCount));
						return;
					}
					if( api.APIErrorStatus == APIErrorStatus.NotFound ) {
						// ユーザーが存在しない
						// リトライ処理を開始
						StartCoroutine(RetryLogin(retryCount));
						return;
					}
				}
			);
		}

		/// <summary>
		/// 次のシーンへ遷移する前処理
		/// </summary>
		/// <param name="loginModel">ログインモデル</param>
		protected IEnumerator PrepareNextScene(UserLoginModel loginModel) {

			// メニュー情報をダウンロード
			yield return StartCoroutine(DownloadMenuInfo());

			// バトル状態の保存データを確認
			BattleSaveData saveData = BattleSaveData.Instance;
			// Checks run in priority order: battle save, raid, team battle, then the web page.
			// PrepareBattle runs only when a save exists, and if restoring fails the raid check
			// follows.
			if( saveData.HasSave() && PrepareBattle(loginModel) ) {
				// 保存データを参照できた場合は中断処理
				yield break;
			}

			// レイドの保存データ状態を確認
			if( DataModelManager.Instance.RaidBattlesModel.LoadRaidBattleData() ) {
				// レイドの受注情報が存在する場合
				PrepareRaidBattle();
				yield break;
			}

			// チームバトルの状態の保存データを確認
			TeamBattlesModel teamBattlesModel = DataModelManager.Instance.TeamBattlesModel.LoadModelData();
			// A saved team battle is recognised by a non-empty HstTeamBattleId.
			if( !string.IsNullOrEmpty(teamBattlesModel.HstTeamBattleId) ) {
				// ローカルデータに受注情報が存在する場合
				PrepareTeamBattle(teamBattlesModel);
				yield break;
			}

			// 保存データが存在しないので、自宅へ遷移
			WebviewManager.Instance.NextPageURL = loginModel.GetNextPageURL();
			SceneLoder.Instance.LoadScene("WebScene");
		}

		// メニュー情報をダウンロードする
		protected IEnumerator DownloadMenuInfo() {

			ApplicationControllAPI api = APIManager.Instance.ApplicationControllAPI;
			// The API coroutine is awaited. A failure dialog has an empty action, and server
			// errors or maintenance return silently, so PrepareNextScene continues in every case.
			yield return StartCoroutine(api.APIAppMenus(
				(menuModel) => {
					// メニュー情報の取得失敗時
					if ( !menuModel.IsAPISuccess() ) {
						DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
						DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.MenuInfoFailure, (b) => {});
						return;
					}
					
					menuModel.EnableMenuBar();
				},
				() => {
					if( api.APIErrorStatus == APIErrorStatus.InternalServerError ||
						api.APIErrorStatus == APIErrorStatus.ServerMaintenance) {
						// サーバーエラー、またはメンテナンス中の場合
						return;
					}
					
					DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
					DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.MenuInfoFailure, (b) => {});
				}
			));
		}

		// バトルシーンに入る前まで復帰する
		private bool PrepareBattle(UserLoginModel loginModel) {
			PlayerBattleInfoModel playerBattleInfoModel = DataModelManager.Instance.PlayerBattleInfoModel;
			// Restoring uses the server time and passing time from the login response; the battle
			// scene loads only if it succeeds.
			if ( playerBattleInfoModel.RestoreBattleInfoFromSaveData(loginModel.ServerTime, loginModel.PassingTime) ) {
				// バトルモードに遷移
				SceneLoder.Instance.LoadScene("BattleScene");
				return true;
			}

			return false;
		}

		// 共通のレイド受注処理
		private void PrepareRaidBattle() {

			string hstRaidBattleId = DataModelManager.Instance.RaidBattlesModel.HstRaidBattleId;

			// Branches are checked in order. An API failure is only logged and falls through to
			// the later checks, and a parse failure offers a retry that calls this method again.
			APIManager.Instance.RaidBattleAPI.CallEnter(hstRaidBattleId, (raidBattlesModel) => {

				// API失敗時
				if ( !raidBattlesModel.IsAPISuccess() ) {
					Debug.Log("is api failure");
				}

				// Json変換失敗の場合
				if ( raidBattlesModel.IsParseFailure ) {
					DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
					DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry, (b) => {
						PrepareRaidBattle();
					});
					return;
				}

				// 受注中の場合
				if( raidBattlesModel.IsRequestSuccess ) {
					// The flag is set on the returned model before the battle scene loads.
					raidBattlesModel.OnRaidBattle = true;
					SceneLoder.Instance.LoadScene("BattleScene");
					return;
				}

				// 受注に成功したが、時間切れだった場合
				if( raidBattlesModel.IsEnterTimeOut ) {
					// The stored id is deleted first, but the result URL uses the local copy taken
					// above, so the deletion does not change it.
					raidBattlesModel.DeleteHstRaidBattleId();
					WebviewManager.Instance.NextPageURL = BaseAPI.CreateRaidResultPageUrl(hstRaidBattleId);
					SceneLoder.Instance.LoadScene("WebScene");
					return;
				}

				// 受注に失敗した場合
				// ローカルのデータを削除
				if( raidBattlesModel.IsEnterFailure ) {
					// Only an enter failure deletes the stored id; any other outcome keeps it and
					// still goes to the my page.
					raidBattlesModel.DeleteHstRaidBattleId();
				}

				// マイページへ
				LoadMyPage();

			},
			() => {
				// マイページへ
				LoadMyPage();
			});
		}

		// 共通のチームバトル受注処理
		private void PrepareTeamBattle(TeamBattlesModel teamBattlesModel) {
			
			APIManager.Instance.TeamBattleAPI.CallResume(teamBattlesModel, returnTeamBattlesModel => {

				// API失敗時
				if ( !returnTeamBattlesModel.IsAPISuccess() ) {
					Debug.Log("resume api failure");
					teamBattlesModel.DeleteTeamBattleData();
					LoadMyPage();
					return;
				}

				// APIのリセンドが必要な場合
				if ( teamBattlesModel.IsNeedResendApi() ) {
					DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
					DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry, (b) => {							
						PrepareTeamBattle(teamBattlesModel);
					});
					return;
				}

				// TeamBattleEnd is compared against the integer values of the resume end codes.
				switch ( teamBattlesModel.TeamBattleEnd ) {
					case (int)API.D159Resume.IsEnd.NowInBattle:
						// 正常に受注中の場合はバトルシーンに進む
						SceneLoder.Instance.LoadScene("ToTeamBattleScene");
						break;
					case (int)API.D159Resume.IsEnd.InvalidAccess:
						// 異常な状態 リトライダイアログ
						DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
						DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry, (b) => {
							PrepareTeamBattle(teamBattlesModel);
						});
						break;
					case (int)API.D159Resume.IsEnd.Inactivity:
					// Inactivity and a non-active battle share the result page branch.
					case (int)API.D159Resume.IsEnd.NotActiveBattle:
						// 終了している・非アクティブバトル場合は全員分結果画面に進む
						WebviewManager.Instance.NextPageURL = teamBattlesModel.CreateResultPageUrl();
						SceneLoder.Instance.LoadScene("WebScene");
						break;
					// An unrecognised value deletes the saved team battle so the next login does
					// not try to resume it again.
					default:
						// 範囲外の場合は保存データを殺してマイページへ
						teamBattlesModel.DeleteTeamBattleData();
						LoadMyPage();
						break;

				}
			},
			() => {
				// マイページへ移動
				teamBattlesModel.DeleteTeamBattleData();
				LoadMyPage();
			});
		}

		/// <summary>
		/// 画面の回転をポートレートにする
		/// </summary>
		protected void ChangeScreenOrientationPortlate() {
			// The autorotate flags are set before the orientation is forced.
			Screen.autorotateToPortrait = true;
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.orientation = ScreenOrientation.Portrait;
		}

		/// <summary>
		/// 画面の回転をランドスケープにする
		/// </summary>
		protected void ChangeScreenOrientationLandscape() {
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortrait = false;
			// Both landscape directions may autorotate, but the screen is first forced to
			// landscape right.
			Screen.orientation = ScreenOrientation.LandscapeRight;
		}

		/// <summary>
		/// ログインに失敗した際の共通の処理を実行する
		/// </summary>
		protected void ExecLoginFailureAction() {
			DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
			// The retry reuses whatever LoginSuccessCallback was stored earlier.
			DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry, (b) => {
				StartCoroutine(StartLoginPhase());
			});
		}

		/// <summary>
		/// レジュームした際の共通の処理を実行する
		/// </summary>
		private void ExecResumeAction() {
			// ネット接続がされていない場合
			if ( !DeviceInfoUtil.Instance.IsConnectNetwork() ) {
				DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
				// Each button press checks the network again, so the dialog repeats until a
				// connection exists, and only then does the derived resume hook run.
				DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.HasNotReachability, (b) => {
					ExecResumeAction();
				});
				return;
			}

			ExecDerivativeResumeAction();
		}

		/// <summary>
		/// ゲームのポーズ/レジューム時に呼ばれる
		/// </summary>
		protected void OnApplicationPause(bool pauseStatus) {
			// On pause the spinner is dismissed before the derived hook runs; on resume the
			// network check comes first.
			if (pauseStatus) {
				DialogManager.Instance.DissmissSpinnerDialog();
				ExecDerivativePauseAction();
			} else {
				ExecResumeAction();
			}
		}
	}
}
