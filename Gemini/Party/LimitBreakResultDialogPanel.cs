/*
 * Fills the limit-break result dialog with the after unit's stand image, the gold cost, the level
 * cap and slot change, and the name. It also lights the uncap markers, an effect, a jingle and a
 * voice line chosen by the previous uncap count. OnPanelDeploy blanks the texts and wires the
 * close button. Refresh stores the parameter that the close handler reads later, so the handler
 * depends on Refresh having run first. Closing hides the parent dialog, then reports the after
 * unit to the page's limit-break model as completed.
 */
using System;
using System.Threading.Tasks;
using ServerProvider = GeServerAgent.ServerProvider;
using UnityEngine;
using GeServerAgent.Model.Service;
using GeServerAgent.Utility;
using UnityEngine.UI;
using Gemini.Resource.Sound;
using Gemini.Resource.Cache;
using Gemini.Party;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Party
{
    public class LimitBreakResultDialogPanel : DialogPanelBase<LimitBreakResultDialog, LimitBreakResultDialog.ShowParameter>
    {
        [SerializeField] private Image characterImage = null;
        [SerializeField] private GameObject limitBreakEffect = null;

        [SerializeField] private Text goldValue = null;
        [SerializeField] private Text maxLevelValue = null;
        [SerializeField] private Text slotValue = null;
        [SerializeField] private Text UnitName = null;
        [SerializeField] private Button closeButton = null;
        [SerializeField] private Image[] uncapImages = null;

        private LimitBreakResultDialog.ShowParameter _parameter;

        public override bool UseDialogFrame => true;

        /// <summary>
        /// Texts are cleared so that no values from an earlier result show before Refresh fills
        /// them.
        /// </summary>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = null;
            goldValue.text = string.Empty;
            maxLevelValue.text = string.Empty;
            slotValue.text = string.Empty;
            UnitName.text = string.Empty;

            closeButton.OnClick(_ =>
            {
                var partyModel = SceneModel.FindModel<PartyPageModel>(); 
                _parentDialog.Hide();
                partyModel.LimitBreakPanel.CompleteLimitBreak(_parameter.After);
            });
            return Task.CompletedTask;
        }

        public async Task Refresh(LimitBreakResultDialog.ShowParameter parameter)
        {
            _parameter = parameter;
            
            characterImage.gameObject.SetActive(false);
            // The stand image always uses variation 0, and stays hidden during the asynchronous
            // load.
            var standSetting = UnitStandImageSetting.CreateInstance(_parameter.After.UnitId, 0);
            var sprite = await standSetting.Load(true);
            characterImage.sprite = sprite;
            var spriteTransform = characterImage.GetComponent<RectTransform>();
            // Width is the rect height times the texture's aspect ratio; a height of 600 with a
            // 512×1024 texture gives a width of 300.
            spriteTransform.SetWidth(spriteTransform.rect.height * characterImage.sprite.texture.width / characterImage.sprite.texture.height);
            var resourceViewSetting = ServerProvider.Model.Resource.GetUnitResourceViewSetting(_parameter.After.UnitId);
            // The view-setting adjustment is applied only when the resource model has a setting
            // for this unit.
            if(null != resourceViewSetting)
            {
                ImageUtility.SetStandImage(characterImage, sprite, resourceViewSetting);
            }
            characterImage.SetAlpha(1.0f);
            characterImage.gameObject.SetActive(true);

            var breakedUncapEntity = LimitBreakService.Instance.GetBreakedUncapEntity(_parameter.Before);
            goldValue.text = breakedUncapEntity.Gold.ToString();
            // A before cap of 40 with an after level 40 and cap 50 shows "40 → 40/50", with only
            // the 50 highlighted.
            maxLevelValue.text = string.Format("{0} → {1}/<color=#FFEB0DFF>{2}</color>", _parameter.Before.MaxLevel, _parameter.After.Level, _parameter.After.MaxLevel);
            slotValue.text = string.Format("{0} → {1}/<color=#FFEB0DFF>{2}</color>", _parameter.Before.SlotCount, _parameter.After.SlotCount, 5);
            UnitName.text = _parameter.Before.UnitName.ToString();

            // Lights markers up to the new uncap count: a before count of 1 activates indices 0
            // and 1. This needs at least four images in uncapImages.
            for (var i = 0; i < 4; i++)
            {
                uncapImages[i].gameObject.SetActive(i < _parameter.Before.UncapCount + 1);
            }
            limitBreakEffect.SetActive(true);
            AudioManager.Instance.PlayJingle("se_806.mp3");
            
            // A before uncap count of 0, 1 or 2 plays the LimitBreak1, LimitBreak2 or LimitBreak3
            // voice; any other count plays no voice.
            switch (_parameter.Before.UncapCount)
            {
                case 0:
                    VoiceSetting voiceLimitBreak1 = VoiceSetting.CreateInstance(_parameter.Before.UnitId.ToString(), VoiceType.LimitBreak1);
                    voiceLimitBreak1.PlayVoice();
                    break;
                case 1:
                    VoiceSetting voiceLimitBreak2 = VoiceSetting.CreateInstance(_parameter.Before.UnitId.ToString(), VoiceType.LimitBreak2);
                    voiceLimitBreak2.PlayVoice();
                    break;
                case 2:
                    VoiceSetting voiceLimitBreak3 = VoiceSetting.CreateInstance(_parameter.Before.UnitId.ToString(), VoiceType.LimitBreak3);
                    voiceLimitBreak3.PlayVoice();
                    break;
                default:
                    break;
            }
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
