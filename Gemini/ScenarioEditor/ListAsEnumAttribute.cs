namespace Gemini.ScenarioEditor
{
    using System;

    /// <summary>
    /// シナリオエディタでエディタ用の選択ウィンドウを使用する場合にタグする属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ListAsEnumAttribute : Attribute
    {
        /// <summary>
        /// Enumの型
        /// </summary>
        public Type EnumType;

        /// <summary>
        /// Enumの型から生成するウィンドウを作るタグ
        /// </summary>
        /// <param name="enumType"> Enumの型</param>
        public ListAsEnumAttribute(Type enumType)
        {
            // The editor builds its selection window from the values of this type.
            this.EnumType = enumType;
        }
    }
}
