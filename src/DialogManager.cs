/*
 * Shows app-wide dialogs and a spinner from a prefab that Instance instantiates once, on first
 * access, and keeps across scene loads. Each show method builds a message content and a dialog
 * through DialogController's factory methods, attaches button images and wraps the caller's
 * Action<bool>, then adds Text children carrying the current button labels. The labels set by
 * SetLabel are never reset, so they apply to every dialog shown until the next SetLabel. The
 * spinner is handled apart from the dialogs: ShowSpinnerDialog sets its text and tap blocking, and
 * DissmissSpinnerDialog clears and hides it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ObjectController;

/// <summary>
/// アプリ全体で使うダイアログとスピナーを表示するクラス
/// シーンを跨いで残るダイアログ用のプレハブから生成する
/// </summary>
public class DialogManager : DialogController
{
    private static DialogManager _instance;

    /// <summary>
    /// スピナー
    /// </summary>
    [SerializeField]
    private WaitIndicator Spinner;

    /// <summary>
    /// スピナーと一緒に表示するメッセージ
    /// </summary>
    [SerializeField]
    private Text SpinnerText;

    /// <summary>
    /// These defaults hold only until the first SetLabel call, which replaces them for the rest of
    /// the run.
    /// </summary>
    private string YesLabel = "はい";
    private string NoLabel = "いいえ";
    private string CloseLabel = "閉じる";

    public static DialogManager Instance
    {
        get
        {
            // Unity's == treats a destroyed object as null, so if the instance is destroyed, the
            // next access instantiates a fresh one from the prefab.
            if (_instance == null)
            {
                var prefab = GameManager.ResourceManager.Instance.LoadAsset<DialogManager>(Define.Path.Resources.DialogPrefabs + "/DialogManager");
                _instance = Instantiate(prefab);
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// 次に表示するダイアログのボタンの文言を設定する
    /// </summary>
    public void SetLabel(string yes, string no, string close)
    {
        YesLabel = yes;
        NoLabel = no;
        CloseLabel = close;
    }

    /// <summary>
    /// ボタンがひとつのダイアログを表示する。ボタンを押すとtrueでコールバックする
    /// </summary>
    public void ShowSubmitDialog(string msg, Action<bool> callback)
    {
        var contentCtrl = CreateCommonMessageContent();
        contentCtrl.SetText(msg);
        var dialogObjCtrl = CreateSubmitDialog();
        dialogObjCtrl.SetContent(contentCtrl.CachedRectTransform);
        dialogObjCtrl.CreateAndSetButtonImage("btn_yes");
        // The single button always reports true, so the caller cannot tell this dialog apart from
        // a "yes" answer.
        dialogObjCtrl.SetCallback(() => callback(true));
        // The label is a new Text child named CloseLabel, added after the dialog and its button
        // image exist.
        AddLabel(dialogObjCtrl.transform, "CloseLabel", CloseLabel);
    }

    /// <summary>
    /// はい・いいえのダイアログを表示する。はいならtrue、いいえならfalseでコールバックする
    /// </summary>
    public void ShowSelectDialog(string msg, Action<bool> callback)
    {
        var contentCtrl = CreateCommonMessageContent();
        contentCtrl.SetText(msg);
        var dialogObjCtrl = CreateSelectDialog();
        dialogObjCtrl.SetContent(contentCtrl.CachedRectTransform);
        dialogObjCtrl.CreateAndSetButtonImages("btn_yes", "btn_no");
        dialogObjCtrl.SetCallbacks(() => callback(true), () => callback(false));
        AddLabel(dialogObjCtrl.transform, "OkLabel", YesLabel);
        AddLabel(dialogObjCtrl.transform, "CancelLabel", NoLabel);
    }

    /// <summary>
    /// スピナーを表示する
    /// </summary>
    /// <param name="msg">表示するメッセージ</param>
    /// <param name="isDisableClick">表示中は画面のタップを受け付けない</param>
    public void ShowSpinnerDialog(string msg, bool isDisableClick)
    {
        SpinnerText.text = msg;
        // The message text is a raycast target only when taps should be blocked, so the blocking
        // depends on this Text catching screen touches.
        SpinnerText.raycastTarget = isDisableClick;
        Spinner.Show();
    }

    public void DissmissSpinnerDialog()
    {
        // Clearing the text keeps an old message from showing with the next spinner, though
        // raycastTarget keeps its last value.
        SpinnerText.text = string.Empty;
        Spinner.Hide();
    }

    /// <summary>
    /// ボタンの文言をダイアログに乗せる
    /// </summary>
    private static void AddLabel(Transform dialog, string name, string label)
    {
        var text = new GameObject(name).AddComponent<Text>();
        text.text = label;
        // Passing false to SetParent keeps the Text's local position and scale, not its world
        // placement, so it sits relative to the dialog.
        text.transform.SetParent(dialog, false);
    }
}
