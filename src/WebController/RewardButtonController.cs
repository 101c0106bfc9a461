/*
 * Sets the button's Image sprite and hides its GameObject in Start, leaving it to other code to
 * show it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WebController
{
    public class RewardButtonController : MonoBehaviour
    {
        public void SetSprite(Sprite sprite)
        {
            GetComponent<Image>().sprite = sprite;
        }

        private void Start()
        {
            gameObject.SetActive(false);
        }
    }
}
