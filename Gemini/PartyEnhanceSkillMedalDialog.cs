/*
 * Dialog that hosts a unit's skill-medal list panel and, on request, a confirmation panel.
 * OnDialogDeploy must run before OnDialogShow, because it deploys the list panel that Show loads
 * with the chosen unit. Confirmation requests arrive as medal indexes through the party model's
 * enhance panel stream.
 */
using Gemini.Party;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PartyEnhanceSkillMedalDialog : DialogComponentBase<PartyEnhanceSkillMedalDialog.ShowParameter>
    {
        [SerializeField]
        private PartyEnhanceSkillMedalDialogPanel dialogPanelPrefab;
        private PartyEnhanceSkillMedalDialogPanel _dialogPanel = null;
        [SerializeField]
        private PartyEnhanceSkillMedalDialogConfirmPanel confirmPanelPrefab;
        private PartyEnhanceSkillMedalDialogConfirmPanel _confirmPanel = null;

        protected override void OnDialogShow(ShowParameter param)
        {
            _dialogPanel.Load(param.unit);
        }

        protected override void OnDialogHide()
        {
        }

        protected override async Task OnDialogDeploy()
        {
            // An empty layout option, so the confirmation panel uses default margins.
            ListLayoutOption layoutOption = new ListLayoutOption();
            // The guard stops the list panel from being deployed again when the field is already
            // set.
            if (_dialogPanel == null)
            {
                _dialogPanel = await dialogPanelPrefab.Deploy(dialogPanelPrefab, this, new LayoutOption() { MarginLeft = 146, MarginTop = 91 });
            }
            // The confirm panel is deployed lazily on the first request and kept afterwards; each
            // request gives it the medal chosen.
            SceneModel.FindModel<PartyPageModel>().EnhancePanel.OnShowSkillConfirmDialog.Subscribe(async medalIndex =>
            {
                if (_confirmPanel == null)
                {
                    _confirmPanel = await confirmPanelPrefab.Deploy(confirmPanelPrefab, this, layoutOption);
                }
                // The confirmation panel reads this index only when OK is pressed, so the latest
                // request decides which medal it names.
                _confirmPanel.medalIndex = medalIndex;
            }).AddTo(this);
        }

        protected override void OnDialogUndeploy()
        {
        }

        /// <summary>
        /// The unit whose medals the list panel shows.
        /// </summary>
        public class ShowParameter
        {
            public UnitEntity unit;

            public ShowParameter(UnitEntity unit)
            {
                this.unit = unit;
            }
        }
    }
}
