/*
 * Confirmation panel for a skill-medal enhancement. OK opens a message dialog whose content is
 * built from the result prefab and named after the selected medal, and closing that dialog also
 * closes the enhance dialog. Cancel closes the enhance dialog at once.
 */
using Gemini.Party;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PartyEnhanceSkillMedalDialogConfirmPanel : DialogPanelBase<PartyEnhanceSkillMedalDialog, PartyEnhanceSkillMedalDialog.ShowParameter>
    {
        [SerializeField]
        private Button okButton;

        [SerializeField]
        private Button cancelButton;

        [SerializeField]
        private PartyEnhanceSkillMedalResultContent resultPrefab;
        [SerializeField]
        private List<Image> iconList;

        private GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity unit;

        /// <summary>
        /// Written by the owning dialog for each confirm request; 0 stands for the burst medal.
        /// </summary>
        internal int medalIndex = 0;

        public override bool UseDialogFrame => true;

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            base.Title = "スキルメダル強化確認";
            PartyPageModel partyModel = base.SceneModel.FindModel<PartyPageModel>();
            okButton.OnClick(delegate
            {
                // The second callback receives the content object and sets it up at display time,
                // so it uses medalIndex as it is then.
                SceneModel.View.ShowMessageDialog("スキルメダル強化結果", resultPrefab.gameObject, delegate
                {
                    partyModel.EnhancePanel.CloseDialog();
                }, delegate (GameObject obj, Action close)
                {
                    // Index 0 is the burst medal; other indexes are numbered medal skills.
                    string medalName = medalIndex == 0 ? "バーストメダル" : $"メダルスキル{medalIndex}";
                    obj.GetComponent<PartyEnhanceSkillMedalResultContent>().Init(medalName, 9, 10);
                });
            });
            // Cancel closes the whole enhance dialog rather than going back to the medal list.
            cancelButton.OnClick(delegate
            {
                partyModel.EnhancePanel.CloseDialog();
            });
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
