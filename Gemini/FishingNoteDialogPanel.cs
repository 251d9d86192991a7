/*
 * Builds the fishing note contents. On deploy it places a seafood list, a sort and filter control
 * and a two-tab menu, then rebuilds the list whenever the active tab changes. Tab 0 lists only
 * fish the player has caught, and tab 1 lists every seafood item. The filter's sort and filter
 * callbacks both act on the same list. Clicking an icon opens a detail dialog for that fish,
 * together with the list it came from.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using System.Linq;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity;
using UniRx;

namespace Gemini {
  public class FishingNoteDialogPanel : DialogPanelBase<FishingNoteDialog, FishingNoteDialog.ShowParameter> {
    [SerializeField]
    private Button closeButton;

    private HorizontalTabMenu _tabMenu;
    private FishingSeafoodList _seafoodList;
    private ListFilterComponent _listFilter;

    public override bool UseDialogFrame {
      get {
        return true;
      }
    }

    protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption) {
      Title = "フィッシングノート";
      if (ScreenUtil.ScreenIsWiderAspectThan(16, 9)) {
        gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
      }

      var listOption = new ListLayoutOption {
        Width = 679,
        MarginLeft = 45,
        MarginTop = 120,
        MarginBottom = 100,
        SpacingScrollbarForSide = 12,
      };

      _seafoodList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeploySeafoodList(this, listOption);
      _seafoodList.ListBody.DeactivateEmptyText();

      // フィルター
      if (_listFilter == null) {
        var layout = new LayoutOption() {
          MarginLeft = 580,
          MarginTop = 55
        };
        _listFilter = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(this, layout, this.transform);
        _listFilter.Reset(PlayerDataType.FishingNote);
        _listFilter.OnApplySort = OnApplyFishingSort;
        _listFilter.OnApplyFilters = _seafoodList.ApplyFilter;
      }

      // 左右タブ: ゲットタブと全部タブ
      if (_tabMenu == null) {
        var layout = new LayoutOption {
          MarginTop = 55,
          MarginLeft = 45,
        };
        _tabMenu = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployHorizontalTabMenu(this, layout);
        _tabMenu.Initialize(new List<string> { "釣った魚", "全ての魚" });
        // The index current at subscribe time is skipped, so refreshes come only from later tab
        // changes. Index 1 means the all-fish tab, and any failure goes to ExceptionHandler.
        _tabMenu.OnActiveTabIndex.SkipLatestValueOnSubscribe().Subscribe(async (tabIndex) => {
          try {
            await RefreshFishingBaitList(tabIndex == 1);
          } catch (Exception ex) {
            ExceptionHandler.Instance.Handle(ex);
          }
        }).AddTo(this);

        _tabMenu.ActiveTabIndex = 0;
      }

      // 閉じるボタン
      closeButton.OnClick(_ => {
        _parentDialog.Hide();
      });
    }

    protected override void OnPanelUndeploy() {

    }

    public async Task OnShow() {
      try {
        // Switching back to tab 0 triggers a refresh through the tab subscription; if tab 0 is
        // already active, nothing is reloaded here.
        if (_tabMenu.ActiveTabIndex != 0) {
          _tabMenu.ActiveTabIndex = 0;
        }
      } catch (Exception ex) {
        ExceptionHandler.Instance.Handle(ex);
      }
    }

    // タブが切り替わったらフィッシング魚をリフレッシュ
    private async Task RefreshFishingBaitList(bool isAll) {
      var seafoods = await FishService.Instance.GetFishingSeafoods();

      _seafoodList.Clear();
      _seafoodList.ListBody.DeactivateEmptyText();

      // The saved sort type is looked up under this class's name, defaults to quantity descending,
      // and is applied before any icons are added.
      var sortType = _listFilter.GetCurrentSortType(this.GetType().Name, PlayerDataSortType.FishingQuantityDesc);
      OnApplyFishingSort(sortType);

      foreach (var seafood in seafoods) {
        // Only items of type Seafood are listed; on the caught tab, items never fished are skipped
        // as well.
        if (seafood.ItemType == GeServerAgent.Model.Entity.Define.ItemType.Seafood) {
          if (!isAll && !seafood.IsFished()) {
            continue;
          }

          var seafoodIcon = _seafoodList.AddIcon(seafood, isAll);
          seafoodIcon.UseWideFrameOnSelect = true;
          // Each handler uses its own loop seafood. The detail dialog receives the list's seafood,
          // filtered to fished entries on the caught tab, and its close action hides the whole
          // note dialog.
          seafoodIcon.OnClick = async (_seafood) => {
            _seafoodList.Select(_seafood.Id.ToString());
            var dialog = await SingletonMonoBehaviour<FishingPagePrefabCache>.Instance.DeployFishingDetailDialog(this);
            FishingDetailDialog.ShowParameter parameter = new FishingDetailDialog.ShowParameter {
              fishingSeafoodEntity = seafood,
              closeAction = () => { _parentDialog.Hide(); },
              seafoodsList = isAll ? _seafoodList.GetSeafoodList() : _seafoodList.GetSeafoodList().Where(fish => fish.IsFished()).ToList()
            };
            dialog.Show(parameter);
          };
        }
      }

      if (_seafoodList.IsEmpty()) {
        _seafoodList.ListBody.DeactivateEmptyText();
      }

      _seafoodList.ScrollToTop();
    }

    private void OnApplyFishingSort(PlayerDataSortType sortType) {
      _seafoodList.ApplySort(sortType);
    }
  }
}
