using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ObjectController
{
    /// <summary>
    /// Win result content. It sets the gold, exp and remaining-exp texts and fills item icon and
    /// count slots from two lists. BattleLevelupContentController derives from it and reuses these
    /// protected fields.
    /// </summary>
    public class BattleWinContentController : BaseContentController
    {
        // ゲットしたゴールド
        [SerializeField]
        protected Text GetGoldText;

        // ゲットした経験値
        [SerializeField]
        protected Text GetExpText;

        // 次のレベルまでの残り経験値
        [SerializeField]
        protected Text RemainingExpText;

        // ゲットしたアイテム群
        [SerializeField]
        protected Image [] GetItems;

        // ゲットしたアイテムそれぞれの取得数
        [SerializeField]
        protected Text[] GetItemCounts;

	
        /// <summary>
        /// テキストを設定する。
        /// </summary>
        /// <param name="goldStr"></param>
        /// <param name="expStr"></param>
        /// <param name="remainingExpStr"></param>
        public void SetTexts(string goldStr, string expStr, string remainingExpStr)
        {
            this.GetGoldText.text = goldStr;
            this.GetExpText.text = expStr;
            this.RemainingExpText.text = remainingExpStr;
        }

        /// <summary>
        /// 入手したアイテムを設定する。
        /// </summary>
        /// <param name="spriteList"></param>
        public void SetItemImages(List<Sprite> spriteList)
        {
            for (int i = 0; i < this.GetItems.Length; i++) {
                // Only as many slots as there are list entries are filled and shown. Extra slots
                // keep their prefab state, and entries beyond the slot count are dropped; for
                // example, 4 slots with 2 sprites sets only slots 0 and 1.
                if (i >= spriteList.Count) return;
                this.GetItems[i].sprite = spriteList[i];
                this.GetItems[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// ゲットしたアイテムの数を設定する。
        /// </summary>
        /// <param name="countList"></param>
        public void SetItemCounts(List<int> countList)
        {
            for (int i = 0; i < this.GetItemCounts.Length; i++) {
                // Counts are indexed independently of the images, so both lists must share the
                // same order for each count to sit under its icon.
                if (i >= countList.Count) return;
                // Each count gets the unit suffix; for example, 3 becomes "3個".
                this.GetItemCounts[i].text = string.Format("{0}個", countList[i]);
                this.GetItemCounts[i].gameObject.SetActive(true);
            }
        }
    }
}
