/*
 * Keeps a single UniWebView on a GameObject that survives scene loads, and turns the app-scheme
 * links tapped in the page into app actions. Callers set NextPageURL and then use ShowWebview or
 * ReloadURL with true, or drive the view directly with LoadURL, Hide and JavaScript. ClearHistory
 * replaces the view component, carrying the insets and event handlers over to it.
 * OnReceivedMessage dispatches on message.path; most actions call an API from APIManager, load a
 * scene through SceneLoder on success, and show a one-button dialog through DialogManager on
 * failure.
 */
using System.Collections.Generic;
using UnityEngine;
using API;
using Model;
using Define.WEB_HOOK;

namespace GameManager
{
    /// <summary>
    /// Webページを表示するWebViewを管理するシングルトン
    /// </summary>
    public class WebviewManager : MonoBehaviour
    {
        #region SINGLETON

        private static GameObject SingletonInstanceOwner;
        private static WebviewManager SingletonInstance;

        public static WebviewManager Instance
        {
            get
            {
                // Same lazy creation as APIManager: AddComponent runs Awake, which re-enters
                // Instance and finds the new component through the owner already set.
                if (SingletonInstance == null)
                {
                    if (SingletonInstanceOwner == null)
                    {
                        SingletonInstanceOwner = new GameObject("WebviewManagerOwner");
                        SingletonInstanceOwner.AddComponent<WebviewManager>();
                    }
                    SingletonInstance = SingletonInstanceOwner.GetComponent<WebviewManager>();
                }
                return SingletonInstance;
            }
        }

        #endregion

        /// <summary>
        /// 次に表示するページのURL
        /// </summary>
        public string NextPageURL { get; set; }

        /// <summary>
        /// Replaced by ClearHistory, so holding on to an older reference elsewhere would point at a
        /// destroyed component.
        /// </summary>
        private UniWebView WebView;

        /// <summary>
        /// 画面端からの余白 (上, 左, 下, 右)
        /// </summary>
        private UniWebViewEdgeInsets Insets = new UniWebViewEdgeInsets(0, 0, 0, 0);

        private void Awake()
        {
            // 重複していたら自分を消去
            if (this != Instance)
            {
                Destroy(this);
                return;
            }

            // シーン切り替えでも残す
            DontDestroyOnLoad(this.gameObject);
            // Only the kept instance creates a view, so WebView is null on a destroyed duplicate.
            CreateWebView();
        }

        private void CreateWebView()
        {
            WebView = gameObject.AddComponent<UniWebView>();
            // Copying the stored insets means a view rebuilt by ClearHistory keeps the margins set
            // earlier.
            WebView.insets = Insets;
            WebView.OnLoadComplete += OnLoadComplete;
            WebView.OnReceivedMessage += OnReceivedMessage;
        }

        /// <summary>
        /// WebViewを表示する
        /// </summary>
        /// <param name="isLoadNextPage">trueならNextPageURLを読み込んでから表示する</param>
        public void ShowWebview(bool isLoadNextPage)
        {
            if (isLoadNextPage)
            {
                LoadURL(NextPageURL);
            }
            // Show follows Load right away, so the view may appear while the page is still
            // loading.
            WebView.Show();
        }

        public void HideWebview()
        {
            WebView.Hide();
        }

        public void LoadURL(string url)
        {
            WebView.url = url;
            WebView.Load();
        }

        /// <summary>
        /// ページを読み込み直す
        /// </summary>
        /// <param name="isLoadNextPage">trueなら表示中のページではなくNextPageURLを読み込む</param>
        public void ReloadURL(bool isLoadNextPage)
        {
            if (isLoadNextPage)
            {
                LoadURL(NextPageURL);
                return;
            }
            // Reload fetches the page currently shown rather than NextPageURL.
            WebView.Reload();
        }

        /// <summary>
        /// 履歴を消す。WebViewを作り直して、戻る先を無くす
        /// </summary>
        public void ClearHistory()
        {
            // The handlers are removed first so that the old component can no longer call back
            // into this manager.
            WebView.OnLoadComplete -= OnLoadComplete;
            WebView.OnReceivedMessage -= OnReceivedMessage;
            // Unity defers Destroy to the end of the frame, so the old and new views briefly share
            // this GameObject; the new one has no history to go back through.
            Destroy(WebView);
            CreateWebView();
        }

