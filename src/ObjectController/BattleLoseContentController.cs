using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
    /// <summary>
    /// Lose result content whose only job is to swap the sprite on its serialized result image.
    /// </summary>
    public class BattleLoseContentController : BaseContentController
    {
        [SerializeField]
        private Image ResultImage;

        public BattleLoseContentController()
        {
        }

        public void SetResultImage(Sprite sp)
        {
            this.ResultImage.sprite = sp;
        }

    }
}
