namespace Gemini
{
	/// <summary>
	/// ユニットアイコンのフェード関係のコンフィグ
	/// </summary>
	public static class UnitIconFadeConfig
    {
		/// <summary>
		/// ユニットアイコンのフェード時間
		/// </summary>
		public static readonly float FadeTime	= 0.5f;

		/// <summary>
		/// ユニットアイコンのフェードアウト待機時間
		/// </summary>
		public static readonly float FadeoutWaitTime = 0.5f;

		/// <summary>
		/// ユニットアイコンのフェードイン待機時間
		/// </summary>
		public static readonly float FadeinWaitTime = 2.0f;
	}
}
