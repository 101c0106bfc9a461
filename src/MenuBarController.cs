/*
 * Builds a row of menu buttons over a bar image and keeps the WebView's bottom margin clear of the
 * bar. Any code can call RequestLoadInfoFromCacheOrDownload, which only sets a static flag. Update
 * then reads the menu data from the model cache or, if that is empty, downloads it, and either
 * path sets a second flag that makes Update start the RefreshMenuBar coroutine. That coroutine
 * loads the bar and button sprites, rebuilds the buttons and resets the WebView margin. The menu
 * list and both flags are static, so every instance shares them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameManager;
using Model;
using System;
using API;

public class MenuBarController : MonoBehaviour
{
  /// <summary>
  /// Set by a cache hit or a successful download, and cleared by Update, which starts one refresh
  /// each time it finds the flag set.
  /// </summary>
  private static bool MenuBarRefreshRequested = false;
  private static bool MenuInfoLoadRequested = false;

  // Prefab to instantiate buttons from
  public Button ButtonPrefab;

  // Bar image to display behind buttons
  public Image MenuBarImage;

  // Club menu information to create buttons with.
  private static List<ResponceData.MenuInfo_Arr> MenuInfo = null;

  // Group of buttons
  private GridLayoutGroup ButtonGroup;

  /// <summary>
  /// Only raises a flag, so the load runs on the next Update of an active instance and not on the
  /// caller's stack.
  /// </summary>
  public static void RequestLoadInfoFromCacheOrDownload()
  {
    MenuInfoLoadRequested = true;
  }

  void Start()
  {
    // The bar stays hidden until RefreshMenuBar has built the buttons.
    MenuBarImage.enabled = false;
  }

  public void Show()
  {
    gameObject.SetActive(true);
    // Space is reserved only when menu data is loaded; otherwise the margin is set to zero.
    FitWebViewScreen(true);
  }

  public void Hide(bool fit = true)
  {
    gameObject.SetActive(false);
    // Passing false leaves the WebView margin as it is.
    if (fit)
      FitWebViewScreen(false);
  }

  // Load menu info from cache, or download it
  private void StartLoadInfoFromCacheOrDownload()
  {
    MenuInfo = DataModelManager.Instance.APPMenusModel.GetMenuList();
    // A non-null cache result skips the download entirely.
    if (MenuInfo != null)
    {
      MenuBarRefreshRequested = true;
    }
    else
    {
      ApplicationControllAPI api = APIManager.Instance.ApplicationControllAPI;
      StartCoroutine(api.APIAppMenus(delegate (APPMenusModel menuModel) {
        // A failed result leaves MenuInfo null, so no refresh is requested and the bar stays
        // empty.
        if (!menuModel.IsAPISuccess())
        {
          DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
          DialogManager.Instance.ShowSubmitDialog(
            Define.Dialog.Message.MenuInfoFailure, 
            delegate (bool b) { });
          return;
        }
        MenuInfo = menuModel.GetMenuList();
        MenuBarRefreshRequested = true;

      }, delegate ()
      {
        // No dialog is shown for these two error statuses; any other error shows the same failure
        // dialog as a failed result.
        if (api.APIErrorStatus == APIErrorStatus.InternalServerError || api.APIErrorStatus == APIErrorStatus.ServerMaintenance)
        {
          return;
        }

        DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
        DialogManager.Instance.ShowSubmitDialog(
          Define.Dialog.Message.MenuInfoFailure, 
          delegate (bool b) { });
      })); // APIAppMenus
    }
  }

  // Coroutine to refresh menu bar
  private IEnumerator RefreshMenuBar()
  {
    ClearButtons();
    MenuBarImage.enabled = false;

    if (MenuInfo != null)
    {
      ButtonGroup = MenuBarImage.GetComponentInChildren<GridLayoutGroup>();

      RMAsyncLoadHelper<string> loader = new RMAsyncLoadHelper<string>();
      ResourceManager resmgr = ResourceManager.Instance;

      string menubarName = "menubar";
      // The background sprite is loaded only while the image has none, so it is kept across
      // refreshes.
      if (MenuBarImage.sprite == null)
      {
        // Background image "menubar"
        loader.Add(menubarName, resmgr.LoadAssetAsync<Sprite>(menubarName));
      }
      
      foreach (ResponceData.MenuInfo_Arr info in MenuInfo)
      {
        // Button images below "MenuBar/{menu_name}"
        loader.Add(info.image_file, resmgr.LoadAssetAsync<Sprite>("MenuBar/" + info.image_file));
      }

      // Wait until all assets are loaded
      while (!loader.IsDone)
        yield return null;
      
      if (MenuBarImage.sprite == null)
        MenuBarImage.sprite = loader.Get<Sprite>(menubarName).GetAsset();
      
      foreach (ResponceData.MenuInfo_Arr info in MenuInfo)
      {
        Sprite sprite = loader.Get<Sprite>(info.image_file).GetAsset();
        AddButton(sprite, info.link);
      }

      MenuBarImage.enabled = true;
      // Waits one frame after showing the bar before the remaining steps run.
      yield return null;

      FitScrollToLeft(); 
    }
    else
    {
      MenuBarImage.enabled = false;
    }

    FitWebViewScreen(MenuBarImage.enabled);
  }

  // Destroy all buttons
  private void ClearButtons()
  {
    ButtonGroup = MenuBarImage.GetComponentInChildren<GridLayoutGroup>();
    Button[] buttons = ButtonGroup.GetComponentsInChildren<Button>();
    foreach (Button button in buttons)
    {
      button.gameObject.SetActive(false);
      // Unparenting and DestroyImmediate take the old buttons out of the layout group at once, not
      // at the end of the frame, so the new buttons are laid out on their own.
      button.transform.SetParent(null);
      Component.DestroyImmediate(button.gameObject);
    }
  }

  private void FitScrollToLeft()
  {
  }

  // Add a button to menu bar
  private void AddButton(Sprite imageSprite, string link)
  {
    Button button = Instantiate(ButtonPrefab) as Button;

    // Apply parameter images
    button.image.sprite = imageSprite;

    // Assign to parent 
    button.transform.SetParent(ButtonGroup.transform, false);

    // Register an onClick event
    UnityEngine.Events.UnityAction buttonClickListener = delegate ()
    {
      // "http://..." indicates a link, otherwise javascript
      if (link.StartsWith("http"))
      {
        // Links that begin with "http" (so "https" too) open in the WebView with the encrypted
        // user hash added as a query parameter; any other link text is run as JavaScript.
        string url = link + "?hash_code=" + BaseAPI.EncryptUserHash();
        WebviewManager.Instance.LoadURL(url);
      }
      else
      {
        WebviewManager.Instance.AddJavaScript(link);
      }
    };
    
    button.onClick.AddListener(buttonClickListener);
  }

  // Reference implementation:
  // http://forum.unity3d.com/threads/canvas-scaler-details-1920x1080-reference-resolution-but-my-device-resolution-is-720x405.275837/
  private float CalcScaleCanvasVsScreen(GameObject canvasOwner)
  {
    Canvas canvas = canvasOwner.GetComponentInParent<Canvas>();
    CanvasScaler canvasScaler = canvas.GetComponent<CanvasScaler>();
    // Ratio of the canvas's real pixel width to the scaler's reference width, e.g. 720 / 1920 =
    // 0.375.
    return canvas.pixelRect.width / canvasScaler.referenceResolution.x;
  }

  void Update()
  {
    // The load flag is handled first, so a cache hit raises the refresh flag and the refresh
    // starts in this same Update.
    if (MenuInfoLoadRequested)
    {
      MenuInfoLoadRequested = false;
      StartLoadInfoFromCacheOrDownload();
    }

    if (MenuBarRefreshRequested)
    {
      MenuBarRefreshRequested = false;
      StartCoroutine(RefreshMenuBar()); // Load in background
    }
  }

  // Change bottom margin of WebView according to the menubar
  private void FitWebViewScreen(bool visible)
  {
    if (visible && MenuInfo != null)
    {
      var scale = CalcScaleCanvasVsScreen(gameObject);
      // Converts the bar's height to screen pixels, e.g. 120 × 0.375 = 45 after truncation to int.
      int height = (int)(MenuBarImage.GetPixelAdjustedRect().height * scale);

      WebviewManager.Instance.SetMargins(0, 0, 0, height);
    }
    else
    {
      WebviewManager.Instance.SetMargins(0, 0, 0, 0);
    }
  }

  void OnDestroy()
  {
  }
}
