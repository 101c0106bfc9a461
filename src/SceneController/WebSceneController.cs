/*
 * Hosts the web view screen. Start unloads unused assets, plays BGM001 unless it is already
 * playing, resends pending billing items, sets the web view user agent, shows the web view and
 * builds the footer menu when enabled. The purchase dialog and pause hide the web view and menu
 * bar; closing the dialog shows them again and reloads the page, and resume shows them and reloads
 * after asset preload and login. While the billing instance reports IsProcessed, pause and resume
 * return without doing anything.
 */
using UnityEngine;
using WebController;
using GameManager;
using Utils;
using Define;
using API;
using Model;

namespace SceneController
{
    public class WebSceneController : BaseSceneController
    {
        /// <summary>
        /// Stays null when the menu bar is off, so each use checks it first.
        /// </summary>
        protected MenuBarController MenuBar;
        [SerializeField] private PurchaseController PurchaseCtrl;
        protected static GameObject PurchaseDialog;

        protected WebSceneController()
        {
            // コンストラクタ
            Debug.Log("create WebSceneController");
        }

        private void Awake()
        {
            // Templete method
        }


        // Use this for initialization
        private void Start()
        {
            Debug.Log("mainScene start");

            // 通信するページに入るから、それまでのゲームで使っていた画像などを削除しておく
            GameManager.ResourceManager.Instance.UnloadUnusedAssets();

            if (GameManager.SoundManager.Instance.CurBGMName != "BGM001")
            {
                GameManager.SoundManager.Instance.PlayBGM("BGM001", 0.5f);
            }

            // 未課金切れ等のエラーがあるなら再送信する
            Billing.IABAndroidBilling.Instance.ResendConsumeProductId();
            Billing.IABAndroidBilling.Instance.ResendBuyIntent();

            UniWebView.SetUserAgent(BaseAPI.CreateUserAgent());

            GameManager.WebviewManager.Instance.ShowWebview(true);

            // フッターメニュー
            CreateFooterMenu();
        }

        /// <summary>
        /// フッターメニューを作成
        /// </summary>
        public void CreateFooterMenu()
        {
            if (GameManager.DataModelManager.Instance.APPMenusModel.IsMenuBarEnable())
            {
                MenuBarController menuPrefab = GameManager.ResourceManager.Instance.LoadAsset<MenuBarController>(Define.Path.Resources.MenuBarPrefabs + "/MenuBarControllerPrefab");
                MenuBar = GameObject.Instantiate(menuPrefab);
                // This is called on the type and not on the new instance, so it does not depend on
                // the MenuBar field.
                MenuBarController.RequestLoadInfoFromCacheOrDownload();
            }
        }

        /// <summary>
        /// フッターメニューを隠す
        /// </summary>
        public void HideMenuBarWithoutFit()
        {
            if (MenuBar != null)
            {
                MenuBar.Hide(false);
            }
        }

        public void ShowPurchaseDialog()
        {
            // Keeps a second Show and Init from running while the dialog is already open.
            if (PurchaseCtrl.IsShown)
            {
                return;
            }

            GameManager.WebviewManager.Instance.HideWebview();
            if (MenuBar != null)
            {
                MenuBar.Hide(true);
            }
            PurchaseCtrl.Show();
            StartCoroutine(PurchaseCtrl.Init());
        }

        public void HidePurchaseDialog()
        {
            PurchaseCtrl.Hide();
            GameManager.WebviewManager.Instance.ShowWebview(false);
            // The web view was hidden while the dialog was open, so the page is reloaded when it
            // is shown again.
            GameManager.WebviewManager.Instance.ReloadURL(false);
            if (MenuBar != null)
            {
                MenuBar.Show();
            }
        }

        protected override void ExecDerivativePauseAction()
        {
            if (Billing.IABAndroidBilling.Instance.IsProcessed)
            {
                return;
            }

            GameManager.WebviewManager.Instance.HideWebview();
            if (MenuBar != null)
            {
                MenuBar.Hide(true);
            }
        }

        protected override void ExecDerivativeResumeAction()
        {
            if (Billing.IABAndroidBilling.Instance.IsProcessed)
            {
                return;
            }

            // With the purchase dialog open, resume leaves the web view hidden, skips the billing
            // resend and does not reload.
            if (PurchaseCtrl.IsShown)
            {
                return;
            }

            // 未課金切れ等のエラーがあるなら再送信する
            Billing.IABAndroidBilling.Instance.ResendConsumeProductId();
            Billing.IABAndroidBilling.Instance.ResendBuyIntent();

            GameManager.WebviewManager.Instance.ShowWebview(false);

            if (MenuBar != null)
            {
                MenuBar.Show();
            }

            PreLoadAssetBundleAndLogin(
                (
                    (Model.UserLoginModel loginModel) =>
                    {
                        GameManager.WebviewManager.Instance.ReloadURL(false);
                    }
                )
            );
        }
    }
}
