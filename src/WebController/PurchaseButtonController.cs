/*
 * Fills a button's title, point and price labels and its Image sprite, and hides the button's
 * GameObject in Start. Other code is left to show it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WebController
{
    public class PurchaseButtonController : MonoBehaviour
    {
        [SerializeField]
        Text TitleText;
        [SerializeField]
        Text PointText;
        [SerializeField]
        Text PriceText;

        private static readonly string PointBaseStr = "{0}マネー";

        private void Start()
        {
            gameObject.SetActive(false);
        }

        public void SetTexts(string title, string point, string price)
        {
            // When the title contains a space, only the second space-separated word is shown. For
            // example, "Pack Gold Extra" displays "Gold".
            if (title.IndexOf(" ") > -1)
            {
                TitleText.text = title.Split(' ')[1];
            }
            else
            {
                TitleText.text = title;
            }
            PointText.text = string.Format(PointBaseStr, point);
            PriceText.text = price;
        }

        public void SetSprite(Sprite sprite)
        {
            GetComponent<Image>().sprite = sprite;
        }
    }
}
