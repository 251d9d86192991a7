namespace Gemini
{
	/// <summary>
	/// 部隊編集画面からパーティーメニューの予約処理登録用
	/// </summary>
	public class PartyPageInvokeMethodBase
	{
		/// <summary>
		/// 予約メソッド名
		/// </summary>
		public string MethodName { get; set; }

		/// <summary>
		/// 依存オブジェクト
		/// </summary>
		public object ObjectType { get; set; }
	}
	/// <summary>
	/// 部隊の強化時の予約呼び出し情報クラス
	/// </summary>
	public class PartyEnhanceInvokeMethodInfo : PartyPageInvokeMethodBase
	{

	}
}
