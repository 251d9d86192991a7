/*
 * Drives the recipe creation panel. It holds a quantity stepper limited by the model's
 * GetMaxMaterial, a list of material icons, a great-success rate, and a creation time that is
 * shortened when a campaign covers the recipe. OnDeploy must run first: it wires every button,
 * deploys the material list once, subscribes to quantity and material selection, and then resets
 * the panel through Initialize. Refresh rebuilds the icons for a recipe, and each icon's
 * subscription redraws from the shared quantity property. StartRecipe sends the request and then
 * hands any progress to the page model.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Gemini.Tutorial;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public class CreationRecipeCreationPanel : DeployableComponentBase
    {
        [SerializeField] private Text quantityText;

        [SerializeField] private Button plusButton;

        [SerializeField] private Button minusButton;

        [SerializeField] private Button maxButton;

        [SerializeField] private Button minButton;

        [SerializeField] private Text greatSuccessPercentText;

        [SerializeField] private Text creationTimeText;


        [SerializeField] private GameObject openedParentObj;

        [SerializeField] private Button openedCancelButton;

        [SerializeField] private Button startButton;

        [SerializeField] private Image startButtonImageEnabled;

        [SerializeField] private Text startButtonTextEnabled;

        [SerializeField] private Image startButtonImageDisabled;

        [SerializeField] private Text startButtonTextDisabled;


        [SerializeField] private GameObject unopenedParentObj;

        [SerializeField] private Button unopenedCancelButton;

        [SerializeField] private Button confirmButton;

        [SerializeField] private RectTransform materialCreationListRoot;

        /// <summary>
        /// Deployed the first time a material with no producing recipe is clicked, then reused for
        /// later clicks.
        /// </summary>
        private ItemPlaceDetailDialog materialDialog;

        /// <summary>
        /// Single source of truth for the chosen amount: every stepper handler writes it, and the
        /// subscriptions in OnDeploy and Refresh redraw the buttons, texts and icons from it.
        /// </summary>
        private ReactiveProperty<int> quantity = new ReactiveProperty<int>();

        private ReactiveProperty<DateTime> creationTime = new ReactiveProperty<DateTime>();

        /// <summary>
        /// Set by OnDeploy. Initialize and Refresh call Clear on it, so they only work after that
        /// deploy has finished.
        /// </summary>
        private MaterialCreationList _creationList;

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Both models are looked up once and captured by all the handlers below.
            var creationModel = SceneModel.FindModel<CreationPageModel>();
            var homeModel = SceneModel.FindModel<HomeModel>();

            // 数量増加
            plusButton.OnClick(_ =>
            {
                // Steps up only while below the recipe's maximum; for example, with a maximum of 3
                // and a quantity of 3, nothing changes.
                if (quantity.Value < creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe))
                {
                    quantity.Value += 1;
                }

                // Both buttons are re-evaluated after each step, so plus greys out at the maximum
                // and minus greys out at 1.
                plusButton.interactable = quantity.Value < creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe);
                minusButton.interactable = quantity.Value > 1;
            }, 0.5f);
            // 数量減少
            minusButton.OnClick(_ =>
            {
                if (quantity.Value > 1)
                {
                    quantity.Value -= 1;
                }

                plusButton.interactable = quantity.Value < creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe);
                minusButton.interactable = quantity.Value > 1;
            }, 0.5f);
            // 数量最大
            maxButton.OnClick(_ =>
            {
                // The maximum can be 0, in which case the start button stays disabled through the
                // x > 0 check in the quantity subscription.
                quantity.Value = creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe);
            }, 0.5f);
            // 数量最低
            minButton.OnClick(_ =>
            {
                quantity.Value = 1;
            }, 0.5f);

            // 数量増加（押しっぱなし）
            plusButton.OnContinueCountClick(_ =>
            {
                // The hold-to-repeat handlers apply the same bounded single step as the click
                // handlers above.
                if (quantity.Value < creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe))
                {
                    quantity.Value += 1;
                }

                plusButton.interactable = quantity.Value < creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe);
                minusButton.interactable = quantity.Value > 1;
            }, SystemSE.Button);
            // 数量減少
            minusButton.OnContinueCountClick(_ =>
            {
                if (quantity.Value > 1)
                {
                    quantity.Value -= 1;
                }

                plusButton.interactable = quantity.Value < creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe);
                minusButton.interactable = quantity.Value > 1;
            }, SystemSE.Button);

            creationTime.Subscribe(time =>
            {
                creationTimeText.text = time.ToString();
            }).AddTo(this);

            // Guards against deploying a second list if OnDeploy runs again on this panel.
            if (_creationList == null)
            {
                ListLayoutOption op = new ListLayoutOption { Width = (int)materialCreationListRoot.rect.width };
                _creationList = await ListPrefabCache.Instance.DeployMaterialCreationList(this, op, materialCreationListRoot);
                _creationList.SetBackgroundColor(new Color(1, 1, 1, 0));
                _creationList.ListBody.ScrollShadowImage.enabled = false; // スクロールシャドウ非表示
            }

            // When the clicked material is itself the result of some recipe, the panel switches to
            // that recipe and skips the detail dialog.
            creationModel.OnSelectMaterial.Subscribe(async material =>
            {
                RecipeEntity selectedRecipe =
                    GeServerAgent.ServerProvider.Model.Recipe.FindRecipeByResult(material.item.ItemType, material.item.Id);
                if (selectedRecipe != null)
                {
                    creationModel.SelectRecipe(selectedRecipe, false);
                    return;
                }

                // 詳細ダイアログ
                if (materialDialog == null)
                {
                    // The dialog is created lazily and kept, so later materials reuse it.
                    materialDialog = await DialogPrefabCache.Instance.DeployItemPlaceDetailDialog(this, null);
                }
                materialDialog.Show(new ItemPlaceDetailDialog.ShowParameter
                {
                    Item = material.item,
                    ButtonEnabled = true
                });
            }).AddTo(this);

            // StartRecipe is awaited inside the click lambda, so its exceptions are caught here
            // and passed to ExceptionHandler instead of being lost.
            startButton.OnClick(async _ =>
            {
                try
                {
                    await StartRecipe();
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            }, 0.5f);

            // 制作開始 ダイアログ
            openedCancelButton.OnClick(_ =>
            {
                creationModel.CloseDialog();
            }, 0.5f);

            // 制作条件 ダイアログ
            unopenedCancelButton.OnClick(_ =>
            {
                creationModel.CloseDialog();
            }, 0.5f);

            // 制作条件を確認する ボタン
            confirmButton.OnClick(_ =>
            {
                // Reads CurrentSelectRecipe directly, so this button needs a recipe to be
                // selected.
                SceneModel.View.ShowMessageDialog("レシピ解放条件", creationModel.CurrentSelectRecipe.UnlockCondition);
            }, 0.5f);

            // The start button is enabled only when a recipe is selected, the recipe is unlocked
            // (HasRecipe), and 1 <= x <= max; for example, with max 4, x = 4 enables it and x = 0
            // disables it.
            quantity.Subscribe(x =>
            {
                if (creationModel.CurrentSelectRecipe == null)
                {
                    SetStartButtonInteractable(false);
                }
                else
                {
                    int maxQuantity = creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe);
                    SetStartButtonInteractable(creationModel.CurrentSelectRecipe.HasRecipe() && x > 0 && x <= maxQuantity);
                }
                plusButton.interactable = quantity.Value < creationModel.GetMaxMaterial(creationModel.CurrentSelectRecipe);
                minusButton.interactable = quantity.Value > 1;
            }).AddTo(this);


            // Runs after the list is deployed above, because Initialize clears that list.
            Initialize();
            BindForTutorial(creationModel);

            // チュートリアル
            TutorialInfo.Instance.Param.CallBack?.Invoke();
        }

        private void SetStartButtonInteractable(bool interactable)
        {
            // The enabled and disabled visuals always get opposite values, so only one image and
            // text pair is ever shown.
            startButtonImageEnabled.enabled = startButtonTextEnabled.enabled = startButton.interactable = interactable;
            startButtonImageDisabled.enabled = startButtonTextDisabled.enabled = !interactable;
        }

        /// <summary>
        /// Blank state used at deploy time and whenever Refresh receives null.
        /// </summary>
        public void Initialize()
        {
            // 所持済アイテム
            quantityText.text = "";
            greatSuccessPercentText.text = "";
            creationTimeText.text = "";
            SetStartButtonInteractable(false);
            _creationList.Clear();
        }

        public async Task StartRecipe()
        {
            var creationModel = SceneModel.FindModel<CreationPageModel>();
            // Sends the selected recipe id together with the current quantity.
            var result = await RecipeService.Instance.CreateRecipe(creationModel.CurrentSelectRecipe.Id, quantity.Value);
            // For an expired item, only a message is shown; the dialog stays open and no creation
            // starts.
            if (result == ItemUsageState.ExpiredTime)
            {
                SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                return;
            }

            // Progress is looked up by the page's recipe type, and StartCreation runs only if
            // progress is found. The dialog closes in either case.
            var recipeProgress = RecipeService.Instance.GetRecipeProgress(creationModel.recipeType);
            if (recipeProgress != null)
            {
                creationModel.StartCreation(recipeProgress);
            }
            creationModel.CloseDialog();
        }

        public void Refresh(RecipeEntity recipe)
        {
            if (recipe == null)
            {
                Initialize();
                return;
            }

            // Old icons are removed before the icons for the new recipe are added.
            _creationList.Clear();
            var creationModel = SceneModel.FindModel<CreationPageModel>();

            // キャンペーン取得
            RecipeCampaignEntity recipeCampaign = RecipeService.Instance.FindRecipeCampaignInHolding();

            // Each material gets an icon that feeds SelectMaterial, and so OnSelectMaterial above.
            // It also gets a quantity subscription tied to the icon through AddTo, which redraws
            // the count, the icon and the time text. The campaign fetched once above is captured
            // for every update.
            foreach (var material in recipe.MaterialList)
            {
                var icon = _creationList.AddIcon(material, recipe.HasRecipe());
                icon.IconButton.OnClick(_ =>
                {
                    creationModel.SelectMaterial(material);
                }, 0.5f);

                quantity.Subscribe(x =>
                {
                    quantityText.text = x.ToString();
                    icon.RefreshCreation(x);
                    UpdateCreationTimeText(creationModel, recipe, recipeCampaign, x);
                }).AddTo(icon);
            }

            // A negative probability shows "-". Otherwise the fraction becomes a percentage with
            // up to two decimals, for example 0.125 becomes "12.5％" and 0.5 becomes "50％".
            float greatSuccessProbability = recipe.GetProbability(RecipeResultType.GreatSucceded);
            if (greatSuccessProbability < 0)
                this.greatSuccessPercentText.text = "-";
            else
                this.greatSuccessPercentText.text = $"{(greatSuccessProbability * 100):0.##}％";

            // A ReactiveProperty notifies only on change. Passing through -1 makes sure the set to
            // 1 notifies even when the value was already 1, so the start button, the texts and the
            // new icons all redraw.
            quantity.Value = -1;
            quantity.Value = 1;

            this.startButtonTextEnabled.text = recipe.RecipeType == RecipeType.Cooking ? "調理開始" : "製作開始";
            this.startButtonTextDisabled.text = recipe.RecipeType == RecipeType.Cooking ? "調理開始" : "製作開始";
            // The quantity and start group and the unlock-condition group are shown exclusively,
            // depending on whether the recipe is unlocked.
            bool hasRecipe = recipe.HasRecipe();
            this.openedParentObj.SetActive(hasRecipe);
            this.unopenedParentObj.SetActive(!hasRecipe);

            _creationList.ScrollToTop();
        }

        // 制作時間メッセージ生成
        private void UpdateCreationTimeText(CreationPageModel creationModel, RecipeEntity recipe, RecipeCampaignEntity recipeCampaign, int quantity)
        {
            string timeMessage = "";

            // キャンペーン情報なし
            if (recipeCampaign == null)
            {
                // Without a campaign, the full RequiredSecond is used and the text is shown in
                // white.
                timeMessage = creationModel.CalculateCreationTimeMsg(recipe.RequiredSecond, quantity);
                UpdateCreationTimeText(timeMessage, Color.white);
                return;
            }

            // レシピキャンペーン獲得以下の場合の対応
            RecipeCampaignEntity.Detail recipeCampaignDetail = null;
            // A campaign that has no entry for this recipe is treated the same as having no
            // campaign.
            recipeCampaign.DetailTable.TryGetValue(recipe.Id, out recipeCampaignDetail);
            if (recipeCampaignDetail == null)
            {
                timeMessage = creationModel.CalculateCreationTimeMsg(recipe.RequiredSecond, quantity);
                UpdateCreationTimeText(timeMessage, Color.white);
                return;
            }

            // キャンペーンレシピ
            var reducedTime = recipe.RequiredSecond / recipeCampaign.DivideValue;
            // The campaign divides the time and the result is floored; for example, 100 seconds
            // with DivideValue 3 gives 33, which is then passed along with the quantity to
            // CalculateCreationTimeMsg.
            timeMessage = creationModel.CalculateCreationTimeMsg((long)Mathf.Floor(reducedTime), quantity);
            Color textColor = new Color(0f, 255f / 255f, 81f / 255f, 1f); // 0, FF, 51
            UpdateCreationTimeText(timeMessage, textColor);
        }

        private void UpdateCreationTimeText(string timeMessage, Color textColor)
        {
            creationTimeText.text = timeMessage;
            creationTimeText.color = textColor;
        }

        public override void OnUndeploy()
        {
        }

        private void BindForTutorial(CreationPageModel creationModel)
        {
            // Hands the start button to the tutorial's requester. The subscription is registered
            // with the panel, Disposables and the model, so disposing any one of them ends it.
            creationModel.Tutorial.RecipePanel.OnCookingStartButtonInfo.Subscribe(arg =>
            {
                arg?.SendCookingStartButton?.Invoke(startButton);
            }).AddTo(this)
            .AddTo(Disposables)
            .AddTo(creationModel);
        }
    }
}
