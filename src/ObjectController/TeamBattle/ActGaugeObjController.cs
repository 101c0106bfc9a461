/*
 * Displays an action gauge as text and as one icon object per point. It activates the first value
 * icons and deactivates the rest, up to maxValue.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObjectController.TeamBattle
{
    public class ActGaugeObjController : MonoBehaviour
    {
        [SerializeField]
        private Text ValueText;
        [SerializeField]
        private GameObject[] ActIconObjArray;

        public void UpdateGauge(int value, int maxValue)
        {
            // Each number is right-aligned in a four-character field, so (3, 10) gives "   3 /
            // 10".
            ValueText.text = string.Format("{0, 4} / {1, 4}", value, maxValue);
            try
            {
                // If maxValue exceeds the icon array length, the out-of-range index throws and the
                // catch logs it. Icons before that index keep their new state, and icons beyond
                // maxValue are never touched.
                for (var i = 0; i < maxValue; ++i)
                {
                    if (i < value)
                    {
                        ActIconObjArray[i].SetActive(true);
                    }
                    else
                    {
                        ActIconObjArray[i].SetActive(false);
                    }
                }
            }
            catch
            {
                Debug.LogError("act value out of range");
            }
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
