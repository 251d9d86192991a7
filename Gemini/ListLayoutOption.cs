/*
 * Holds list layout settings on top of LayoutOption, and unset values fall back to defaults when
 * read.
 */
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// リストを構成するアプリケーション指定オプション
    /// </summary>
    public class ListLayoutOption : LayoutOption
    {
        public Vector2 ListSpacing
        {
            // An unset listSpacing reads as a zero vector.
            get { return listSpacing ?? new Vector2(); }
            set { this.listSpacing = value; }
        }

        public RectOffset ListPadding { get; set; }

        /// <summary>
        /// This constant hides the base constant of the same name. It is what
        /// SpacingScrollbarForSide returns until a value is assigned.
        /// </summary>
        public new const int DefaultSpacingScrollbarForSide = 11;

        public override int SpacingScrollbarForSide
        {
            get { return _spacingScrollbarForSide ?? DefaultSpacingScrollbarForSide; }
            set { _spacingScrollbarForSide = value; }
        }

        public BodyType? BodyType { get; set; }

        public Vector2? listSpacing;

        private int? _spacingScrollbarForSide;

        private int _verticalLayoutSpecing;

        public int VerticalLayoutSpecing
        {
            get { return _verticalLayoutSpecing; }
            set { _verticalLayoutSpecing = value; }
        }
    }
}
