/*
 * A vertical-layout list over the inherited list body. Icons are stored under string keys, found
 * by name, and the selected keys are returned as numbers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gemini
{
    public class QuestIconVerticalList : ListBase
    {
        public override string DefaultEmptyText => string.Empty;

        protected override BodyType UseBodyType => BodyType.VericalLayoutGroup;

        public UnityEngine.RectTransform ScrollRectContent => _listBody.ScrollRectContent;

        public void AddIcon(QuestIconBase icon)
        {
            // The key comes from the icon's own GetIconKey.
            _listBody.Add(icon.GetIconKey(), icon);
        }
        public void AddIcon(string key, IconBase icon)
        {
            _listBody.Add(key, icon);
        }

        public IconBase FindIcon(string name)
        {
            var icon = _listBody.Find(name);
            if (null != icon)
            {
                return icon;
            }
            return null;
        }

        public List<long> GetSelectedKeys()
        {
            // long.Parse throws a FormatException for any selected key that is not numeric.
            // Calling this therefore requires every selectable icon to be added under a numeric
            // key.
            return _listBody.SelectedIconKeys.Select((key) => long.Parse(key)).ToList();
        }
    }
}
