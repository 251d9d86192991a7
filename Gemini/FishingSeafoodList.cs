/*
 * Icon list of fish entities that keeps its own record of every entity added, alongside the icons
 * held by the list body, which are keyed by the entity id as text. That record drives both the
 * de-duplicated seafood list and sorting: the record is reordered, and the resulting id order is
 * pushed to the list body.
 */
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
    public class FishingSeafoodList : ListBase
    {
        [SerializeField]
        private FishingSeafoodIcon seafoodIcon;

        private List<FishingSeafoodEntity> _seafoodList = new List<FishingSeafoodEntity>();
        public override string DefaultEmptyText { get { return "魚がありません"; } }
        protected override Vector2 ListSpacing { get { return new Vector2(10, 10); } }
        protected override RectOffset ListPadding { get { return new RectOffset(18, 18, 18, 18); } }

        public FishingSeafoodIcon AddIcon(FishingSeafoodEntity seafood, bool isAll = false)
        {
            var icon = Instantiate(seafoodIcon);
            icon.Refresh(seafood, isAll);
            _seafoodList.Add(seafood);
            _listBody.Add(seafood.Id.ToString(), icon);
            return icon;
        }

        public FishingSeafoodIcon FindIcon(long seafoodId)
        {
            // Returns null when no icon has that id; a found entry is cast, so it is expected to
            // be an icon this list added.
            var find = _listBody.Find(seafoodId.ToString());
            if (default != find)
            {
                return (FishingSeafoodIcon)find;
            }
            return default;
        }

        public void ApplyFilter(IEnumerable<PlayerDataFilterType> filterTypes)
        {
        }

        public List<FishingSeafoodEntity> GetSeafoodList()
        {
            // Entries are grouped by id and only the first added entry of each group is kept, then
            // non-seafood item types are dropped; for example, two added entries with id 5 give
            // one result.
            return _seafoodList
                .GroupBy(seafood => seafood.Id)
                .Select(group => group.First())
                    .Where(seafood => seafood.ItemType == GeServerAgent.Model.Entity.Define.ItemType.Seafood)
                        .ToList();
        }

        public void ApplySort(PlayerDataSortType sortType)
        {
            switch (sortType)
            {
                case PlayerDataSortType.FishingQuantityAsc:
                    _seafoodList = _seafoodList.OrderBy(x => x.CaughtCount).ToList();
                    break;
                case PlayerDataSortType.FishingQuantityDesc:
                    _seafoodList = _seafoodList.OrderByDescending(x => x.CaughtCount).ToList();
                    break;
                case PlayerDataSortType.FishingMaxAsc:
                    _seafoodList = _seafoodList.OrderBy(x => x.Max).ToList();
                    break;
                case PlayerDataSortType.FishingMaxDesc:
                    _seafoodList = _seafoodList.OrderByDescending(x => x.Max).ToList();
                    break;
                case PlayerDataSortType.NameAsc:
                    _seafoodList = _seafoodList.OrderBy(x => x.Name).ToList();
                    break;
            }

            // This runs even when the sort type matches no case, so the list body is reset to the
            // record's current order.
            var orderEnabledSeafood = _seafoodList.Select(seafood => seafood.Id.ToString()).ToList();
            _listBody.SortByNewKeys(orderEnabledSeafood);
        }
    }
}
