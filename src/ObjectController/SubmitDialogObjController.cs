/*
 * A single-button dialog that sets the close button sprite and a close callback. Clicking runs the
 * callback and then calls the inherited Destroy().
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ResourceManager = GameManager.ResourceManager;

namespace ObjectController
{
    public class SubmitDialogObjController : BaseDialogObjController
    {
        [SerializeField]
        private Image CloseBtnImage;

        private Action CloseAction;

        public void SetCallback(Action closeAct)
        {
            CloseAction = closeAct;
        }

        public void CreateAndSetButtonImage(string closeBtnFileName)
        {
            var dirPath = Define.Path.Resources.Textures;
            var cacheUrl = dirPath + "/" + closeBtnFileName;
            CloseBtnImage.sprite = ResourceManager.Instance.LoadAsset<Sprite>(cacheUrl);
        }

        /// <summary>
        /// The callback runs first and teardown follows, the same order as in the select dialog.
        /// </summary>
        public void OnClickClose()
        {
            CloseAction.Invoke();
            Destroy();
        }
    }
}
