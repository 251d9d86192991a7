/*
 * Vertical-layout list with a blank empty text that exposes its body's scroll content rect to
 * callers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ParameterIconVerticalList : ListBase
    {
        public override string DefaultEmptyText => string.Empty;

        protected override BodyType UseBodyType => BodyType.VericalLayoutGroup;

        public RectTransform ScrollRectContent => _listBody.ScrollRectContent;
    }
}
