/*
 * Shows a raid boss list with two tabs: raids that are currently appearing, and finished raids
 * (history). On the first entry it deploys the list panel, sort button and tab menu, and moves the
 * update button into the panel. The tab handler, the update button and PageModel.OnUpdateRaid all
 * lead to UpdateListForChallenge or UpdateListForHistory. Each of these clears both icon lists,
 * reads raid quest data from RaidService, builds RaidBossIcon objects and hands them to the panel
 * through a coroutine. OnLeavePage puts the update button back and clears isDeployed, so the next
 * entry deploys everything again.
 */
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using static Gemini.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
  public class QuestRaidViewLayer : QuestListLayerBase
  {
    #region Field and Properties

    /// <summary>
    /// Icons for the appearing tab. The order of this list is the display order: Compare rebuilds
    /// it and ApplyMultiSort copies it onto the sibling order.
    /// </summary>
    private List<RaidBossIcon> icons = new List<RaidBossIcon>();

    //レイド履歴アイコン配列
    private List<RaidBossIcon> historyIcons = new List<RaidBossIcon>();

    /// <summary>
    /// ビューレイヤー名
    /// </summary>
    public override ViewLayerFlagName MyLayerFlagName
    {
      get { return ViewLayerFlagName.QuestRaid; }
    }

    protected override UiSceneType? MySceneType
    {
      get
      {
        return UiSceneType.BossQuest;
      }
    }

    /// <summary>
    /// 遷移先ページ
    /// </summary>
    protected override DestinationPageType MyPageType
    {
      get
      {
        return DestinationPageType.Raid;
      }
    }

    /// <summary>
    /// Set at the end of the first deployment in OnEnterViewLayer and cleared in OnLeavePage, so
    /// the panel, sort button and tab menu are created once per page visit.
    /// </summary>
    private bool isDeployed;

    /// <summary>
    /// 更新ボタン
    /// </summary>
    [SerializeField]
    private Button updateButton;

    [SerializeField]
    private ListFilterComponent sortButtonPrefab;

    [SerializeField]
    private RaidStartButton startButtonPrefab;

    /// <summary>
    /// Deployed instance of the prefab. InitializeChallengeableIconList reads its current sort
    /// type, so it must exist before any challenge list is built.
    /// </summary>
    private ListFilterComponent sortButton;

    [SerializeField]
    private RaidRewardListDialog raidRewardListDialogPrefab;

    /// <summary>
    /// Created lazily on the first reward-list click and reused for every later click.
    /// </summary>
    private RaidRewardListDialog _raidRewardListDialog;

    /// <summary>
    /// タブメニュー
    /// </summary>
    private HorizontalTabMenu tabMenu;

    /// <summary>
    /// 出現中一覧か履歴一覧を示す
    /// </summary>
    private enum ListType
    {
      Challenge,
      History,
    }

    /// <summary>
    /// Tab index the tab handler ignores, so no list is built for it.
    /// </summary>
    private const int TAB_INDEX_INITIAL = -1;
    private const string NotInRaidBossText = "該当するレイドボスはいません";
    #endregion

    /// <summary>
    /// Both handlers rebuild whichever tab is active. Only the update button passes refresh = true,
    /// which goes on to UpdateRaidQuestAppearings. Tab indexes other than 0 and 1 do nothing.
    /// </summary>
    protected override void ViewLayerBind(SceneModel model)
    {
      // 更新ボタン
      updateButton.OnClick(async (_) =>
      {
        PageModel.RefreshRaidIcon();
        // 現在表示中のリストが履歴かどうかに関わらず、再描画
        switch (tabMenu.OnActiveTabIndex.Value)
        {
          // 出現中リスト
          case 0:
            await UpdateListForChallenge(true);
            break;
          // 履歴一覧
          case 1:
            await UpdateListForHistory();
            break;
        }
      });

      // AddTo ties this subscription to the lifetime of this component.
      PageModel.OnUpdateRaid.Subscribe(async _ =>
      {
        switch (tabMenu.OnActiveTabIndex.Value)
        {
          // 出現中リスト
          case 0:
            await UpdateListForChallenge();
            break;
          // 履歴一覧
          case 1:
            await UpdateListForHistory();
            break;
        }
      }).AddTo(this);
    }

    protected override Task OnEnterPage(bool isFirstEnter)
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// ビューレイヤー開始時
    /// </summary>
    protected override async Task OnEnterViewLayer(bool isFirstEnter)
    {
      PageModel.DimmerSetActive.OnNext(false);
      // First entry on this page visit: build the layout. Later entries only refresh the list.
      if (!isDeployed)
      {
        var listLayout = new LayoutOption()
        {
          Width = 590,
          Height = 520,
          MarginLeft = 670,
          MarginTop = 15,
          UseCenterAnchor = true
        };

        var iconLayout = new ListLayoutOption()
        {
          Width = 495,
          MarginTop = 110,
          MarginBottom = 40,
          MarginLeft = 43,
          SpacingScrollbarForSide = 13,
        };
        // The sort button, the tab menu and the update button are all attached to this panel, so
        // it must be deployed first.
        listPanel = await QuestComponentPrefabCache.Instance.DeployQuestListPanel(this, listLayout, iconLayout);

        // ソートボタンの二重削除防止
        this.sortButton = await sortButtonPrefab.Deploy<ListFilterComponent>(sortButtonPrefab, listPanel, new LayoutOption()
        {
          MarginLeft = 347,
          MarginTop = 40
        });
        sortButton.Reset(PlayerDataType.RaidQuest);
        sortButton.OnApplySort = ApplySort;
        sortButton.OnApplyFilters = ApplyFilter;

        // The local variable shadows the field. The field is assigned just below, before the
        // handlers that switch on tabMenu.OnActiveTabIndex can run.
        var tabMenu = await CommonComponentPrefabCache.Instance.DeployHorizontalTabMenu(listPanel
          , new LayoutOption()
          {
            MarginLeft = 39,
            MarginTop = 40,
            Width = 300,
            Height = 50,
            SpacingScrollbarForSide = 13,
          });
        this.tabMenu = tabMenu;

        updateButton.transform.SetParent(listPanel.transform, false);
        updateButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(530, -65);
        updateButton.gameObject.SetActive(true);

        tabMenu.Initialize(new List<string>() { "出現中", "履歴" });
        tabMenu.SetSize(new Vector2(150, 50));
        // Index 0 selects the appearing list. Any other index except TAB_INDEX_INITIAL selects the
        // history list.
        tabMenu.OnActiveTabIndex.Subscribe(async (int index) =>
        {
          if (index == TAB_INDEX_INITIAL)
          {
            return;
          }

          await SetListType(index == 0 ? ListType.Challenge : ListType.History);
        });

        // Selects the appearing tab. This branch builds no list directly, so the first list comes
        // from the OnActiveTabIndex handler above.
        tabMenu.ActiveTabIndex = 0;

        // On screens wider than 16:9, the panel, sort button and tab menu share one scale, and the
        // panel is shifted right by 30.
        if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
        {
          // ワイド画面対応

          listPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
          listPanel.transform.localPosition = new Vector2(30, 0);

          sortButton.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
          tabMenu.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
        }

        isDeployed = true;
      }
      else
      {
        // On re-entry the list is rebuilt directly when the appearing tab is already active.
        // Otherwise the tab is switched to 0 and the handler rebuilds the list.
        if (tabMenu.ActiveTabIndex == 0)
        {
          await UpdateListForChallenge();
        }
        else
        {
          tabMenu.ActiveTabIndex = 0;
        }
      }
      PageModel.RefreshRaidIcon();
      // 更新ボタンを一番手前に表示
      updateButton.transform.SetAsLastSibling();
    }

    /// <summary>
    /// 指定のリストタイプのアイテムが存在するか
    /// </summary>
    private bool GetAnyTargetList(ListType targetListType)
    {
      switch (targetListType)
      {
        case ListType.Challenge:
          return icons.Any();

        default:
          return historyIcons.Any();
      }
    }

    /// <summary>
    /// Destroys the icons of both lists, whichever tab is shown, so a tab switch or refresh never
    /// leaves the other list's objects behind. Null entries (already destroyed Unity objects) are
    /// skipped.
    /// </summary>
    private void clearIcons()
    {
      if (icons.Any())
      {
        // アイコンの削除
        foreach (var icon in icons)
        {
          if (icon == null) { continue; }
          Destroy(icon.gameObject);
        }
        icons.Clear();
      }

      if (historyIcons.Any())
      {
        foreach (var icon in historyIcons)
        {
          if (icon == null) { continue; }
          Destroy(icon.gameObject);
        }

        // リストの削除
        historyIcons.Clear();
      }
    }

    /// <summary>
    /// 履歴一覧表示
    /// </summary>
    private async Task UpdateListForHistory()
    {
      clearIcons();

      // レイドの離脱前情報を取得
      var raidId = PageModel.currentRaid.HasValue
        ? PageModel.currentRaid.Value.Id
        : PageModel.currentRaidQuest.Value.RaidId;
      // Loads the history for the raid id chosen just above: the current raid's Id when
      // currentRaid has a value, otherwise the RaidId of the current raid quest.
      var questHistoryList = await RaidService.Instance.LoadRaidQuestHistories(raidId);

      await InitializeRaidBossHistoryIconList(questHistoryList);

      List<QuestIconBase> baseIcons = historyIcons.Cast<QuestIconBase>().ToList();

      // The panel adds the icons in a coroutine. The callback runs after that, so the empty-text
      // check sees the finished list.
      await StartCoroutine(listPanel.SetDivisionAddIcons(baseIcons, () =>
      {
        ActionAfterSetIconForHistoryList();
      }));
    }

    /// <summary>
    /// アイコン設定直後の
    /// </summary>
    private void ActionAfterSetIconForHistoryList()
    {
      // アイコンが1つもない
      var anyIcon = historyIcons.Any();
      listPanel.IconList.ActivateEmptyText(!anyIcon);
      listPanel.IconList.SetEmptyText(anyIcon ? "" : NotInRaidBossText);
      // Prunes entries whose GameObjects have been destroyed.
      historyIcons.RemoveAll(icon => icon == null);
    }

    /// <summary>
    /// 出現中一覧
    /// </summary>
    private async Task UpdateListForChallenge(bool refresh = false)
    {
      // Both lists are cleared before the fetch. Summon-list icons are created first and numbered
      // 1..n, and appearing quests continue from n. For example, one Challenging and one Summoning
      // summon quest get Unique 1 and 2, and three appearing quests then get 3, 4 and 5.
      clearIcons();
      // レイド離脱前情報更新
      await RaidService.Instance.UpdateRaidQuestAppearings(refresh);
      // バトル前情報の取得
      var raidId = PageModel.currentRaid.HasValue
        ? PageModel.currentRaid.Value.Id
        : PageModel.currentRaidQuest.Value.RaidId;

      var summonRaidList = RaidService.Instance.GetRaidQuestSummonListByRaidId(raidId);
      var order = await InitializeSummonRaidIconList(summonRaidList);
      var questList = RaidService.Instance.GetRaidQuestAppearingListByRaidId(raidId).ToList();
      await InitializeChallengeableIconList(questList, order);
      List<QuestIconBase> baseIcons = icons.Cast<QuestIconBase>().ToList();

      await StartCoroutine(listPanel.SetDivisionAddIcons(baseIcons, () =>
      {
        ActionAfterSetIconForChallengeList();
      }));
    }

    /// <summary>
    /// アイコン設定直後の
    /// </summary>
    private void ActionAfterSetIconForChallengeList()
    {
      // アイコンが1つもない
      var anyIcon = icons.Any();
      listPanel.IconList.ActivateEmptyText(!anyIcon);
      listPanel.IconList.SetEmptyText(anyIcon ? "" : NotInRaidBossText);
      // Prunes entries whose GameObjects have been destroyed.
      icons.RemoveAll(icon => icon == null);
    }

    /// <summary>
    /// The sort button is shown only on the appearing tab, because sorting reorders only the icons
    /// list.
    /// </summary>
    private async Task SetListType(ListType listType)
    {
      sortButton.gameObject.SetActive(listType == ListType.Challenge);
      switch (listType)
      {
        case ListType.Challenge:
          await UpdateListForChallenge();
          break;
        case ListType.History:
          await UpdateListForHistory();
          break;
      }
    }

    public void ApplyFilter(IEnumerable<PlayerDataFilterType> filterTypes)
    {
    }

    /// <summary>
    /// Runs two passes: RaidTimeAsc first, then the chosen type. LINQ OrderBy is stable and the
    /// buckets keep input order, so ties under the chosen key stay in time-limit order. For
    /// example, with RaidHpAsc, two icons at 500 HP keep their earlier time order.
    /// </summary>
    public void ApplySort(PlayerDataSortType sortType)
    {
      ApplyMultiSort(new[]
      {
        PlayerDataSortType.RaidTimeAsc,
        sortType
      });
    }

    /// <summary>
    /// Each pass replaces the icons list. The icons are then moved to the end in list order, so the
    /// children's sibling order matches the list.
    /// </summary>
    public void ApplyMultiSort(PlayerDataSortType[] sortTypes)
    {
      foreach (var type in sortTypes)
      {
        Compare(type);
      }

      foreach (var icon in icons)
      {
        icon.transform.SetAsLastSibling();
      }
    }

    /// <summary>
    /// ソートの実処理
    /// </summary>
    private void Compare(PlayerDataSortType sortType)
    {
      // An icon goes into the first bucket whose test it passes: not a relief quest; then relief
      // but challenging; then relief, not challenging, but a friend rescue. Icons that pass none
      // form a last bucket, and bucket order is the display order.
      var listOrders = new List<System.Func<RaidBossIcon, bool>>()
      {
      icon => !icon.Entity.IsReliefQuest,
      icon => icon.Entity.IsChallengingQuest,
      icon => icon.Entity.IsFriendRescue,
      };
      var icons = this.icons.ToList();
      var sortIcons = new List<List<RaidBossIcon>>();
      // 召喚可能なレイドは位置を固定する
      var summonRaid = icons.Where(icon => icon.Entity.RaidType == RaidType.Summon).ToList();
      icons.RemoveAll(i => summonRaid.Contains(i));

      foreach (var where in listOrders)
      {
        var bucket = icons.Where(icon => where(icon)).ToList();
        sortIcons.Add(bucket);
        icons.RemoveAll(i => bucket.Contains(i));
      }

      // 条件に合わない要素が残っているので、
      // 現状最後尾に配置する処理を行う
      sortIcons.Add(icons);

      this.icons.Clear();
      this.icons.AddRange(summonRaid);
      // Only the contents of each bucket are sorted by sortType. The order of the buckets
      // themselves is fixed.
      foreach (var list in sortIcons)
      {
        switch (sortType)
        {
          case PlayerDataSortType.RaidHpAsc:
            this.icons.AddRange(list.OrderBy(icon => icon.CurrentHp));
            break;

          case PlayerDataSortType.RaidHpDsc:
            this.icons.AddRange(list.OrderByDescending(icon => icon.CurrentHp));
            break;

          case PlayerDataSortType.RaidLevelAsc:
            this.icons.AddRange(list.OrderBy(icon => icon.Level));
            break;

          case PlayerDataSortType.RaidLevelDsc:
            this.icons.AddRange(list.OrderByDescending(icon => icon.Level));
            break;

          case PlayerDataSortType.RaidTimeAsc:
            this.icons.AddRange(list.OrderBy(icon => icon.TimeLimit));
            break;

          case PlayerDataSortType.RaidTimeDsc:
            this.icons.AddRange(list.OrderByDescending(icon => icon.TimeLimit));
            break;
        }
      }
    }

    protected override Task OnLeaveViewLayer()
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// ビューレイヤーに関連しないオブジェクトを元に戻す
    /// </summary>
    protected override Task OnLeavePage()
    {
      // Returns the update button to this layer and hides it, since it was parented to the panel
      // during deployment.
      updateButton.transform.SetParent(transform, false);
      updateButton.gameObject.SetActive(false);

      // Cleared so the next OnEnterViewLayer deploys the panel and controls again.
      isDeployed = false;
      return Task.CompletedTask;
    }

    /// <summary>
    /// バトル前アイコンの作成
    /// </summary>
    private async Task<RaidBossIcon> GetRaidBossIcon(RaidQuestEntity quest, int currentHp)
    {
      // Fills the fields that summonable and challengeable icons share. The gauge is currentHp
      // divided by max HP as a float, so 750 of 1000 gives 0.75.
      var enemyFaceSprite = await quest.BossUnitType.LoadEnemyFaceAsync(quest.ResourceId);
      var icon = Instantiate(QuestComponentPrefabCache.Instance.RaidBossIcon);
      icon.Entity = quest;
      icon.BossIcon.sprite = enemyFaceSprite;
      icon.BossIconFrame.sprite = IconRaritySet.GetFrame(quest.Rarity);
      icon.BossIconBack.sprite = IconRaritySet.GetBack(quest.Rarity);
      icon.BossName = quest.BossName;
      icon.Level = (int)quest.Level;
      icon.MaxHp = quest.EnemyMaxHp.ToString();
      icon.CurrentHp = currentHp;
      icon.HpGaugeValue = (float)currentHp / quest.EnemyMaxHp.Value;
      icon.WeakAttribute.sprite = quest.WeakAttribute.GetIcon();
      // Zero offsets make the slider's rect fill its anchor area.
      var rect = icon.Slider.transform as RectTransform;
      rect.offsetMax = Vector2.zero;
      rect.offsetMin = Vector2.zero;
      return icon;
    }

    /// <summary>
    /// レイド用ページに遷移
    /// </summary>
    private void TransitionSelectRaidPoint(RaidQuestEntity quest)
    {
      // A raid that is already selected is kept. Only an empty currentRaid takes the quest's raid.
      if (PageModel.currentRaid.Value == null)
      {
        PageModel.currentRaid.Value = quest.Raid;
      }
      PageModel.questType.Value = QuestType.Raid;
      PageModel.currentRaidQuest.Value = quest;
      // Switching the layer flag opens the raid point selection layer with the quest and quest
      // type set above.
      SceneModel.View.LayerFlag = ViewLayerFlagName.RaidPointSelect;
    }

    /// <summary>
    /// 召喚ボスアイコンセット
    /// </summary>
    /// <returns>最後に設定した数値</returns>
    private async Task<int> InitializeSummonRaidIconList(IEnumerable<RaidQuestEntity> questList)
    {
      // Pre-increment makes the numbering 1-based, and the return value is the number of icons
      // created. Quests in any state other than Challenging or Summoning get no icon and use no
      // number.
      var uniqueId = 0;
      foreach (var quest in questList)
      {
        switch (quest.State)
        {
          case RaidQuestStateType.Challenging:
            await InitializeChallengeableIcon(quest, ++uniqueId);
            break;

          case RaidQuestStateType.Summoning:
            await InitializeSummonableIcon(quest, ++uniqueId);
            break;
        }
      }
      return uniqueId;
    }

    private async Task InitializeSummonableIcon(RaidQuestEntity quest, int unique)
    {
      // A boss that is not yet summoned is shown at full HP, masked, with a time limit from
      // ExpireMinutes. Its join, reward and challenge elements are hidden, but tapping it still
      // opens point selection.
      var icon = await GetRaidBossIcon(quest, (int)(long)quest.EnemyMaxHp);
      icon.SetTimeLimitWithoutAdvances(quest.ExpireMinutes.Value);
      SetSummonIcon(icon);
      icon.BossIcon.color = icon.maskColor;
      icon.BossIconBack.color = icon.maskColor;
      icon.BossIconFrame.color = icon.maskColor;
      icon.Unique = unique.ToString();
      icon.UnSummonImage.gameObject.SetActive(true);
      icon.IconButton.OnClick((__) => TransitionSelectRaidPoint(quest));
      icon.BeforeTimeLimitText.gameObject.SetActive(false);
      icon.TimeIconImage.gameObject.SetActive(true);
      icon.SummonMessage.gameObject.SetActive(true);
      icon.JoinMenber.gameObject.SetActive(false);
      icon.RewardList.gameObject.SetActive(false);
      icon.ChallengeIcon.SetActive(false);

      icons.Add(icon);
    }

    private void SetSummonIcon(RaidBossIcon icon)
    {
      icon.DiscoverFrameImage.gameObject.SetActive(false);
      icon.SummonFrameImage.gameObject.SetActive(true);
      icon.IconButton.targetGraphic = icon.SummonFrameImage;
    }

    /// <summary>
    /// Numbering continues from the summon count. The sort runs once after all icons exist, using
    /// the sort type stored under this class's name.
    /// </summary>
    private async Task InitializeChallengeableIconList(IReadOnlyCollection<RaidQuestEntity> questList, int unique)
    {
      foreach (var questEntity in questList)
      {
        await InitializeChallengeableIcon(questEntity, ++unique);
      }

      // ソート適用
      var sortType = sortButton.GetCurrentSortType(this.GetType().Name);
      ApplySort(sortType);
    }

    private async Task InitializeChallengeableIcon(RaidQuestEntity quest, int unique)
    {
      // HP is clamped at zero when dealt damage exceeds max HP. For example, max 1000 with 1200
      // dealt gives 0.
      var currentHp = Mathf.Max(0, quest.EnemyMaxHp - quest.DealtDamage);
      var icon = await GetRaidBossIcon(quest, (int)currentHp);
      icon.SetTimeLimit(quest.TimeLimit);
      icon.Unique = unique.ToString();
      icon.IsReliefRequested = quest.IsReliefRequested;
      icon.DiscoverIcon.gameObject.SetActive(!quest.IsReliefQuest);
      icon.ChallengeIcon.SetActive(quest.IsChallengingQuest);
      icon.CallFromFriend.SetActive(quest.IsFriendRescue);

      // A summon-type raid that is already appearing takes the summon frame, and the discover icon
      // set just above is hidden again.
      if (quest.RaidType == RaidType.Summon)
      {
        SetSummonIcon(icon);
        icon.SummonImage.gameObject.SetActive(true);
        icon.DiscoverIcon.gameObject.SetActive(false);
      }

      icon.IconButton.OnClick((__) => TransitionSelectRaidPoint(quest));
      icon.JoinMenber.OnClick((__) => ShowRaidJoinMemberDialog(quest));
      // Appearing icons always get an active reward button with its dialog.
      icon.SwitchRewardButtonState(true);
      icon.RewardList.OnClick((__) => ShowRaidRewardListDialog(quest));

      icons.Add(icon);
    }

    /// <summary>
    /// Builds history icons directly instead of through GetRaidBossIcon. Each one shows its result
    /// and finish time, and its challenge marker is always off.
    /// </summary>
    private async Task InitializeRaidBossHistoryIconList(IReadOnlyCollection<RaidQuestEntity> questHistoryList)
    {
      // 参加中リスト
      var unique = 0;

      if (questHistoryList.Any())
      {
        foreach (var questHistory in questHistoryList)
        {
          var currentHp = Mathf.Max(0, questHistory.EnemyMaxHp - questHistory.DealtDamage);
          var enemyFaceSprite = await questHistory.BossUnitType.LoadEnemyFaceAsync(questHistory.ResourceId);
          var icon = Instantiate(QuestComponentPrefabCache.Instance.RaidBossIcon);
          icon.Entity = questHistory;
          icon.Unique = (++unique).ToString();
          icon.BossIcon.sprite = enemyFaceSprite;
          icon.BossIconFrame.sprite = IconRaritySet.GetFrame(questHistory.Rarity);
          icon.BossIconBack.sprite = IconRaritySet.GetBack(questHistory.Rarity);
          icon.BossName = questHistory.BossName;
          icon.Level = (int)questHistory.Level;
          icon.MaxHp = questHistory.EnemyMaxHp.ToString();
          icon.CurrentHp = (int)currentHp;
          icon.HpGaugeValue = currentHp / questHistory.EnemyMaxHp.Value;
          icon.WeakAttribute.sprite = questHistory.WeakAttribute.GetIcon();
          icon.IsReliefRequested = questHistory.IsReliefRequested;
          icon.Slider.GetComponent<RectTransform>().offsetMax = new Vector2(0f, 0f);
          icon.Slider.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 0f);

          // Only the Clear state counts as a win. Every other state is shown as a loss.
          var isWin = questHistory.State == RaidQuestStateType.Clear;
          icon.SetResult(isWin, questHistory.FinishedAt);
          icon.DiscoverIcon.gameObject.SetActive(!questHistory.IsReliefQuest);
          icon.ChallengeIcon.SetActive(false);
          icon.CallFromFriend.SetActive(questHistory.IsFriendRescue);
          // History icons cannot be opened. Only the join-member button responds, plus the reward
          // button when the quest was not force-aborted.
          icon.IconButton.interactable = false;
          icon.JoinMenber.OnClick((__) => ShowRaidJoinMemberDialog(questHistory));
          // Force-aborted quests get a reward button switched to the off state and no reward
          // handler.
          if (questHistory.State == RaidQuestStateType.AbortForcing)
          {
            icon.SwitchRewardButtonState(false);
          }
          else
          {
            icon.SwitchRewardButtonState(true);
            icon.RewardList.OnClick((__) => ShowRaidRewardListDialog(questHistory));
          }

          historyIcons.Add(icon);
        }
      }

      // 日付ソート
      historyIcons.Sort((x, y) => y.FinishedAt.CompareTo(x.FinishedAt));
    }

    /// <summary>
    /// Loads the members of the player's raid by PlayerRaidId before the dialog is built, so the
    /// dialog opens with that data.
    /// </summary>
    private async void ShowRaidJoinMemberDialog(RaidQuestEntity raidQuest)
    {
      var eventArgs = new RaidJoinMemberDialog.DialogArgs(
        await RaidService.Instance.LoadRaidQuestJoins(raidQuest.PlayerRaidId.Value),
        SceneModel);

      await RaidJoinMemberDialog.ShowDialog(eventArgs, this);
    }

    private async void ShowRaidRewardListDialog(RaidQuestEntity raidQuest)
    {
      // The dialog is deployed only on the first call. Later calls reuse it and only pass new
      // arguments to Show.
      if (_raidRewardListDialog == null)
      {
        _raidRewardListDialog = await DialogComponentBase<RaidRewardListDialog.DialogArgs>.DeployAsDialog(raidRewardListDialogPrefab, this);
      }
      var dialogArgs = new RaidRewardListDialog.DialogArgs(raidQuest);
      _raidRewardListDialog.Show(dialogArgs);
    }
  }
}
