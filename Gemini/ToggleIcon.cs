/*
 * A selectable icon carrying a long id, whose title and collapsible contents are handled by a
 * FoldableList on the same GameObject. Selecting it changes nothing visually.
 */
using UnityEngine;

namespace Gemini
{
    public class ToggleIcon : IconBase
    {
        private long _id;
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }

        /// <summary>
        /// Moves the detail into the list's content, then relayouts so the list accounts for the
        /// new child.
        /// </summary>
        public void AddDetail(Component detailIcon)
        {
            var foldable = this.GetComponent<FoldableList>();
            detailIcon.gameObject.transform.SetParent(foldable.Content.transform);
            foldable.DoLayout();
        }

        public void SetName(string name)
        {
            this.GetComponent<FoldableList>().SetTitle(name);
        }
    }
}
