/*
 * Present box panel that deploys the present list and a sort and filter control and keeps the
 * opened and unopened lists fetched from PresentService. It rebuilds one page of rows from those
 * lists for the active tab and sort. ChangeActive sets the tab and page and then redraws.
 * Receiving, single or bulk, calls the service, refetches both lists, redraws with the current
 * sort, plays a voice for the home character and shows a result dialog. Initialize needs OnDeploy
 * to have run first, because it uses the list and filter created there.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Present;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PresentMainPanel : DeployableComponentBase
    {
        [SerializeField] private Image attention;

        /// <summary>
        /// Both lists are null before Initialize and after OnUndeploy, and UpdateScrollbar and
        /// GetMaxPage need them fetched.
        /// </summary>
        private List<PresentEntity> _unOpenedList;
        private List<PresentEntity> _openedList;

        /// <summary>
        /// These hold what ChangeActive last chose, and the sort and receive paths reuse them to
        /// redraw the same view.
        /// </summary>
        private PresentTabType activeTab;
        private int activePage;
        public override bool UseFrameWindow => true;

        private ListFilterComponent _listFilter;

        private PresentEntityList _presentList;

        /// <summary>
        /// Page size and bulk size are both 20, so a bulk receive covers the whole visible page.
        /// </summary>
        private const int pageSize = 20;
        private const int bulkSize = 20;// 一括受け取り数

        private bool _autoSellToggleState;

        private const string PRESENT_EMPTY_TEXT = "プレゼントがありません";
        private const string PRESENT_HISTORY_EMPTY_TEXT = "過去50日間以内の受け取り履歴はありません";

        public Action OnReceivePresentClick { get; set; }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, new Vector2(-402, 0));
            }

            //プレゼントのスクロールビュー
            var option = new ListLayoutOption()
            {
                Width = 1034, // 1360 - (298 + 28)
                MarginLeft = 45,
                MarginTop = 95,
                MarginBottom = 33,
                SpacingScrollbarForSide = 16,
            };

            _presentList = await SingletonMonoBehaviour<Gemini.Resource.Cache.ListPrefabCache>.Instance.DeployPresentEntityList(this, option);
            // The empty text stays blank until presents have been fetched, so no empty message
            // flashes while loading.
            _presentList.SetEmptyText(string.Empty);

            //フィルター
            var component = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(this,
                new LayoutOption()
                {
                    MarginLeft = 936,
                    MarginTop = 30
                },
                this.transform);
            _listFilter = component;
            _listFilter.Reset(PlayerDataType.Present);
            _listFilter.OnApplySort = this.ApplySort;
            // Filters go straight to the list, while a sort change redraws the current tab and
            // page.
            _listFilter.OnApplyFilters = _presentList.ApplyFilter;
        }

        public override void OnUndeploy()
        {
            // Stops any voice that is playing and drops the fetched lists.
            SingletonMonoBehaviour<VoiceManager>.Instance.StopVoice();

            _unOpenedList = null;
            _openedList = null;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public async Task Initialize()
        {
            // Fetching comes first so the empty text and the first draw reflect real data; the
            // stored sort is used, with ReceiveDesc as the fallback.
            await this.RefreshPresents();
            _presentList.SetEmptyText(PRESENT_EMPTY_TEXT);
            
            var sortType = _listFilter.GetCurrentSortType(GetType().Name, PlayerDataSortType.ReceiveDesc);
            this.ApplySort(sortType);
        }

        private void ApplySort(PlayerDataSortType sortType)
        {
            this.UpdateScrollbar(activeTab, sortType, activePage);
        }

        public async Task ClickReceiveButton(bool autoSellToggleState)
        {
            _autoSellToggleState = autoSellToggleState;
            // Entities holds only the rows drawn on the current page, so at most bulkSize presents
            // are sent.
            var list = _presentList.Entities.Take(bulkSize).ToList();
            await this.ReceivePresent(list);
        }

        /// <summary>
        /// プレゼント情報を更新
        /// </summary>
        private async Task RefreshPresents()
        {
            _openedList = await PresentService.Instance.OpendList();
            _unOpenedList = await PresentService.Instance.UnOpendList();
        }

        /// <summary>
        /// スクロールビューの更新
        /// </summary>
        public void UpdateScrollbar(PresentTabType tabType, PlayerDataSortType sortType, int page)
        {
            // Both the entity list and the row bodies are cleared before the page is rebuilt.
            _presentList.Entities.Clear();
            _presentList.Clear();

            // The received tab shows the opened list in its fetched order, with no type filter or
            // sort. Other tabs filter the unopened list by the tab's item types and sort it by
            // limit date, using the present id to break ties.
            var presents = tabType == PresentTabType.Received ? _openedList : _unOpenedList;

            if (tabType != PresentTabType.Received)
            {
                presents = presents.FindAll(x => tabType.GetItemTypeList().Contains(x.ItemType));

                switch (sortType)
                {
                    case PlayerDataSortType.ReceiveAsc:
                        presents = presents
                            .OrderBy(x => x.LimitDate)
                            .ThenBy(x => x.PlayerPresentId.Value)
                            .ToList();
                        break;
                    case PlayerDataSortType.ReceiveDesc:
                        presents = presents
                            .OrderByDescending(x => x.LimitDate)
                            .ThenBy(x => x.PlayerPresentId.Value)
                            .ToList();
                        break;
                }
            }

            // Pages are 1-based: page 2 skips 20 entries and takes the next 20.
            presents = presents
                .Skip((page - 1) * pageSize)
                .Take(pageSize).ToList();

            foreach (var present in presents)
            {
                var item = ItemService.Instance.GetMasterItem(present.ItemType, present.SubId, present.Quantity);
                var icon = _presentList.AddIcon(present);
                icon.SetPresent(present, item);
                if (!present.IsReceived)
                {
                    // Each unreceived row receives the present captured from the loop. Errors go
                    // to the exception handler because nothing awaits this handler.
                    icon.OnClick = async _present =>
                    {
                        try
                        {
                            await this.ReceivePresent(present);
                        }
                        catch (Exception e)
                        {
                            SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                        }
                    };
                }
            }

            _presentList.ScrollToTop();
        }

        /// <summary>
        /// アクティブタブ変更
        /// </summary>
        public void ChangeActive(int tabIndex, int page)
        {
            activePage = page;
            activeTab = (PresentTabType)tabIndex;

            // The received tab hides the filter and the attention image and uses the history empty
            // text.
            switch (activeTab)
            {
                case PresentTabType.Received:
                    _listFilter.gameObject.SetActive(false);
                    attention.gameObject.SetActive(false);
                    _presentList.SetEmptyText(PRESENT_HISTORY_EMPTY_TEXT);
                    break;
                default:
                    _listFilter.gameObject.SetActive(true);
                    attention.gameObject.SetActive(true);
                    _presentList.SetEmptyText(PRESENT_EMPTY_TEXT);
                    break;
            }

            var sortType = _listFilter.GetCurrentSortType(GetType().Name, PlayerDataSortType.ReceiveDesc);
            this.UpdateScrollbar(activeTab, sortType, activePage);
        }

        /// <summary>
        /// プレゼントの受取
        /// </summary>
        /// <param name="present"></param>
        private async Task ReceivePresent(PresentEntity present)
        {
            // Only single receives raise OnReceivePresentClick; the bulk path does not.
            await this.ReceivePresent(new List<PresentEntity>() { present });
            OnReceivePresentClick?.Invoke();
        }

        private async Task ReceivePresent(List<PresentEntity> presentList)
        {
            // An empty list shows a message and sends nothing to the service.
            if (presentList.Count <= 0)
            {
                this.SceneModel.View.ShowMessageDialog("確認", "受け取るアイテムがありません。", null);
                return;
            }

            // The page is decided before the service call, while GetMaxPage still counts the lists
            // as they were before receiving.
            int argumentPageNumber = activePage;
            // 受取後のページを戻す。(ページの最後で全件受取した場合はひとつページを戻して表示)
            if (activePage == GetMaxPage() && _presentList.Entities.Count() == presentList.Count())
            {
                // For example, 45 unopened presents make 3 pages; receiving all 5 rows on page 3
                // leaves 40, so the redraw moves to page 2.
                argumentPageNumber = activePage - 1;
                activePage--;
            }

            var ids = presentList
                .Select(x => x.PlayerPresentId.Value)
                .ToList();

            // The auto-sell flag is the value stored by the last bulk call, and single receives
            // reuse it.
            var result = await PresentService.Instance.Open(ids, _autoSellToggleState);

            var homeModel = this.SceneModel.FindModel<HomeModel>();
            if (homeModel != null)
            {
                homeModel.GachaNotice = result.HasAvailableGachaTicket;
            }

            // The lists are refetched before redrawing so that the received presents drop out of
            // the page.
            await this.RefreshPresents();

            // ソートを引き継ぐ
            PlayerDataSortType sortType = _listFilter.GetCurrentSortType(GetType().Name, PlayerDataSortType.ReceiveDesc);
            this.UpdateScrollbar(activeTab, sortType, argumentPageNumber);

            // The voice plays only when the home model has a positive character unit id.
            long unitId = this.SceneModel.FindModel<HomeModel>()?.CharacterUnitId ?? -1;
            if (unitId > 0)
            {
                SingletonMonoBehaviour<Gemini.Resource.Sound.VoiceManager>.Instance.StopVoice();
                VoiceSetting.CreateInstance($"{unitId}", VoiceType.PRESENT_BOX).PlayVoice();
            }

            // A null or empty message shows the default confirmation; otherwise the message from
            // the result is shown.
            if (result.ReceivedMessage == null || result.ReceivedMessage == "")
            {
                //プレゼントの受け取り後の処理
                this.SceneModel.View.ShowMessageDialog("受取確認", "プレゼントを受け取りました。", null);
            }
            else
            {
                //プレゼントの受け取り後の処理
                this.SceneModel.View.ShowMessageDialog("確認", result.ReceivedMessage, null);
            }
        }

        /// <summary>
        /// 一覧の最大ページ取得
        /// </summary>
        public int GetMaxPage()
        {
            // This is ceiling division with a floor of one page: 0 presents give 1 page, 20 give 1
            // and 21 give 2.
            if (activeTab == PresentTabType.Received)
            {
                if (_openedList.Count == 0)
                {
                    return 1;
                }

                return (_openedList.Count - 1) / bulkSize + 1;
            }
            else
            {
                var list = _unOpenedList.FindAll(p => activeTab.GetItemTypeList().Contains(p.ItemType));
                if (list.Count == 0)
                {
                    return 1;
                }

                return (list.Count - 1) / bulkSize + 1;
            }
        }
    }
}
