/*
 * Builds the album screen: a scrollable list of scenario title icons, a two-tab menu for the main
 * and event categories, a fixed detail panel, and a sort and filter component that only the event
 * tab shows. OnDeploy deploys these pieces in order and then selects the main tab. From then on
 * the tab subscription drives the screen: each switch clears the list, refills it from
 * ScenarioService and hides the detail panel. Icons are created one at a time by coroutines, and
 * an icon whose creation finishes after the tab has changed is removed again. Sorting and
 * filtering work on the icons already in the list, keyed by each title's Id string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Service;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// アルバム編成・アルバムタイトルのページ
    /// </summary>
    public class AlbumMainPanel : DeployableComponentBase
    {
        /// <summary>
        /// Tab values double as tab indices. The menu is built from Enum.GetValues in declaration
        /// order, so Main is index 0 and Event is index 1, and the casts between int and Tab rely
        /// on that.
        /// </summary>
        public enum Tab
        {
            Main,
            Event,
        }

        /// <summary> 各タブでのシナリオ一覧表示用コンポーネント </summary>
        AlbumList _storyList;

        /// <summary> シナリオ詳細表示パネル表示用コンポーネント </summary>
        [SerializeField]
        private AlbumDetailPanel DetailPanel;
        /// <summary>
        /// Deployed copy of the DetailPanel template. It is null until OnDeploy creates it, and
        /// icon clicks, tab switches and SelectedStage all go through this copy.
        /// </summary>
        private AlbumDetailPanel _detailPanel;

        /// <summary> シナリオタブ切り替え機能 </summary>
        HorizontalTabMenu _tabMenu;

        /// <summary> フィルター表示用コンポーネント </summary>
        [SerializeField]
        private ListFilterComponent listFilterComponentPrefab;

        public override bool UseFrameWindow { get => true; }

        /// <summary>
        /// Reads straight from the deployed detail panel, so it can only be used after OnDeploy has
        /// created _detailPanel.
        /// </summary>
        private ReactiveProperty<EventScenarioEntity> SelectedStage { get => this._detailPanel.SelectedStage; }

        /// <summary>
        /// フレームワークの初期化呼び出し
        /// </summary>
        /// <returns></returns>
        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // 画面比率を調整
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                // On screens wider than the default aspect, the whole panel is scaled and shifted
                // rather than laid out again.
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, new Vector3(-405f, 0f, 0f));
            }

            // アルバムイベントリストを設置
            await this.InitializeList();

            // シナリオカテゴリータブを設置
            this._tabMenu = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployHorizontalTabMenu(this, new LayoutOption { MarginTop = 35, MarginLeft = 40 });
            // Labels come from GetTabLabel in enum order, so tab index i maps to (Tab)i.
            var tabs = Enum.GetValues(typeof(Tab)) as Tab[];
            this._tabMenu.Initialize(tabs.Select(tab => tab.GetTabLabel()).ToList());
            // Runs on each tab change. The subscription does not await the async lambda, so a new
            // switch can start while an earlier refresh is still creating icons; CreateIcon
            // discards the icons that arrive late.
            this._tabMenu.OnActiveTabIndex.Subscribe(async tabIndex =>
            {
                // The sort and filter control is visible only while the event tab is active.
                this.listFilterComponentPrefab.gameObject.SetActive(tabIndex == (int)Tab.Event);

                // A negative index skips the reload, but the detail panel below is still hidden.
                if (tabIndex >= 0)
                {
                    // Emptying the list first keeps icons from the previous tab out of the new
                    // one.
                    this._storyList.Clear();
                    var tab = (Tab)tabIndex;

                    // シナリオ一覧表示
                    await this.RefreshTitleList(tab);

                    // After the refill the view returns to the top, so the new tab does not open
                    // at the old scroll position.
                    this._storyList.ScrollToTop();
                }
                // Any open detail belongs to the previous selection, so it is hidden on every tab
                // change. The null check covers a change that arrives before the panel is
                // deployed.
                this._detailPanel?.gameObject.SetActive(false);
            });

            // 詳細・再生画面を設置(固定で描かれるように MarginLeftを変更)
            if (this._detailPanel == null)
            {
                var layout = new LayoutOption { MarginLeft = 838, Width = 285, Height = 520, UseCenterAnchor = true };
                // DetailPanel serves only as the template; the deployed copy is the one kept and
                // used afterwards.
                this._detailPanel = await this.DetailPanel.Deploy<AlbumDetailPanel>(this.DetailPanel, this, layout);
            }

            // フィルター・ソート機能用コンポーネント設置
            var listFilterComponent = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(this.Deployer, new LayoutOption
            {
                MarginLeft = 510,
                MarginTop = 37
            },
                this.transform);
            // The serialized field is replaced by the deployed instance, so all later calls,
            // including the tab handler's SetActive, act on that instance.
            this.listFilterComponentPrefab = listFilterComponent;
            this.listFilterComponentPrefab.Reset(PlayerDataType.OfficeScenario);

            this.listFilterComponentPrefab.SetDialogCenter();
            this.listFilterComponentPrefab.GetCurrentSortType(this.GetType().Name, PlayerDataSortType.EventHeldAsc);
            // Sort and filter choices made in the component call back into ApplyScenarioSort and
            // ApplyScenarioFilter, which rearrange or hide the icons already in the list.
            this.listFilterComponentPrefab.OnApplySort = this.ApplyScenarioSort;
            this.listFilterComponentPrefab.OnApplyFilters = this.ApplyScenarioFilter;
            this.listFilterComponentPrefab.Reset(PlayerDataType.OfficeScenario);
            // Stays hidden until the event tab is chosen.
            this.listFilterComponentPrefab.gameObject.SetActive(false);

            // 初期表示- メインタブ
            this._tabMenu.ActiveTabIndex = (int)Tab.Main;
        }

        public void Bind(SceneModel model)
        {
        }

        /// <summary>
        /// フレームワークの終了呼び出し
        /// </summary>
        public override void OnUndeploy()
        {
            // Removes all icons when the framework tears the panel down.
            this._storyList.Clear();
        }

        /// <summary>
        /// シナリオタイトルのリスト表示用コンポーネント設置
        /// </summary>
        /// <returns></returns>
        private async Task InitializeList()
        {
            var option = new ListLayoutOption { MarginLeft = 40, MarginTop = 100, MarginBottom = 40, Width = 752 };
            this._storyList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployAlbumList(this, option);
            this._storyList.SetEmptyText(string.Empty);
        }

        /// <summary>
        /// シナリオタブ切り替え機能を起動。
        /// </summary>
        /// <returns></returns>
        private async Task RefreshTitleList(Tab tab, List<EventTitleEntity> eventTitles = null)
        {
            var list = this.GetStoryTitles(tab);
            // Prologue titles go first, then the rest. FindAll keeps source order within each
            // group, so [A, P1, B, P2] becomes [P1, P2, A, B] when P1 and P2 are prologues.
            var titles = list.FindAll(t => t.IsPrologue);
            titles.AddRange(list.FindAll(t => !t.IsPrologue));

            // ui scenario
            var uiScenarios = this.GetUiSceneStories(tab);
            // Ui scene stories, which only the main tab returns, are added ahead of the titles.
            // Their click refreshes the detail panel with the entity alone, without a tab.
            foreach (var uiScenario in uiScenarios)
            {
                var icon = await this._storyList.AddIcon(uiScenario, (entity) =>
                {
                    this._detailPanel.Refresh(entity);
                    this._storyList.Select(entity);
                });

                icon.UseWideFrameOnSelect = true;
            }
            // Waits until the coroutine has created the title icons one after another.
            await this.StartCoroutine(this.CreateTitles(titles, tab));

            var icons = this._storyList.ListBody.AllIcons;
        }

        /// <summary>
        /// 指定したタブにあるシナリオタイトルのメニューを作る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="tab"></param>
        /// <returns></returns>
        private IEnumerator CreateTitles(IEnumerable<EventTitleEntity> sender, Tab tab)
        {
            // Icons are built strictly one at a time: the next title starts only after the
            // previous CreateIcon calls its finish callback.
            foreach (var title in sender)
            {
                // アイコンを生成し finishCallbackで処理が終わるまで待つ
                var isFinish = false;
                this.StartCoroutine(this.CreateIcon(title, tab, () =>
                {
                    isFinish = true;
                }));

                while (!isFinish)

                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// 指定したタブにあるシナリオタイトルのメニューを作る
        /// </summary>
        /// <param name="title"></param>
        /// <param name="tab"></param>
        /// <returns></returns>
        private IEnumerator CreateIcon(EventTitleEntity title, Tab tab, Action finishAction = null)
        {
            // AddIconCoroutine reports the icon and its completion through separate callbacks. The
            // loop below polls once per frame until completion is set.
            var isFinish = false;
            AlbumIcon icon = null;

            this.StartCoroutine(this._storyList.AddIconCoroutine(title, (resultIcon) =>
            {
                icon = resultIcon;
            }, (isFinishCallBack) =>
            {
                isFinish = isFinishCallBack;
            }));

            while (!isFinish)
            {
                yield return null;
            }

            // タブが切り替わった場合は用済みのアイコンを破棄して終了
            if (this._tabMenu.ActiveTabIndex != (int)tab)
            {
                // If the tab changed while this icon was loading, the icon is removed by its title
                // Id string and finishAction is not invoked.
                this._storyList.Remove(title.Id.ToString());
                yield break;
            }

            // Reached only when the tab is unchanged, so the icon is kept and wired for selection.
            icon.UseWideFrameOnSelect = true;

            // アイコンをクリックするとシナリオ詳細表示
            icon.OnClick = (_item) =>
            {
                // The tab captured when the icon was built is passed along with the clicked item,
                // and the list marks that item as selected.
                this._detailPanel.Refresh(tab, _item);
                this._storyList.Select(_item);
            };

            finishAction?.Invoke();
        }

        /// <summary>
        /// メインストーリーのタイトル一覧取得
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        private List<EventTitleEntity> GetStoryTitles(Tab tab)
        {
            // Any tab value other than Main and Event yields an empty list, so the refresh adds no
            // titles.
            switch (tab)
            {
                case Tab.Main: return ScenarioService.Instance.GetMainStoryTitles();
                case Tab.Event: return ScenarioService.Instance.GetEventStoryTitles();
                default: return new List<EventTitleEntity>();
            }
        }

        /// <summary>
        /// ui scenario の取得
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        private List<UiSceneScenarioEntity> GetUiSceneStories(Tab tab)
        {
            // Only the main tab has ui scene stories; every other tab gets an empty list.
            switch (tab)
            {
                case Tab.Main: return ScenarioService.Instance.GetPlaybackUiSceneStories();
                default: return new List<UiSceneScenarioEntity>();
            }
        }

        /// <summary>
        /// ソート処理
        /// </summary>
        /// <param name="sortType"></param>
        private void ApplyScenarioSort(PlayerDataSortType sortType)
        {
            // 並び替え
            var icons = new List<AlbumIcon>();
            // Copies the list's icons into a local list so they can be reordered before the new
            // order is applied.
            foreach (var target in this._storyList.ListBody.AllIcons)
            {
                icons.Add(target as AlbumIcon);
            }

            // Only the two event-held orders rearrange icons. Any other sort type keeps the
            // present order, which is then applied again unchanged.
            switch (sortType)
            {
                case PlayerDataSortType.EventHeldAsc:
                    icons = icons.OrderBy(x => x.EventTitleEntity.StartAt).ToList();
                    break;

                case PlayerDataSortType.EventHeldDesc:
                    icons = icons.OrderByDescending(x => x.EventTitleEntity.StartAt).ToList();
                    break;
            }

            // The list body is reordered by key. The keys are title Id strings, the same key
            // CreateIcon uses to remove an icon.
            var keys = icons.Select(x => x.EventTitleEntity.Id.ToString()).ToList();
            this._storyList.ListBody.SortByNewKeys(keys);
        }

        private void ApplyScenarioFilter(IEnumerable<PlayerDataFilterType> filters)
        {
            // Each selected filter adds one predicate on the title's start date. The half-year
            // variants split at month 6, so a start in month 7 matches that year's latter-half
            // filter but not its first-half one.
            var whereConditions = new List<Func<EventTitleEntity, bool>>();

            foreach (var scenarioFilterType in filters)
            {
                switch (scenarioFilterType)
                {
                    case PlayerDataFilterType.Event2018:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2018);
                        break;

                    case PlayerDataFilterType.Event2019:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2019);
                        break;

                    case PlayerDataFilterType.Event2019InFirstHalf:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2019 && eventTitle.StartAt.Month <= 6);
                        break;

                    case PlayerDataFilterType.Event2019InLatterHalf:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2019 && eventTitle.StartAt.Month > 6);
                        break;

                    case PlayerDataFilterType.Event2020:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2020);
                        break;

                    case PlayerDataFilterType.Event2020InFirstHalf:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2020 && eventTitle.StartAt.Month <= 6);
                        break;

                    case PlayerDataFilterType.Event2020InLatterHalf:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2020 && eventTitle.StartAt.Month > 6);
                        break;

                    case PlayerDataFilterType.Event2021:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2021);
                        break;

                    case PlayerDataFilterType.Event2021InFirstHalf:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2021 && eventTitle.StartAt.Month <= 6);
                        break;

                    case PlayerDataFilterType.Event2021InLatterHalf:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2021 && eventTitle.StartAt.Month > 6);
                        break;

                    case PlayerDataFilterType.Event2022:
                        whereConditions.Add(eventTitle => eventTitle.StartAt.Year == 2022);
                        break;
                }
            }

            var query = this._storyList._eventList.AsEnumerable();

            if (whereConditions.Count > 0)
            {
                // Predicates are combined with OR: a title passes if any selected filter matches.
                // With no recognised filters, every title in _eventList passes.
                query = query.Where(e => whereConditions.Any(wc => wc(e)));
            }

            // FilterIcons receives a callback that activates the icon of each passing title and
            // returns the number of passing titles. That count includes titles for which FindIcon
            // finds no icon.
            this._storyList.ListBody.FilterIcons(() =>
            {
                var count = 0;
                foreach (var e in query.ToList())
                {
                    this._storyList.FindIcon(e)?.gameObject.SetActive(true);
                    count++;
                }

                return count;
            });
        }
    }
}
