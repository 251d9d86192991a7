namespace Gemini.Config
{
    /// <summary>
    /// シリアルコードダイアログの設定値を扱うクラス
    /// </summary>
    public class SerialCodeDialogConfig
    {
        #region memberVariable
        /// <summary>
        /// シリアルコード入力成功時タイトル名
        /// </summary>
        public static readonly string InputSuccessTitle = "シリアルコードタイトル名";

        /// <summary>
        /// シリアルコード入力成功時詳細文
        /// </summary>
        public static readonly string InputSuccessDescription = "【シリアルコードタイトル名】の特典を入手しました";

        /// <summary>
        /// シリアルコード入力失敗時タイトル名
        /// </summary>
        public static readonly string InputFailureTitle = "シリアルコード入力";

        /// <summary>
        /// シリアルコード入力失敗時詳細文
        /// </summary>
        public static readonly string InputFailureDescription = "シリアルコードの入力に失敗しました。\r\nシリアルコードの内容を確認の上、再度入力を行ってください。";

        /// <summary>
        /// シリアルコード入力回数制限超過時詳細文
        /// </summary>
        public static readonly string InputImpossibleDescription = "現在シリアルコードを入力できません。\r\n　時間を置いてから再度入力をお試しください";

        /// <summary>
        /// シリアルコード使用済みの時詳細文
        /// </summary>
        public static readonly string AlreadyUsedDescription = "入力されたシリアルコードは既に使用済みです";
        #endregion
    }
}
