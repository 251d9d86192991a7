namespace Gemini.Scenario
{
    /// <summary>
    /// 見えるところまでスクロールするための方向
    /// 8方向（45度刻みの角度）
    /// </summary>
    public enum ScenarioTargetPositionType
    {
        /// <summary>
        /// 下
        /// </summary>
        down = 0,

        /// <summary>
        /// 右下
        /// </summary>
        rightdown = down + 45,

        /// <summary>
        /// 右
        /// </summary>
        right = rightdown + 45,

        /// <summary>
        /// 右上
        /// </summary>
        rightup = right + 45,

        /// <summary>
        /// 上
        /// </summary>
        up = rightup + 45,

        /// <summary>
        /// 左上
        /// </summary>
        leftup = up + 45,

        /// <summary>
        /// 左
        /// </summary>
        left = leftup + 45,

        /// <summary>
        /// 左下
        /// </summary>
        leftdown = left + 45

    }
}
