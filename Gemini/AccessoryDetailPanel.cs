/*
 * Shows one accessory's details in a panel that redraws itself whenever a new entity is assigned.
 * Show and Refresh write the entity into a ReactiveProperty. A subscription created in OnDeploy
 * then copies the name, rarity icon, plus level, four stat values and stand image into the UI.
 * OnDeploy also creates the detail button, so SetDetailButtonActive only works after it has run.
 * Hide clears the property to null, which the subscription ignores, so the widgets keep their last
 * content while the panel is inactive.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using Gemini.Config;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Accessory;

namespace Gemini
{
    public class AccessoryDetailPanel : DeployableComponentBase
    {
        [SerializeField] private Text accessoryNameText;
        [SerializeField] private Image accessoryImage;
        [SerializeField] private Image rarityIcon;
        [SerializeField] private RectTransform plusTextRoot;
        [SerializeField] private Text plusValueText;
        [SerializeField] private Text plusSlashLabel;
        [SerializeField] private Text plusMaxText;
        [SerializeField] private RectTransform reachPlusMaxTextRoot;
        [SerializeField] protected Text hpPlusText;
        [SerializeField] protected Text attackPlusText;
        [SerializeField] protected Text defencePlusText;
        [SerializeField] protected Text movePlusText;
        [SerializeField] private BlueLongButtonHolder detailButtonHolder;
        
        private Button _detailButton;
        
        /// <summary>
        /// Assigning the same instance again does not redraw, because ReactiveProperty only
        /// notifies when the value changes.
        /// </summary>
        private ReactiveProperty<AccessoryEntity> _accessory = new ReactiveProperty<AccessoryEntity>();
        protected const string PLUS_VALUE_FORMAT = "(+{0})";

        public override bool UseFrameWindow => true;

        public void Refresh(AccessoryEntity accessory)
        {
            _accessory.Value = accessory;
        }

        public void Show(AccessoryEntity accessory)
        {
            Refresh(accessory);
            this.gameObject.SetActive(true);
        }
        
        public void Hide()
        {
            // Setting null also lets a later Show of the same accessory redraw, because the value
            // then changes from null back to the entity.
            _accessory.Value = null;
            this.gameObject.SetActive(false);
        }

        public void SetDetailButtonActive(bool isActive)
        {
            _detailButton.gameObject.SetActive(isActive);
        }
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Starts hidden; Show is what activates the panel.
            gameObject.SetActive(false);

            // ReactiveProperty pushes its current value on subscribe, so an accessory set before
            // deployment is drawn at once, and a null value is skipped.
            _accessory
                .Subscribe(accessory =>
                {
                    if (accessory == null)
                    {
                        return;
                    }

                    accessoryNameText.text = accessory.AccessoryName;
                    var iconSet = SingletonMonoBehaviour<UnitIconResourceCache>.Instance.UnitRarityIconSet;
                    rarityIcon.sprite = accessory.Rarity.GetIcon();

                    // Both plus roots are hidden first, so after the branch below exactly one of
                    // them is active: the max marker or the plus-level row.
                    reachPlusMaxTextRoot.gameObject.SetActive(false);
                    plusTextRoot.gameObject.SetActive(false);
                    
                    var plusValue = accessory.PlusValue.Value;
                    var maxPlusValue = accessory.MaxPlusValue;
                    
                    // At or above the cap, only the max marker shows, e.g. plus 5 with max 5.
                    if(maxPlusValue <= plusValue)
                        reachPlusMaxTextRoot.gameObject.SetActive(true);
                    else
                    {
                        var plusValueString = string.Format("+{0}", plusValue);
                        TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusMaxText);
                        TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusSlashLabel);
                        
                        // A zero or negative value loses its plus sign: 3 shows "+3", 0 shows "0",
                        // and -2 formats as "+-2" and becomes "-2".
                        if(plusValue <= 0)
                        {
                            plusValueString = plusValueString.Replace("+", "");
                            TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusValueText);
                        }
                        else
                        {
                            TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusValueText);
                        }
                        
                        
            
                        plusValueText.text = plusValueString;
                        plusMaxText.text = $"+{maxPlusValue}";

                        // The root width is the sum of the three labels' current widths, e.g. 30 +
                        // 10 + 30 gives 70.
                        plusTextRoot.SetWidthDelta(plusValueText.rectTransform.sizeDelta.x + plusSlashLabel.rectTransform.sizeDelta.x + plusMaxText.rectTransform.sizeDelta.x);
                        plusTextRoot.gameObject.SetActive(true);
                    }
            
                    hpPlusText.text = accessory.HitPoint.Value.ToString();
                    attackPlusText.text = accessory.Attack.Value.ToString();
                    defencePlusText.text = accessory.Defense.Value.ToString();
                    movePlusText.text = accessory.Activity.Value.ToString();
            
                    // The image is hidden and cleared until the lazy load calls back, so the
                    // previous accessory's picture is not left on screen while the new one loads.
                    accessoryImage.gameObject.SetActive(false);
                    accessoryImage.sprite = null;
                    accessoryImage.preserveAspect = true;
                    AccessoryStandImageSetting.CreateInstance(accessory.IconResourceId)
                        .LazyLoadTo(accessoryImage, true, image => accessoryImage.gameObject.SetActive(true));
                });

            _detailButton = detailButtonHolder.Deploy(this);
            // The handler reads _accessory.Value at click time, so the dialog always targets the
            // accessory currently shown, and it opens in editable mode.
            _detailButton.OnClick(button =>
            {
                var scene = deployer.SceneModel.Loader.GetComponentInParent<SceneRoot>();
                SceneModel.View.ShowDialog(new DetailDialogArgs()
                {
                    dataId = (long)_accessory.Value.PlayerAccessoryId,
                    playerUnitIdForAccessory = _accessory.Value.PlayerUnitId,
                    dataType = DetailDataType.PlayerAccessory,
                    editable = true
                });
            });
            return Task.CompletedTask;
        }
        public override void OnUndeploy()
        {
        }
    }
}
