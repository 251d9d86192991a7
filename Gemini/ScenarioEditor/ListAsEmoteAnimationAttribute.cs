namespace Gemini.ScenarioEditor
{
    using System;
    using UnityObject = UnityEngine.Object;

    /// <summary>
    /// シナリオエディタでエディタ用の選択ウィンドウを使用する場合にタグする属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ListAsEmoteAnimationAttribute : Attribute
    {
        /// <summary>
        /// The numbers are fixed, so fields already saved with these values keep their meaning.
        /// </summary>
        public enum EmoteAnimationType
        {
            faceAnims = 0,
            anims = 1,
            loopAnims = 2,
            moveAnims = 3,
        }

        /// <summary>
        /// エモートを直接指定する型
        /// </summary>
        public EmoteAnimationType AnimationType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListAsEmoteAnimationAttribute"/> class.
        /// </summary>
        /// <param name="animationType"> エモートの型</param>
        public ListAsEmoteAnimationAttribute(EmoteAnimationType animationType)
        {
            // Tells the editor which animation list to show for the tagged field.
            this.AnimationType = animationType;
        }
    }
}
