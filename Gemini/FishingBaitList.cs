/*
 * Holds bait icons keyed by the bait id as a string; AddIcon clones and fills the prefab, and
 * FindIcon looks an icon up by the same key, returning null when no icon has that id.
 */
using GeServerAgent.Model.Entity.ViewModel.Item;
using UnityEngine;

namespace Gemini
{
    public class FishingBaitList : ListBase
    {
        [SerializeField]
        private FishingBaitIcon fishingBaitIcon;

        public override string DefaultEmptyText
        {
            get { return "釣り餌がありません"; }
        }

        public FishingBaitIcon AddIcon(FishingBaitEntity fishingBait)
        {
            var fishingBaitIcon = GameObject.Instantiate(this.fishingBaitIcon);
            fishingBaitIcon.Refresh(fishingBait);

            _listBody.Add(fishingBait.Id.ToString(), fishingBaitIcon);

            return fishingBaitIcon;
        }

        public FishingBaitIcon FindIcon(long fishingBaitId)
        {
            var icon = _listBody.Find(fishingBaitId.ToString());

            if (null != icon)
                return (FishingBaitIcon)icon;

            return null;
        }

        /// <summary>
        /// Runs at Unity's Start, so these grid spacing and top padding values override whatever
        /// the grid was given in the scene or prefab.
        /// </summary>
        void Start()
        {
            var grid = _listBody.GridLayoutGroup;
            grid.spacing = new Vector2(20, 20);
            grid.padding.top = 18;
        }
    }
}
