/*
 * Shows a dialog for one headquarters facility and the materials involved in either destroying it
 * or finishing its construction at once, then performs that action when the player confirms. Bind
 * subscribes to the view's dialog-show stream and keeps the latest args in a captured variable. It
 * then calls Initialize, which fills the shared header fields and branches into InitForDestruction
 * or InitForFastConstruction. Both branches add item icons into the scroll content through
 * MakeIcon, after Clear has destroyed the icons from the previous showing. The OK button reads the
 * same captured args to choose between a confirmed Destruct and an immediate CompleteConstruction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using Gemini.Resource.Cache;

namespace Gemini
{
    /// <summary>
    /// Payload passed through OnShowDialog; its type selects this layer, and its fields pick the
    /// facility and which of the two actions the dialog offers.
    /// </summary>
    public class HeadQuarterConstructionMaterialInfoLayerArgs
    {
        public HeadQuarterConstructionMaterialInfoLayer.Type type;
        public HeadQuarterPlace place;

        public HeadQuarterConstructionMaterialInfoLayerArgs(HeadQuarterPlace place, HeadQuarterConstructionMaterialInfoLayer.Type type)
        {
            this.place = place;
            this.type = type;
        }
    }

    public class HeadQuarterConstructionMaterialInfoLayer : DeployerBinder
    {
        public enum Type
        {
            Destruct, FastConstruct
        }

        [SerializeField] private Text titleText;
        [SerializeField] private Image image;
        [SerializeField] private Image iconImage;
        [SerializeField] private Text nameText;
        [SerializeField] private Text levelText;

        [SerializeField] private Text descText;

        [SerializeField] private Text scrollTitleText;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button okButton;
        [SerializeField] private Text okButtonText;

        [SerializeField] private MaterialRarityIconSet iconSet;
        [SerializeField] private GameObject headQuarterConstructionManterialInfoPanel;

        private DialogDimmerButton _dimmer;

        public override void Bind(SceneModel model)
        {
            var layer = GetComponent<ViewLayer>();
            var hq = model.FindModel<HeadQuarterModel>();
            // Holds the args of the most recent showing, so the OK handler registered once below
            // acts on the facility currently displayed.
            HeadQuarterConstructionMaterialInfoLayerArgs args = null;
            model.View.OnShowDialog.Where(a => a.args is HeadQuarterConstructionMaterialInfoLayerArgs).Select(a => (HeadQuarterConstructionMaterialInfoLayerArgs) a.args)
                .Subscribe(async a =>
                {
                    // The dimmer is deployed only on the first showing and reused afterwards;
                    // clicking it hides the layer, just like the close button.
                    if (null == _dimmer)
                    {
                        _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                        _dimmer.OnClick = () => { layer.Hide(); };
                    }

                    args = a;
                    Initialize(hq, args.place, args.type);

                    // Screens wider than 16:9 get the panel scaled by the shared wide-screen
                    // factor.
                    if (ScreenUtil.ScreenIsWiderAspectThan(16, 9)) headQuarterConstructionManterialInfoPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;

                    layer.Show();
                })
                .AddTo(Disposables);

            closeButton.OnClick(b => { layer.Hide(); });
            okButton.OnClick(b =>
            {
                switch (args.type)
                {
                    case Type.Destruct:
                        // Destruction goes through a second confirmation; only its accept callback
                        // destroys the facility and hides the layer, while cancel leaves this
                        // dialog open.
                        model.View.ShowConfirmDialog("解体確認", "解体した施設は戻せません\n本当に解体してよろしいですか？",
                            () => { hq.Destruct(args.place); layer.Hide(); },
                            () => { /* nothing to do */ }
                        );
                        break;
                    case Type.FastConstruct:
                        // Fast construction needs no extra prompt, because InitForFastConstruction
                        // only makes the button interactable when enough gems are held.
                        hq.CompleteConstruction(args.place);
                        layer.Hide();
                        break;
                }
            });
        }

        public async Task Initialize(HeadQuarterModel hq, HeadQuarterPlace place, Type type)
        {
            Clear();

            // A running facility loads its sprites asynchronously by resource id through the image
            // manager; in other states the sprites already held on the place are used.
            if (place.Entity.State == HeadQuarterPlaceState.Running)
            {
                image.sprite = await hq.ImageManager.GetFacilitySprite(place.FacilityEntity.ImageResourceId);
                iconImage.sprite = await hq.ImageManager.GetFacilityIconSprite(place.FacilityEntity.IconResourceId);
            }
            else
            {
                image.sprite = place.FacilityImage;
                iconImage.sprite = place.FacilityIcon;
            }

            nameText.text = place.FacilityEntity.Name;
            // A running place shows the level it is being raised to, e.g. FacilityLevel 2 shows
            // "Lv.3"; otherwise the stored level is shown as is.
            levelText.text = place.IsRunning ? $"Lv.{place.Entity.FacilityLevel + 1}" : $"Lv.{place.Entity.FacilityLevel}";
            descText.text = place.FacilityEntity.Description;

            switch (type)
            {
                case Type.Destruct:
                    InitForDestruction(hq, place);
                    break;
                case Type.FastConstruct:
                    InitForFastConstruction(hq, place);
                    break;
            }
        }

        /// <summary>
        /// Icons created by MakeIcon are tracked here so Clear can destroy them before the next
        /// showing adds new ones.
        /// </summary>
        private List<MaterialRarityIcon> icons = new List<MaterialRarityIcon>();

        private void Clear()
        {
            icons.ForEach(icon => { Destroy(icon.gameObject); });
            icons.Clear();
        }

        private MaterialRarityIcon MakeIcon(Sprite sprite, Rarity rarity, int count)
        {
            var icon = iconSet.MakeIcon(scroll.content, sprite, rarity, count);
            icons.Add(icon);
            return icon;
        }

        private MaterialRarityIcon MakeIcon(BaseItemEntity entity)
        {
            var icon = iconSet.MakeIcon(scroll.content, entity, entity.Quantity);
            icons.Add(icon);
            return icon;
        }

        public void InitForDestruction(HeadQuarterModel hq, HeadQuarterPlace place)
        {
            titleText.text = "解体";

            scrollTitleText.text = "解体で手に入る素材";
            okButtonText.text = "解体する";
            okButton.interactable = true;

            // Rewards come from the destruction table for this facility id at its current level;
            // entries that resolve to no master item are skipped.
            foreach (var item in ServerProvider.Model.HeadQuarter.FindDestruction(place.Entity.FacilityId.Value, place.Entity.FacilityLevel).Items)
            {
                var masterItem = ItemService.Instance.GetMasterItem(item.ItemType, item.ItemId, item.Count);
                if (null != masterItem) MakeIcon(masterItem);
            }
        }

        public void InitForFastConstruction(HeadQuarterModel hq, HeadQuarterPlace place)
        {
            titleText.text = "今すぐ以下を完成";

            scrollTitleText.text = "必要素材";
            okButtonText.text = "今すぐ完成";

            // The gem cost is derived from the remaining waiting time and shown as a single
            // paid-coin icon.
            var gemCount = HeadQuarterService.Instance.GetCompletionGemsCount(place.WaitingTime);
            var gem = ItemService.Instance.GetMasterItem(ItemType.Paymantcoin, 0, gemCount);

            if (null != gem)
            {
                MakeIcon(gem);
            }

            var money = MoneyService.Instance.GetMoneyEntity();

            // Free and paid gems are pooled, e.g. a cost of 10 with 4 free and 6 paid enables the
            // button, while 4 and 5 does not.
            okButton.interactable = money.FreeGems + money.PaidGems >= gemCount;
        }
    }
}
