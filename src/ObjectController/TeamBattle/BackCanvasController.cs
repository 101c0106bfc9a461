/*
 * Owns the battle background image. Callers can swap its sprite or play a timed random shake,
 * which moves the image's local position every frame and then resets it to the origin.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GameManager;

namespace ObjectController.TeamBattle
{
    public class BackCanvasController : MonoBehaviour
    {
        [SerializeField]
        private Image BGImage;

        public Sprite BGSprite
        {
            set
            {
                BGImage.sprite = value;
            }
        }

        public void RequestPlayShakeAnimation(float delay, float animationTime)
        {
            StartCoroutine(PlayShakeAnimation(delay, animationTime));
        }

        private IEnumerator PlayShakeAnimation(float delay, float animationTime)
        {
            yield return new WaitForSeconds(delay);
            var elapsedTime = 0f;
            while (elapsedTime < animationTime)
            {
                // Range with int arguments excludes the upper bound. Offsets are therefore
                // multiples of 3 from 3 to 24, for example a roll of 5 gives 15.
                var posX = UnityEngine.Random.Range(1, 9) * 3;
                var posY = UnityEngine.Random.Range(1, 9) * 3;
                var pos = Vector3.zero;
                // Range(1, 10001) yields 1 to 10000, so the test for above 5000 is an even choice
                // of sign.
                if (UnityEngine.Random.Range(1, 10001) > 5000)
                {
                    pos.x = posX;
                }
                else
                {
                    pos.x = -posX;
                }
                if (UnityEngine.Random.Range(1, 10001) > 5000)
                {
                    pos.y = posY;
                }
                else
                {
                    pos.y = -posY;
                }
                BGImage.rectTransform.localPosition = pos;
                yield return null;
                // Frame time is added after each frame, so the shake lasts about animationTime
                // after the delay. A zero or negative animationTime skips the loop and only resets
                // the position.
                elapsedTime += Time.deltaTime;
            }
            BGImage.rectTransform.localPosition = Vector3.zero;
        }
    }
}
