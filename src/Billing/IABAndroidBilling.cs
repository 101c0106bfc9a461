/*
 * Runs Google Play in-app billing as a state machine driven by frames. Public calls and IAB event
 * callbacks only choose a Sequence and reset the shared Step counter. Update then runs the
 * matching sequence method each frame, which moves Step on, waits on a flag or calls the
 * charge-point server API. A purchase goes from ButtonPush (inventory query, server start) to
 * PurchaseReq (Play purchase) to APIReqBefore (receipt API); failures and cancels go to Cancel or
 * ErrFinish. Purchase state lives in the BuyIntentModel held by DataModelManager, and _isProcessed
 * blocks new public requests until a flow ends.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;
using GameManager;
using System;

namespace Billing
{
    /// <summary>
    /// Subscribes to IAB events only while enabled, so while disabled, results are lost and a step
    /// waiting on a flag or on Step++ never moves on.
    /// </summary>
    public class IABAndroidBilling : MonoBehaviour
    {
        // シーケンス
        private enum Sequence
        {
            Init,           // トークンが残っており、モーダルを出す必要がある場合はModalDialogSequenceに遷移する
                            // IAB初期化処理を行い、mstBillingStatusesAPI呼出を行い、ChargePointAPI.canCharge()がtrueならモーダルを出す必要の確認へ
            ShowDialog,     // Dialog表示処理に移行する：モーダルを表示して購入ボタンを押せるようにする
            ButtonPush,     // 購入ボタンを押したときの処理に移行する
            PurchaseReq,    // 購入トランザクションの発行する処理に移行する
            APIReqBefore,   // API要求を出す前の処理に移行する
            ResendConsume,  // 未消費のProductIdを消費する
            Cancel,         // 購入キャンセル時のAPI検索に移行する
            Finish,         // DataModelNomalFinish
            ErrFinish,      // DataModelErrorFinish
            /// <summary>
            /// Update has no case for Idle, so nothing runs per frame; Finish and ErrFinish switch
            /// here within their own call, so their work happens once.
            /// </summary>
            Idle
        }
        /// <summary>
        /// Cached singleton, set by the first Awake or by the Instance getter.
        /// </summary>
        private static IABAndroidBilling _instance;

        /// <summary>
        /// Instances come from the scene or from AddComponent in Instance, not from new.
        /// </summary>
        private IABAndroidBilling()
        {
        }

        #region Public Method
        /// <summary>
        /// IAB課金を初期化する
        /// </summary>
        public void Init()
        {
            // Ignored while a flow is running; the flag is cleared by FinishSequence,
            // ErrorFinishSequence, ShowDialogSequence and the receipt callbacks.
            if (_isProcessed)
            {
                return;
            }
            _isProcessed = true;
            ChangeSequence(Sequence.Init);
        }
        /// <summary>
        /// 購入ボタンが押されたときの処理
        /// </summary>
        /// <param name="p_id">押された購入ボタンのProductId</param>
        public void RequestPurchase(string p_id)
        {
            if (_isProcessed)
            {
                return;
            }
            _isProcessed = true;
            // Stored before the sequence starts because the inventory query, SendStart,
            // purchaseProduct and purchaseFailedEvent all read it later.
            CurrentProductId = p_id;
            ChangeSequence(Sequence.ButtonPush);
        }
        /// <summary>
        /// 未消費のProductIdが残っていた場合、BuyIntentを送受信する。
        /// また、未受信の購入情報があれば、チャージリクエストを送受信する。
        /// </summary>
        public bool ResendBuyIntent()
        {
            // While busy this returns false, the same result as having nothing to resend.
            if (_isProcessed)
            {
                return false;
            }
            // Reset first, so SendDataSignature and SendCancel treat the run as a resend only when
            // this call finds data.
            IsUnsentDataFound = false;
            Model.BuyIntentModel model = new Model.BuyIntentModel();
            // 未受信の購入情報があったとき API送信
            if (model.HasData() || model.IsPurchaseCanceled())
            {
                // Published so the Cancel and APIReqBefore sequences and the IAB callbacks work on
                // this model.
                GameManager.DataModelManager.Instance.BuyIntentModel = model;
                _isProcessed = true;
                IsUnsentDataFound = true;
                if (model.HasData())
                {
                    // 購入確定。チャージリクエスト発行
                    ChangeSequence(Sequence.APIReqBefore);
                }
                else
                {
                    // 購入キャンセル
                    ChangeSequence(Sequence.Cancel);
                }
                // true tells InitSequence that a resend flow has taken over, so it must not open
                // the store dialog.
                return true;
            }
            else
            {
                // 未受信データなし
                return false;
            }
        }
        /// <summary>
        /// Google Player内にある未消費のProductIdを消費する
        /// </summary>
        public void ResendConsumeProductId()
        {
            if (_isProcessed)
            {
                return;
            }
            // Uses the model already held by DataModelManager, where consumePurchaseFailedEvent
            // records the product id.
            Model.BuyIntentModel model = GameManager.DataModelManager.Instance.BuyIntentModel;
            // Starts the consume sequence only when an id was recorded; otherwise nothing happens.
            if (model.HasUnconsumedProductId())
            {
                ChangeSequence(Sequence.ResendConsume);
            }
        }
        /// <summary>
        /// 購入完了通知
        /// </summary>
        public void FinishProcess()
        {
            // Not guarded by _isProcessed; on the next frame FinishSequence clears the flag, hides
            // the purchase dialog and returns to Idle.
            ChangeSequence(Sequence.Finish);
        }
        /// <summary>
        /// IABリスナーイベントの登録
        /// </summary>
        void OnEnable()
        {
            // IAB
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            // These subscriptions must match OnDisable one for one, or re-enabling the component
            // would attach each handler twice.
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        }

        /// <summary>
        /// IABリスナーイベントの登録を解除する
        /// </summary>
        void OnDisable()
        {
            // IAB
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
            // Removing the handlers here means results that arrive while disabled are not seen by
            // any waiting step.
            GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }
        #endregion

        #region Monobehaviour Interface
        /// <summary>
        /// シングルトンインスタンス
        /// </summary>
        public static IABAndroidBilling Instance
        {
            get
            {
                // Lazy lookup reuses a component already in the scene or creates a new GameObject;
                // either way it survives scene loads.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<IABAndroidBilling>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("IABAndroidBilling").AddComponent<IABAndroidBilling>();
                        
                    }
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }
        void Awake()
        {
            // The first instance wins and sets the state machine to Idle; later copies, such as
            // one from a reloaded scene, destroy their whole GameObject.
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(this);
                NowSequence = Sequence.Idle;
                _isProcessed = false;
                Step = 0;
            }
            else if (this != _instance)
            {
                Destroy(this.gameObject);
            }
        }
        void Update()
        {
            // Called every frame; each sequence method does one step per call, so a flow spreads
            // over several frames and waits by leaving Step unchanged.
            switch (this.NowSequence)
            {
                case Sequence.Init:
                    this.InitSequence();
                    break;
                case Sequence.ShowDialog:
                    this.ShowDialogSequence();
                    break;
                case Sequence.ButtonPush:
                    this.APIPushBtnSequence();
                    break;
                case Sequence.PurchaseReq:
                    this.PurchaseSequence();
                    break;
                case Sequence.APIReqBefore:
                    this.APIBeforeSequence();
                    break;
                case Sequence.ResendConsume:
                    this.ResendConsumeSequence();
                    break;
                case Sequence.Cancel:
                    this.CancelSequence();
                    break;
                case Sequence.Finish:
                    this.FinishSequence();
                    break;
                case Sequence.ErrFinish:
                    this.ErrorFinishSequence();
                    break;
                default:
                    break;

            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// IAB初期化やtransaction情報取得のシーケンス
        /// </summary>
        private void InitSequence()
        {
            // Steps follow InitStep: 0 starts, 1 waits for billingSupportedEvent, 2 asks the
            // server for billing status, 4 idles while that request is pending, and 3 (set by its
            // callback) checks for resends.
            switch (this.Step)
            {
                case (int)InitStep.IabInit:
                    IsIABInitialized = false;
                    IsIABResponseReceived = false;
                    DialogManager.Instance.ShowSpinnerDialog("読み込んでます...", false);
                    // GoogleIAB.init runs only on the first pass; IsIABBillingInitialized is only
                    // ever set to true, so later runs go straight to the status check.
                    if (IsIABBillingInitialized)
                    {
                        this.Step = (int)InitStep.StatusChk;
                        break;
                    }
                    GoogleIAB.init(Define.Server.Purchase.IABLicenseKey);
                    GoogleIAB.setAutoVerifySignatures(true);
                    this.Step = (int)InitStep.IabInitWait;
                    break;
                case (int)InitStep.IabInitWait:
                    // Waits until billingSupportedEvent sets the flag; billingNotSupportedEvent
                    // jumps to ErrFinish instead.
                    if (IsIABInitialized)
                    {
                        IsIABBillingInitialized = true;
                        GoogleIAB.enableLogging(true);
                        this.Step = (int)InitStep.StatusChk;
                    }
                    break;
                case (int)InitStep.StatusChk:
                    // Step is parked at Idle before the request, so later frames do not send it
                    // again while the response is pending.
                    this.Step = (int)InitStep.Idle;
                    this.SendBillingStatuses();
                    break;
                case (int)InitStep.ResendChk:
                    // Cleared for a moment because ResendBuyIntent returns false at once while
                    // _isProcessed is set; if it finds data it sets the flag again itself.
                    _isProcessed = false;
                    if (this.ResendBuyIntent())
                    {
                        return;
                    }
                    // Nothing to resend, so the flow stays busy and moves on to the store dialog.
                    _isProcessed = true;
                    this.ChangeSequence(Sequence.ShowDialog);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 購入モーダル表示のシーケンス
        /// </summary>
        private void ShowDialogSequence()
        {
            // Step 0 queries every product and moves to 1; there is no case for 1, so the sequence
            // waits until queryInventorySucceededEvent increments Step to 2; step 3 idles.
            switch (this.Step)
            {
                case 0:
                    DialogManager.Instance.ShowSpinnerDialog("読み込んでます...", false);
                    Model.MngChargePointModel model = GameManager.DataModelManager.Instance.MngChargePointModel;
                    GoogleIAB.queryInventory(model.SelectAllProductIds());
                    this.Step = this.Step + 1;
                    break;
                case 2:
                    // 未受信の購入情報(キャンセルも含む)がなければ終了
                    _isProcessed = false;
                    DialogManager.Instance.DissmissSpinnerDialog();
                    // The store dialog is opened through the WebSceneController found by tag;
                    // _isProcessed is already cleared, so RequestPurchase can be accepted from it.
                    GameObject.FindWithTag(Define.Unity.Tag.SceneController).GetComponent<SceneController.WebSceneController>().ShowPurchaseDialog();
                    this.Step = this.Step + 1;
                    break;
                default:
                    // nop
                    break;

            }
        }

        /// <summary>
        /// JSから"buy_item"が送られてきたときのシーケンス
        /// </summary>
        private void APIPushBtnSequence()
        {
            // Steps go 0 to 10 to 11, wait at 11 until queryInventorySucceededEvent makes it 12,
            // and 12 hands off to SendStart and parks at 20.
            switch (this.Step)
            {
                case (int)BPushStep.Init:
                    DialogManager.Instance.ShowSpinnerDialog("読み込んでます...", false);
                    this.Step = (int)BPushStep.APIPushCall;
                    break;
                case (int)BPushStep.APIPushCall:
                    // Refreshes SKU info for just the chosen product before the server is asked to
                    // start the charge.
                    GoogleIAB.queryInventory(new string[] { CurrentProductId });
                    this.Step = this.Step + 1;
                    break;
                case (int)BPushStep.APIPushCall + 1:
                    break;                    
                case (int)BPushStep.APIPushCall + 2:
                    DialogManager.Instance.DissmissSpinnerDialog();
                    this.Step = (int)BPushStep.Idle;
                    this.SendStart();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 購入が行われたときのシーケンス
        /// </summary>
        private void PurchaseSequence()
        {
            switch (this.Step)
            {
                case (int)PurchaseStep.IABReq:
                    // purchaseSucceededEvent sets IsIABResponseReceived to let the next step
                    // continue, while purchaseFailedEvent switches to Cancel directly.
                    GoogleIAB.purchaseProduct(CurrentProductId);
                    this.Step = (int)PurchaseStep.IABWait;
                    break;
                case (int)PurchaseStep.IABWait:
                    // After a successful purchase the flow moves on to the receipt API.
                    if (IsIABResponseReceived)
                    {
                        this.ChangeSequence(Sequence.APIReqBefore);
                    }
                    break;
            }
        }

        /// <summary>
        /// 購入時、購入キャンセル時にAPI検索時のシーケンス
        /// </summary>
        private void APIBeforeSequence()
        {
            switch (this.Step)
            {
                case (int)APIReqStep.Init:
                    this.Step = (int)APIReqStep.APIReceiptCall;
                    break;
                case (int)APIReqStep.APIReceiptCall:
                    // Parked at Idle before the call, so the request goes out once and its
                    // callback picks the next sequence.
                    this.Step = (int)APIReqStep.Idle;
                    this.SendDataSignature();
                    break;
            }
        }

        /// <summary>
        /// 未消費のProductIdを消費するシーケンス
        /// </summary>
        private void ResendConsumeSequence()
        {
            switch (this.Step)
            {
                case (int)ResendConsumeStep.Init:
                    IsIABInitialized = false;
                    IsIABResponseReceived = false;
                    DialogManager.Instance.ShowSpinnerDialog("読み込んでます...", false);
                    // Same IAB start-up as InitSequence, sharing IsIABBillingInitialized, but it
                    // then consumes the recorded product instead of checking server status.
                    if (IsIABBillingInitialized)
                    {
                        this.Step = (int)ResendConsumeStep.Resend;
                        break;
                    }
                    GoogleIAB.init(Define.Server.Purchase.IABLicenseKey);
                    GoogleIAB.setAutoVerifySignatures(true);
                    this.Step = (int)ResendConsumeStep.Init + 1;
                    break;
                case (int)ResendConsumeStep.Init + 1:
                    // IABの初期化完了後、Resendへ
                    if (IsIABInitialized)
                    {
                        IsIABBillingInitialized = true;
                        GoogleIAB.enableLogging(true);
                        this.Step = (int)ResendConsumeStep.Resend;
                    }
                    break;
                case (int)ResendConsumeStep.Resend:
                    Model.BuyIntentModel model = GameManager.DataModelManager.Instance.BuyIntentModel;
                    // The result comes back later through consumePurchaseSucceededEvent or
                    // consumePurchaseFailedEvent.
                    GoogleIAB.consumeProduct(model.UnConsumedPid);
                    // currentProductIdの再設定
                    this.CurrentProductId = model.UnConsumedPid;
                    // Goes to Idle without waiting for the consume result.
                    this.ChangeSequence(Sequence.Idle);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// APIに購入キャンセルを報告をするシーケンス
        /// </summary>
        public void CancelSequence()
        {
            switch (this.Step)
            {
                case 0:
                    Model.BuyIntentModel model = GameManager.DataModelManager.Instance.BuyIntentModel;
                    // Marks the model as canceled, the condition ResendBuyIntent checks through
                    // IsPurchaseCanceled.
                    model.PurchaseCancel();
                    this.SendCancel(model);
                    // Step becomes 1, which has no case, so the report is sent once; SendCancel's
                    // callback changes the sequence.
                    this.Step++;
                    break;
            }
        }

        /// <summary>
        /// 消費確定後、DataModelを初期化するシーケンス
        /// </summary>
        private void FinishSequence()
        {
            // Clears the busy flag and switches to Idle in the same call, so this finish work runs
            // in one frame only.
            _isProcessed = false;
            DialogManager.Instance.DissmissSpinnerDialog();
            this.ChangeSequence(Sequence.Idle);
            GameObject.FindWithTag(Define.Unity.Tag.SceneController).GetComponent<SceneController.WebSceneController>().HidePurchaseDialog();
        }

        /// <summary>
        /// APIやIABの事前準備でエラーが発生した場合のシーケンス
        /// </summary>
        private void ErrorFinishSequence()
        {
            _isProcessed = false;
            DialogManager.Instance.DissmissSpinnerDialog();
            // Switched to Idle before the dialog opens, so Update does not open another dialog
            // each frame.
            this.ChangeSequence(Sequence.Idle);
            DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
            // ErrorMsg is set by whoever chose ErrFinish; the callback ignores its bool, so it
            // closes the purchase dialog whatever answer it gets.
            DialogManager.Instance.ShowSubmitDialog(this.ErrorMsg, (bool b) =>
            {
                GameObject.FindWithTag(Define.Unity.Tag.SceneController).GetComponent<SceneController.WebSceneController>().HidePurchaseDialog();
            }
            );
        }

        /// <summary>
        /// シーケンスを遷移させる
        /// </summary>
        /// <param name="seq"></param>
        private void ChangeSequence(Sequence seq)
        {
            Debug.Log("next sequence: " + seq.ToString());
            this.NowSequence = seq;
            // Every sequence restarts at Step 0, so each one's first case is 0; this also lets IAB
            // callbacks redirect a flow in the middle of a step.
            this.Step = 0;
        }

        /// <summary>
        /// mstBillingStatusses APIからレスポンスが来たときのコールバック関数 (早期リターンする)
        /// </summary>
        private void SendBillingStatuses()
        {
            // On success the callback sets Step, not the sequence, so it only affects
            // InitSequence, which is parked at InitStep.Idle while the request is pending.
            API.ChargePointAPI api = GameManager.APIManager.Instance.ChargePointAPI;
            api.APIMstBillingStatuses(
                (Model.MngChargePointModel mngChargePointModel) =>
                {
                    // 通信失敗
                    if (!mngChargePointModel.IsAPISuccess())
                    {
                        // API通信
                        Debug.Log("APIMstBillingStatuses failure");
                        this.ErrorMsg = Define.Dialog.Message.ApiError;
                        this.ChangeSequence(Sequence.ErrFinish);
                        return;
                    }
                    // パースエラー  statusCodeの確認は全部同じなので、初期化で定義可
                    if (mngChargePointModel.IsParseFailure || !mngChargePointModel.CompareBillingStatusCode())
                    {
                        // リトライ
                        DialogManager.Instance.SetLabel("はい", "いいえ",  "閉じる"); 
                        // The retry callback ignores its bool and sends the request again; the
                        // sequence stays parked until a response gets past these checks.
                        DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry,
                            (bool b) =>
                            {
                                this.SendBillingStatuses();
                            }
                        );
                        return;
                    }
                    // 購入不能
                    if (!mngChargePointModel.CanCharge())
                    {
                        // 購入不能
                        Debug.Log("APIMngChargePointsStart can not charge");
                        this.ErrorMsg = Define.Dialog.Message.CanNotCharge;
                        this.ChangeSequence(Sequence.ErrFinish);
                        return;
                    }
                    // Value 3 makes InitSequence look for resends on the next frame.
                    Step = (int)InitStep.ResendChk;
                },
                () =>
                {
                    // 通信失敗
                    this.ErrorMsg = Define.Dialog.Message.ApiError;
                    this.ChangeSequence(Sequence.ErrFinish);
                });
        }

        /// <summary>
        /// startAPIからレスポンスが来たときのコールバック関数 (早期リターンする)
        /// </summary>
        private void SendStart()
        {
            // API送信
            API.ChargePointAPI api = GameManager.APIManager.Instance.ChargePointAPI;
            // On success it saves a new BuyIntentModel and starts the Play purchase; each failure
            // ends in ErrFinish with its own message, and a parse or status mismatch offers a
            // retry.
            api.APIMngChargePointsStart(
                (Model.MngChargePointModel mngChargePointModel) =>
                {
                    // 通信失敗
                    if (!mngChargePointModel.IsAPISuccess())
                    {
                        // API通信ERROR
                        Debug.Log("APIMngChargePointsStart failure");
                        this.ErrorMsg = Define.Dialog.Message.ApiError;
                        this.ChangeSequence(Sequence.ErrFinish);
                        return;
                    }
                    // パースエラー  statusCodeの確認は全部同じなので、初期化で定義可
                    if (mngChargePointModel.IsParseFailure || !mngChargePointModel.CompareChargePointStartCode())
                    {
                        // リトライ
                        DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                         DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry,
                            (bool b) =>
                            {
                                this.SendStart();
                            }
                         );
                        return;
                    }
                    // 購入不能
                    if (!mngChargePointModel.CanCharge())
                    {
                        // 購入不能。終了
                        Debug.Log("APIMngChargePointsStart can not charge");
                        this.ErrorMsg = Define.Dialog.Message.CanNotCharge;
                        this.ChangeSequence(Sequence.ErrFinish);
                        return;
                    }
                    // uuid受信エラー
                    if (!mngChargePointModel.HasUuid())
                    {
                        // uuid受信エラー
                        Debug.Log("APIMngChargePointsStart has not uuid");
                        this.ErrorMsg = Define.Dialog.Message.NoUuid;
                        this.ChangeSequence(Sequence.ErrFinish);
                        return;
                    }
                    // 正常終了
                    Model.BuyIntentModel buyIntentModel = new Model.BuyIntentModel();
                    // SendCancel later reports a cancel against this UUID.
                    buyIntentModel.SetUUID(mngChargePointModel.Uuid);
                    // resend用ProductId保存用
                    buyIntentModel.SetProductId(CurrentProductId);
                    // The price is looked up in the server response by the chosen product id.
                    buyIntentModel.SetPrice(mngChargePointModel.SelectPriceWithProductId(CurrentProductId));
                    GameManager.DataModelManager.Instance.BuyIntentModel = buyIntentModel;
                    // The model is published before the purchase starts because
                    // purchaseCompleteAwaitingVerificationEvent writes purchase data and signature
                    // into it.
                    this.ChangeSequence(Sequence.PurchaseReq);
                    return;
                },
                () =>
                {
                    // 通信失敗
                    this.ErrorMsg = Define.Dialog.Message.ApiError;
                    this.ChangeSequence(Sequence.ErrFinish);
                }
            );
        }
        
        /// <summary>
        /// receiptAPIからレスポンスが来たときのコールバック関数  (早期リターンする)
        /// </summary>
        private void SendDataSignature()
        {
            // API送信
            API.ChargePointAPI api = GameManager.APIManager.Instance.ChargePointAPI;
            api.APIMngChargePointsDataSignature(
                (Model.MngChargePointModel mngChargePointModel) =>
                {
                    // 通信失敗
                    if (!mngChargePointModel.IsAPISuccess())
                    {
                        Debug.Log("APIMngChargePointsReceipt failure");
                        // The message depends on whether this is a receipt found by
                        // ResendBuyIntent or a new purchase.
                        if (IsUnsentDataFound)
                        {
                            this.ErrorMsg = Define.Dialog.Message.ReceiptResendFailure;
                        }
                        else
                        {
                            this.ErrorMsg = Define.Dialog.Message.ChargeFailure;
                        }
                        this.ChangeSequence(Sequence.ErrFinish);
                        return;
                    }
                    // パースエラー  statusCodeの確認は全部同じなので、初期化で定義可
                    if (mngChargePointModel.IsParseFailure || !mngChargePointModel.CompareChargePointReceiptCode())
                    {
                        // リトライ
                        DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                        DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry,
                            (bool b) =>
                            {
                                this.SendDataSignature();
                            }
                        );
                        return;
                    }
                    // Saved data is deleted once a parsed response arrives, for every charge
                    // result including InvalidData; network and parse failures keep it for a later
                    // resend.
                    Model.BuyIntentModel.DeleteSaveData();
                    switch (mngChargePointModel.GetChargeResult())
                    {
                        // 購入成功
                        case Model.MngChargePointModel.ChargeResult.Success:
                            // アイテム付与完了モーダルを表示
                            if (IsUnsentDataFound)
                            {
                                // For a resend, the flow ends only when this dialog's callback
                                // runs and clears the busy flag.
                                DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                                DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ReceiptResendSuccess,
                                    (bool b) =>
                                    {
                                        _isProcessed = false;
                                        this.ChangeSequence(Sequence.Idle);
                                    }
                                );
                                return;
                            }
                            // A new purchase only gets a toast and then ends below.
                            Utils.CommonFunc.Instance.setToast(Define.Toast.Message.ChargeSuccess);
                            break;
                        // 購入済み
                        case Model.MngChargePointModel.ChargeResult.AlreadyCharged:
                            // Already charged counts as done and falls through to the normal end
                            // with no message.
                            Debug.Log("APIMngChargePointsReceipt already charged");
                            break;
                        // 古い購入情報
                        case Model.MngChargePointModel.ChargeResult.InvalidData:
                            Debug.Log("APIMngChargePointsReceipt invalid data");
                            if (IsUnsentDataFound)
                            {
                                this.ErrorMsg = Define.Dialog.Message.ReceiptResendFailure;
                            }
                            else
                            {
                                this.ErrorMsg = Define.Dialog.Message.InvalidPurchaseData;
                            }
                            this.ChangeSequence(Sequence.ErrFinish);
                            return;
                    }
                    // 終了
                    _isProcessed = false;
                    // Results not listed in the switch also end here.
                    this.ChangeSequence(Sequence.Idle);
                },
                () =>
                {
                    if (IsUnsentDataFound)
                    {
                        this.ErrorMsg = Define.Dialog.Message.ReceiptResendFailure;
                    }
                    else
                    {
                        this.ErrorMsg = Define.Dialog.Message.ChargeFailure;
                    }
                    this.ChangeSequence(Sequence.ErrFinish);
                }
            );
        }
        
        /// <summary>
        /// cancelAPIからレスポンスが来たときのコールバック関数 (早期リターンする)
        /// </summary>
        private void SendCancel(Model.BuyIntentModel buyIntentMocel)
        {
            // API送信
            API.ChargePointAPI api = GameManager.APIManager.Instance.ChargePointAPI;
            // Reports the cancel with the UUID saved by SendStart; a retry passes the same model
            // again.
            api.APIMngChargePointsCancel(
                buyIntentMocel.Uuid,
                (Model.MngChargePointModel mngChargePointModel) =>
                {
                    if (!mngChargePointModel.IsAPISuccess())
                    {
                        // API通信ERROR
                        Debug.Log("APIMngChargePointsCancel failure");
                        this.ChangeSequence(Sequence.ErrFinish);
                        return;
                    }
                    if (mngChargePointModel.IsParseFailure || !mngChargePointModel.CompareChagePointCancelCode())
                    {
                        // リトライ
                        DialogManager.Instance.SetLabel("はい", "いいえ", "閉じる");
                        DialogManager.Instance.ShowSubmitDialog(Define.Dialog.Message.ApiRetry,
                            (bool b) =>
                            {
                                this.SendCancel(buyIntentMocel);
                            }
                        );
                        return;
                    }
                    // The server reports the purchase as still in progress, so the receipt is sent
                    // through APIReqBefore instead of ending as a cancel.
                    if (mngChargePointModel.IsPurchaseInProgress())
                    {
                        // 購入タイミングの競合
                        this.ChangeSequence(Sequence.APIReqBefore);
                    }
                    else
                    {
                        // 終了
                        Model.BuyIntentModel.DeleteSaveData();
                        // A resent cancel ends the flow, while a cancel during a live purchase
                        // reopens the store through ShowDialog.
                        if (IsUnsentDataFound)
                        {
                            this.ChangeSequence(Sequence.Finish);
                        }
                        else
                        {
                            this.ChangeSequence(Sequence.ShowDialog);
                        }
                    }
                },
                () =>
                {
                    this.ErrorMsg = Define.Dialog.Message.ApiError;
                    this.ChangeSequence(Sequence.ErrFinish);
                }
            );
        }

        /// <summary>
        /// GoogleIABの初期化完了時のコールバック関数
        /// </summary>
        void billingSupportedEvent()
        {
            // IAB初期化完了
            Debug.Log("課金ログ：billingSupportedEvent");
            // Only sets a flag, which InitSequence or ResendConsumeSequence polls.
            IsIABInitialized = true;
        }

        /// <summary>
        /// GoogleIABの初期化に失敗したときのコールバック関数
        /// </summary>
        /// <param name="error"></param>
        void billingNotSupportedEvent(string error)
        {
            Debug.Log("課金ログ：billingNotSupportedEvent: " + error);
            IsIABInitialized = false;
            // Moves whatever sequence is running to the error finish.
            this.ErrorMsg = Define.Dialog.Message.IABInitFailure;
            this.ChangeSequence(Sequence.ErrFinish);
        }

        /// <summary>
        /// 在庫確認に成功したときのコールバック関数
        /// </summary>
        /// <param name="purchases"></param>
        /// <param name="skus"></param>
        void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            Debug.Log(string.Format("課金ログ：queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));
            Model.MngChargePointModel model = GameManager.DataModelManager.Instance.MngChargePointModel;
            // SKUs are kept on the shared MngChargePointModel, so later code using that model sees
            // the latest query.
            model.GoogleSkuInfoList = skus;
            Prime31.Utils.logObject(purchases);
            Prime31.Utils.logObject(skus);
            // Increments Step for whichever sequence is running: ShowDialogSequence waits at 1 and
            // APIPushBtnSequence at 11 for this.
            this.Step++;
        }

        /// <summary>
        /// 在庫確認に失敗したときのコールバック関数
        /// </summary>
        /// <param name="error"></param>
        void queryInventoryFailedEvent(string error)
        {
            Debug.Log("課金ログ：queryInventoryFailedEvent: " + error);
            this.ErrorMsg = Define.Dialog.Message.ProductReceiveFailure;
            this.ChangeSequence(Sequence.ErrFinish);
        }

        /// <summary>
        /// 購入完了時(購入承認待ち)のコールバック関数
        /// </summary>
        /// <param name="purchaseData"></param>
        /// <param name="signature"></param>
        void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
        {
            Debug.Log("課金ログ：purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
            Model.BuyIntentModel model = GameManager.DataModelManager.Instance.BuyIntentModel;
            // Stored on the BuyIntentModel that SendStart published for this purchase.
            model.SetPurchaseData(purchaseData);
            model.SetDataSignature(signature);
        }

        /// <summary>
        /// 購入成功時のコールバック関数
        /// </summary>
        /// <param name="purchase"></param>
        void purchaseSucceededEvent(GooglePurchase purchase)
        {
            Debug.Log("課金ログ：purchaseSucceededEvent: " + purchase);
            // Consumed at once so the same product can be bought again; the flag then lets
            // PurchaseSequence continue.
            GoogleIAB.consumeProduct(purchase.productId);
            IsIABResponseReceived = true;
        }

        /// <summary>
        /// 購入に失敗したときのコールバック
        /// </summary>
        /// <param name="error"></param>
        void purchaseFailedEvent(string error, int response)
        {
            // Response 7 consumes CurrentProductId and reports ChargeFailure, -1002 and -1005
            // report ChargeCancel, and any other code reports ChargeFailure; every case goes to
            // Cancel so the server is told.
            Debug.Log("課金エラー：purchaseFailedEvent: " + error + ", response: " + response);
            //　キャンセル
            if (response != -1002 && response != -1005 && response != 7)
            {
                // 購入失敗
                this.ErrorMsg = Define.Dialog.Message.ChargeFailure;
                this.ChangeSequence(Sequence.Cancel);
            }
            else 
            {
                if (response == 7)
                {
                    // 購入出来ない時は、消費されていないデータを消費する
                    GoogleIAB.consumeProduct(CurrentProductId);
                    this.ErrorMsg = Define.Dialog.Message.ChargeFailure;
                    this.ChangeSequence(Sequence.Cancel);
                }
                else
                {
                    // キャンセル
                    this.ErrorMsg = Define.Dialog.Message.ChargeCancel;
                    this.ChangeSequence(Sequence.Cancel);
                }
            }
        }

        /// <summary>
        /// 消費に成功したときのコールバック関数
        /// </summary>
        /// <param name="purchase"></param>
        void consumePurchaseSucceededEvent(GooglePurchase purchase)
        {
            Debug.Log("課金ログ：consumePurchaseSucceededEvent: " + purchase);
            Model.BuyIntentModel model = GameManager.DataModelManager.Instance.BuyIntentModel;
            // Clears the recorded id after a successful consume.
            model.SetUncosumedProducId(string.Empty);
        }

        /// <summary>
        /// 消費に失敗したとき
        /// </summary>
        /// <param name="error"></param>
        void consumePurchaseFailedEvent(string error)
        {
            Debug.Log("課金エラー：consumePurchaseFailedEvent: " + error);
            Model.BuyIntentModel model = GameManager.DataModelManager.Instance.BuyIntentModel;
            // Records the id so ResendConsumeProductId can try again; CurrentProductId was set by
            // RequestPurchase or ResendConsumeSequence.
            model.SetUncosumedProducId(CurrentProductId);
        }


        /// <summary>
        /// Appを落とすときにGoogleIAB切断処理
        /// </summary>
        void OnApplicationQuit()
        {
            // Releases the Play billing service connection when the app exits.
            GoogleIAB.unbindService();
        }
        #endregion
        #region Private Field
        /// <summary>
        /// Idle (4) has no case in InitSequence; the sequence waits there for the billing-status
        /// API.
        /// </summary>
        private enum InitStep
        {
            IabInit = 0,
            IabInitWait = 1,
            StatusChk = 2,
            ResendChk = 3,
            Idle = 4
        }
        /// <summary>
        /// The gaps leave room for the +1 and +2 steps in APIPushBtnSequence: 10 queries, 11 waits,
        /// 12 starts the API, 20 idles.
        /// </summary>
        private enum BPushStep
        {
            Init = 0,
            APIPushCall = 10,
            Idle = 20
        }
        private enum PurchaseStep
        {
            IABReq = 0,
            IABWait = 1
        }
        /// <summary>
        /// Idle (11) has no case, so APIBeforeSequence stops after sending.
        /// </summary>
        private enum APIReqStep
        {
            Init = 0,
            APIReceiptCall = 10,
            Idle = 11
        }
        /// <summary>
        /// Init + 1 (1) waits for IAB start-up, 100 consumes, and 200 has no case in the switch.
        /// </summary>
        private enum ResendConsumeStep
        {
            Init = 0,
            Resend = 100,
            Idle = 200
        }

        /// <summary>
        /// 現在選ばれている購入ボタンのProductId
        /// </summary>
        private string CurrentProductId;
        /// <summary>
        /// 現在のシーケンス
        /// </summary>
        private Sequence NowSequence;
        /// <summary>
        /// 処理中
        /// </summary>
        public bool IsProcessed
        {
            // Read-only view of the busy flag for callers deciding whether to start a flow.
            get { return this._isProcessed; }
        }
        /// <summary>
        /// ステップカウンタ
        /// </summary>
        private int Step = 0;
        /// <summary>
        /// IAB初期化完了フラグ
        /// </summary>
        private bool IsIABInitialized;
        /// <summary>
        /// IAB応答受信フラグ
        /// </summary>
        private bool IsIABResponseReceived;
        /// <summary>
        /// IAB初期化完了フラグ
        /// </summary>
        private bool IsIABBillingInitialized;
         /// <summary>
        /// 古い購入情報受信フラグ
        /// </summary>
        private bool IsUnsentDataFound;
        /// <summary>
        /// 処理中フラグ
        /// </summary>
        private bool _isProcessed;
        /// <summary>
        /// 処理中のエラーメッセージ格納フィールド
        /// </summary>
        private string ErrorMsg;
        #endregion
    }
}
