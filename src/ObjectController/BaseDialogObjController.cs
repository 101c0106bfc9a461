/*
 * Base for dialog windows. Content is parented under a fixed content transform, and the background
 * sprite is reloaded each time the object is enabled. StretchDialog sizes the window to the
 * content plus padding, and Destroy removes the whole dialog object.
 */
using UnityEngine;
using SceneController;
using Model;
using GameManager;
using UnityEngine.UI;

namespace ObjectController
{
    public abstract class BaseDialogObjController : MonoBehaviour
    {
        // ダイアログ背景を広げる時にダイアログの大きさに付け足す値
        private static readonly Vector2 DialogPadding = new Vector2(
            40.0f,          // 左右に空ける余白
            110);           // 上下に空ける余白

        // ダイアログの中身
        [SerializeField]
        private Transform ContentTransform;

        /// <summary>
        /// ダイアログの白を引き伸ばす処理
        /// </summary>
        /// <param name="contentSize">Content size.</param>
        public void StretchDialog(Vector2 contentSize)
        {
			// ダイアログサイズ更新
			RectTransform rect = this.gameObject.GetComponent<RectTransform>();
			// The padding adds 40 to the width and 110 to the height; for example, 500 by 220
			// content gives a 540 by 330 dialog.
			rect.sizeDelta = contentSize + DialogPadding;
		}

        /// <summary>
        /// <para>コンテンツを設定</para>
        /// </summary>
        /// <param name="contentTransform"></param>
        public void SetContent(RectTransform contentTransform)
        {
            // Passing false keeps the content's local layout values instead of preserving its
            // world position under the new parent.
            contentTransform.SetParent(this.ContentTransform, false);
        }

        private void OnEnable()
        {
          // An Image component on this same object is required.
          this.GetComponent<Image>().sprite
              = ResourceManager.Instance.LoadAsset<Sprite>("dialog_bg_middle");
        }

        /// <summary>
        /// <para>ダイアログをこの世から消す。</para>
        /// </summary>
        public void Destroy()
        {
            Object.Destroy(this.gameObject);
        }
    }
}
