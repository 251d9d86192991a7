namespace Gemini.Scenario
{
    /// <summary>
    /// フィルター名関連定数
    /// </summary>
    public static class ScenarioFilterConfig
    {
        /// <summary>
        /// セピアフィルター名
        /// </summary>
        public const string FilterNameSepia = "sepia";

        /// <summary>
        /// モノクロフィルター名
        /// </summary>
        public const string FilterNameMonochrome = "monochrome";

        /// <summary>
        /// Darknessプロパティ名
        /// </summary>
        public const string PropertyDarkness = "_Darkness";

        /// <summary>
        /// Strengthプロパティ名
        /// </summary>
        public const string PropertyStrength = "_Strength";

        /// <summary>
        /// Monoフラグプロパティ名
        /// </summary>
        public const string PropertyMonoFlag = "_Mono";

        /// <summary>
        /// Alphaプロパティ名
        /// </summary>
        public const string PropertyTextureAlpha = "_Alpha";

        /// <summary>
        /// MainColorプロパティ名
        /// </summary>
        public const string PropertyMainColor = "_MainColor";

        /// <summary>
        /// BlurValueプロパティ名
        /// </summary>
        public const string PropertyBlurValue = "_BlurValue";
    }
}
