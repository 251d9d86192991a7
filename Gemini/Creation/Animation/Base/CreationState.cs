/*
 * Walk, 0, is also the default of an unset field, and Failure, 4, is the highest value.
 */
namespace Gemini.Creation.Animation.Base
{
    /// <summary>
    /// 製作（料理・クラフト）アニメーションの状態。値は SpineAnimationNames の並びと同じ。
    /// </summary>
    public enum CreationState
    {
        Walk = 0,
        Start = 1,
        CreationTime = 2,
        Success = 3,
        Failure = 4,
    }
}
