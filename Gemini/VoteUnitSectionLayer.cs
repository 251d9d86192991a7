/*
 * Section layer for unit vote entries, shown as a wrapped unit list with sorting and filtering.
 * OnDeploy creates the list once, sets cell sizes and links the list filter to this layer's sort
 * and the list's filters. InitializeList fills the list from section contents and applies the
 * saved or default sort. When the section has a ticket, it also attaches point display and vote
 * click handlers to each entry. OnUndeploy drops the filter and the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Vote;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
    public class VoteUnitSectionLayer : VoteSectionLayer
    {
        private VoteWrapUnitList _unitList;

        [SerializeField] private VoteWrapUnitList wrapUnitListPrefab;

        public override bool UseFrameWindow => false;

        public void Bind(VotePageModel voteModel)
        {
        }

        public override void SetMask()
        {
            if (_unitList != null && IsAnnouncedResult())
            {
                // The result message is put over the list body only once results are announced.
                _unitList.ListBody.SetMessageText(message);
            }
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            await base.OnDeploy(deployer, layoutOption);
            _listFilter.Reset(PlayerDataType.VoteUnit);

            // This guard keeps an existing list when deploy repeats without an undeploy; the sizes
            // and handlers below are still reapplied.
            if (_unitList == null)
            {
                _unitList = await wrapUnitListPrefab.Deploy<VoteWrapUnitList>(wrapUnitListPrefab, deployer,
                    GetListLayoutOption(), transform);
            }

            _unitList.ListBody.CellSize = new Vector2(110, 150);
            _unitList.ListBody.SpaceSize = new Vector2(13, 17);
            
            // フィルター表示のハンドラを登録
            _listFilter.OnApplySort = ApplySort;
            // Sort changes from the filter go to this layer's ApplySort, which also updates each
            // entry's sort type. Filter changes go straight to the list.
            _listFilter.OnApplyFilters = _unitList.ApplyFilters;
        }

        protected override void InitializeList()
        {
            if (_unitList == null)
            {
                return;
            }
            
            var units = Contents.Select(content => content.UnitEntity);

            // The cast expects the list to return the vote subtype of view data; the loop below
            // needs its Icon and handlers.
            var viewDatas = (IEnumerable<WrapVoteUnitListViewData>)_unitList.InitializeUnits(units, WrapUnitListViewData.UsingSituationEnum.Vote, false);

            // ソートタイプを取得し、初期化を行います
            var sortType = _listFilter.GetCurrentSortType(GetType().Name, PlayerDataSortType.RarityDesc);
            // Sorting happens before handlers attach. The saved sort type is looked up by this
            // class's name, with rarity descending as the default.
            ApplySort(sortType);

            var ticketId = VoteEventService.Instance.GetTicketId(Section.Id);
            // Without a ticket the list is still shown sorted, but entries get no point display or
            // click handler.
            if (!ticketId.HasValue) {
                return;
            }
            
            foreach (var viewData in viewDatas)
            {
                viewData.SortType = sortType;
                // Matches each entry back to its content by unit id. First throws if nothing
                // matches, and with duplicate unit ids the first content wins.
                var unit = Contents.First(content => viewData.Unit.UnitId == content.UnitEntity.UnitId);
                // Shows the content's vote quantity as the icon's points, read when the action
                // runs rather than when it is created.
                viewData.Action = () => { ((VoteWrapUnitIcon)viewData.Icon).SetPoint(unit.PlayerVoteQuantity); };
                
                viewData.IsMaxStatusCautionVisible = true;
                viewData.OnClick = dat =>
                {
                    // Checked at click time, so entries built before results are announced still
                    // show the message afterwards.
                    if (IsAnnouncedResult())
                    {
                        SceneModel.View.ShowMessageDialog("確認", message);
                        return;
                    }
                    
                    var arg = new VoteInputLayer.ShowArg
                    {
                        Section = Section,
                        Content = unit,
                        VotedCount = unit.PlayerVoteQuantity,
                        TicketId = ticketId.Value,
                        OnTaskComplete = (result) =>
                        {
                            // Notifies the main panel, then updates the icon points and the stored
                            // quantity to the returned total, so the next click passes it as
                            // VotedCount.
                            MainPanelVoteOnComplete?.Invoke(Section.Id);
                            ((VoteWrapUnitIcon)viewData.Icon).SetPoint(result.PlayerTotalVoteValue);
                            unit.ChangeVoteQuantity(result.PlayerTotalVoteValue);
                        }
                    };
                    VotePageModel.ShowVoteInput(SceneModel, arg);
                };
            }
        }

        public override void OnUndeploy()
        {
            // The list is cleared and released so the next OnDeploy deploys a new one.
            _listFilter = null;
            _unitList.Clear();
            _unitList = null;
        }

        /// <summary>
        ///     ソートを反映させます
        /// </summary>
        /// <param name="sortType">ソートタイプ</param>
        private void ApplySort(PlayerDataSortType sortType)
        {
            // リストアイテムのソートを反映
            _unitList.ApplyMutipleSort(new[]
            {
                PlayerDataSortType.NameAsc,
                sortType
            });

            // リストアイテムビューデータのソートを設定
            foreach (var viewData in _unitList.GetAllData())
            {
                // Every entry records the active sort type, as InitializeList also does on the
                // first fill.
                viewData.SortType = sortType;
            }
        }
    }
}
