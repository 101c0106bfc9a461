/*
 * Shows one friend's avatar, name and added-damage number as a list icon. FriendName reads back
 * the displayed name, which JoinedFriendController uses as the key to match incoming updates to
 * existing icons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
    public class JoinedFriendObjController : MonoBehaviour
    {
        [SerializeField]
        private Image AvatarImage;
        [SerializeField]
        private Text NameText;
        [SerializeField]
        private Text AddedDamageText;

        /// <summary>
        /// Because the name text is the identity, two friends with the same name resolve to the
        /// first matching icon.
        /// </summary>
        public string FriendName
        {
            get
            {
                return NameText.text;
            }
        }

        public void Init(Sprite sprite, string name, int addedDamage)
        {
            AvatarImage.sprite = sprite;
            NameText.text = name;
            AddedDamageText.text = addedDamage.ToString();
        }

        public void SetAddedDamageText(int addedDamage)
        {
            AddedDamageText.text = addedDamage.ToString();
        }

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }
    }
}
