using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
    /// <summary>
    /// Plain message content: SetText writes the given string into the serialized text component
    /// that the dialog builders fill.
    /// </summary>
    public class CommonMessageContentController : BaseContentController
    {
        // 表示するメッセージ
        [SerializeField]
        private Text MessageText;

        public CommonMessageContentController()
        {
        }

        /// <summary>
        /// メッセージを設定する。
        /// </summary>
        /// <param name="message"></param>
        public void SetText(string message)
        {
            this.MessageText.text = message;
        }
    }
}
