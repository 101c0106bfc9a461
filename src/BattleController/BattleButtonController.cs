/*
 * Holds the battle command buttons: it enables or disables attack and skill from the player's
 * action count and MP, and it passes clicks to the scene controller set through SceneCtrl.
 * EnableBattleButtons only ever turns buttons on and DisableBattleButtons only ever turns them
 * off, so callers need both to reach a consistent state. The item button is left to the scene's
 * own setup.
 */
using UnityEngine;
using UnityEngine.UI;
using GameManager;
using SceneController;
using ResponceData;

namespace BattleController
{
    public class BattleButtonController : MonoBehaviour
    {
        [SerializeField]
        private Button AttackButton;

        [SerializeField]
        private Button SkillButton;

        [SerializeField]
        private Button ItemButton;

        [SerializeField]
        private Image BGImage;

        private BaseBattleSceneController _sceneCtrl;

        public BattleButtonController()
        {
        }

        public BaseBattleSceneController SceneCtrl
        {
            set
            {
                this._sceneCtrl = value;
            }
        }

        /// <summary>
        /// Nothing is enabled with no UserInfo or no remaining act; attack is enabled with act
        /// above zero; skill also needs equipment data and enough MP.
        /// </summary>
        public void EnableBattleButtons(UserInfo userInfo, UserSkillEquipments skillEquipments)
        {
            if (userInfo == null)
            {
                return;
            }
            if (userInfo.act <= 0)
            {
                return;
            }
            this.AttackButton.interactable = true;
            if (skillEquipments == null)
            {
                return;
            }
            // MP equal to the cost is enough; for example, mp 15 against skill_mp 15 enables the
            // skill, while mp 14 leaves it unchanged.
            if (userInfo.mp >= skillEquipments.skill_mp)
            {
                this.SkillButton.interactable = true;
            }
        }

        /// <summary>
        /// With no UserInfo or no act left, both buttons are disabled; otherwise only the skill
        /// button can be disabled, when MP is below its cost.
        /// </summary>
        public void DisableBattleButtons(UserInfo userInfo, UserSkillEquipments skillEquipments)
        {
            if (userInfo == null || userInfo.act <= 0)
            {
                this.AttackButton.interactable = false;
                this.SkillButton.interactable = false;
                return;
            }
            if (skillEquipments == null)
            {
                return;
            }
            if (userInfo.mp < skillEquipments.skill_mp)
            {
                this.SkillButton.interactable = false;
            }
        }

        public void OnClickEnemyAttack()
        {
            // Each click handler needs SceneCtrl to be set first, or it throws a null reference.
            this._sceneCtrl.StartBattlePhase(BaseBattleSceneController.PlayerAttackType.Normal);
        }

        public void OnClickSkillOne()
        {
            this._sceneCtrl.StartBattlePhase(BaseBattleSceneController.PlayerAttackType.SkillOne);
        }

        public void OnClickShowItemList()
        {
            this._sceneCtrl.ShowPossessingItemList();
        }

        /// <summary>
        /// These sprites are loaded by bare name, without the Textures path prefix used by the
        /// animation controller.
        /// </summary>
        private void Awake()
        {
            ResourceManager instance = ResourceManager.Instance;
            this.BGImage.sprite = instance.LoadAsset<Sprite>("button_bg");
            this.AttackButton.GetComponent<Image>().sprite = instance.LoadAsset<Sprite>("btn_battle_attack");
            this.SkillButton.GetComponent<Image>().sprite = instance.LoadAsset<Sprite>("btn_battle_finisher");
            this.ItemButton.GetComponent<Image>().sprite = instance.LoadAsset<Sprite>("btn_battle_item");
        }
    }
}
