/*
 * Builds modal dialogs from prefabs loaded through the shared resource manager and parents them
 * under this object's transform. CreateSelectDialog and CreateSubmitDialog instantiate a dialog
 * shell and size its content area. The message helpers then fill that shell with a message content
 * instance, load the button sprites and attach the callbacks. Subclasses add dialogs with fixed
 * messages on top of these helpers.
 */
using System;
using UnityEngine;
using ResourceManager = GameManager.ResourceManager;

namespace ObjectController
{
    public class DialogController : MonoBehaviour
    {
        /// <summary>
        /// Default content area size in UI units, used when the caller passes no size.
        /// StretchDialog receives it as a Vector2, for example (500, 220).
        /// </summary>
        private const float DefaultContentWidth = 500f;
        private const float DefaultContentHeight = 220f;

        protected virtual void Awake()
        {
        }

        public SelectDialogObjController CreateSelectDialog(
            float contentWidth = DefaultContentWidth,
            float contentHeight = DefaultContentHeight
        )
        {
            var cacheUrl = Define.Path.Resources.DialogPrefabs + "/SelectDialog";
            var rect = ResourceManager.Instance.LoadAsset<RectTransform>(cacheUrl);
            var createdDialog = Instantiate(rect);
            // Passing worldPositionStays as false keeps the prefab's local layout, so the dialog
            // is placed relative to this object rather than keeping its world position.
            createdDialog.SetParent(transform, false);
            var dialogObjCtrl = createdDialog.GetComponent<SelectDialogObjController>();
            dialogObjCtrl.StretchDialog(new Vector2(contentWidth, contentHeight));
            return dialogObjCtrl;
        }

        public SubmitDialogObjController CreateSubmitDialog(
            float contentWidth = DefaultContentWidth,
            float contentHeight = DefaultContentHeight
        )
        {
            var cacheUrl = Define.Path.Resources.DialogPrefabs + "/SubmitDialog";
            var rect = ResourceManager.Instance.LoadAsset<RectTransform>(cacheUrl);
            var createdDialog = Instantiate(rect);
            createdDialog.SetParent(transform, false);
            var dialogObjCtrl = createdDialog.GetComponent<SubmitDialogObjController>();
            dialogObjCtrl.StretchDialog(new Vector2(contentWidth, contentHeight));
            return dialogObjCtrl;
        }

        public void CreateSelectMessageDialog(string dialogMsg, Action okAct, Action cancelAct)
        {
            var contentCtrl = CreateCommonMessageContent();
            contentCtrl.SetText(dialogMsg);
            var dialogObjCtrl = CreateSelectDialog();
            dialogObjCtrl.SetContent(contentCtrl.CachedRectTransform);
            // This call and SetCallbacks both pass their arguments in the reverse order of the
            // parameter names. The dialog's Ok slot shows btn_no and runs cancelAct, and its
            // Cancel slot shows btn_yes and runs okAct, so each image stays paired with its
            // action.
            dialogObjCtrl.CreateAndSetButtonImages("btn_no", "btn_yes");
            dialogObjCtrl.SetCallbacks(cancelAct, okAct);
        }

        public void CreateSubmitMessageDialog(string dialogMsg, Action closeAct)
        {
            var contentCtrl = CreateCommonMessageContent();
            contentCtrl.SetText(dialogMsg);
            var dialogObjCtrl = CreateSubmitDialog();
            dialogObjCtrl.SetContent(contentCtrl.CachedRectTransform);
            dialogObjCtrl.CreateAndSetButtonImage("btn_yes");
            dialogObjCtrl.SetCallback(closeAct);
        }

        /// <summary>
        /// The content is returned without a parent. The caller hands its CachedRectTransform to
        /// the dialog through SetContent.
        /// </summary>
        protected CommonMessageContentController CreateCommonMessageContent()
        {
            var cacheUrl = Define.Path.Resources.DialogPrefabs + "/CommonMessageContent";
            var rect = ResourceManager.Instance.LoadAsset<RectTransform>(cacheUrl);
            var createdContent = Instantiate(rect);
            return createdContent.GetComponent<CommonMessageContentController>();
        }
    }
}
