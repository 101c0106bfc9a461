using UnityEngine;

/// <summary>
/// アニメーションを表示するためのクラス
/// </summary>
public class WaitIndicator : MonoBehaviour {

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public WaitIndicator()
    {
    }

    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        // オブジェクトの非表示
        this.Hide();
    }

    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
    }

    /// <summary>
    /// 表示する
    /// </summary>
    public void Show()
    {
        // オブジェクトの表示
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// 非表示にする
    /// </summary>
    public void Hide()
    {
        // オブジェクトの非表示
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// OnDisable
    /// </summary>
    void OnDisable()
    {
    }

    /// <summary>
    /// Update
    /// </summary>
    void Update()
    {
    }
}
