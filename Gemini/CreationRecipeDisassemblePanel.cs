/*
 * Drives the recipe disassembly panel: a quantity stepper, a material icon list and a start button
 * that is enabled only for amounts from 1 up to the owned count of the recipe's default item.
 * Confirming a start schedules the disassemble request five seconds later. Meanwhile a progress
 * dialog with animated dots is reshown every 0.8 seconds. One CompositeDisposable owns both the
 * delayed request and the ticker, so a successful result or the dialog's cancel button stops both.
 * OnDeploy has to deploy the list before Initialize or Refresh can clear it.
 */
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;

namespace Gemini
{
    public class CreationRecipeDisassemblePanel : DeployableComponentBase
    {
        private MaterialCreationList _creationList;

        [SerializeField] private Text quantityText;

        [SerializeField] private Button plusButton;

        [SerializeField] private Button minusButton;

        [SerializeField] private Button maxButton;

        [SerializeField] private Button minButton;


        [SerializeField] private Text creationTimeText;


        [SerializeField] private Button cancelButton;

        [SerializeField] private Button startButton;

        [SerializeField] private RectTransform materialCreationListRoot;

        /// <summary>
        /// Shared amount that the stepper writes and that both the start-button rule and the
        /// per-icon subscriptions read.
        /// </summary>
        private ReactiveProperty<int> quantity = new ReactiveProperty<int>();

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var creationModel = SceneModel.FindModel<CreationPageModel>();

            // 数量増加
            plusButton.OnClick(_ =>
                {
                    // Nothing caps the value here. A value above the owned count only disables the
                    // start button through the quantity subscription.
                    quantity.Value += 1;
                }
                , 0.5f);
            // 数量減少
            minusButton.OnClick(_ =>
                {
                    if (quantity.Value > 1)
                    {
                        quantity.Value -= 1;
                    }
                }
                , 0.5f);
            // 数量最大
            maxButton.OnClick(_ =>
                {
                    // The maximum is the owned count of the default item. A count of 0 falls back
                    // to 1, so this button never leaves the quantity below 1.
                    quantity.Value = creationModel.CurrentSelectRecipe.DefaultItem.Quantity;
                    if (quantity.Value == 0)
                    {
                        quantity.Value = 1;
                    }
                }
                , 0.5f);
            // 数量最小
            minButton.OnClick(_ =>
                {
                    quantity.Value = 1;
                }
                , 0.5f);

            if (_creationList == null)
            {
                ListLayoutOption op = new ListLayoutOption { Width = (int)materialCreationListRoot.rect.width };
                _creationList = await ListPrefabCache.Instance.DeployMaterialCreationList(this, op, materialCreationListRoot);
                _creationList.SetBackgroundColor(new Color(1, 1, 1, 0));
            }

            creationModel.OnSelectMaterial.Subscribe(async material =>
            {
                // Searches all recipes of the page's type for one whose default item matches the
                // clicked material. When no recipe matches, nothing happens.
                RecipeEntity selectedRecipe = (await RecipeService.Instance.GetAllRecipes(creationModel.recipeType))
                .Find(x => x.DefaultItem.Id == material.item.Id);
                if (selectedRecipe != null)
                {
                    creationModel.SelectRecipe(selectedRecipe, false);
                    return;
                }
            }).AddTo(this);

            // 分解開始
            startButton.OnClick(_ =>
                {
                    // キャンセルされた場合は分解しない
                    SceneModel.View.ShowConfirmDialog("確認", "分解を開始します。よろしいですか？", () =>
                    {
                        // Owns both the delayed request and the progress ticker, so a single
                        // Dispose call, on success or on cancel, stops both.
                        var disposables = new CompositeDisposable();
                        // The request is sent only after five seconds. Cancelling before then
                        // disposes the pending delay, so no request is sent.
                        var disassembleSubscription = Observable.ReturnUnit()
                            .Delay(TimeSpan.FromSeconds(5))
                            .Subscribe(async __ =>
                            {
                                try
                                {
                                    var result = await RecipeService.Instance.DisassembleRecipe(creationModel.CurrentSelectRecipe.Id, quantity.Value);
                                    // On success the list is refreshed, a completion message is
                                    // shown, and disposing the composite stops the progress
                                    // ticker.
                                    if (result)
                                    {
                                        creationModel.RefreshList();
                                        SceneModel.View.ShowMessageDialog("完了", "分解が完了しました！");
                                        disposables.Dispose();
                                    }
                                }
                                catch (Exception e)
                                {
                                    ExceptionHandler.Instance.Handle(e);
                                }
                            })
                            .AddTo(disposables);

                        int count = 0;
                        var progressSubscription = Observable.Interval(TimeSpan.FromSeconds(0.8))
                            .Subscribe(__ =>
                            {
                                count++;
                                // The dots cycle through 0 to 3 and are padded with full-width
                                // spaces to four characters; for example, count 5 gives one dot
                                // and three spaces, and count 4 gives four spaces.
                                var dotCount = count % 4;
                                string message = new string('・', dotCount) + new string('　', 4 - dotCount);
                                // Each tick reshows the dialog, and that dialog's cancel button
                                // disposes the composite.
                                SceneModel.View.ShowMessageDialog("分解中", "分解中" + message, () =>
                                {
                                    disposables.Dispose();

                                }, "キャンセル");
                            })
                            .AddTo(disposables);

                        disposables.Add(disassembleSubscription);
                        disposables.Add(progressSubscription);
                    });
                }
                , 0.5f);

            cancelButton.OnClick(_ =>
                {
                    creationModel.CloseDialog();
                }
                , 0.5f);

            quantity.Subscribe(x =>
            {
                // With no recipe selected, the start button stays disabled and the owned count is
                // not read.
                if (creationModel.CurrentSelectRecipe == null)
                {
                    startButton.interactable = false;
                    return;
                }

                var maxQuantity = creationModel.CurrentSelectRecipe.DefaultItem.Quantity;
                // The start button is enabled only for 1 <= x <= owned count; for example, owning
                // 3 and choosing 4 disables it.
                startButton.interactable = x > 0 && x <= maxQuantity;
            }).AddTo(this);

            Initialize();
        }

        public void Initialize()
        {
            // 所持済アイテム
            quantityText.text = "0";
            // Fixed text that matches the five-second delay used before the disassemble request.
            creationTimeText.text = "00:00:05";

            startButton.interactable = false;
            _creationList.Clear();
        }

        public void Refresh(RecipeEntity recipe)
        {
            if (recipe == null)
            {
                Initialize();
                return;
            }

            _creationList.Clear();
            var creationModel = SceneModel.FindModel<CreationPageModel>();
            foreach (var material in recipe.MaterialList)
            {
                var icon = _creationList.AddIcon(material, recipe.HasRecipe());
                icon.IconButton.OnClick(_ =>
                {
                    creationModel.SelectMaterial(material);
                }, 0.5f);

                // Each icon's subscription is tied to the icon through AddTo, and it updates the
                // count text and the icon's disassembly display.
                quantity.Subscribe(x =>
                {
                    this.quantityText.text = x.ToString();
                    icon.RefreshDisassembly(x);
                }).AddTo(icon);
            }

            // The detour through -1 forces a change notification, so setting 1 redraws the new
            // icons and the start button even when the value was already 1.
            this.quantity.Value = -1;
            this.quantity.Value = 1;

            _creationList.ScrollToTop();
        }

        public override void OnUndeploy()
        {
        }
    }
}
