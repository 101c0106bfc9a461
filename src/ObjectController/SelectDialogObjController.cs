/*
 * A two-button dialog. Callers set the button sprites and the ok/cancel callbacks, and each click
 * runs its callback and then calls the inherited Destroy().
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ResourceManager = GameManager.ResourceManager;

namespace ObjectController
{
    public class SelectDialogObjController : BaseDialogObjController
    {
        [SerializeField]
        private Image OkBtnImage;
        [SerializeField]
        private Image CancelBtnImage;

        private Action OkAction;
        private Action CancelAction;

        public void SetCallbacks(Action okAct, Action cancelAct)
        {
            OkAction = okAct;
            CancelAction = cancelAct;
        }

        /// <summary>
        /// Each file name is appended to the textures resource folder, for example "btn_yes"
        /// becomes the Textures path + "/btn_yes".
        /// </summary>
        public void CreateAndSetButtonImages(string okBtnFileName, string cancelBtnFileName)
        {
            var dirPath = Define.Path.Resources.Textures;
            var okCacheUrl = dirPath + "/" + okBtnFileName;
            var cancelCacheUrl = dirPath + "/" + cancelBtnFileName;
            OkBtnImage.sprite = ResourceManager.Instance.LoadAsset<Sprite>(okCacheUrl);
            CancelBtnImage.sprite = ResourceManager.Instance.LoadAsset<Sprite>(cancelCacheUrl);
        }

        /// <summary>
        /// The callback runs before the dialog is torn down, so it can still read the dialog's
        /// state.
        /// </summary>
        public void OnClickOk()
        {
            OkAction.Invoke();
            Destroy();
        }

        public void OnClickCancel()
        {
            CancelAction.Invoke();
            Destroy();
        }
    }
}
