/*
 * Shows the result of a limit break inside an EvolutionResultDialog. It displays a stand image of
 * the unit after the change, the gold cost, the level cap and slot count before and after, and the
 * unit name. OnPanelDeploy must run before Refresh, because Refresh assigns a click handler to the
 * dimmer that deploy creates. The close button and the dimmer both tell the page's limit-break
 * model to refresh with the new unit, then hide the parent dialog.
 */
using System;
using System.Threading.Tasks;
using ServerProvider = GeServerAgent.ServerProvider;
using UnityEngine;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using Gemini.Party;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Entity.Define;
using UniRx;

namespace Gemini.Party
{
    public class EvolutionResultPanel : DialogPanelBase<EvolutionResultDialog, EvolutionResultDialog.ShowParameter>
    {
        [SerializeField] private Image characterImage = null;
        [SerializeField] private GameObject limitBreakEffect = null;

        [SerializeField] private Text goldValue = null;
        [SerializeField] private Text maxLevelValue = null;
        [SerializeField] private Text slotValue = null;
        [SerializeField] private Text UnitName = null;
        [SerializeField] private Button closeButton = null;
        [SerializeField] private Image[] uncapImages = null;

        private CompositeDisposable disposable = null;
        private DialogDimmerButton _dimmer;

        private UnitEntity afterUnit;
        public override bool UseDialogFrame => true;

        /// <summary>
        /// Clears the title and deploys the dimmer only once. Later deploys reuse the same dimmer,
        /// so its click handler is whichever one Refresh assigned last.
        /// </summary>
        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = null;
            if (null == _dimmer)
            {
                _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                _dimmer.Enabled = true;
            }
        }

        /// <summary>
        /// The image stays hidden while its sprite loads asynchronously. The stand image variation
        /// comes from the current uncap entity of the after unit, or 0 when there is none.
        /// </summary>
        public async Task Refresh(UnitEntity before, UnitEntity after,PartyPageModel model)
        {
            characterImage.gameObject.SetActive(false);

            var uncap = LimitBreakService.Instance.GetCurrentUncapEntity(after);
            var variationNumber = uncap == null ? 0 : uncap.VariationNumber;

            var standSetting = UnitStandImageSetting.CreateInstance(after.UnitId, variationNumber);
            characterImage.sprite = await standSetting.Load(true);
            var resourceViewSetting = ServerProvider.Model.Resource.GetUnitResourceViewSetting(after.UnitId);
            ImageUtility.SetStandImage(characterImage, characterImage.sprite, resourceViewSetting);
            characterImage.SetAlpha(1.0f);
            characterImage.gameObject.SetActive(true);

            // Gold is read from the uncap entity looked up for the before unit, not the after
            // unit.
            var breakedUncapEntity = LimitBreakService.Instance.GetBreakedUncapEntity(before);
            goldValue.text = breakedUncapEntity.Gold.ToString();
            // Rich text: a before cap of 40 with an after level 40 and cap 50 gives "40 → 40/50",
            // with the last two numbers highlighted.
            maxLevelValue.text = string.Format("{0} → <color=#FFEB0DFF>{1}</color>/<color=#FFEB0DFF>{2}</color>", before.MaxLevel, after.Level, after.MaxLevel);
            slotValue.text = string.Format("{0} → <color=#FFEB0DFF>{1}</color>/{2}", before.SlotCount, after.SlotCount, 5);
            UnitName.text = before.UnitName.ToString();

            for (int i = 0; i < 4; i++)
            {
                uncapImages[i].gameObject.SetActive(i < 4);
            }
            VoiceSetting voice = VoiceSetting.CreateInstance(before.UnitId.ToString(), VoiceType.LimitBreak);
            voice.PlayVoice();
            
            // Both handlers pass the after unit, so the limit-break list is refreshed with the new
            // state before the dialog hides.
            closeButton.OnClick(_ =>
            {
                model.LimitBreakPanel.RefreshUnits(after);
                this._parentDialog.Hide();
            });
            
            _dimmer.OnClick = () =>
            {
                model.LimitBreakPanel.RefreshUnits(after);
                this._parentDialog.Hide();
            };
        }
        
        protected override void OnPanelUndeploy()
        {
        }
    }
}
