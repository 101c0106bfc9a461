/*
 * Drives the battle overlay: each method sets sprites on serialized Image slots and then jumps the
 * Animator to a named state, so the state's clips reveal those images. Most result methods are
 * coroutines that load one or more sound effects before anything is shown. Each load is waited on
 * by polling SoundManager.IsFinishLoad once per frame before the next load starts. Only once
 * loading is done are the sprite, the animator state and the sound started, so picture and audio
 * begin on the same frame. Callers must run the IEnumerator methods with StartCoroutine; calling
 * them directly does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using GameManager;
using Define;
using System.Collections;

namespace BattleController
{
    public class BattleAnimationController : MonoBehaviour
    {
        [SerializeField]
        private Image StartTextImage;

        [SerializeField]
        private Image ResultTextImage;

        [SerializeField]
        private Image ResultTextEffectImage;

        [SerializeField]
        private Image ResultBGImage;

        [SerializeField]
        private Image RaidAlertImage;

        /// <summary>
        /// Fetched in Awake from the same GameObject, so every Play method needs an Animator
        /// component beside this script and must not run before Awake.
        /// </summary>
        private Animator MyAnimator;

        public BattleAnimationController()
        {
        }

        private void Awake()
        {
            // A null result here, when no Animator is present, surfaces later as a null reference
            // in the first Play call rather than here.
            this.MyAnimator = base.gameObject.GetComponent<Animator>();
        }

        /// <summary>
        /// Start is the only synchronous effect: it loads no sound, so the sprite swap and the
        /// state change happen in the same call.
        /// </summary>
        public void PlayBattleStartAnimation()
        {
            this.StartTextImage.sprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_start");
            this.MyAnimator.Play("BattleStart");
        }

        /// <summary>
        /// Win and level-up use PlayOneShotSE, while the lose-style results use PlaySE with an
        /// explicit false flag.
        /// </summary>
        public IEnumerator PlayBattleWinAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("2005");
            // IsFinishLoad is polled once per frame; if the load never reports finished, the
            // coroutine waits forever and nothing is shown.
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.ResourceManager resourceMgn = GameManager.ResourceManager.Instance;
            this.ResultTextImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/result_win");
            this.MyAnimator.Play("BattleWin");
            GameManager.SoundManager.Instance.PlayOneShotSE("2005", 0f);
            yield break;
        }

        /// <summary>
        /// Lose, escape, timeout and withdrawal share the "BattleLose" animator state and the same
        /// two sounds; only the result text sprite differs between them.
        /// </summary>
        public IEnumerator PlayBattleLoseAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("5013");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            // The second load starts only after the first has finished, so the single IsFinishLoad
            // flag is tested against one pending load at a time.
            GameManager.SoundManager.Instance.LoadSE("6003");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.ResourceManager resourceMgn = GameManager.ResourceManager.Instance;
            this.ResultTextImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/result_lose");
            // Index 0 of the lose_bg sheet is the lose background; PlayRaidEncounterAnimation
            // takes index 1 of the same sheet, so the sheet must hold at least two sprites.
            this.ResultBGImage.sprite = resourceMgn.LoadAllAssets<Sprite>(Define.Path.Resources.Textures + "/lose_bg")[0];
            this.MyAnimator.Play("BattleLose");
            GameManager.SoundManager.Instance.PlaySE("5013", false, 0f);
            // The second sound follows the first by 0.4 seconds, while the animation, already
            // started, keeps running.
            yield return new WaitForSeconds(0.4f);
            GameManager.SoundManager.Instance.PlaySE("6003", false, 0f);
            yield break;
        }

        /// <summary>
        /// Differs from PlayBattleLoseAnimation only in the result_escape text sprite.
        /// </summary>
        public IEnumerator PlayBattleEscapeAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("5013");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.SoundManager.Instance.LoadSE("6003");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.ResourceManager resourceMgn = GameManager.ResourceManager.Instance;
            this.ResultTextImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/result_escape");
            this.ResultBGImage.sprite = resourceMgn.LoadAllAssets<Sprite>(Define.Path.Resources.Textures + "/lose_bg")[0];
            this.MyAnimator.Play("BattleLose");
            GameManager.SoundManager.Instance.PlaySE("5013", false, 0f);
            yield return new WaitForSeconds(0.4f);
            GameManager.SoundManager.Instance.PlaySE("6003", false, 0f);
            yield break;
        }

        /// <summary>
        /// Differs from PlayBattleLoseAnimation only in the result_timeout text sprite.
        /// </summary>
        public IEnumerator PlayBattleTimeOutAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("5013");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.SoundManager.Instance.LoadSE("6003");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.ResourceManager resourceMgn = GameManager.ResourceManager.Instance;
            this.ResultTextImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/result_timeout");
            this.ResultBGImage.sprite = resourceMgn.LoadAllAssets<Sprite>(Define.Path.Resources.Textures + "/lose_bg")[0];
            this.MyAnimator.Play("BattleLose");
            GameManager.SoundManager.Instance.PlaySE("5013", false, 0f);
            yield return new WaitForSeconds(0.4f);
            GameManager.SoundManager.Instance.PlaySE("6003", false, 0f);
            yield break;
        }

        /// <summary>
        /// Sets the effect image as well as the text, so the "BattleLevelup" state has both a text
        /// sprite and a light sprite to animate.
        /// </summary>
        public IEnumerator PlayBattleLevelupAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("2005");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.ResourceManager resourceMgn = GameManager.ResourceManager.Instance;
            this.ResultTextImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_lvup");
            this.ResultTextEffectImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/battle_lvup_light");
            this.MyAnimator.Play("BattleLevelup");
            GameManager.SoundManager.Instance.PlayOneShotSE("2005", 0f);
            yield break;
        }

        /// <summary>
        /// Needs no result text; it fills the background and the raid alert image, then plays a
        /// timed sound pattern over the "RaidEncounterAlert" state.
        /// </summary>
        public IEnumerator PlayRaidEncounterAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("5013");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.SoundManager.Instance.LoadSE("temp1002");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            // Takes the second sprite of the lose_bg sheet, not the first one used by the
            // lose-style results.
            this.ResultBGImage.sprite = GameManager.ResourceManager.Instance.LoadAllAssets<Sprite>(Define.Path.Resources.Textures + "/lose_bg")[1];
            this.RaidAlertImage.sprite = GameManager.ResourceManager.Instance.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/raid_alert");
            this.MyAnimator.Play("RaidEncounterAlert");
            GameManager.SoundManager.Instance.PlaySE("5013", false, 0f);
            // Timing after the first sound: 0.5 s wait, then temp1002 plays for 0.333 s, is
            // stopped for 0.333 s, and plays again for 0.333 s before the final stop, about 1.5 s
            // in all.
            yield return new WaitForSeconds(0.5f);
            GameManager.SoundManager.Instance.PlaySE("temp1002", false, 0f);
            yield return new WaitForSeconds(0.333f);
            GameManager.SoundManager.Instance.StopSE("temp1002");
            yield return new WaitForSeconds(0.333f);
            GameManager.SoundManager.Instance.PlaySE("temp1002", false, 0f);
            yield return new WaitForSeconds(0.333f);
            GameManager.SoundManager.Instance.StopSE("temp1002");
            yield break;
        }

        /// <summary>
        /// Sets no sprite, so the "RaidBattleStart" state shows whatever the images already hold.
        /// </summary>
        public IEnumerator PlayRaidBattleStartAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("5013");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            this.MyAnimator.Play("RaidBattleStart");
            GameManager.SoundManager.Instance.PlaySE("5013", false, 0f);
            yield break;
        }

        /// <summary>
        /// Reuses the "BattleLose" state and its two-sound timing with the result_withdrawal text.
        /// </summary>
        public IEnumerator PlayRaidBattleStunAnimation()
        {
            GameManager.SoundManager.Instance.LoadSE("5013");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.SoundManager.Instance.LoadSE("6003");
            while (!GameManager.SoundManager.Instance.IsFinishLoad)
            {
                yield return null;
            }
            GameManager.ResourceManager resourceMgn = GameManager.ResourceManager.Instance;
            this.ResultTextImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/result_withdrawal");
            this.ResultBGImage.sprite = resourceMgn.LoadAsset<Sprite>(Define.Path.Resources.Textures + "/lose_bg");
            this.MyAnimator.Play("BattleLose");
            GameManager.SoundManager.Instance.PlaySE("5013", false, 0f);
            yield return new WaitForSeconds(0.4f);
            GameManager.SoundManager.Instance.PlaySE("6003", false, 0f);
            yield break;
        }

        /// <summary>
        /// Stopping means switching to the "BattleStop" state; any running coroutine is not stopped
        /// and may still play its sounds.
        /// </summary>
        public void StopAnimation()
        {
            this.MyAnimator.Play("BattleStop");
        }
    }
}
