namespace Gemini
{
    /// <summary>
    /// コンポーネントを配備するレイアウト情報
    /// </summary>
    public class LayoutOption
    {
        /// <summary>
        /// No layout given: Deploy places a prefab at its own size when it receives null.
        /// </summary>
        public const LayoutOption Default = null;

        /// <summary>
        /// 横幅
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 縦幅
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 左余白
        /// </summary>
        public int MarginLeft { get; set; }

        /// <summary>
        /// 右余白
        /// </summary>
        public int MarginRight { get; set; }

        /// <summary>
        /// 上余白
        /// </summary>
        public int MarginTop { get; set; }

        /// <summary>
        /// 下余白
        /// </summary>
        public int MarginBottom { get; set; }

        /// <summary>
        /// 表示位置（下）
        /// </summary>
        public bool UseBottomAnchor { get; set; }

        /// <summary>
        /// 表示位置（中央）
        /// </summary>
        public bool UseCenterAnchor { get; set; }

        /// <summary>
        /// 表示位置（右）
        /// </summary>
        public bool UseRightAnchor { get; set; }

        /// <summary>
        /// ScrollView内でのVerticalScrollbarとの間隔
        /// </summary>
        /// <value>The spaicng VerticalScrollbar for side.</value>
        public virtual int SpacingScrollbarForSide { get; set; }

        /// <summary>
        ///　親に親に合わせて拡大、縮小する。
        /// </summary>
        public bool Fill { get; set; }

        /// <summary>
        /// ストレッチ可能
        /// </summary>
        /// <value><c>true</c> if the value is => 0; otherwise, <c>false</c>.</value>
        public bool StretchHeight { get; set; }

        /// <summary>
        /// 紙のオブジェクトを後ろに配置するか
        /// </summary>
        public bool Background { get; set; }
        /// <summary>
        /// 高さの最大値（これ以上であればscrollになる）
        /// </summary>
        public int MaxHeight { get; set; }

        /// <summary>
        /// RectTransformをそのまま配置する
        /// </summary>
        public bool RectAsIs { get; set; }

        /// <summary>
        /// フレームウィンドウ使用の有無
        /// </summary>
        public bool? UseFrameWindow { get; set; }
    }
}
