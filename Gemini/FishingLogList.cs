/*
 * Builds a log list whose empty text is blank, so no placeholder appears; AddIcon clones the
 * prefab, sets the message and registers it under the caller's id.
 */
using UnityEngine;

namespace Gemini
{
    public class FishingLogList : ListBase
    {
        [SerializeField]
        private FishingLogIcon fishingLogIcon;

        public override string DefaultEmptyText
        {
            get { return string.Empty; }
        }

        public FishingLogIcon AddIcon(int id, string log)
        {
            var fishingLogIcon = GameObject.Instantiate(this.fishingLogIcon);
            fishingLogIcon.Refresh(log);

            _listBody.Add(id.ToString(), fishingLogIcon);

            return fishingLogIcon;
        }
    }
}
