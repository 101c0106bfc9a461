using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a progress bar with a label and a percent text. Awake hides all three, and Show and Hide
/// toggle them together. SetNowValue moves the bar and rewrites the percent text only when the
/// rounded-up percent changes.
/// </summary>
public class DownloadProgress : MonoBehaviour {

    [SerializeField]
    private Slider ProgressBar;
    [SerializeField]
    private Text LabelText;
    [SerializeField]
    private Text PercentText;

    private int LastPercent;

    public DownloadProgress()
    {
    }

    // Use this for initialization
    void Awake() {
        this.LastPercent = 0;

        this.Hide();
    }

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    public void Show()
    {
        this.ProgressBar.gameObject.SetActive(true);
        this.PercentText.enabled = true;
        this.LabelText.enabled = true;
    }

    public void Hide()
    {
        this.ProgressBar.gameObject.SetActive(false);
        this.PercentText.enabled = false;
        this.LabelText.enabled = false;
    }

    public void SetNowValue(float value)
    {
        if (this.ProgressBar.value != value) {
            this.ProgressBar.value = value;
            // The percent is rounded up against the slider's maxValue; for example, value 0.301
            // with maxValue 1 gives 30.1, shown as 31%.
            int percent = Mathf.CeilToInt(value / this.ProgressBar.maxValue * 100.0f);
            // LastPercent starts at 0, so a value that rounds up to 0% leaves the text as it was.
            if (this.LastPercent != percent) {
                this.PercentText.text = percent.ToString() + "%";
                this.LastPercent = percent;
            }
        }
    }
}
