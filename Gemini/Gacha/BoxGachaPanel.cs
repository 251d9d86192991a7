/*
 * Runs a box-style gacha screen. Deployment builds a box list and a featured-item list and binds
 * the reset and draw-count buttons once. Each refresh rebuilds both lists, the point display, the
 * reset button's look and the count controls from the page model's current box entity. A draw goes
 * through the confirmation dialog, whose OK callback draws through the page model, reloads the box
 * from the gacha service, refreshes, plays a result animation behind an input-blocking overlay,
 * and then opens the result dialog. The draw binding reads the cached `payment`, which is set at
 * the end of OnRefresh, so a refresh has to run before a draw can be priced.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
    public class BoxGachaPanel : MainPanelBase
    {
        //リセットカウントの隠し用
        [SerializeField]
        private GameObject resetCountMask;

        [SerializeField]
        private GameObject boxListRoot;

        [SerializeField]
        private Text remainingCount;

        [SerializeField]
        private Button resetButton;

        [SerializeField]
        private Image resetOn;

        [SerializeField]
        private Image resetOff;

        [SerializeField]
        private Text resetButtonText;

        [SerializeField]
        private Text point;

        [SerializeField]
        private Image pointIconImage;

        [SerializeField]
        private CommonIconList commonIconListPrefab;

        [SerializeField]
        private BoxGachaTreasureBoxIcon treasureBoxIconPrefab;

        [SerializeField]
        private BoxGachaFeaturedItemIcon featuredItemIconPrefab;

        [SerializeField]
        private BoxGachaButtons boxGachaRoot;
        
        [SerializeField] 
        private BoxGachaResetComfirmDialogContent BoxGachaResetComfirmDialogContentPrefab;
        
        [SerializeField] 
        private BoxGachaReseltAnimation boxGachaReseltAnimationPrefab;
        /// <summary>
        /// Live animation instance. It is created on the first draw, destroyed after each animation
        /// finishes, and also destroyed on undeploy.
        /// </summary>
        private BoxGachaReseltAnimation boxGachaReseltAnimation;
        
        [SerializeField]
        private Image boxGachaReseltAnimationBg;
        
        /// <summary>
        /// Copy of the animation background placed on the main layer canvas to block input while
        /// the result animation plays. It is created at the start of the delayed sequence and
        /// destroyed when that sequence completes.
        /// </summary>
        private Image animationBlockBg;

        public CurrentGachaBoxEntity LoadCurrentGachaBox = new CurrentGachaBoxEntity();

        private CommonIconList featuredList;
        private CommonIconList boxList;
        public Action OnClickNotes;
        public Action OnClickLineup;

        /// <summary>
        /// First payment entry of the current gacha view, assigned at the end of each OnRefresh and
        /// multiplied by the chosen count in the draw binding.
        /// </summary>
        private GachaPaymentEntity payment;
        protected override GachaTabType GachaTabType => GachaTabType.Box;

        protected override async Task OnDeployPanel()
        {
            // Both lists are deployed from the same prefab and differ only in layout options.
            // boxList holds treasure box icons and featuredList holds featured item icons.
            boxList = await commonIconListPrefab.Deploy(commonIconListPrefab, this, new ListLayoutOption()
            {
                Width = 316,
                MarginTop = 22,
                MarginBottom = -179,
                MarginLeft = -680,
                SpacingScrollbarForSide = 8,
                BodyType = BodyType.GridLayoutGroup
            });

            featuredList = await commonIconListPrefab.Deploy(commonIconListPrefab, this, new ListLayoutOption()
            {
                Width = 293,
                MarginTop = -127,
                MarginBottom = -93,
                MarginLeft = 90,
                SpacingScrollbarForSide = 8,
                BodyType = BodyType.GridLayoutGroup
            });

            // The grid padding and spacing can only be set after Deploy returns, because the list
            // body exists only from then on.
            boxList.ListBody.GridLayoutGroup.padding = new RectOffset(3, 0, 5, 0);
            boxList.ListBody.GridLayoutGroup.spacing = new Vector2(1, 5);

            resetButton.OnClick(_ =>
            {
                // The entity is read at click time rather than at bind time, so the check uses
                // whatever the latest refresh stored.
                var gachaBoxData = PageModel.GetCurrentGachaBoxEntity();
                if (gachaBoxData.IsResettable)
                {
                    // OK asks the service to progress the box for the current gacha id, stores the
                    // returned box under that id and refreshes the panel. Cancel does nothing.
                    SceneModel.View.ShowConfirmDialog("確認",
                        BoxGachaResetComfirmDialogContentPrefab.gameObject, async () =>
                        {
                            //リセットを押下したらBoxガチャを完走して情報を更新する
                            var gachaId = PageModel.CurrentGachaViewEntity.GachaId;
                            var gachaBox = await GachaService.Instance.GachaBoxProgress(gachaId);
                            PageModel.SetBoxGachaEntity(gachaId, gachaBox);
                            await Refresh();
                        },
                        () =>
                        {
                        }, (content, ok, cancel) =>
                        {
                            content.GetComponent<BoxGachaResetComfirmDialogContent>();
                        });

                    // Returning here keeps a resettable box from also showing the "cannot reset"
                    // message below.
                    return;
                }

                // Only the ReCommon and ReFeatured timing types pick a message. Any other type
                // leaves it empty, and the dialog still opens with that empty body. For example,
                // ReFeatured gives the "featured lineup not fully drawn" text.
                var message = string.Empty;
                switch (gachaBoxData.GachaBoxResettableTimingType)
                {
                    case GachaBoxResettableTimingType.ReCommon:
                        message = "全てのアイテムを引ききっていないため\nリセットできません";
                        break;

                    case GachaBoxResettableTimingType.ReFeatured:
                        message = "目玉ラインナップを引ききっていないため\nリセットできません";
                        break;
                }

                SceneModel.View.ShowMessageDialog("確認", message, () => { });
            });

            // The callback receives the chosen count. With a price of 10 and a count of 5 the
            // total is 50, so the dialog shows the held quantity as the before amount and the held
            // quantity minus 50 as the after amount. The count is stored on the page model, and
            // the OK callback reads it back as the number to draw.
            boxGachaRoot.Bind(async (count) =>
            {
                var gachaBoxData = PageModel.GetCurrentGachaBoxEntity();
                var totalPrice = payment.Price * count;
                PageModel.nextGachaDrawCount = count;
                var item = ItemService.Instance.GetItem(gachaBoxData.RequiredItemType,
                    gachaBoxData.RequiredItemId);
                await ShowConfirmationDialog(payment, item.Quantity, item.Quantity - totalPrice);
            });

            // Moving the animation background to the last sibling draws it above the panel's other
            // children, including the lists deployed above.
            boxGachaReseltAnimationBg.transform.SetAsLastSibling();
        }

        protected override void OnUndeployPanel()
        {
            // Only the animation objects are destroyed here. The two lists lose their references
            // but are not destroyed in this method.
            if (boxGachaReseltAnimation != null)
            {
                Destroy(boxGachaReseltAnimation.gameObject);
                boxGachaReseltAnimation = null;
            }

            if (animationBlockBg != null)
            {
                Destroy(animationBlockBg.gameObject);
            }
            
            featuredList = null;
            boxList = null;
        }

        protected override void OnInitialize()
        {
        }

        protected override async Task OnRefresh()
        {
            await RefreshGachaBanner();
            // Waits until the page model has a box entity. The checks that follow rely on Unity's
            // overloaded equality, where a destroyed object compares equal to null, so a panel
            // torn down during the awaits stops here.
            await TaskUtil.WaitUntil("GetGachaBoxEntity", () =>
            {
                return PageModel.GetCurrentGachaBoxEntity() != null;
            });

            if (this == null || gameObject == null ||
                featuredList == null || featuredList.gameObject == null ||
                boxList == null || boxList.gameObject == null ||
                resetButton == null || resetButton.gameObject == null ||
                pointIconImage == null || pointIconImage.gameObject == null ||
                point == null || point.gameObject == null)
            {
                return;
            }

            var currentBox = PageModel.GetCurrentGachaBoxEntity();

            // Clearing both lists first keeps repeated refreshes from stacking duplicate icons.
            featuredList.ListBody.Clear();
            boxList.ListBody.Clear();

            //リセットできないとき、グレーアウト
            resetButton.interactable = currentBox.IsResettable;
            SetTextColor(resetButton.interactable);

            var item = ItemService.Instance.GetItem(currentBox.RequiredItemType,
                currentBox.RequiredItemId);

            // The sprite name is the item's resource id with ".png" stripped.
            pointIconImage.sprite = ItemUtil.GetSpriteAtlas(item.ItemType).GetSprite(item.ResourceId.Replace(".png", string.Empty));
            point.text = item != null ? item.Quantity.ToString() : "0";

            // Only featured details of the target box become icons, each keyed by its detail id.
            var featuredArray = currentBox.TargetGachaBoxContent.Details.Where((entity => entity.IsFeatured)).ToArray();
            foreach (var entity in featuredArray)
            {
                var icon = Instantiate(featuredItemIconPrefab);
                icon.Refresh(entity);

                featuredList.AddIconToNotScaling(icon, entity.GahcaBoxContentDetailId.ToString());
            }

            //箱全種
            var state = BoxGachaTreasureBoxIcon.BoxGachaTreasureState.Open; 
            // Box positions shown on the icons start at 1. With three boxes where the second is
            // the target and still has stock, the icons get (1, Open), (2, Current) and (3,
            // UnOpen).
            var orderIndex = 1;
            // When the player has no box contents, no treasure icons are built, the
            // remaining-count text keeps its previous value, and ActiveBox(false) hides the box
            // list.
            var isLineupValid = currentBox.PlayerGachaBoxContents.Count() >= 1;
            if (isLineupValid)
            {
                boxList.gameObject.SetActive(true);
                foreach (var lineup in currentBox.PlayerGachaBoxContents)
                {
                    var treasure = Instantiate(treasureBoxIconPrefab);

                    // Only the box matching the target content id gets its state from stock: Open
                    // (opened up) when empty, otherwise Current. Boxes before it keep Open, and
                    // every box after it is marked UnOpen.
                    if (lineup.GachaBoxContentId == currentBox.TargetGachaBoxContentId)
                    {
                        state = lineup.CurrentTotalContainedQuantity == 0
                            ? BoxGachaTreasureBoxIcon.BoxGachaTreasureState.Open
                            : BoxGachaTreasureBoxIcon.BoxGachaTreasureState.Current;
                        // Remaining text is stock left over total stock, for example "12/50".
                        remainingCount.text =
                            lineup.CurrentTotalContainedQuantity.ToString() + "/" + lineup.TotalContainedQuantity.ToString();
                        treasure.Refresh(orderIndex, state);

                        //次の箱はstateがおかしくなるのでリセット
                        state = BoxGachaTreasureBoxIcon.BoxGachaTreasureState.UnOpen;
                    }
                    else
                    {
                        treasure.Refresh(orderIndex, state);
                    }

                    // A separate parameter object is built per lineup, so each icon's buttons open
                    // the lineup dialog for their own box.
                    var param = new GachaBoxLineupDialog.ShowParameterType()
                    {
                        GachaBoxContentEntity = lineup
                    };

                    // The close and open buttons both open the same lineup dialog for this box.
                    treasure.CloseButton.OnClick(async _ =>
                    {
                        (await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaBoxLineupDialog(this)).Show(param);
                    });

                    treasure.OpenButton.OnClick(async _ =>
                    {
                        (await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaBoxLineupDialog(this)).Show(param);
                    });


                    boxList.AddIconToNotScaling(treasure, lineup.GachaBoxContentId.ToString());
                    orderIndex++;
                }
            }

            // ActiveBox also toggles the list's root object, so an empty lineup hides the whole
            // box area.
            ActiveBox(isLineupValid);

            RefreshButton();
            // Assigned last. The draw binding uses it on the next count selection.
            payment = PageModel.CurrentGachaViewEntity.GachaPayment.First();
        }

        /// <summary>
        /// Recolors every Outline on the reset text and keeps each outline's own alpha: an alpha of
        /// 0.5 becomes Lerp 127.5 and then byte 127. It then shows only the on or off image and
        /// points the button's image at the visible one.
        /// </summary>
        public void SetTextColor(bool interactable)
        {
            foreach (var outline in resetButtonText.gameObject.GetComponents<Outline>())
            {
                byte ownAlpha = (byte) Mathf.Lerp(0, 255, outline.effectColor.a);

                var color = interactable
                    ? new Color32(147, 27, 51, ownAlpha)
                    : new Color32(28, 28, 28, ownAlpha);

                outline.effectColor = color;
            }

            resetOn.gameObject.SetActive(interactable);
            resetOff.gameObject.SetActive(!interactable);

            resetButton.image = interactable ? resetOn : resetOff;
        }

        private void RefreshButton()
        {
            var banner = PageModel.GetCurrentGachaBoxEntity();
            var item = ItemService.Instance.GetItem(banner.RequiredItemType, banner.RequiredItemId);
            var totalRemainingRotateCount = banner.TargetGachaBoxContent.CurrentTotalContainedQuantity;
            // The limit is the smaller of what the held quantity can pay for and what is left in
            // the box. With 250 held, a price of 30 and 5 left, the limit is 5. It is then capped
            // at 100.
            var drawMaxCount = Mathf.Min(item.Quantity / banner.Price, totalRemainingRotateCount);
            //リセット3桁の時あり、次の箱表示3桁の時ダメージは寄せたら溢れたので上限を100にした
            drawMaxCount = Mathf.Min(drawMaxCount, 100);
            var sprite = ItemUtil.GetSpriteAtlas(item.ItemType).GetSprite(item.ResourceId.Replace(".png", string.Empty));
            boxGachaRoot.Refresh(drawMaxCount, banner.Price, totalRemainingRotateCount, sprite);
        }

        /// <summary>
        /// Shows or hides the box list root and the list itself together.
        /// </summary>
        private void ActiveBox(bool isActive)
        {
            boxListRoot.SetActive(isActive);
            boxList.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Completes at once. Drawing in this panel starts from the count buttons bound in
        /// OnDeployPanel.
        /// </summary>
        public override Task OnClickGachaDrawButton(GachaButtonType buttonType)
        {
            return TaskUtil.Delay(0);
        }

        public override async Task ShowConfirmationDialog(GachaPaymentEntity payment, long beforeAmount, long afterAmount)
        {
            // Declared as null first so the OK lambda can capture it. The lambda runs only after
            // the assignment below, and it passes the parameter on to the result dialog.
            GachaConfirmationDialog.ShowParameterType confirmationDialogParam = null;
            // The async lambda becomes an Action, so nothing awaits it. Exceptions raised inside
            // it only reach the catch below.
            Action<GachaPaymentEntity, long?> OnClickOk = async (_payment, unitId) =>
            {
                try
                {
                    // Only the N1 gacha type runs the draw and animation path. Other types go
                    // straight to reporting completion.
                    if (PageModel.CurrentGachaViewEntity.GachaType == GachaType.N1)
                    {
                        var gachaEntity = PageModel.GetCurrentGachaBoxEntity();
                        var drawCount = PageModel.nextGachaDrawCount;
                        var boxGachaReseltAnimationBgActive = false;
                        // Featured details are taken from the box as it was before drawing. The
                        // reload below replaces the entity, and the featured check must compare
                        // against the box that was drawn from.
                        var featureds = gachaEntity.TargetGachaBoxContent.Details
                            .Where((item => item.IsFeatured)).ToList();
                        var result = await PageModel.DrawGachaAsync(_payment, drawCount);
                        // An expired item shows a message, hides the animation background and
                        // returns without reporting draw completion.
                        if (result.ItemUsageState == ItemUsageState.Expired)
                        {
                            //アイテムの使用期限が過ぎている
                            SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                            //アニメーション停止
                            boxGachaReseltAnimationBg.gameObject.SetActive(false);
                            return;
                        }
                        else
                        {
                            //ガチャ情報を更新
                            var currentGachaBox = await GachaService.Instance.LoadCurrentGachaBox(PageModel.CurrentGachaViewEntity.GachaId);
                            // The reloaded box is stored before Refresh so the rebuilt lists
                            // reflect the draw.
                            PageModel.SetBoxGachaEntity(PageModel.CurrentGachaViewEntity.GachaId, currentGachaBox);
                            await Refresh();
                            
                            //リザルトアニメーションを出すので、ボタンを無効にして、禁止のアニメーション背景を張る
                            boxGachaReseltAnimationBgActive = false;
                            // The animation instance is reused if it already exists. A new one is
                            // placed in the front canvas effect group.
                            if (boxGachaReseltAnimation == null)
                            {
                                boxGachaReseltAnimation = Instantiate(boxGachaReseltAnimationPrefab);
                                SceneModel.World.SetGroup(boxGachaReseltAnimation.transform, SceneWorld.Group.FrontCanvasEffect);
                            }
                            
                            //当てた自分が目玉か
                            var existFeature = result.ResultItems
                                .Any(item => featureds
                                    .Any(feature => item.UnitId == feature.SubId || (
                                            item.ItemType == feature.ItemType &&
                                            item.ItemId == feature.SubId)));

                            // A drawn item counts as featured when its unit id equals a feature's
                            // SubId, or its item type and id match that feature's type and SubId.
                            // The chain creates the blocking overlay at once, then plays OnePush
                            // for a featured hit or NoneOnePush otherwise. After 2.5 seconds it
                            // sets the flag and destroys the overlay.
                            ObservableExtensions.Subscribe(
                                ObservableExtensions.Delay(
                                    Observable.Do(Observable.Do(Observable.ReturnUnit(), _ =>
                                    {
                                        animationBlockBg = Instantiate(boxGachaReseltAnimationBg);
                                        animationBlockBg.gameObject.SetActive(true);
                                        var canvas = GetComponentInParent<SceneView>().GetLayerCanvas(SceneView.Order.Main);
                                        animationBlockBg.transform.parent = canvas.transform;
                                    }),
                                    _ =>
                                    {
                                        //当たった人がアニメーション再生
                                        boxGachaReseltAnimation?.Play(existFeature
                                            ? (int) BoxGachaReseltAnimation.AnimType.OnePush
                                            : (int) BoxGachaReseltAnimation.AnimType.NoneOnePush);
                                    }),
                                    TimeSpan.FromSeconds(2.5f)), _ =>
                                {
                                    boxGachaReseltAnimationBgActive = true;
                                    Destroy(animationBlockBg.gameObject);
                                    animationBlockBg = null;
                                });
                        
                            // Suspends until the delayed step sets the flag, so the animation
                            // object is destroyed only after the 2.5 second wait.
                            await new WaitUntil(() => boxGachaReseltAnimationBgActive);

                            //リザルトアニメーション終える
                            Destroy(boxGachaReseltAnimation.gameObject);
                            boxGachaReseltAnimation = null;
                            
                            // The result dialog receives the draw result, the draw count and the
                            // confirmation parameter.
                            var multiGachaResultDialogPanel = await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaBoxResultDialog(this);
                            multiGachaResultDialogPanel.Show(new MultiGachaResultDialog.ShowParameterType()
                            {
                                DrawResult = result,
                                ConfirmDialogParam = confirmationDialogParam,
                                DrawCount = drawCount,
                                GachaPageModel = PageModel,
                            });

                            // Waits for the result icons to finish showing before completion is
                            // reported.
                            await multiGachaResultDialogPanel.Panel.ShowItemIcons();
                        }
                    }

                    // Reached after a successful N1 draw and for every non-N1 type. It is not
                    // reached on the expired path or when an exception is thrown.
                    PageModel.InvokeGachaDrawCompleted(false);
                }
                catch (Exception ex)
                {
                    // Any failure in the draw, the reload or the dialogs is passed to the shared
                    // exception handler.
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                }
            };

            // Before and after amounts come from the draw binding. The tutorial flag comes from
            // the page model.
            confirmationDialogParam = new GachaConfirmationDialog.ShowParameterType(payment, PageModel)
            {
                OnClickOk = OnClickOk,
                BeforeAmount = beforeAmount,
                AfterAmount = afterAmount,
                IsTutorial = PageModel.Tutorial.isTutorial
            };
            (await SingletonMonoBehaviour<GachaPagePrefabCache>.Instance.DeployGachaConfirmationDialog(this))
                .Show(confirmationDialogParam);
        }
    }
}
