/*
 * Holds the state shared by every gacha stream: the name of the stream being edited and the
 * Timeline the stream belongs to.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// ガチャタイムラインストリーム定義の基底クラス
    /// </summary>
    public class GachaStreamBase
    {
        /// <summary>編集中のストリーム名</summary>
        protected string _streamName;
        /// <summary>派生元のタイムライン</summary>
        protected PlayableDirector _mainTimeline;

        public GachaStreamBase() { }

        public GachaStreamBase(PlayableDirector timeline)
        {
            _mainTimeline = timeline;
        }
    }
}
