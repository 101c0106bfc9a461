using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
    /// <summary>
    /// One shock image of an attack hit. It shows itself at the given place and size, and removes
    /// itself when its time is up.
    /// </summary>
    public class ShockEffectObjController : MonoBehaviour
    {
        /// <summary>
        /// 通常攻撃のヒット：そのままの大きさで表示し、time 秒後に消える
        /// </summary>
        public void StartEffect(int index, Sprite sprite, float time, Vector3 pos, Vector3 scale)
        {
            Show(index, sprite, pos, scale);
            StartCoroutine(RemoveAfter(time));
        }

        /// <summary>
        /// スキルのヒット：大きさ0から time 秒で拡大し、消える
        /// </summary>
        public void StartSkillEffect(int index, Sprite sprite, float time, Vector3 pos, Vector3 scale)
        {
            Show(index, sprite, pos, Vector3.zero);
            iTween.ScaleTo(gameObject, iTween.Hash("scale", scale, "time", time, "easetype", iTween.EaseType.easeOutExpo));
            StartCoroutine(RemoveAfter(time));
        }

        private void Show(int index, Sprite sprite, Vector3 pos, Vector3 scale)
        {
            name = "ShockEffect" + index;
            GetComponent<Image>().sprite = sprite;
            RectTransform rect = GetComponent<RectTransform>();
            rect.localPosition = pos;
            rect.localScale = scale;
        }

        private IEnumerator RemoveAfter(float time)
        {
            yield return new WaitForSeconds(time);
            Destroy(gameObject);
        }
    }
}
