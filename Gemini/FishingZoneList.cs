/*
 * Icon list of fishing zones: each added zone gets an instantiated, refreshed icon stored in the
 * list body under its id as text, and FindIcon looks the icon up by that same key, returning null
 * when it is absent.
 */
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using UnityEngine;

namespace Gemini
{
    public class FishingZoneList : ListBase
    {
        [SerializeField]
        private FishingZoneIcon fishingZoneIcon;

        public override string DefaultEmptyText { get { return "釣り場がありません"; } }

        public FishingZoneIcon AddIcon(FishingZoneEntity fishingZone)
        {
            var icon = Instantiate(fishingZoneIcon);
            icon.Refresh(fishingZone);
            _listBody.Add(fishingZone.Id.ToString(), icon);
            return icon;
        }

        public FishingZoneIcon FindIcon(long fishingZoneId)
        {
            var find = _listBody.Find(fishingZoneId.ToString());
            if (default != find)
            {
                return (FishingZoneIcon)find;
            }
            return default;
        }
    }
}