        /// <summary>
        /// ページ上でJavaScriptを実行する
        /// </summary>
        public void AddJavaScript(string javaScript)
        {
            WebView.EvaluatingJavaScript(javaScript);
        }

        /// <summary>
        /// 画面端からの余白を設定する
        /// </summary>
        public void SetMargins(int left, int top, int right, int bottom)
        {
            // The constructor takes top, left, bottom, right, while this method takes left, top,
            // right, bottom; e.g. SetMargins(10, 20, 30, 40) gives top 20, left 10, bottom 40,
            // right 30.
            Insets = new UniWebViewEdgeInsets(top, left, bottom, right);
            WebView.insets = Insets;
        }

        private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
            if (!success)
            {
                // A failed load is only logged; the user sees no dialog.
                Debug.LogError("Webview load failure: " + errorMessage + " URL:" + webView.url);
            }
        }

        #region ページ内のリンク

        /// <summary>
        /// アプリのスキームのリンクがタップされた
        /// </summary>
        private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
        {
            Debug.Log("web hook: " + message.rawMessage);
            Dictionary<string, string> args = message.args;
            switch (message.path)
            {
                case UserRegist.LinkName:
                    ConfirmUserRegist(args);
                    break;
                case UserReauthorize.LinkName:
                    ReauthorizeUser(args);
                    break;
                case PlayerBattle.LinkName:
                    EnterPlayerBattle(args);
                    break;
                case RaidBattle.LinkName:
                    // The link must carry hst_raid_battle_id, or the Dictionary indexer throws a
                    // KeyNotFoundException.
                    EnterRaidBattle(args["hst_raid_battle_id"]);
                    break;
                case TemaBattle.LinkName:
                case GvE.LinkName:
                    // Team battle and GvE links share one registration path, told apart only by
                    // which path matched.
                    RegisterTeamBattle(args["hst_team_battle_id"], message.path == GvE.LinkName);
                    break;
                case OpenStore.LinkName:
                    // The store link only initialises billing; nothing else happens here.
                    Billing.IABAndroidBilling.Instance.Init();
                    break;
                case Back.LinkName:
                    // GoBack uses the view's own history, which ClearHistory discards.
                    WebView.GoBack();
                    break;
                case Reload.LinkName:
                    ReloadURL(false);
                    break;
                case OpenUrl.LinkName:
                    // OpenUrl reads its address under LinkBlank's parameter name and loads it
                    // inside this view.
                    LoadURL(args[LinkBlank.ParamUrl]);
                    break;
                case LinkBlank.LinkName:
                    // LinkBlank opens the address outside the app through CommonFunc, not in the
                    // web view.
                    Utils.CommonFunc.Instance.OpenBrowser(args[LinkBlank.ParamUrl]);
                    break;
                default:
                    Debug.LogWarning("unknown web hook: " + message.rawMessage);
                    break;
            }
        }

        private static void ShowMessage(string msg)
        {
            // The labels are reset every time because DialogManager keeps whatever labels were set
            // last.
            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
            DialogManager.Instance.ShowSubmitDialog(msg, (b) => { });
        }

        /// <summary>
        /// 端末にユーザーが保存されていれば、上書きしてよいか聞いてから登録する
        /// </summary>
        private void ConfirmUserRegist(Dictionary<string, string> args)
        {
            UserDataModel userDataModel = DataModelManager.Instance.UserDataModel;
            // With no user stored on the device, registration goes ahead without asking.
            if (!userDataModel.HasData())
            {
                RegistUser(args);
                return;
            }

            string userCode = userDataModel.UserCode;
            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
            DialogManager.Instance.ShowSelectDialog(string.Format(Define.Dialog.Message.UserOverwriteConfirm, userCode), (isOverwrite) =>
            {
                if (!isOverwrite)
                {
                    // Declining leaves the stored user in place and shows its code together with
                    // the support URL.
                    ShowMessage(string.Format(Define.Dialog.Message.UserOverwriiteCancel, userCode, Define.ExternalServer.Support.URL));
                    return;
                }
                RegistUser(args);
            });
        }

