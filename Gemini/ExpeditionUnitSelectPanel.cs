/*
 * Runs the expedition unit selection dialog for one area spot. The player picks units and,
 * optionally, a meal, and the panel judges each expedition condition live against that selection.
 * DisplayInfo is the entry point. It fills the header, needed items and rewards, builds the
 * per-condition clear flags, collects units to hide from the Required conditions, and then builds
 * the unit list whose click handlers keep the selection lists and power total in step. After every
 * change, JudgeClearCondition rewrites the flags, progress texts and colours. JudgeSortie then
 * enables the sortie button only when every Required flag is true and nothing needed is short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Expedition;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using System.Threading.Tasks;
using UniRx;
using Gemini.Expedition;
using Gemini.Quest;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Party;

namespace Gemini
{
   /// <summary>
   /// Panel hosted by ExpeditionUnitSelectDialog. OnPanelDeploy must run before DisplayInfo,
   /// because DisplayInfo marks specified units on _unitList and RefreshUnitList reads the stored
   /// sort from _listFilterComponent, and both objects are created during deploy.
   /// </summary>
   public class ExpeditionUnitSelectPanel : DialogPanelBase<ExpeditionUnitSelectDialog, ExpeditionUnitSelectDialog.ShowParameter>
   {
      /// <summary>遠征時間表記のフォーマット</summary>
      readonly string timeSpanFormat = @"hh\:mm\:ss";

      [SerializeField]
      Button closeButton;
      [SerializeField]
      Text questName;
      [SerializeField]
      Text requiredTime;
      /// <summary>
      /// Tab toggles for the two condition categories. OnRequired and OnRecommendation read their
      /// isOn state, and in this code those two methods are the only writers of OnActiveTabType.
      /// </summary>
      [SerializeField]
      Toggle requiredEvent;
      [SerializeField]
      Toggle recommendationEvent;
      /// <summary>
      /// description, missionProgress and checkMark are parallel slot lists indexed by a
      /// condition's position within its own category. Each list therefore needs at least as many
      /// entries as the larger category has conditions, and missionProgress must be at least as
      /// long as description because DescriptionDisplay clears both with the same index.
      /// </summary>
      [SerializeField]
      List<Text> description;
      [SerializeField]
      List<Text> missionProgress;
      [SerializeField]
      Button dissolutionButton;
      [SerializeField]
      Button sortieButton;
      /// <summary>
      /// Shown only while sortie is allowed, with notSortieButtonImage shown in the opposite case.
      /// JudgeSortie sets both from the same test, so exactly one state is visible after each
      /// judgment.
      /// </summary>
      [SerializeField]
      List<Image> sortieButtonImage;
      [SerializeField]
      Image notSortieButtonImage;
      [SerializeField]
      List<Image> checkMark;
      [SerializeField]
      Text selectUnitCountText;
      [SerializeField]
      Text requiredUnitNumText;
      /// <summary>
      /// Prefab deployed into _cookingSelectDialog the first time ShowCookingSelectDialog runs.
      /// Later taps reuse that same instance, so its state carries over between openings.
      /// </summary>
      [SerializeField]
      CookingSelectDialog cookingSelectDialogPrefab;
      CookingSelectDialog _cookingSelectDialog;
      [SerializeField]
      Button cookingSelectButton;
      /// <summary>
      /// Meal count after clamping to the number owned. IsShowSelectFoodAndRegisterFood sets it,
      /// and both the Food condition and the ExpeditionStart request read it, so the two always
      /// agree on the quantity.
      /// </summary>
      int mealSelectQuantityCount;
      [SerializeField]
      Text totalPowerText;

      /// <summary>
      /// Created once in OnPanelDeploy and kept across later deploys by the null checks there. The
      /// sort and filter callbacks on the filter are rebound on every deploy.
      /// </summary>
      ListFilterComponent _listFilterComponent;
      WrapUnitList _unitList;

      /// <summary>
      /// Snapshot of every player unit, retaken on each deploy. The Mask methods test these units
      /// to fill removeUnitList, and CreateEditIcons builds the list entries from them.
      /// </summary>
      List<UnitEntity> allUnits;
      /// <summary>
      /// Currently active condition tab. Only changes after subscription reach the handler
      /// registered in DisplayInfo, which then switches descriptionEnum and redraws the
      /// descriptions.
      /// </summary>
      UniRx.ReactiveProperty<TabType> OnActiveTabType = new UniRx.ReactiveProperty<TabType>();

      /// <summary>
      /// Running list of power changes rather than one power per unit. Selecting adds the unit's
      /// power and unselecting adds its negative, so Sum gives the current total. Example:
      /// selecting units of 500 and 300 and then unselecting the 500 one leaves 500, 300 and -500,
      /// which sums to 300.
      /// </summary>
      List<int> totalPowerNum = new List<int>();
      /// <summary>
      /// Player unit ids to hide from the list. The Mask methods fill it through BindDisplayUnit
      /// without adding duplicates, and CreateEditIcons removes these ids from the list after
      /// InitializeUnits.
      /// </summary>
      List<long> removeUnitList = new List<long>();
      /// <summary>遠征出撃に選択したユニットを格納します。</summary>
      List<WrapUnitListViewData> _expeditionUnits = new List<WrapUnitListViewData>();
      /// <summary>遠征出撃に選択したユニットのIDを格納します。</summary>
      List<long> _selectedUnitIds = new List<long>();
      /// <summary>
      /// Per-instance player unit ids of the selection, kept in step with _expeditionUnits. This
      /// list is sent to ExpeditionStart. _selectedUnitIds holds the shared UnitId instead, which
      /// UpdateButtons uses to disable other copies of the same unit.
      /// </summary>
      List<long> _selectedPlayerUnitIds = new List<long>();
      /// <summary>遠征に使用中のユニットのIDをす格納します。</summary>
      List<long> _usedExpeditionUnitIds = new List<long>();
      /// <summary>バトルで使用中のユニットのIDを格納します。</summary>
      List<long?> _usedBattleSquadPlayerUnitIds = new List<long?>();
      /// <summary>対象クエストの遠征条件を格納します。</summary>
      List<ExpeditionAreaSpotTaskConditionEntity> _expeditionConditions = new List<ExpeditionAreaSpotTaskConditionEntity>();
      /// <summary>ユニット選択の説明文の切り替えの判定に使います。</summary>
      ExpeditionTaskConditionCategory descriptionEnum = ExpeditionTaskConditionCategory.Required;
      /// <summary>
      /// Moved to the last sibling at deploy so that it is drawn above the list and filter objects
      /// that were deployed into the panel earlier.
      /// </summary>
      [SerializeField]
      GameObject dissolutionArea;
      /// <summary>表示ユニットをソートするか判定。</summary>
      bool IsSpecifiedUnitSort;

      public override bool UseDialogFrame => true;
      /// <summary> 親モデル。 </summary>
      public QuestModel PageModel { get; internal set; }

      /// <summary>
      /// Deploys the list and filter only when they are missing, then assigns the sort and filter
      /// callbacks, reloads all units and wires the buttons. The callbacks are assigned with =
      /// rather than added, so a redeploy replaces them instead of stacking a second copy.
      /// </summary>
      protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
      {
         // サブダイアログの作成
         if (null == this._unitList)
            this._unitList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployWrapUnitList(
                  this,
                  new ListLayoutOption { MarginLeft = 510, MarginTop = 100, MarginBottom = 107, Width = 510 });
         
         // Applied on every deploy, not only when the list is first created, so the grid always
         // starts 84 below the top of the list body.
         this._unitList.ListBody.GridLayoutGroup.padding.top = 84;

         if (null == this._listFilterComponent)
         {
            this._listFilterComponent = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployListFilter(
                this,
                new LayoutOption
                {
                   MarginLeft = 740,
                   MarginTop = 36,
                   UseCenterAnchor = false
                },
                transform);
            // Reset and SetDialogCenter run only when the filter is first created. A later deploy
            // therefore keeps whatever filter and sort state the player left.
            this._listFilterComponent.Reset(PlayerDataType.ExpeditionUnit);
            this._listFilterComponent.SetDialogCenter();
         }
         // フィルター・ソートでのリスト更新
         this._listFilterComponent.OnApplySort = (sort) => this.ApplyUnitSort(sort);
         // Filters are passed straight to the list. Sorts go through ApplyUnitSort, so each
         // entry's SortType is updated and _onSortChanged is raised as well.
         this._listFilterComponent.OnApplyFilters = (filters) => this._unitList.ApplyFilters(filters);
         // Retaken on each deploy, so the masking and list building done later in DisplayInfo see
         // the current units.
         allUnits = ServerProvider.Model.Unit.GetAllUnits();
         // Starts with the Required tab toggled on, which matches descriptionEnum's initial
         // Required value.
         requiredEvent.isOn = true;
         closeButton.OnClick(_ => this._parentDialog.FadeOut());
         // Clears the whole selection. It unselects every entry in the list, empties the three
         // selection lists and the power changes, and re-enables every button except those of
         // units already on an expedition.
         dissolutionButton.OnClick(_ =>
         {
            this._unitList.UnselectAll();
            this._expeditionUnits.Clear();
            this._selectedUnitIds.Clear();
            this._selectedPlayerUnitIds.Clear();
            var data=this._unitList.GetAllData().ToList();
            ClearButtons(data);
            totalPowerText.text = "0";
            totalPowerNum.Clear();
            // Runs after the lists are emptied, so every unit-based count, the power total and the
            // unit count are judged as zero.
            JudgeClearCondition();
            JudgeSortie();
            selectUnitCountText.text = this._expeditionUnits.Count.ToString();
         });
         dissolutionArea.transform.SetAsLastSibling();
         // 料理選択ボタンに、料理選択ダイアログ表示イベントをぶら下げる
         cookingSelectButton.OnClick(_ => ShowCookingSelectDialog());
      }

      /// <summary>
      /// Empties _expeditionUnits and unselects in the list. The null-conditional call covers an
      /// undeploy that happens before the list was created. _selectedUnitIds,
      /// _selectedPlayerUnitIds and totalPowerNum are not touched here.
      /// </summary>
      protected override void OnPanelUndeploy()
      {
         // ユニット選択を解除
         this._expeditionUnits.Clear();
         this._unitList?.UnselectAll();
      }

      /// <summary>
      /// 遠征対象の情報表示・設定を行います。
      /// </summary>
      /// <param name="entity">遠征出発情報</param>
      /// <param name="selectSquadNum">遠征する分隊No</param>
      /// <param name="mealID">料理ID</param>
      /// <param name="mealQuantity">料理個数</param>
      /// <param name="unitIDs">ユニットID</param>
      /// <param name="isReExpedition">遠征を再度行うか</param>
      public void DisplayInfo(ExpeditionQuestInfoEntity entity, int selectSquadNum, long? mealID, int? mealQuantity, List<long> unitIDs,bool isReExpedition)
      {
         this.questName.text = entity.ExpeditionAreaSpotName;
         // TimeSpan "hh" wraps at 24, so durations of a day or more are written with hours summed
         // from days. Example: 1 day 2:05:09 shows as 26:05:09.
         if (entity.RequiredTime.TotalDays >= 1)
         {
            var hour = 24 * entity.RequiredTime.Days + entity.RequiredTime.Hours;
            // Minutes and seconds are padded to two digits, but hours are not padded. Example: 4
            // days 0:03:07 gives 96 hours and shows as 96:03:07.
            var requiredTimeFormat = $"{hour}:{entity.RequiredTime.Minutes.ToString("00")}:{entity.RequiredTime.Seconds.ToString("00")}";
            this.requiredTime.text = requiredTimeFormat;
         }
         else
            this.requiredTime.text = entity.RequiredTime.ToString(timeSpanFormat);

         // Kept for JudgeClearCondition and JudgeSortie, which run later from clicks and meal
         // selection and need the full condition list, not only the active tab.
         _expeditionConditions = entity.Condition;
         // Uses the current descriptionEnum, so the slots show whichever category was active,
         // Required on a fresh panel.
         DescriptionDisplay(entity.Condition, descriptionEnum);
         // 必要素材の設定
         this.CreateNeedItemInfo(entity);

         // isRequired is sized by count of Required conditions and indexed by each condition's
         // position among Required ones only; JudgeClearCondition and DescriptionTextColorChange
         // rely on that order matching DescriptionDisplay.
         isRequired = new List<bool>(entity.Condition.Where(x => x.ConditionCategory == ExpeditionTaskConditionCategory.Required).Count());

         // The list is created empty with only a capacity, so this loop fills it with false until
         // Count equals the number of conditions; indexing before this would throw.
         for (int i = 0; i < isRequired.Capacity; i++)
         {
            isRequired.Add(false);
         }

         // Same layout as isRequired but for Recommend conditions, indexed by position among
         // Recommend conditions only.
         isRecommendation = new List<bool>(entity.Condition.Where(x => x.ConditionCategory == ExpeditionTaskConditionCategory.Recommend).Count());
         for(int i = 0; i < isRecommendation.Capacity; i++)
         {
            isRecommendation.Add(false);
         }

         // 必須タスク条件がユニットタイプの場合、推奨するユニットをリストのトップに表示
         foreach (var condition in entity.Condition.Where(x => x.ConditionCategory == ExpeditionTaskConditionCategory.Required).ToList())
         {
            // The largest Quantity among Required conditions other than Trinket, TotalPower and
            // Food becomes the maximum number of selectable units; it starts at zero, so with no
            // such condition no unit can be added by click.
            if (condition.Quantity > this.limitCookingQuantity && condition.TaskConditionType != ExpeditionTaskConditionType.Trinket &&
                condition.TaskConditionType != ExpeditionTaskConditionType.TotalPower && condition.TaskConditionType!=ExpeditionTaskConditionType.Food)
            {
               // The cap is later enforced in the click handlers and passed to ExpeditionModel as
               // LimitCookingNum, and requiredUnitNumText shows the same number. Example: Required
               // conditions Level with Quantity 3, UnitCount with Quantity 5 and TotalPower with
               // Quantity 20000 raise the cap to 3 and then 5, and TotalPower is skipped. A Unit
               // condition reaches the branch below only when its Quantity does not raise the cap.
               this.limitCookingQuantity = condition.Quantity.Value;
               this.requiredUnitNumText.text = condition.Quantity.ToString();
            }
            else if (condition.TaskConditionType == ExpeditionTaskConditionType.Unit)
            {
               var items = new List<long>();
               // An empty value reads as zero, and zero ids are skipped below, so a condition with
               // one id marks only that unit for top sorting.
               long value1 = string.IsNullOrEmpty(condition.ConditionValue1) ? 0 : long.Parse(condition.ConditionValue1);
               long value2 = string.IsNullOrEmpty(condition.ConditionValue2) ? 0 : long.Parse(condition.ConditionValue2);
               items.Add(value1);
               items.Add(value2);
               foreach (var item in items)
               {
                  if (item != 0)
                     _unitList.SetspecifiedUnit(item);
               }
               // Makes RefreshUnitList default to SpecifiedUnitDesc sorting instead of RarityDesc.
               IsSpecifiedUnitSort = true;
            }
         }

         // Rewards are drawn next. ShowSelectFood then registers selectPlayerMeal before any Food
         // condition is judged by the preselection in RefreshUnitList.
         this.DisplayExpeditionReward(entity);
         this.ShowSelectFood(mealID, mealQuantity);
         // Must run before RefreshUnitList, which removes the units collected into removeUnitList
         // here.
         BindDisplayUnit(entity.Condition);


         // SkipLatestValueOnSubscribe ignores the current tab value, so this fires only when the
         // player switches tabs.
         OnActiveTabType.SkipLatestValueOnSubscribe()
          .Subscribe(_type =>
            {
               // Switching tabs first rewrites the slots for the new category with 0 progress.
               // JudgeClearCondition then overwrites the progress and colours from the current
               // selection, because it writes progress only for the active category.
               descriptionEnum = _type == TabType.Required ? ExpeditionTaskConditionCategory.Required : ExpeditionTaskConditionCategory.Recommend;
               DescriptionDisplay(entity.Condition, descriptionEnum);
               JudgeClearCondition();
            })
          .AddTo(this);

         // The async handler blocks input and disables the button so a second tap cannot send
         // again. It then starts the expedition with the selected player unit ids, refreshes squad
         // info and home parameters, trims view history for a first expedition and fades the
         // dialog out.
         this.sortieButton.OnClick(async (_) =>
         {
            try
            {
               this.SceneModel.View.NonAnimationBlock = true;
               this.sortieButton.interactable = false;
               // The meal quantity is sent only when a meal was registered; otherwise zero is sent
               // along with a null meal id.
               await ExpeditionService.Instance.ExpeditionStart(entity.ExpeditionAreaSpotID, selectSquadNum, _selectedPlayerUnitIds, this.selectPlayerMeal?.Id, this.selectPlayerMeal != null ? this.mealSelectQuantityCount : 0);

               // Refreshed only after the start call has completed, so the squad info reflects the
               // new expedition.
               await this.SceneModel.FindModel<ExpeditionModel>().UpdateSquadInfo(selectSquadNum);
               this.SceneModel.FindModel<HomeModel>().RefreshParameter();

               // 遠征を再度行う場合は履歴には残さない
               if (!isReExpedition)
               {
                   // 遠征ユニット選択履歴の削除  QuestViewModelに戻る前がスクリーンモードなのでpushしないよう追加
                   this.SceneModel.View.ViewLayerHistories.Pop();
                   // スクリーンモード入る前の履歴の削除
                   this.SceneModel.View.ViewLayerHistories.Pop();
                   this.SceneModel.View.LayerFlagWithoutHistory = ViewLayerFlagName.PreExpedition;
               }

               // 遠征確認ダイアログを閉じる
               await _parentDialog.FadeOutAsync();
               // Not reached when an exception is thrown; the exception handler then lifts the block.
               this.SceneModel.View.NonAnimationBlock = false;
            }
            catch (Exception ex)
            {
               // Handles a failure from the start call, the model refreshes or the fade in one
               // place. In that case sortieButton stays non-interactable until JudgeSortie runs
               // again.
               SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
            }
         });

         // ユニットリストを作成・更新します
         this.RefreshUnitList(unitIDs);
         // Reflects any units preselected from unitIDs during RefreshUnitList.
         this.selectUnitCountText.text = this._expeditionUnits.Count.ToString();
      }

      /// <summary>
      /// Clears every slot, then fills slots in order with the conditions of the given category;
      /// slot i matches index i in isRequired or isRecommendation. More conditions than slots would
      /// overflow the description list.
      /// </summary>
      public void DescriptionDisplay(List<ExpeditionAreaSpotTaskConditionEntity> conditons,ExpeditionTaskConditionCategory category)
      {
         int index;
         for (int i = 0; i < description.Count; i++)
         {
            // Every slot is blanked first, so slots left over from the other category or from a
            // longer list show nothing.
            description[i].text = null;
            missionProgress[i].text = "";
         }
         index = 0;
         foreach (var condition in conditons)
         {
            if (condition.ConditionCategory == category)
            {
               description[index].text = condition.Description;
               // The progress object is hidden for TotalPower and UnitCount, but
               // SetShowMissionProgressText still writes text into it.
               missionProgress[index].gameObject.SetActive(IsShowMissionProgressText(condition.TaskConditionType));
               // Shows 0/quantity as the starting progress; Quantity must not be null here.
               this.SetShowMissionProgressText(category, 0, condition.Quantity.Value, index);
               index++;
            }
         }
      }

       /// <summary>
       /// Total power and unit count have their own displays, so no progress text is shown for
       /// them.
       /// </summary>
       private bool IsShowMissionProgressText(ExpeditionTaskConditionType conditionType)
       {
          switch (conditionType)
          {
             case ExpeditionTaskConditionType.TotalPower:
             case ExpeditionTaskConditionType.UnitCount:
                return false;
          }
          return true;
       }

      /// <summary>
      /// ミッション発生状況に関する文を表示します。
      /// </summary>
      /// <param name="achievedCount">達成数</param>
      /// <param name="max">達成達成の為に最低限必要な数</param>
      void SetShowMissionProgressText(ExpeditionTaskConditionCategory category,int achievedCount,int max,int index)
      {
          // Only the tab currently shown is written, since both categories share the same text
          // slots.
          if (category == this.descriptionEnum)
              this.missionProgress[index].text = $"{achievedCount}/{max}";
      }

      /// <summary>
      /// 必要アイテム情報生成
      /// </summary>
      /// <param name="entity">遠征クエスト情報</param>
      public void CreateNeedItemInfo(ExpeditionQuestInfoEntity entity)
      {
         ItemService itemService = ItemService.Instance;
         // Shows only the plain required amount. When gold also appears among the needed items,
         // CreateNeedItemIcon writes the owned/required pair for it.
         needGolds.text = entity.RequiredGold.ToString();
         // isNeedItemShort is true when something is short; JudgeSortie blocks
         // sortie while it is true.
         this.isNeedItemShort = entity.RequiredGold > ServerProvider.Model.Home.GetCachedHomeStatusParameter().Gold;
         if (entity.RequiredGold > ServerProvider.Model.Home.GetCachedHomeStatusParameter().Gold)
            needGolds.color = Color.red;

         // Both needed-item slots are looked up every time. RequiredItemType1/2 and Quantity1/2
         // must have values, or .Value throws before the empty entries are filtered out.
         this.needItems.Add(itemService.GetMasterItem(entity.RequiredItemType1.Value, entity.SubId1, entity.Quantity1.Value));
         this.needItems.Add(itemService.GetMasterItem(entity.RequiredItemType2.Value, entity.SubId2, entity.Quantity2.Value));
         // Entries with no ResourceId are dropped, so the remaining items fill iconAreas from
         // index 0 with no gaps.
         this.needItems.RemoveAll(x => string.IsNullOrEmpty(x.ResourceId));
         // 必要素材アイコン生成

         foreach (var need in this.needItems.Select((v, i) => new { Value = v, Index = i }))
         {
            // Item i goes to iconAreas[i] and needItemNums[i]. Both lists therefore need at least
            // as many entries as the items left after filtering, which is at most two per call.
            this.CreateNeedItemIcon(need.Value, this.iconAreas[need.Index], this.needItemNums[need.Index]);
         }
      }

      /// <summary>
      /// 必要素材アイコン生成
      /// </summary>
      private void CreateNeedItemIcon(BaseItemEntity item, RectTransform rect, Text text)
      {
         // Created with long-click support, but long click is switched off at once. A tap instead
         // opens the item place detail dialog for the tapped item.
         var icon= SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(rect, item, quantityDisplay: true, useLongClick: true) ;
         icon.IsLongClickable = false;
         float width = rect.sizeDelta.x;
         float height = rect.sizeDelta.y;
         // Stretched to the slot's own size, so the icon fills each area whatever the prefab's
         // default size is.
         icon.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
         icon.OnClick = async (_item) =>
         {
            var dialog = await DialogPrefabCache.Instance.DeployItemPlaceDetailDialog(this, null);
            var param = new Gemini.ItemPlaceDetailDialog.ShowParameter { Item = _item };
            dialog.Show(param);
         };
         switch (item.ItemType)
         {
            case ItemType.Gold:
               var gold = ServerProvider.Model.Home.GetCachedHomeStatusParameter();
               // Example: owning 1200 gold with 1500 needed shows 1200/1500 in red and sets
               // isNeedItemShort, which keeps sortie disabled.
               text.text = gold.Gold.ToString() + "/" + item.Quantity.ToString();
               // Gold shortfall also sets isNeedItemShort, repeating the check made in
               // CreateNeedItemInfo.
               if (item.Quantity > gold.Gold)
               {
                  this.isNeedItemShort = true;
                  text.color = Color.red;
               }
               break;

            case ItemType.Beverage:
            case ItemType.Brick:
            case ItemType.CookingFood:
            case ItemType.CookingMaterial:
            case ItemType.Exchanger:
            case ItemType.InstantCook:
            case ItemType.MaterialConvertTicket:
            case ItemType.Medal:
            case ItemType.SeasonMedal:
            case ItemType.Sparepart:
               // Only the listed item types compare owned against needed; any other type gets no
               // count text.
               var ownedItem = ItemService.Instance.GetItem(item.ItemType, item.Id,null);
               // Example: 2 owned with 5 needed shows 2/5 in red and blocks sortie through
               // isNeedItemShort. The owned item is fetched with a null third argument.
               text.text = ownedItem.Quantity.ToString() + "/" + item.Quantity.ToString();
               if (item.Quantity > ownedItem.Quantity)
               {
                  this.isNeedItemShort = true;
                  text.color = Color.red;
               }
               break;
         }
      }

      /// <summary>遠征報酬を表示します。</summary>
      /// <param name="entity">遠征クエスト情報</param>
      private void DisplayExpeditionReward(ExpeditionQuestInfoEntity entity)
      {
         // Sorting groups identical rewards side by side so the adjacent check below can skip
         // duplicates. Example: two entries of the same type, id and reward type show one icon.
         var rewards = entity.Reward.OrderByDescending(reward => reward.RewardType).ThenBy(reward => reward.ItemType).ThenBy(reward => reward.ItemID.Value);

         // Fetched once before the loop, since the clear counts are the same for every reward of
         // this spot.
         var clearCount = ExpeditionService.Instance.GetSpotClearCount(entity.ExpeditionAreaSpotID);
         // Updated only for rewards that are not skipped. A skipped reward equals it in the three
         // compared fields, so the comparison stays valid.
         ExpeditionAreaSpotRewardsEntity prevReward = null;
         foreach (var reward in rewards)
         {
            // 対象報酬が直前に処理した報酬と同じ場合はスキップする(重複表示を避ける)
            if (prevReward != null
             && prevReward.ItemType == reward.ItemType
             && prevReward.ItemID == reward.ItemID
             && prevReward.RewardType == reward.RewardType)
               continue;

            // The reward quantity is carried into the item so the icon can show it.
            var item = ItemService.Instance.GetMasterItem(reward.ItemType, reward.ItemID, reward.Quantity);
            // 大成功以上のクリア成功回数がゼロの場合は、対象の報酬は未確定枠に表示
            if ((reward.RewardType == ExpeditionAreaSpotRewardType.Super && clearCount.SuperSuccessCount == 0)
             || (reward.RewardType == ExpeditionAreaSpotRewardType.Great && clearCount.GreatSuccessCount == 0))
            {
               // Placed into the same scroll content as the known rewards, so the sorted order is
               // kept across both icon kinds.
               SimpleRecipeIconFactory.InstantiateUnknownRecipeItemIcon(this.rewardScroll.content, item);
            }
            else{
               var itemIcon = SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.MakeItemIcon(this.rewardScroll.content, item, quantityDisplay: true, useLongClick: true);
               // Unlike the needed-item icons, reward icons keep long click enabled.
               itemIcon.IsLongClickable = true;
               if (reward.RewardType == ExpeditionAreaSpotRewardType.BonusRepair)
               {
                  itemIcon.ShowBonusIcon();
                  // The bonus badge is drawn at half its current scale.
                  itemIcon.BonusIcon.transform.localScale = itemIcon.BonusIcon.transform.localScale / 2;

               }
            }
            prevReward = reward;
         }
      }


       /// <summary>
       /// Slots for needed-item icons and their count texts, indexed together by position in
       /// needItems.
       /// </summary>
       [SerializeField] private List<RectTransform> iconAreas;
       [SerializeField] private List<Text> needItemNums;
       [SerializeField] private Text needGolds;
       /// <summary>
       /// Filled by CreateNeedItemInfo. ShowCookingSelectDialog reads it to limit the meal choices
       /// to the needed cooking foods.
       /// </summary>
       List<BaseItemEntity> needItems = new List<BaseItemEntity>();
       /// <summary>
       /// The player's owned meal item, registered when both a meal id and a quantity are given and
       /// null otherwise. Sortie sends its Id, and Food conditions compare against it.
       /// </summary>
       BaseItemEntity selectPlayerMeal;
       bool isNeedItemShort;
       [SerializeField] ScrollRect rewardScroll;
       [SerializeField] Image cookingIconImage;
       [SerializeField] Text cookingQuantity;
       /// <summary>
       /// Largest Required unit quantity worked out in DisplayInfo. It caps how many units clicks
       /// can select and is handed to ExpeditionModel as the meal limit.
       /// </summary>
       int limitCookingQuantity;
       /// <summary>
       /// Raised after each sort is applied. The null-conditional call skips it while nothing is
       /// assigned.
       /// </summary>
       Action<PlayerDataSortType> _onSortChanged;

       /// <summary>
       /// Clear flags, one per condition, indexed by position within its category. They are rebuilt
       /// as all false in DisplayInfo and afterwards written only by QuantityConditionClear.
       /// </summary>
       List<bool> isRequired;
       List<bool> isRecommendation;

       /// <summary>
       /// 選択した料理を表示、及び遠征条件が満たされているかを判定。
       /// </summary>
       public void ShowSelectFoodAndJudgeCondition(long? selectMealId, int? selectQuantity)
       {
            // Passed as the callback to CookingSelectDialog. Choosing a meal registers it again
            // and then reruns both judgments, condition first and sortie second, because
            // JudgeSortie reads the flags JudgeClearCondition writes.
            ShowSelectFood(selectMealId,selectQuantity);
            //遠征条件表示
            JudgeClearCondition();
            //出撃ボタンの活性非活性判定
            JudgeSortie();
       }


      /// <summary>
      /// 選択した料理をクエストユニット選択画面に表示します。
      /// </summary>
      public void ShowSelectFood(long? selectMealId, int? selectQuantity)
      {

          // Hides the icon when no valid meal was chosen. selectPlayerMeal can still be set here
          // when only a count was zero.
          if (!IsShowSelectFoodAndRegisterFood(selectMealId, selectQuantity))
          {
              HideFoodIcon();
              return;
          }
          
          // selectPlayerMeal is the owned item just registered, so the icon shows the player's own
          // meal entry.
          ItemUtil.LoadItemImage(this.cookingIconImage, this.selectPlayerMeal);
          // The shown count is capped at what the player owns. Example: 5 chosen with 3 owned
          // shows ×3.
          this.cookingQuantity.text = selectPlayerMeal.Quantity < selectQuantity ? $"{'×'}{selectPlayerMeal.Quantity}" : $"{'×'}{selectQuantity}";            
          this.cookingIconImage.gameObject.SetActive(true);
      }

       /// <summary>
       ///選択した料理をクエストユニット選択画面で表示するか判定。
       ///表示する場合はselectPlayerMealに該当料理を登録。
       /// </summary>
       private bool IsShowSelectFoodAndRegisterFood(long? selectMealId, int? selectQuantity)
       {
           // Both values are needed. A missing one clears the registered meal and its count, so
           // Food conditions then count zero and sortie sends a null meal.
           if (!selectMealId.HasValue || !selectQuantity.HasValue)
           {
               this.selectPlayerMeal = null;
               this.mealSelectQuantityCount = 0;
               return false;
           }

           this.selectPlayerMeal = ItemService.Instance.GetItem(ItemType.CookingFood, selectMealId.Value,null);
           // Clamped the same way as the display, so conditions and the start request use at most
           // the owned count.
           this.mealSelectQuantityCount = selectPlayerMeal.Quantity < selectQuantity ? selectPlayerMeal.Quantity : selectQuantity.Value;

           // False when either the chosen quantity or the owned count is zero; the meal stays
           // registered in that case, so the Food check and start request still use it.
           return (0 < selectQuantity && 0 < this.selectPlayerMeal.Quantity);
       }

       /// <summary>
       /// クエストユニット選択画面で選択した料理を非表示にします。
       /// </summary>
       private void HideFoodIcon()
       {
           this.cookingIconImage.gameObject.SetActive(false);
           this.cookingQuantity.text = string.Empty;
       }
       /// <summary>
       /// Rebuilds the list from allUnits and preselects unitIDs, then applies the stored sort or
       /// the default one. It expects BindDisplayUnit to have filled removeUnitList already,
       /// because CreateEditIcons removes those units.
       /// </summary>
       private void RefreshUnitList(List<long> unitIDs)
       {
         _unitList.Clear();
         _unitList.ScrollToTop();

         // The saved sort for this panel is used if present, with the given type as fallback.
         var sortType = IsSpecifiedUnitSort ? _listFilterComponent.GetCurrentSortType(this.GetType().Name, PlayerDataSortType.SpecifiedUnitDesc): _listFilterComponent.GetCurrentSortType(this.GetType().Name, PlayerDataSortType.RarityDesc);
         this.CreateEditIcons(unitIDs);
         this.ApplyUnitSort(sortType);
      }

      /// <summary>遠征出撃可能なユニットのボタンを作成します。</summary>
      void CreateEditIcons(List<long> unitIDs)
      {
         // Units in any battle squad are collected so a click can warn before sending them.
         IEnumerable<long?> squadUnitIds= PartyService.Instance.GetAllSquads().SelectMany(x=>x.SquadPlayerUnitIds.Values).Where(x=>x.HasValue);
         _usedBattleSquadPlayerUnitIds.AddRange(squadUnitIds);

         // Support units from slots 1 to 12 also count as in battle use.
         for(int i=1;i<=12;i++)
         {
            foreach(var unit in ServerProvider.Model.Unit.GetSupportUnits(i))
            {
               // .Value expects every support unit to have a player unit id.
               _usedBattleSquadPlayerUnitIds.Add(unit.PlayerUnitId.Value);
            }
         }


         // Units already on an expedition are stored by UnitId, and their buttons are disabled
         // below.
         List<long> expeditionUnitIds = ExpeditionService.Instance.GetAllExpditionSquad().Where(unit => unit.PlayerUnitId.HasValue).Select(unit => unit.UnitId).ToList();
         // Compared against each entry's UnitId below, so every copy that shares that UnitId is
         // disabled, not only the instance on the expedition.
         _usedExpeditionUnitIds.AddRange(expeditionUnitIds);

         // Fills the list from the unit snapshot and returns the view data whose click handlers
         // and flags are set below.
         var dataList = _unitList.InitializeUnits(allUnits, WrapUnitListViewData.UsingSituationEnum.Expedition).ToList();
         foreach (long id in removeUnitList)
         {
            // First throws if a masked unit is not in the list returned by InitializeUnits.
            var data = dataList.First(x => x.Unit.PlayerUnitId == id);
            // The list is keyed by the player unit id in string form.
            _unitList.Remove(data.Unit.PlayerUnitId.ToString());
         }
         // Shows the selection order numbers and allows many selections. The unit cap is enforced
         // by the click handler, not by the list.
         _unitList.IsSelectOrderVisible = true;
         _unitList.IsMultiSelectable = true;
         // Base sort applied here. RefreshUnitList then calls ApplyUnitSort, which repeats these
         // base sorts with the chosen type added last.
         this._unitList.ApplyMutipleSort(new[] { PlayerDataSortType.NameAsc, PlayerDataSortType.IdAsc, PlayerDataSortType.LevelDesc, PlayerDataSortType.RarityDesc });
         // Squad info for every squad, attached to each entry so it can show its squad membership.
         var squadIconList =GeServerAgent.ServerProvider.Model.Party.GetAllSquads();

         foreach (var data in dataList)
         {
            // Units already on an expedition stay visible but cannot be tapped.
            if (this._usedExpeditionUnitIds.Contains(data.Unit.UnitId))
               data.ButtonIntertractable = false;

            data.SetSquadInfo(squadIconList);
            // When unitIDs is given, those units are preselected and their power added to the
            // total.
            if (unitIDs != null)
            {
               foreach (long unit  in unitIDs)
               {
                  // IDをもとに残すユニットを決める
                  if (data.Unit.PlayerUnitId == unit)
                  {
                     // Preselected units skip the unit cap and the battle-squad confirmation that
                     // taps go through.
                     _unitList.Select(unit);
                     totalPowerNum.Add(data.Unit.TotalPower());
                     totalPowerText.text = totalPowerNum.Sum().ToString();
                     _expeditionUnits.Add(data);
                     this._selectedUnitIds.Add(data.Unit.UnitId);
                     this._selectedPlayerUnitIds.Add(data.Unit.PlayerUnitId);
                     // Disables the other entries that share this unit's UnitId.
                     UpdateButtons(data, dataList);
                  }
               }
               // Runs once per list entry while unitIDs is given, not once after the loop.
               JudgeClearCondition();
               JudgeSortie();
            }
            // クリック時のイベント
            data.OnClick = (_data) =>
            {
               // The closure uses the loop's data, not _data, so each handler acts on its own
               // entry. Input is blocked for the whole handler and released at its end.
               this.SceneModel.View.NonAnimationBlock = true;
               // 登録済み
               if (data.IsSelected)
               {
                  // Tapping a selected entry unselects it and adds the negative of its power to
                  // the power changes.
                  this._unitList.Unselect(data.Unit.PlayerUnitId);
                  if (this._expeditionUnits.Contains(data))
                  {
                     this._expeditionUnits.Remove(data);
                     this._selectedUnitIds.Remove(data.Unit.UnitId);
                     this._selectedPlayerUnitIds.Remove(data.Unit.PlayerUnitId);
                  }
                  totalPowerNum.Add(-data.Unit.TotalPower());
                  totalPowerText.text = totalPowerNum.Sum().ToString();
               }
               else if (_usedBattleSquadPlayerUnitIds.Contains(data.Unit.PlayerUnitId) && _expeditionUnits.Count < limitCookingQuantity)
               {
                  // A battle-squad unit under the cap needs confirmation. The selection happens
                  // only in the OK callback, and the cancel callback does nothing.
                  string message = "このユニットは、バトル編成中です。\n遠征に出撃させると、遠征中、他のクエストに参加させることができなくなります。\nそれでも編成しますか？";
                  SceneModel.View.ShowConfirmDialog("バトル編成中のユニットです", message, () => {
                     // The count, buttons and judgments are refreshed again inside this callback,
                     // because it runs apart from the handler's own refresh at the end.
                     _unitList.Select(data.Unit.PlayerUnitId);
                     totalPowerNum.Add(data.Unit.TotalPower());
                     totalPowerText.text = totalPowerNum.Sum().ToString();
                     this._expeditionUnits.Add(data);
                     this._selectedUnitIds.Add(data.Unit.UnitId);
                     this._selectedPlayerUnitIds.Add(data.Unit.PlayerUnitId);
                     this.selectUnitCountText.text = this._expeditionUnits.Count.ToString();
                     UpdateButtons(data, dataList);
                     JudgeClearCondition();
                     JudgeSortie();
                  }, () => { });
               }
               else if (_expeditionUnits.Count < limitCookingQuantity)
               {
                  // A plain selection under the cap. At or above the cap, a tap on an unselected
                  // entry changes nothing. Example: with a cap of 3 and 3 already selected, a
                  // fourth tap is ignored.
                  _unitList.Select(data.Unit.PlayerUnitId);
                  totalPowerNum.Add(data.Unit.TotalPower());
                  totalPowerText.text = totalPowerNum.Sum().ToString();
                  this._expeditionUnits.Add(data);
                  this._selectedUnitIds.Add(data.Unit.UnitId);
                  this._selectedPlayerUnitIds.Add(data.Unit.PlayerUnitId);
               }

               // Runs for every tap, including ignored ones and ones still waiting for
               // confirmation.
               this.selectUnitCountText.text = this._expeditionUnits.Count.ToString();
               UpdateButtons(data, dataList);
               JudgeClearCondition();
               JudgeSortie();
               this.SceneModel.View.NonAnimationBlock = false;
            };
         }
      }

      /// <summary>
      /// 対象ユニットと性格、レアリティが違うｍ遠征選択可能ユニットをバツにする
      /// </summary>
      /// <param name="data">対象ユニット</param>
      /// <param name="dataList">ユニット一覧</param>
      void UpdateButtons(WrapUnitListViewData data, IEnumerable<WrapUnitListViewData> dataList, bool isFirst = false)
      {
         // Among entries that share the tapped unit's UnitId, every other copy is disabled while
         // that UnitId is selected and enabled again once it is not. The tapped entry itself is
         // left unchanged. Example: with two copies A and B of one unit, selecting A disables B,
         // and unselecting A enables B again.
         foreach (
        var unit in dataList.ToList().FindAll(it => it.Unit.UnitId == data.Unit.UnitId))
         {
            // Units whose UnitId is already on an expedition keep their buttons disabled.
            if (data.Unit.PlayerUnitId != unit.Unit.PlayerUnitId&&!this._usedExpeditionUnitIds.Contains(unit.Unit.UnitId))
            {
               unit.ButtonIntertractable = !this._selectedUnitIds.Contains(unit.Unit.UnitId.Value);
            }
         }
      }

      //委託済ユニット以外をバツ判定及び委託済ユニット以外のバツを解除
      void ClearButtons(IEnumerable<WrapUnitListViewData> dataList)
      {
         // Re-enables every button except units whose UnitId is already on an expedition.
         foreach (var unit in dataList)
         {
            if (!this._usedExpeditionUnitIds.Contains(unit.Unit.UnitId))
            {
               unit.ButtonIntertractable = true;
            }
         }
      }

      /// <summary>ユニットリストのソートを適用します。</summary>
      private void ApplyUnitSort(PlayerDataSortType sortType)
      {
         // Sets SortType on every entry, sorts with the fixed base sorts plus the chosen type, and
         // then notifies _onSortChanged.
         foreach (var wrapUnitListViewData in _unitList.GetAllData())
         {
            wrapUnitListViewData.SortType = sortType;            
         }
         // The chosen sort is passed last in the list of sorts.
         _unitList.ApplyMutipleSort(new[] { PlayerDataSortType.NameAsc, PlayerDataSortType.IdAsc, PlayerDataSortType.LevelDesc, PlayerDataSortType.RarityDesc, sortType });

         this._onSortChanged?.Invoke(sortType);
      }

      /// <summary>
      /// Acts only when its toggle is on, so a toggle turning off does not change the tab.
      /// </summary>
      public void OnRequired()
      {
         if (requiredEvent.isOn)
         {
            // Setting the same tab again sends no notice, since a UniRx ReactiveProperty publishes
            // only when the value changes.
            OnActiveTabType.Value = TabType.Required;
         }
      }

      public void OnRecommendation()
      {
         if (recommendationEvent.isOn)
         {
            OnActiveTabType.Value = TabType.Recommendation;
         }
      }

      /// <summary>
      /// Mapped to condition categories in the DisplayInfo subscription: Required to Required and
      /// Recommendation to Recommend.
      /// </summary>
      enum TabType
      {
         Required = 0,
         Recommendation,
      }

      /// <summary>
      /// 料理選択ダイアログを表示する。
      /// </summary>
      protected async void ShowCookingSelectDialog()
      {
         // Hands the unit cap to the expedition model as the meal limit before the dialog opens.
         // The method is async void, so an exception from the deploy reaches no awaiting caller.
         var expeditionModel = this.SceneModel.FindModel<ExpeditionModel>();
         expeditionModel.LimitCookingNum = this.limitCookingQuantity;
         // 必要な料理をもとに料理の選択が可能なように表示
         var needFoods = this.needItems?.Where(x => x.ItemType == ItemType.CookingFood).ToDictionary(item => item.Id);
         if (this._cookingSelectDialog == null)
         {
            this._cookingSelectDialog = await DialogComponentBase<CookingSelectDialog.ShowParameter>.DeployAsDialog<CookingSelectDialog>(this.cookingSelectDialogPrefab, this, null, null);
         }
         // With no cooking food among needed items a null filter is passed.
         this._cookingSelectDialog.Show(new CookingSelectDialog.ShowParameter(needFoods.Count == 0 ? null : needFoods, true, this.ShowSelectFoodAndJudgeCondition));

      }

      private void JudgeSortie()
      {
         // Sortie needs every Required condition cleared and no needed item short.
         int clearCount = isRequired.Where(x => x == true).Count();
         // Example: 3 Required conditions with 2 flags true gives 2 != 3, so the button stays off
         // and notSortieButtonImage shows.
         int requiredCondition = _expeditionConditions.Where(x => x.ConditionCategory == ExpeditionTaskConditionCategory.Required).Count();

         sortieButton.interactable = (clearCount == requiredCondition && !isNeedItemShort);
         notSortieButtonImage.gameObject.SetActive(clearCount != requiredCondition || isNeedItemShort);
         foreach (var item in sortieButtonImage)
            item.gameObject.SetActive(clearCount == requiredCondition && !isNeedItemShort);
      }

      private void JudgeClearCondition()
      {
          //必須条件を順番に判定し、その次に推奨を判定

          foreach ((var item, var i) in this._expeditionConditions.Where(condition =>
              condition.ConditionCategory == ExpeditionTaskConditionCategory.Required).Select((condition, index) => (condition, index)))
          {
              // The index counts Required conditions only, which matches isRequired and the slot
              // order from DescriptionDisplay.
              this.SortExpeditionTaskCondition(item, i);
          }
          foreach ((var item, var i) in this._expeditionConditions.Where(condition =>
              condition.ConditionCategory == ExpeditionTaskConditionCategory.Recommend).Select((condition, index) => (condition, index)))
          {
              // The Recommend index starts again at 0 and writes into isRecommendation.
              this.SortExpeditionTaskCondition(item, i);
          }

          // Colours depend on the flags just written, so this runs after both loops.
          DescriptionTextColorChange();
      }
      private void SortExpeditionTaskCondition(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         // Dispatches by condition type. A type not listed leaves its flag at its previous value,
         // which is false after DisplayInfo.
         switch (entity.TaskConditionType)
         {
            // 遠征条件（レベル）
            case ExpeditionTaskConditionType.Level:
               ExpeditionConditionLevel(entity,index);
               break;

            // 遠征条件（凸数）
            case ExpeditionTaskConditionType.UncapCount:
               ExpeditionConditionLimitBreak(entity,index);
               break;

            // 遠征条件（レアリティ範囲）
            case ExpeditionTaskConditionType.RarityRange:
               ExpeditionConditionRarityRange(entity,index);
               break;
            // 遠征条件（好感度範囲）
            case ExpeditionTaskConditionType.FriendshipRange:
               ExpeditionConditionFriendshipRange(entity, index);
               break;
            // 遠征条件（ユニットのパワーの範囲）
            case ExpeditionTaskConditionType.TotalPowerRange:
               ExpeditionConditionUnitTotalPower(entity, index);
               break;

            // 遠征条件（レアリティ）
            case ExpeditionTaskConditionType.Rarity:
               ExpeditionConditionRarity(entity, index);
               break;

            // 遠征条件（ユニットの能力）
            case ExpeditionTaskConditionType.Ability:
               ExpeditionConditionAbility(entity, index);
               break;

            // 遠征条件（ユニットの攻撃属性）
            case ExpeditionTaskConditionType.CombatType:
               ExpeditionConditionAttribute(entity, index);
               break;

            // 遠征条件（ユニットの個人好みの味)
            case ExpeditionTaskConditionType.FavoriteTaste:
               ExpeditionConditionGoodMedal(entity, index);
               break;

            // 遠征条件（ユニットの菓子好き度合い)
            case ExpeditionTaskConditionType.SpecialDislike:
               ExpeditionConditionBurstMedal(entity, index);
               break;
            // 遠征条件（ユニットの装備のアクセサリ）
            case ExpeditionTaskConditionType.Trinket:
               ExpeditionConditionUnitAccessory(entity, index);
               break;
            // 遠征条件（ユニットの名前）
            case ExpeditionTaskConditionType.Name:
               ExpeditionConditionUnitNameContain(entity, index);
               break;
            // 遠征条件（料理の個数）
            case ExpeditionTaskConditionType.Food:
               ExpeditionConditionFoodCount(entity, index);
               break;
            // 遠征条件（遠征に出撃するユニットの数）
            case ExpeditionTaskConditionType.UnitCount:
               ExpeditionConditionUnitCount(entity, index);
               break;
            // 遠征条件（合計パワー）
            case ExpeditionTaskConditionType.TotalPower:
               ExpeditionConditionTotalPower(entity, index);
               break;
            // 遠征条件（必要なユニット)
            case ExpeditionTaskConditionType.Unit:
               ExpeditionConditionUnit(entity, index);
               break;
         }
      }

      /// <summary>
      /// 遠征条件（レベル）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionLevel(ExpeditionAreaSpotTaskConditionEntity entity,int index)
      {
         // With one value, ConditionValue1 alone means a minimum and ConditionValue2 alone means a
         // maximum; both given means an inclusive range. The same rule is used by the other range
         // checks and their Mask methods.
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            int rtnTotal = 0;

            bool isValue1Empty = string.IsNullOrEmpty(entity.ConditionValue1);
            var value = isValue1Empty ? entity.ConditionValue2 : entity.ConditionValue1;

            var level = int.Parse(value);

            if (!isValue1Empty)
            {
               // Example: ConditionValue1 of 40 alone, with units at levels 35, 40 and 60, counts
               // 2. GreaterEqual with Quantity 2 then clears.
               rtnTotal = this._expeditionUnits.Where(unit => level <= unit.Unit.Level).Count();
            }
            else
            {
               rtnTotal = this._expeditionUnits.Where(unit => level >= unit.Unit.Level).Count();
            }
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var lowLevel = int.Parse(entity.ConditionValue1);
            var highLevel = int.Parse(entity.ConditionValue2);
            // Both bounds are inclusive. Example: a range of 20 to 40 counts levels 20 and 40 but
            // not 41.
            var rtnTotal = this._expeditionUnits.Where(unit => lowLevel <= unit.Unit.Level && unit.Unit.Level <= highLevel).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（凸数）を判定。
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionLimitBreak(ExpeditionAreaSpotTaskConditionEntity entity,int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            int rtnTotal=0;

            bool isValue1Empty = string.IsNullOrEmpty(entity.ConditionValue1);
            var value = isValue1Empty ? entity.ConditionValue2 : entity.ConditionValue1;

            var uncapCount = int.Parse(value);

            if(!isValue1Empty)
            {
               // Uses the same single-bound rule as the level check, applied to UncapCount.
               rtnTotal=this._expeditionUnits.Where(unit => uncapCount <= unit.Unit.UncapCount).Count();
            }
            else
            {
               rtnTotal = this._expeditionUnits.Where(unit => uncapCount >= unit.Unit.UncapCount).Count();
            }
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var lowUncapCount = int.Parse(entity.ConditionValue1);
            var highUncapCount = int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => lowUncapCount <= unit.Unit.UncapCount && unit.Unit.UncapCount <= highUncapCount).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（レアリティの範囲）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionRarityRange(ExpeditionAreaSpotTaskConditionEntity entity,int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            int rtnTotal = 0;

            bool isValue1Empty = string.IsNullOrEmpty(entity.ConditionValue1);
            var value = isValue1Empty ? entity.ConditionValue2 : entity.ConditionValue1;

            // The parsed number is cast to Rarity, and the comparison uses the enum's underlying
            // values.
            var rarity = (Rarity)int.Parse(value);
            if (!isValue1Empty)
            {
               rtnTotal = this._expeditionUnits.Where(unit => rarity <= unit.Unit.Rarity).Count();
            }
            else
            {
               rtnTotal = this._expeditionUnits.Where(unit => rarity >= unit.Unit.Rarity).Count();
            }

            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);

         }
         else
         {
            var lowRarity = (Rarity)int.Parse(entity.ConditionValue1);
            var highRarity = (Rarity)int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => lowRarity <= unit.Unit.Rarity && unit.Unit.Rarity <= highRarity).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（好感度の範囲）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionFriendshipRange(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            int rtnTotal = 0;

            bool isValue1Empty = string.IsNullOrEmpty(entity.ConditionValue1) ? true : false;
            var value = isValue1Empty ? entity.ConditionValue2 : entity.ConditionValue1;

            var friendship = int.Parse(value);
            if (isValue1Empty == false)
            {
               // A single friendship value works as a lower bound when it is in ConditionValue1
               // and as an upper bound when it is in ConditionValue2.
               rtnTotal = this._expeditionUnits.Where(unit => friendship <= unit.Unit.Friendship).Count();
            }
            else
            {
               rtnTotal = this._expeditionUnits.Where(unit => friendship >= unit.Unit.Friendship).Count();
            }
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var lowFriendship = int.Parse(entity.ConditionValue1);
            var highFriendship = int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => lowFriendship <= unit.Unit.Friendship && unit.Unit.Friendship <= highFriendship).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（ユニットのパワーの範囲）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionUnitTotalPower(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            int rtnTotal = 0;

            bool isValue1Empty = string.IsNullOrEmpty(entity.ConditionValue1);
            var value = isValue1Empty ? entity.ConditionValue2 : entity.ConditionValue1;
            var totalPower = int.Parse(value);

            if (!isValue1Empty)
            {
               // Tests each unit's own power, unlike the TotalPower condition, which sums the
               // power of the whole selection.
               rtnTotal = this._expeditionUnits.Where(unit => totalPower <= unit.Unit.TotalPower()).Count();
            }
            else
            {
               rtnTotal = this._expeditionUnits.Where(unit => totalPower >= unit.Unit.TotalPower()).Count();
            }
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var lowTotalPower = int.Parse(entity.ConditionValue1);
            var highTotalPower = int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => lowTotalPower <= unit.Unit.TotalPower() && unit.Unit.TotalPower() <= highTotalPower).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }
       /// <summary>
       /// 遠征条件（レアリティ）を判定
       /// </summary>
       /// <param name="entity">遠征条件</param>
       void ExpeditionConditionRarity(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            var rarity = (Rarity)int.Parse(value);
            // Rarity is matched exactly; with two values a unit matching either counts.
            var rtnTotal = this._expeditionUnits.Where(unit => rarity == unit.Unit.Rarity).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);

         }
         else
         {
            var rarity1 = (Rarity)int.Parse(entity.ConditionValue1);
            var rarity2 = (Rarity)int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => rarity1 == unit.Unit.Rarity || rarity2 == unit.Unit.Rarity).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（ユニットの能力）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionAbility(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            // The id is parsed inside the lambda, once per ability checked.
            var rtnTotal = this._expeditionUnits.Count(x => x.Unit.UsableAbilities.Any(ability => ability.AbilityId == long.Parse(value)));

            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity,index);
         }
         else
         {
            var ability1 = int.Parse(entity.ConditionValue1);
            var ability2 = int.Parse(entity.ConditionValue2);
            // A unit counts once even if it has both abilities, because Count tests each unit with
            // Any.
            var rtnTotal = this._expeditionUnits.Count(x => x.Unit.UsableAbilities.Any(ability => ability.AbilityId == ability1 || ability.AbilityId == ability2));
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（ユニットの攻撃属性）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionAttribute(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            var battleAttribute = int.Parse(value);
            // BattleAttribute is compared as its integer value against the parsed number.
            var rtnTotal = this._expeditionUnits.Where(unit => battleAttribute == (int)unit.Unit.BattleAttribute).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var battleAttribute1 = int.Parse(entity.ConditionValue1);
            var battleAttribute2 = int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => battleAttribute1 == (int)unit.Unit.BattleAttribute || battleAttribute2 == (int)unit.Unit.BattleAttribute).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（ユニットの個人好みの味)を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionGoodMedal(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            var battleMedalType = int.Parse(value);
            // GoodMedalType is compared as its integer value, matching exactly.
            var rtnTotal = this._expeditionUnits.Where(unit => battleMedalType == (int)unit.Unit.GoodMedalType).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var goodMedal1 = int.Parse(entity.ConditionValue1);
            var goodMedal2 = int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => goodMedal1 == (int)unit.Unit.GoodMedalType || goodMedal2 == (int)unit.Unit.GoodMedalType).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（ユニットの菓子好き度合い)を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionBurstMedal(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         var medal = MedalService.Instance;
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            var burstMedal = int.Parse(value);
            // Looks up each unit's burst medal through MedalService by player unit id. In the
            // two-value case the lookup runs twice per unit.
            var rtnTotal = this._expeditionUnits.Where(unit => burstMedal == (int)medal.GetBurstMedalByPlayerUnitId(unit.Unit.PlayerUnitId).BattleMedalType).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var burstMedal1 = int.Parse(entity.ConditionValue1);
            var burstMedal2 = int.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => burstMedal1 == (int)medal.GetBurstMedalByPlayerUnitId(unit.Unit.PlayerUnitId).BattleMedalType ||
                                                               burstMedal2 == (int)medal.GetBurstMedalByPlayerUnitId(unit.Unit.PlayerUnitId).BattleMedalType).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（ユニットの名前）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionUnitNameContain(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            // A substring test using string.Contains, which is ordinal and case-sensitive.
            var rtnTotal = this._expeditionUnits.Where(unit => unit.Unit.UnitName.Contains(value)).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var name1 = entity.ConditionValue1;
            var name2 = entity.ConditionValue2;
            var rtnTotal = this._expeditionUnits.Where(unit => unit.Unit.UnitName.Contains(name1) || unit.Unit.UnitName.Contains(name2)).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（料理の個数）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionFoodCount(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {

          // With no values any registered meal counts, by its clamped quantity.
          if(string.IsNullOrEmpty(entity.ConditionValue1) && string.IsNullOrEmpty(entity.ConditionValue2))
          {
              this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory,
                  this.selectPlayerMeal != null ? this.mealSelectQuantityCount : 0, entity.Quantity, index);
              return;
          }

         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;

            var id = int.Parse(value);

            // Example: meal 12 registered with 3 owned and 5 chosen gives 3 for a condition naming
            // 12, and 0 for any other id.
            var rtnTotal = this.selectPlayerMeal != null && this.selectPlayerMeal.Id == id ? this.mealSelectQuantityCount : 0;
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else if (!string.IsNullOrEmpty(entity.ConditionValue1) && !string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var id1 = int.Parse(entity.ConditionValue1);
            var id2 = int.Parse(entity.ConditionValue2);
            var rtnTotal = this.selectPlayerMeal != null && (this.selectPlayerMeal.Id == id1 || this.selectPlayerMeal.Id == id2) ? this.mealSelectQuantityCount : 0;
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 遠征条件（ユニットの装備のアクセサリ）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionUnitAccessory(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            var accessoryID = long.Parse(value);
            // A unit counts once however many of its accessories match.
            var rtnTotal = this._expeditionUnits.Where(unit => unit.Unit.Accessories.Any(x => x.AccessoryId == accessoryID)).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
         else
         {
            var accessoryID1 = long.Parse(entity.ConditionValue1);
            var accessoryID2 = long.Parse(entity.ConditionValue2);
            var rtnTotal = this._expeditionUnits.Where(unit => unit.Unit.Accessories.Any(x => x.AccessoryId == accessoryID1 || x.AccessoryId == accessoryID2)).Count();
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      ///  クリア条件の満たした数と必要な数の比較を行い、判定結果を格納します。
      /// </summary>
      void QuantityConditionClear(QuantityCompareType? type, ExpeditionTaskConditionCategory category, int count, int? quantity, int index)
      {
         bool isClear = false;
         // A null or unknown compare type leaves the condition uncleared.
         switch (type)
         {
             case QuantityCompareType.Equal:
                 // Example: a count of 3 with Quantity 3 clears Equal, GreaterEqual and LessEqual,
                 // while a count of 4 clears only GreaterEqual.
                 isClear = count == quantity;
                 break;

             case QuantityCompareType.GreaterEqual:
                 isClear = count >= quantity;
                 break;

             case QuantityCompareType.LessEqual:
                 isClear = count <= quantity;
                 break;
         }
         // Any category other than Required writes to isRecommendation.
         if (category == ExpeditionTaskConditionCategory.Required)
             this.isRequired[index] = isClear;
         else
             this.isRecommendation[index] = isClear;

         // quantity must have a value; a null Quantity throws here.
         this.SetShowMissionProgressText(category, count, quantity.Value, index);
      }

      /// <summary>
      /// 遠征条件の説明部分の文字の色を判定して変更する
      /// </summary>
      void DescriptionTextColorChange()
      {
         // All check marks are hidden first, so slots beyond the current category's count stay
         // hidden.
         for (int i = 0; i < checkMark.Count; i++)
         {
            checkMark[i].gameObject.SetActive(false);
         }

         // Only the active tab's flags are drawn, which matches the text slots filled by
         // DescriptionDisplay.
         if (descriptionEnum == ExpeditionTaskConditionCategory.Required)
         {
            foreach (var item in this.isRequired.Select((clear, index) => (clear, index)))
            {
               checkMark[item.index].gameObject.SetActive(item.clear);
               // Green for cleared, red otherwise; progress text follows the description colour.
               description[item.index].color = item.clear == true ? (Color)new Color32(25, 213, 000, 255) : Color.red;
               missionProgress[item.index].color = description[item.index].color;
            }
         }
         else
         {
            foreach (var item in this.isRecommendation.Select((clear, index) => (clear, index)))
            {
               checkMark[item.index].gameObject.SetActive(item.clear);
               description[item.index].color = item.clear == true ? (Color)new Color32(25, 213, 000, 255) : Color.red;
               missionProgress[item.index].color = description[item.index].color;
            }
         }
      }

      /// <summary>
      /// 遠征条件（遠征に出撃するユニットの合計パワー）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionTotalPower(ExpeditionAreaSpotTaskConditionEntity entity,int index)
      {
         // Sums the power changes, which equals the total power of the current selection.
         var rtnTotal = totalPowerNum.Sum();
         this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
      }

      /// <summary>
      /// 遠征条件（遠征に出撃するユニットの数）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionUnitCount(ExpeditionAreaSpotTaskConditionEntity entity,int index)
      {
         // Counts the selected entries, including ones added through the battle-squad
         // confirmation.
         var rtnTotal = this._expeditionUnits.Count;
         this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
      }

      /// <summary>
      /// 遠征条件（必要なユニット）を判定
      /// </summary>
      /// <param name="entity">遠征条件</param>
      void ExpeditionConditionUnit(ExpeditionAreaSpotTaskConditionEntity entity, int index)
      {
         if (string.IsNullOrEmpty(entity.ConditionValue1) || string.IsNullOrEmpty(entity.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(entity.ConditionValue1) ? entity.ConditionValue2 : entity.ConditionValue1;
            bool hasUnit = false;
            foreach (var unit in this._expeditionUnits)
            {
               // Any number of matching units still counts as 1.
               if (unit.Unit.UnitId == long.Parse(value))
               {
                  hasUnit = true;
               }
            }
             this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, hasUnit ? 1 : 0, entity.Quantity, index);
         }
         else
         {
            var rtnTotal = 0;
            foreach (var unit in this._expeditionUnits)
            {
               // Each selected unit that matches either id adds one.
               if (unit.Unit.UnitId == long.Parse(entity.ConditionValue1) || unit.Unit.UnitId == long.Parse(entity.ConditionValue2))
                  rtnTotal++;
            }
            this.QuantityConditionClear(entity.QuantityCompareType, entity.ConditionCategory, rtnTotal, entity.Quantity, index);
         }
      }

      /// <summary>
      /// 必須条件の個数がすべて同じ場合、条件に合わないユニットを除外対象に登録する
      /// </summary>
      void BindDisplayUnit(List<ExpeditionAreaSpotTaskConditionEntity> conditionList)
      {
         // 必須条件リスト
         var requiredCondition = conditionList.Where(x => x.ConditionCategory == ExpeditionTaskConditionCategory.Required).ToList();
         //重複チェック
         if (!requiredCondition.Any(x => x.Quantity != requiredCondition[0].Quantity))
         {
            // Hiding applies only when every Required condition has the same Quantity. Example:
            // quantities 3, 3 and 3 hide units that fail any of them, while 3 and 1 hide nothing.
            // With no Required conditions, Any never runs its lambda, so the [0] index is never
            // reached.
            foreach (var condition in requiredCondition)
            {
               MaskUnitCondition(condition);
            }
         }
      }

      void MaskUnitCondition(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         // A unit is hidden if it fails any single condition, since every condition adds to the
         // same removal list.
         switch (condition.TaskConditionType)
         {
            // These depend on the whole selection, not on one unit, so they cannot hide units.
            case ExpeditionTaskConditionType.TotalPower:
            case ExpeditionTaskConditionType.UnitCount:
            case ExpeditionTaskConditionType.Food:
               break;
            case ExpeditionTaskConditionType.RarityRange:
               MaskUnitRarityRange(condition);
               break;

            case ExpeditionTaskConditionType.FriendshipRange:
               MaskUnitFriendshipRange(condition);
               break;

            case ExpeditionTaskConditionType.Level:
               MaskUnitLevel(condition);
               break;

            case ExpeditionTaskConditionType.UncapCount:
               MaskUnitLimitBreak(condition);
               break;

            case ExpeditionTaskConditionType.TotalPowerRange:
               MaskUnitTotalPower(condition);
               break;

            case ExpeditionTaskConditionType.Unit:
               // ユニットタイプの場合は、リストのトップに表示させるので省く。
               break;
            case ExpeditionTaskConditionType.Ability:
               MaskUnitAbility(condition);
               break;
            case ExpeditionTaskConditionType.CombatType:
               MaskUnitAttribute(condition);
               break;
            // 遠征条件（ユニットの菓子好き度合い)
            case ExpeditionTaskConditionType.SpecialDislike:
               MaskUnitBurstMedal(condition);
               break;
            case ExpeditionTaskConditionType.FavoriteTaste:
               MaskUnitGoodMedal(condition);
               break;
            // 遠征条件（レアリティ）
            case ExpeditionTaskConditionType.Rarity:
               MaskUnitRarity(condition);
               break;
            case ExpeditionTaskConditionType.Trinket:
               MaskUnitAccessory(condition);
               break;
            case ExpeditionTaskConditionType.Name:
               MaskUnitNameContain(condition);
               break;
         }
      }

      void MaskUnitRarityRange(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            bool isValue1Empty = string.IsNullOrEmpty(condition.ConditionValue1);
            var value = isValue1Empty ? condition.ConditionValue2 : condition.ConditionValue1;
            // The reverse of the matching check: ConditionValue1 alone hides units below it, and
            // ConditionValue2 alone hides units above it.
            var rarity = (Rarity)int.Parse(value);

            if (!isValue1Empty)
            {
               // Units outside the bound are added once each to removeUnitList, which
               // CreateEditIcons removes from the list.
               foreach (var unit in allUnits.Where(unit => rarity > unit.Rarity).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
            else
            {
               foreach (var unit in allUnits.Where(unit => rarity < unit.Rarity).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
         }
         else
         {
            var lowRarity = (Rarity)int.Parse(condition.ConditionValue1);
            var highRarity = (Rarity)int.Parse(condition.ConditionValue2);

            // Example: a range of 3 to 5 hides units with rarity values 2 and 6 and keeps 3
            // through 5.
            foreach (var unit in allUnits.Where(unit => lowRarity > unit.Rarity || unit.Rarity > highRarity).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitFriendshipRange(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            bool isValue1Empty = string.IsNullOrEmpty(condition.ConditionValue1);
            var value = isValue1Empty ? condition.ConditionValue2 : condition.ConditionValue1;
            var friendship = int.Parse(value);

            if (!isValue1Empty)
            {
               // Hides units below the lower bound, the reverse of the friendship check's count.
               foreach (var unit in allUnits.Where(unit => friendship > unit.Friendship).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
            else
            {
               foreach (var unit in allUnits.Where(unit => friendship < unit.Friendship).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
         }
         else
         {
            var lowFriendship = int.Parse(condition.ConditionValue1);
            var highFriendship = int.Parse(condition.ConditionValue2);

            foreach (var unit in allUnits.Where(unit => lowFriendship > unit.Friendship || unit.Friendship > highFriendship).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitLevel(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            bool isValue1Empty = string.IsNullOrEmpty(condition.ConditionValue1);
            var value = isValue1Empty ? condition.ConditionValue2 : condition.ConditionValue1;
            var level = int.Parse(value);

            if (!isValue1Empty)
            {
               // Example: a ConditionValue1 of 30 hides every unit below level 30.
               foreach (var unit in allUnits.Where(unit => level > unit.Level).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
            else
            {
               foreach (var unit in allUnits.Where(unit => level < unit.Level).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
         }
         else
         {
            var lowlevel = int.Parse(condition.ConditionValue1);
            var highlevel = int.Parse(condition.ConditionValue2);

            // Hides units outside the inclusive range on either side.
            foreach (var unit in allUnits.Where(unit => lowlevel > unit.Level || unit.Level > highlevel).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitLimitBreak(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            bool isValue1Empty = string.IsNullOrEmpty(condition.ConditionValue1);
            var value = isValue1Empty ? condition.ConditionValue2 : condition.ConditionValue1;
            var uncapCount = int.Parse(value);


            if (!isValue1Empty)
            {
               // Uses the same hiding rule as the level mask, applied to UncapCount.
               foreach (var unit in allUnits.Where(unit => uncapCount > unit.UncapCount).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
            else
            {
               foreach (var unit in allUnits.Where(unit => uncapCount < unit.UncapCount).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
         }
         else
         {
            var lowUncapCount = int.Parse(condition.ConditionValue1);
            var highUncapCount = int.Parse(condition.ConditionValue2);

            foreach (var unit in allUnits.Where(unit => lowUncapCount > unit.UncapCount || unit.UncapCount > highUncapCount).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitTotalPower(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            bool isValue1Empty = string.IsNullOrEmpty(condition.ConditionValue1);
            var value = isValue1Empty ? condition.ConditionValue2 : condition.ConditionValue1;
            var totalPower = int.Parse(value);

            if (!isValue1Empty)
            {
               // Tests each unit's own power, as the matching check does.
               foreach (var unit in allUnits.Where(unit => totalPower > unit.TotalPower()).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
            else
            {
               foreach (var unit in allUnits.Where(unit => totalPower < unit.TotalPower()).ToList())
               {
                  if (!removeUnitList.Contains(unit.PlayerUnitId))
                     removeUnitList.Add(unit.PlayerUnitId);
               }
            }
         }
         else
         {
            var lowTotalPower = int.Parse(condition.ConditionValue1);
            var highTotalPower = int.Parse(condition.ConditionValue2);

            foreach (var unit in allUnits.Where(unit => lowTotalPower > unit.TotalPower() || unit.TotalPower() > highTotalPower).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitRarity(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(condition.ConditionValue1) ? condition.ConditionValue2 : condition.ConditionValue1;

            var rarity = (Rarity)int.Parse(value);

            // Hides every unit whose rarity differs from the single value.
            foreach (var unit in allUnits.Where(unit => rarity != unit.Rarity).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
         else
         {
            var rarity1 = (Rarity)int.Parse(condition.ConditionValue1);
            var rarity2 = (Rarity)int.Parse(condition.ConditionValue2);

            // With two values only units matching neither rarity are hidden.
            foreach (var unit in allUnits.Where(unit => rarity1 != unit.Rarity && rarity2 != unit.Rarity).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitAbility(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(condition.ConditionValue1) ? condition.ConditionValue2 : condition.ConditionValue1;
            var ability = long.Parse(value);
            // A unit with no usable abilities is hidden, since All is true for an empty set.
            foreach (var unit in allUnits.Where(unit => unit.UsableAbilities.All(a => a.AbilityId != ability)).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
         else
         {
            var ability1 = long.Parse(condition.ConditionValue1);
            var ability2 = long.Parse(condition.ConditionValue2);
            foreach (var unit in allUnits.Where(unit => unit.UsableAbilities.All(a => a.AbilityId != ability1 && a.AbilityId != ability2)).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitAttribute(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(condition.ConditionValue1) ? condition.ConditionValue2 : condition.ConditionValue1;
            var battleAttribute = int.Parse(value);
            // Hides units whose attribute, taken as an integer, differs from the value.
            foreach (var unit in allUnits.Where(unit => (int)unit.BattleAttribute != battleAttribute).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
         else
         {
            var attribute1 = int.Parse(condition.ConditionValue1);
            var attribute2 = int.Parse(condition.ConditionValue2);
            foreach (var unit in allUnits.Where(unit => (int)unit.BattleAttribute != attribute1 && (int)unit.BattleAttribute != attribute2).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitBurstMedal(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         var medal = MedalService.Instance;
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(condition.ConditionValue1) ? condition.ConditionValue2 : condition.ConditionValue1;
            var burstMedal = int.Parse(value);
            // Calls MedalService for every unit in the snapshot.
            foreach (var unit in allUnits.Where(unit => burstMedal != (int)medal.GetBurstMedalByPlayerUnitId(unit.PlayerUnitId).BattleMedalType).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
         else
         {
            var burstMedal1 = int.Parse(condition.ConditionValue1);
            var burstMedal2 = int.Parse(condition.ConditionValue2);
            foreach (var unit in allUnits.Where(unit =>
                                                   burstMedal1 != (int)medal.GetBurstMedalByPlayerUnitId(unit.PlayerUnitId).BattleMedalType &&
                                                   burstMedal2 != (int)medal.GetBurstMedalByPlayerUnitId(unit.PlayerUnitId).BattleMedalType).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitGoodMedal(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(condition.ConditionValue1) ? condition.ConditionValue2 : condition.ConditionValue1;
            var battleMedalType = int.Parse(value);
            // Hides units whose GoodMedalType, taken as an integer, differs from the value.
            foreach (var unit in allUnits.Where(unit => battleMedalType != (int)unit.GoodMedalType).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
         else
         {
            var goodMedal1 = int.Parse(condition.ConditionValue1);
            var goodMedal2 = int.Parse(condition.ConditionValue2);
            foreach (var unit in allUnits.Where(unit => goodMedal1 != (int)unit.GoodMedalType && goodMedal2 != (int)unit.GoodMedalType).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitAccessory(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(condition.ConditionValue1) ? condition.ConditionValue2 : condition.ConditionValue1;
            var accessoryID = long.Parse(value);
            // A unit with no accessories is hidden, since All is true for an empty set.
            foreach (var unit in allUnits.Where(unit => unit.Accessories.All(x => x.AccessoryId != accessoryID)).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
         else
         {
            var accessoryID1 = long.Parse(condition.ConditionValue1);
            var accessoryID2 = long.Parse(condition.ConditionValue2);
            foreach (var unit in allUnits.Where(unit => unit.Accessories.All(x => x.AccessoryId != accessoryID1 && x.AccessoryId != accessoryID2)).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }

      void MaskUnitNameContain(ExpeditionAreaSpotTaskConditionEntity condition)
      {
         if (string.IsNullOrEmpty(condition.ConditionValue1) || string.IsNullOrEmpty(condition.ConditionValue2))
         {
            var value = string.IsNullOrEmpty(condition.ConditionValue1) ? condition.ConditionValue2 : condition.ConditionValue1;
            // Hides units whose name lacks the text, using the same Contains test as the matching
            // check.
            foreach (var unit in allUnits.Where(unit => !unit.UnitName.Contains(value)).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
         else
         {
            var name1 = condition.ConditionValue1;
            var name2 = condition.ConditionValue2;
            foreach (var unit in allUnits.Where(unit => !unit.UnitName.Contains(name1) && !unit.UnitName.Contains(name2)).ToList())
            {
               if (!removeUnitList.Contains(unit.PlayerUnitId))
                  removeUnitList.Add(unit.PlayerUnitId);
            }
         }
      }
   }
}
