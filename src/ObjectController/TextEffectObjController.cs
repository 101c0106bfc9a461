using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ObjectController
{
    /// <summary>
    /// One caption image of a skill. It shows itself at the given place and size, fades out over
    /// its time and then removes itself.
    /// </summary>
    public class TextEffectObjController : MonoBehaviour
    {
        public void StartEffect(int index, Sprite sprite, float time, Vector3 pos, Vector3 scale)
        {
            name = "TextEffect" + index;
            Image image = GetComponent<Image>();
            image.sprite = sprite;
            image.color = Color.white;
            RectTransform rect = GetComponent<RectTransform>();
            rect.localPosition = pos;
            rect.localScale = scale;
            iTween.FadeTo(gameObject, iTween.Hash("alpha", 0f, "time", time));
            StartCoroutine(RemoveAfter(time));
        }

        private IEnumerator RemoveAfter(float time)
        {
            yield return new WaitForSeconds(time);
            Destroy(gameObject);
        }
    }
}
