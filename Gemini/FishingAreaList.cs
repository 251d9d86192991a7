/*
 * Builds the list of area icons: AddIcon clones the serialized prefab, initializes it with the
 * area and registers it in the inherited list body under the area id as a string, returning the
 * icon so the caller can set OnClick.
 */
using GeServerAgent.Model.Entity.ViewModel.Area;
using UnityEngine;

namespace Gemini
{
    public class FishingAreaList : ListBase
    {
        [SerializeField]
        private FishingAreaIcon fishingAreaIcon;

        public override string DefaultEmptyText
        {
            get { return "エリアがありません"; }
        }

        public FishingAreaIcon AddIcon(AreaEntity area)
        {
            var fishingAreaIcon = GameObject.Instantiate(this.fishingAreaIcon);
            fishingAreaIcon.Initialize(area);

            _listBody.Add(area.Id.ToString(), fishingAreaIcon);

            return fishingAreaIcon;
        }
    }
}
