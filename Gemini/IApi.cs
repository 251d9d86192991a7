/*
 * One entry of timed calls: its owner as Parent, the async work to run as OnCallAPI, and a
 * settable stopped flag.
 */
using System;
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// ApiCallManager が一定間隔で呼ぶ通信の登録
    /// </summary>
    public interface IApi
    {
        object Parent { get; }

        Func<Task> OnCallAPI { get; set; }

        bool IsStoped { get; set; }

        /// <summary>
        /// 経過時間を足し、呼ぶ時刻になったかどうか
        /// </summary>
        bool IsCall(float delta);
    }
}
