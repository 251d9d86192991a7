/*
 * Fills a dialog that shows an item's icon, name and description, with a list of places where the
 * item can be obtained. OnPanelDeploy has to run first, because it creates the scrollable place
 * list and wires the close button. SetItem then clears that list and asks the quest service where
 * the item comes from, and for ingredients only it also asks the fish service for fishing zones.
 * Each kind of source gets a header followed by one icon per place, in a fixed order from event
 * quests to fishing zones. The buttonEnabled flag, combined with per-source availability checks,
 * decides whether icons are disabled or get a click handler that loads the matching scene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class ItemPlaceDetailDialogPanel : DialogPanelBase<ItemPlaceDetailDialog, ItemPlaceDetailDialog.ShowParameter>
    {
        /// <summary>
        /// SetItem builds the item's icon under this object's transform.
        /// </summary>
        [SerializeField]
        GameObject cookingIcon;
        [SerializeField]
        Text cookingName;
        [SerializeField]
        Text cookingDetail;

        [SerializeField]
        Button closeButton;

        //入手場所を表示するListView
        private RecipeMaterialPlaceList _iconList;

        //アイコンをクリック出来るか
        bool IsIconClickable = false;

        public override bool UseDialogFrame => true;

        /// <summary>
        /// SetItem depends on this method, because _iconList is only assigned here. The title and
        /// the wide-screen scale are set first. The list is deployed through the prefab cache with
        /// this panel as its owner, and it is awaited before the close button is wired.
        /// </summary>
        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "入手方法";
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            //各listViewの作成
            ListLayoutOption materialIconListLayoutOption = new ListLayoutOption()
            {
                Width = 513,
                MarginTop = 222,
                MarginBottom = 110,
                MarginLeft = 49,
                SpacingScrollbarForSide = 6,
                ListSpacing = new Vector2(10, 0),
                ListPadding = new RectOffset(17, 0, 17, 17),
            };
            _iconList = await ListPrefabCache.Instance.DeployRecipeMaterialPlaceList(this, materialIconListLayoutOption);

            // Closing hides the parent dialog, not just this panel.
            closeButton.OnClick(button => {
                _parentDialog.Hide();
            }, 0.5f);
        }

        /// <summary>
        /// Rebuilds the place list for one item. When buttonEnabled is false, the list is
        /// read-only: every place icon gets ButtonEnable(false) and no click handler is attached.
        /// </summary>
        public async Task SetItem(GeServerAgent.Model.Entity.ViewModel.Item.IItemEntity item, bool buttonEnabled)
        {
            CommonComponentPrefabCache.Instance.MakeItemIcon(cookingIcon.transform, item, false, true);
            cookingName.text = item.Name;
            cookingDetail.text = item.Description;

            // Both are reset first so that a message or icons from a previously shown item do not
            // remain. The empty message is set again at the end only when needed.
            _iconList.SetEmptyText("");
            _iconList.Clear();

            // A single server query returns stages keyed by quest type, dungeon sections,
            // exchanges and expeditions, and the sections below read from it.
            var getItemResult = await GeServerAgent.Model.Service.CommonQuestService.Instance.WhereGetItem(item.ItemType, item.Id);

            var getItemStages = getItemResult.GetItemStages;
            var dungeonSections = getItemResult.DungeonSections;
            var getItemExchanges = getItemResult.GetItemExchanges;
            // Starts as an empty list so that the fishing section and the final count still work
            // for items that are not ingredients, which never query the fish service.
            var fishingZones = new List<GeServerAgent.Model.Entity.ViewModel.Fishing.FishingZoneEntity>();
            if (item.ItemType == GeServerAgent.Model.Entity.Define.ComplexedId.ItemType.Ingredient)
            {
                fishingZones = await GeServerAgent.Model.Service.FishService.Instance.GetFishingZones(item.Id);
            }
            
            var getItemExpedition = getItemResult.GetItemExpedition; ;
            SceneModel.FindModel<QuestModel>();
            // The shop click handlers below capture this model to choose the tab the shop opens
            // on.
            var shop = SceneModel.FindModel<ShopPageModel>();

            // Quest click handlers destroy every child of this layer before loading the quest, so
            // whatever the page dialog layer currently holds is removed first.
            PageDialogViewLayer pageDialog = DialogPrefabCache.Instance.GetPageDialogViewLayer();

            //イベントクエスト
            if (getItemStages[GeServerAgent.Model.Entity.Define.QuestType.Event].Count > 0)
            {
                _iconList.AddHeaderIcon("イベントクエスト");
                foreach (var stage in getItemStages[GeServerAgent.Model.Entity.Define.QuestType.Event])
                {
                   var icon = _iconList.AddStoryPlaceIcon(stage, "");

                    if(buttonEnabled == false)
                    {
                        icon.ButtonEnable(false);
                        continue;
                    }

                    // foreach gives each iteration its own stage variable, so every handler loads
                    // the stage belonging to its own icon.
                    icon.IconButton.OnClick(async btnInner =>
                    {
                        TransformExtensions.DestroyChildren(pageDialog.transform);
                        await SceneModel.Loader.LoadQuestAsync(
                        SceneModel
                       , GeServerAgent.Model.Entity.Define.QuestType.Event
                       , stage
                       , clickable: false);
                    });
                }
            }

            //復刻イベント
            if (getItemStages[GeServerAgent.Model.Entity.Define.QuestType.Revive].Count > 0)
            {
                _iconList.AddHeaderIcon("復刻イベント");
                foreach (var stage in getItemStages[GeServerAgent.Model.Entity.Define.QuestType.Revive])
                {
                    var icon = _iconList.AddStoryPlaceIcon(stage, "");

                    if (buttonEnabled == false)
                    {
                        icon.ButtonEnable(false);
                        continue;
                    }

                    icon.IconButton.OnClick(async btnInner =>
                    {
                        TransformExtensions.DestroyChildren(pageDialog.transform);

                        await SceneModel.Loader.LoadQuestAsync(
                        SceneModel
                        , GeServerAgent.Model.Entity.Define.QuestType.Revive
                       , stage
                       , clickable: false);
                    });
                }
            }
            //曜日クエスト
            if (getItemStages[GeServerAgent.Model.Entity.Define.QuestType.DayOfWeek].Count > 0)
            {
                _iconList.AddHeaderIcon("曜日クエスト");

                // The query is deferred: nothing is fetched here. Each Any call below enumerates
                // it again, which calls GetDayOfWeekQuests and GetDayOfWeekStages anew.
                var stagelist = GeServerAgent.Model.Service.QuestService.Instance.GetDayOfWeekQuests()
                                .SelectMany(q => GeServerAgent.Model.Service.QuestService.Instance.GetDayOfWeekStages(q.DayOfWeekQuestId));

                foreach (var stage in getItemStages[GeServerAgent.Model.Entity.Define.QuestType.DayOfWeek])
                {
                    var icon = _iconList.AddStoryPlaceIcon(stage, "");
                    // A day-of-week stage counts as available only if its StageId appears among
                    // the stages of the quests that GetDayOfWeekQuests returns.
                    var stateResult = stagelist.Any(s => s.StageId == stage.StageId);

                    if (buttonEnabled && stateResult)
                    {
                        icon.IconButton.OnClick(async btnInner =>
                        {
                            TransformExtensions.DestroyChildren(pageDialog.transform);

                            await SceneModel.Loader.LoadQuestAsync(
                            SceneModel
                           , GeServerAgent.Model.Entity.Define.QuestType.DayOfWeek
                           , stage
                           , clickable: false);
                        });
                    }
                    else
                    {
                        // Reached when either flag is false. With buttonEnabled true and the stage
                        // missing, the icon is non-interactable but enabled. With buttonEnabled
                        // false and the stage present, interactable is true but
                        // ButtonEnable(false) applies.
                        icon.IconButton.interactable = stateResult;
                        icon.ButtonEnable(buttonEnabled);
                    }

                }
            }
            //メインクエスト
            if (getItemStages[GeServerAgent.Model.Entity.Define.QuestType.Main].Count > 0)
            {
                _iconList.AddHeaderIcon("メインストーリー");

                foreach (var stage in getItemStages[GeServerAgent.Model.Entity.Define.QuestType.Main])
                {
                    var icon = _iconList.AddStoryPlaceIcon(stage, "");
                    // Unlike event and revive icons, main-story icons are also gated by whether
                    // the area service reports the stage as challengeable. A handler is still
                    // attached to stages that are not challengeable, but their button is left
                    // non-interactable.
                    icon.IconButton.interactable = buttonEnabled && GeServerAgent.Model.Service.AreaService.Instance.IsChallengeableStage(stage.StageId);

                    if (buttonEnabled == false)
                    {
                        icon.ButtonEnable(false);
                        continue;
                    }

                    icon.IconButton.OnClick(async btnInner =>
                    {
                        TransformExtensions.DestroyChildren(pageDialog.transform);

                        await SceneModel.Loader.LoadQuestAsync(
                        SceneModel
                        , GeServerAgent.Model.Entity.Define.QuestType.Main
                        , stage
                        , clickable: false);
                    });

                }
            }

            //冥界クエスト
            if (dungeonSections.Count > 0)
            {
                _iconList.AddHeaderIcon("冥界ダンジョン");
                foreach (var section in dungeonSections)
                {
                    // A dungeon section is shown through its first stage, labelled with the
                    // section's name. The click loads the whole section rather than that stage.
                    var icon = _iconList.AddStoryPlaceIcon(section.firstStage, section.Name);
                    icon.IconButton.interactable = buttonEnabled && GeServerAgent.Model.Service.DungeonService.Instance.CanChallengeSection(section);
                    if (buttonEnabled == false)
                    {
                        icon.ButtonEnable(false);
                        continue;
                    }
                    icon.IconButton.OnClick(async buttonEvent =>
                    {
                        TransformExtensions.DestroyChildren(pageDialog.transform);

                        await SceneModel.Loader.LoadQuestAsync(
                        SceneModel
                        , GeServerAgent.Model.Entity.Define.QuestType.Underworld
                        , section
                        , clickable: false);
                    });
                }
            }

            //遠征
            if (getItemExpedition.Count > 0)
            {
                _iconList.AddHeaderIcon("遠征");

                foreach (var expedition in getItemExpedition)
                {
                    var icon = _iconList.AddOtherPlaceIcon(expedition.ExpeditionAreaSpotName, MaterialPlaceEnum.Expedition);

                    // 遠征出来るか判定
                    var editionResult = await GeServerAgent.Model.Service.ExpeditionService.Instance.CanChallengeSpotAsync(expedition.ExpeditionAreaSpotID);

                    icon.IconButton.interactable = buttonEnabled && editionResult;
                    // ラベル文言
                    Sprite labelText = null;


                    // There are three label states. Challengeable and already running shows the
                    // doing sprite, challengeable and idle shows the possible sprite, and anything
                    // else shows the impossible sprite. The label is set even when buttons are
                    // disabled.
                    if (editionResult)
                    {
                        if (GeServerAgent.Model.Service.ExpeditionService.IsExpeditionNow(expedition.ExpeditionAreaSpotID))
                        {
                            labelText = SpriteAtlasCache.Instance.CommonComponentAtlas.GetSprite("sortiebutton_statedoing");
                        }
                        else
                        {
                            labelText = SpriteAtlasCache.Instance.CommonComponentAtlas.GetSprite("sortiebutton_statepossible");
                        }
                    }
                    else
                    {
                        labelText = SpriteAtlasCache.Instance.CommonComponentAtlas.GetSprite("sortiebutton_stateimpossible");
                    }

                    icon.SetLabel(labelText);

                    if (buttonEnabled == false)
                    {
                        icon.ButtonEnable(false);
                        continue;
                    }

                    icon.IconButton.OnClick(async btnInner =>
                    {
                        await SceneModel.Loader.Load(SceneFlag.Expedition);
                    });
                }
            }

            //ショップ
            if (getItemExchanges.Count > 0)
            {
                _iconList.AddHeaderIcon("ショップ");

                foreach (var shopItem in getItemExchanges)
                {
                    var icon = _iconList.AddOtherPlaceIcon(shopItem.Name, MaterialPlaceEnum.Shop);
                    icon.IconButton.interactable = buttonEnabled;

                    if (buttonEnabled == false)
                    {
                        //ボタン無効
                        icon.ButtonEnable(false);
                        continue;
                    }

                    icon.IconButton.OnClick(async btnInner =>
                    {
                        // Set before the scene load, so the exchange tab choice is already stored
                        // when the shop opens.
                        shop.InitialShopTabType = ShopTabType.Exchange;
                        //ショップに移動する
                        await SceneModel.Loader.Load(SceneFlag.Shop);
                    });
                }
            }

            //釣り場
            if (fishingZones.Count > 0)
            {
                _iconList.AddHeaderIcon("釣り場");

                foreach (var fishingZone in fishingZones)
                {
                    var icon = _iconList.AddOtherPlaceIcon(fishingZone.Name, MaterialPlaceEnum.Fishing);
                    // Fishing icons are interactable only when the zone reports IsChallengeable
                    // and buttons are enabled.
                    icon.IconButton.interactable = fishingZone.IsChallengeable && buttonEnabled;
                    if (buttonEnabled == false)
                    {
                        //ボタン無効
                        icon.ButtonEnable(false);
                        continue;
                    }

                    icon.IconButton.OnClick(async _ =>
                    {
                        try
                        {
                            // The current bait is kept and only the zone changes. The status is
                            // read first so that its FishingBaitId can be sent back together with
                            // the chosen zone id before the fishing scene loads.
                            var status = GeServerAgent.Model.Service.FishService.Instance.GetFishingStatus();

                            //ゾーンを更新して次の画面へ
                            await GeServerAgent.Model.Service.FishService.Instance.UpdateFishingStatus(status.FishingBaitId, fishingZone.Id);
                            await SceneModel.Loader.Load(SceneFlag.Fishing);
                        }
                        catch (System.Exception e)
                        {
                            // A failure in reading, updating or loading goes to the shared
                            // exception handler instead of escaping the async click handler.
                            ExceptionHandler.Instance.Handle(e);
                        }
                    });
                }
            }

            // Only main-story stages, shop exchanges and fishing zones are summed here. For
            // example, an item with 0 main stages, 0 exchanges and 0 zones shows the message,
            // whatever the other sections contain.
            if (getItemStages[GeServerAgent.Model.Entity.Define.QuestType.Main].Count + getItemExchanges.Count + fishingZones.Count <= 0)
            {
                // 入手場所がない場合
                _iconList.SetEmptyText("入手先がありません");
            }
        }

        protected override void OnPanelUndeploy()
        {

        }

    }

}
