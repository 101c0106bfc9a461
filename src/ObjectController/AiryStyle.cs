namespace ObjectController
{
	/// <summary>
	/// 結果ウィンドウの色（レベルアップ時は青、通常は白）
	/// </summary>
	public enum AiryStyle
	{
		BLUE,
		WHITE,
	}
}
