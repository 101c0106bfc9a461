using UnityEngine;
using UnityEngine.UI;

namespace ObjectController {
	public class ConsumptionConfirmContentController : BaseContentController {
		
		/// <summary>
		/// The placeholders are item name, use count and recovered status, in that order.
		/// </summary>
		private const string CONFIRM_MESSAGE_FORMAT = "{0}を{1}個使用して{2}を回復します。";
		
		// 確認文章
		[SerializeField]
		private Text DescriptionText;
		
		// 確認文章の横に表示するアイコンを複製する位置
		[SerializeField]
		private Transform IconTargetTransform;
		
		public ConsumptionConfirmContentController ()
		{
		}
		
		/// <summary>
		/// アイコンを生成
		/// </summary>
		/// <param name="copyObjctRect">
		/// 複製対象のGameObject
		/// </param>
		public void CreateIcon(RectTransform copyObjctRect) {
			// The icon is a copy under IconTargetTransform. The source object stays where it is.
			RectTransform iconObj = GameObject.Instantiate(copyObjctRect) as RectTransform;
			iconObj.SetParent(IconTargetTransform, false);
		}
		
		/// <summary>
		/// 確認文章をセットする
		/// </summary>
		/// <param name="itemName">
		/// 使用するアイテム名
		/// </param>
		/// <param name="useCount">
		/// 使用する数
		/// </param>
		/// <param name="recoveryStatus">
		/// 回復するステータス
		/// </param>
		public void SetText(string itemName, int useCount, string recoveryStatus) {
			string message = string.Format(CONFIRM_MESSAGE_FORMAT, itemName, useCount, recoveryStatus);
			DescriptionText.text = message;
		}
	}
}