        private void RegistUser(Dictionary<string, string> args)
        {
            APIManager.Instance.ApplicationControllAPI.APIUserRegist(args, (userAccountModel) =>
            {
                // Any one of a failed status, a parse failure or a mismatched auth hash is treated
                // as a failed registration.
                if (!userAccountModel.IsAPISuccess() || userAccountModel.IsParseFailure || !userAccountModel.CompareAuthHashCode())
                {
                    ShowMessage(Define.Dialog.Message.UserRegistFailure);
                    return;
                }
                // Auth info is saved before the scene load, so the next scene starts with the new
                // user already stored.
                userAccountModel.SaveUserAuthInfo();
                SceneLoder.Instance.LoadScene(Define.GameInfo.Scenes.RegistSceneName);
            }, () =>
            {
                ShowMessage(Define.Dialog.Message.UserRegistFailure);
            });
        }

        private void ReauthorizeUser(Dictionary<string, string> args)
        {
            ApplicationControllAPI api = APIManager.Instance.ApplicationControllAPI;
            api.APIUserReauthorizes(args, (userAccountModel) =>
            {
                if (!userAccountModel.IsAPISuccess() || userAccountModel.IsParseFailure || !userAccountModel.CompareAuthHashCode())
                {
                    // Unlike registration, the message shown comes from the model's own error.
                    ShowMessage(userAccountModel.GetErrorMsg());
                    return;
                }
                userAccountModel.SaveUserAuthInfo();
                SceneLoder.Instance.LoadScene(Define.GameInfo.Scenes.RegistSceneName);
            }, () =>
            {
                // On a communication failure no model is returned, so a blank one is filled with
                // the API's error status only to produce the message.
                var userAccountModel = new UserAccountModel();
                userAccountModel.APIErrorStatus = api.APIErrorStatus;
                ShowMessage(userAccountModel.GetErrorMsg());
            });
        }

        private void EnterPlayerBattle(Dictionary<string, string> args)
        {
            APIManager.Instance.BattleAPI.APIPlayerBattleInfo(args, (playerBattleInfoModel) =>
            {
                // The returned model is not read here; any success callback leads to the battle
                // scene.
                SceneLoder.Instance.LoadScene(Define.GameInfo.Scenes.BattleSceneName);
            }, () =>
            {
                ShowMessage(Define.Dialog.Message.BattleInfoFailure);
            });
        }

        /// <summary>
        /// リンクのレイドに参戦する。保存したレイドに戻る時と同じ扱い
        /// </summary>
        private void EnterRaidBattle(string hstRaidBattleId)
        {
            APIManager.Instance.RaidBattleAPI.CallEnter(hstRaidBattleId, (raidBattlesModel) =>
            {
                if (raidBattlesModel.IsRequestSuccess)
                {
                    // The id is saved and OnRaidBattle set before the scene load, so the battle
                    // scene can find this raid.
                    raidBattlesModel.SaveHstRaidBattleId();
                    raidBattlesModel.OnRaidBattle = true;
                    SceneLoder.Instance.LoadScene(Define.GameInfo.Scenes.BattleSceneName);
                    return;
                }
                if (raidBattlesModel.IsEnterTimeOut)
                {
                    // When the entry has timed out, the raid's result page opens in this view
                    // instead of the battle.
                    LoadURL(BaseAPI.CreateRaidResultPageUrl(hstRaidBattleId));
                    return;
                }
                ShowMessage(raidBattlesModel.GetEnterFailureMessage());
                // Any other refusal shows the reason and then sends the view back to the my page.
                LoadURL(BaseAPI.CreateMyPageUrl());
            }, () =>
            {
                ShowMessage(Define.Dialog.Message.ApiError);
            });
        }

        private void RegisterTeamBattle(string hstTeamBattleId, bool isGvE)
        {
            APIManager.Instance.TeamBattleAPI.CallRegister(hstTeamBattleId, isGvE, (teamBattlesModel) =>
            {
                if (!teamBattlesModel.IsRequestSuccess())
                {
                    ShowMessage(teamBattlesModel.GetRegisterFailureMessage());
                    return;
                }
                SceneLoder.Instance.LoadScene(Define.GameInfo.Scenes.ToTeamBattleSceneName);
            }, () =>
            {
                ShowMessage(Define.Dialog.Message.ApiError);
            });
        }

        #endregion
    }
}
