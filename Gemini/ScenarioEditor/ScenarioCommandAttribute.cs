namespace Gemini.ScenarioEditor
{
    using System;


    /// <summary>
    /// コマンドクラスの情報
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ScenarioCommandAttribute : Attribute
    {
        /// <summary>
        /// コマンド名
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// コマンドカテゴリ
        /// </summary>
        public string Category;

        /// <summary>
        /// 簡易表示用コマンド内容
        /// </summary>
        public string SimpleDescription;

        /// <summary>
        /// コマンド選択ウィンドウから非表示にする
        /// </summary>
        public bool HideInSelectionWindow;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ScenarioCommandAttribute"/> class.
        /// </summary>
        public ScenarioCommandAttribute()
        {

        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ScenarioCommandAttribute"/> class.
        /// </summary>
        /// <param name="category">
        /// コマンドカテゴリ名
        /// </param>
        /// <param name="displayName">
        /// 表示名
        /// </param>
        public ScenarioCommandAttribute(string category, string displayName)
        {
            // This overload sets only the category and display name; the description and hide flag
            // stay at their defaults.
            this.Category = category;
            this.DisplayName = displayName;
        }
    }
}
