/*
 * Base behaviour shared by the battle participant views: it owns the HP gauge, the name and level
 * label and an "Avatar" child, and it turns battle results into gauge animations, shakes and
 * colour tweens. Init fills the gauge and label from a UserInfo record. DamageAction and
 * StartHPGaugeReducationAnimation are then called as hits land. Colour tweens report back through
 * OnColorUpdate, which subclasses override to tint their own graphics. DownloadTexture is a
 * coroutine for subclasses: it first looks in TextureCacheManager, and only on a miss does it
 * download through CommonAPI with retries. A download failure is passed to the scene controller
 * set through SceneCtrl.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Define;
using System;
using System.Collections;
using API;
using GameManager;
using SceneController;
using System.IO;

namespace BattleController
{
    public abstract class BattleBaseObjController : MonoBehaviour
    {
        [SerializeField]
        protected BattleGaugeObjController HPGaugeCtrl;

        /// <summary>
        /// Found in Awake from the "NameLevel" child rather than serialized.
        /// </summary>
        protected Text NameAndLevel;

        protected BaseBattleSceneController _sceneCtrl;

        /// <summary>
        /// Returned by the virtual IsTextureDLFinish getter; nothing in this base class writes it.
        /// </summary>
        protected bool _isTextureDLFinish;

        /// <summary>
        /// The avatar object that DamageAction shakes and tints; found in Awake from the "Avatar"
        /// child.
        /// </summary>
        protected GameObject AvatarObjct;

        /// <summary>
        /// Write-only; it must be assigned before a DownloadTexture failure occurs, since the
        /// failure callback calls straight into it.
        /// </summary>
        public BaseBattleSceneController SceneCtrl
        {
            set
            {
                this._sceneCtrl = value;
            }
        }

        public virtual bool IsTextureDLFinish
        {
            get
            {
                return this._isTextureDLFinish;
            }
        }

        protected virtual void Awake()
        {
            // Requires direct children named exactly "Avatar" and "NameLevel", the latter with a
            // Text component; Init and DamageAction depend on both.
            this.AvatarObjct = base.transform.Find("Avatar").gameObject;
            this.NameAndLevel = base.transform.Find("NameLevel").gameObject.GetComponent<Text>();
        }

        public virtual void Init(ResponceData.UserInfo info)
        {
            this.HPGaugeCtrl.Init(info.hp, info.max_hp);
            // The label uses full-width parentheses; for example, name "Hero" at level 12 gives
            // "Hero （Lv12）".
            this.NameAndLevel.text = info.name + " （Lv" + info.level + "）";
        }

        public virtual void ShowAvatarImage()
        {
        }

        /// <summary>
        /// fileName is the path's file name with no directory or extension, and it is the key for
        /// both cache lookup and cache insert; successAct runs once on a hit or on a successful
        /// download, and not at all on failure.
        /// </summary>
        protected IEnumerator DownloadTexture(string filePath, int fileKind, Action<Texture2D> successAct, bool cache = false)
        {
            string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            Texture2D tex2D = null;
            // Only kinds 0 and 2 have a cache lookup; any other kind always downloads.
            switch (fileKind)
            {
                case 0:
                    tex2D = TextureCacheManager.Instance.FindPlayerAvatar(fileName);
                    break;
                case 2:
                    tex2D = TextureCacheManager.Instance.FindRaidBoss(fileName);
                    break;
            }
            if (tex2D != null)
            {
                successAct(tex2D);
                yield break;
            }
            CommonAPI commonAPI = GameManager.APIManager.Instance.CommonAPI;
            // The retry count is passed to CommonAPI.DownloadTexture, which decides how it is
            // used.
            int retry = 3;
            yield return StartCoroutine(commonAPI.DownloadTexture(filePath, delegate (WWW www)
            {
                Texture2D texture = null;
                // Caching happens only when the caller asks for it, and only for kinds 0 and 2.
                if (cache)
                {
                    switch (fileKind)
                    {
                        case 0:
                            texture = TextureCacheManager.Instance.AddPlayerAvatar(fileName, www);
                            break;
                        case 2:
                            TextureCacheManager.Instance.AddRaidBossTexture(fileName, www);
                            break;
                    }
                }
                if (texture == null)
                {
                    texture = www.texture;
                }
                successAct(texture);
            }, delegate ()
            {
                // On failure, control goes to the scene controller's image download failure phase
                // instead of to the caller.
                this._sceneCtrl.UpdateImageDlFilurePhase();
            }, retry));
            yield break;
        }

        /// <summary>
        /// info is not read; only time matters. It sets how long the avatar shakes by 20 units on x
        /// and y, and it is also the delay before the colour fades back to white.
        /// </summary>
        public void DamageAction(ResponceData.UserInfo info, float time)
        {
            int amount = 20;
            iTween.ShakePosition(this.AvatarObjct, iTween.Hash(new object[]
            {
                "x",
                amount,
                "y",
                amount,
                "time",
                time
            }));
            // The colour fade lasts a fifth of the shake; for example, time 1.0 gives a 0.2 s fade
            // and time 0.3 gives a 0.06 s fade.
            float colorChangeTime = time * 0.2f;
            // Under 0.5 s, the white-to-red fade is skipped: the avatar turns red at once and
            // fades back after the shake, e.g. with time 0.3 the fade runs from 0.3 s to 0.36 s.
            if (time < 0.5f)
            {
                this.OnColorUpdate(Color.red);
                iTween.ValueTo(this.AvatarObjct, iTween.Hash(new object[]
                {
                    "from",
                    Color.red,
                    "to",
                    Color.white,
                    "time",
                    colorChangeTime,
                    "delay",
                    time,
                    "onupdatetarget",
                    base.gameObject,
                    "onupdate",
                    "OnColorUpdate"
                }));
                return;
            }
            // For longer hits, the avatar fades to red at the start; with time 1.0 this runs from
            // 0 s to 0.2 s.
            iTween.ValueTo(this.AvatarObjct, iTween.Hash(new object[]
            {
                "from",
                Color.white,
                "to",
                Color.red,
                "time",
                colorChangeTime,
                "onupdatetarget",
                base.gameObject,
                "onupdate",
                "OnColorUpdate"
            }));
            // The fade back to white is delayed by the full shake time; with time 1.0 it runs from
            // 1.0 s to 1.2 s.
            iTween.ValueTo(this.AvatarObjct, iTween.Hash(new object[]
            {
                "from",
                Color.red,
                "to",
                Color.white,
                "time",
                colorChangeTime,
                "delay",
                time,
                "onupdatetarget",
                base.gameObject,
                "onupdate",
                "OnColorUpdate"
            }));
        }

        /// <summary>
        /// Reducation is the gauge's reduction animation type; the gauge moves to info.hp out of
        /// info.max_hp and shows the damage text.
        /// </summary>
        public void StartHPGaugeReducationAnimation(ResponceData.UserInfo info, float time)
        {
            string damageStr = info.Damage.ToString();
            // A damage of zero or less is shown as "MISS" instead of a number, e.g. Damage 0 gives
            // "MISS" and Damage 35 gives "35".
            if (info.Damage <= 0)
            {
                damageStr = "MISS";
            }
            BattleGaugeObjController.AnimationType type = BattleGaugeObjController.AnimationType.Reducation;
            this.HPGaugeCtrl.StartAnimation(info.hp, info.max_hp, damageStr, type);
            int amount = 20;
            // Unlike DamageAction, this shakes the whole view, gauge and label included, not just
            // the avatar.
            iTween.ShakePosition(base.gameObject, iTween.Hash(new object[]
            {
                "x",
                amount,
                "y",
                amount,
                "time",
                time
            }));
        }

        /// <summary>
        /// A null record is ignored, leaving the gauge as it was.
        /// </summary>
        public void UpdateHpGauge(ResponceData.UserInfo userInfo)
        {
            if (userInfo == null)
            {
                return;
            }
            this.HPGaugeCtrl.UpdateGauge(userInfo.hp, userInfo.max_hp);
        }

        /// <summary>
        /// iTween calls this by name as the onupdate target on this GameObject, so renaming it
        /// silently stops the tint.
        /// </summary>
        protected virtual void OnColorUpdate(Color color)
        {
        }
    }
}
