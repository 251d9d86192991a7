/*
 * Lists a unit's skill medals next to the unit's stand image. Deploy wires the close button and
 * gives each slot's enhance button a request for the confirm dialog. Load fades the stand image in
 * once it has loaded and fills each slot from the unit's usable medals, hiding slots that have no
 * medal.
 */
using Gemini.Party;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PartyEnhanceSkillMedalDialogPanel : DialogPanelBase<PartyEnhanceSkillMedalDialog, PartyEnhanceSkillMedalDialog.ShowParameter>
    {
        [SerializeField]
        public Button closeButton;
        [SerializeField]
        public Image characterImage;
        /// <summary>
        /// Fixed slots set in the inspector; their count caps how many medals are shown.
        /// </summary>
        [SerializeField]
        private MedalSkill[] medalSkills;

        private UnitEntity unit;

        public override bool UseDialogFrame => true;

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            PartyPageModel partyModel = base.SceneModel.FindModel<PartyPageModel>();
            closeButton.OnClick(delegate
            {
                partyModel.EnhancePanel.CloseDialog();
            });
            for (int i = 0; i < medalSkills.Length; i++)
            {
                // C# shares a for-loop variable across closures, so each handler needs its own
                // copy; without it, every button would send the final value.
                int medalIndex = i;
                medalSkills[medalIndex].enhanceButton.OnClick(delegate
                {
                    // The confirm panel keeps 0 for the burst medal and numbers the skill medals from 1.
                    partyModel.EnhancePanel.ShowSkillConfirmDialog(medalIndex + 1);
                });
            }
            // Unity UI draws children in sibling order, so the first sibling is drawn behind the
            // medal widgets.
            characterImage.transform.SetAsFirstSibling();
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }

        public void Load(UnitEntity unit)
        {
            // The image stays transparent until the lazy load finishes, so the previous unit's
            // picture is never shown in its place.
            characterImage.SetAlpha(0f);
            UnitStandImageSetting instance = UnitStandImageSetting.CreateInstance((long)unit.UnitId, 0);
            instance.LazyLoad(characterImage, true, (Image im) => {
                characterImage.SetAlpha(1f);
                    });
            // When the list is null the slots keep their previous state. With three slots and two
            // medals, slot three gets null and is hidden.
            if (unit.UsableSkillMedals != null)
            {
                for (int i = 0; i < medalSkills.Length; i++)
                {
                    medalSkills[i].Load((i < unit.UsableSkillMedals.Count) ? unit.UsableSkillMedals[i] : null);
                }
            }
        }


        [Serializable]
        private class MedalSkill
        {
            [SerializeField]
            public Button enhanceButton;

            [SerializeField]
            public Button detailButton;

            [SerializeField]
            public Text nameText;

            [SerializeField]
            public Text levelText;

            [SerializeField]
            public Text descriptionText;

            [SerializeField]
            public Image[] medalImages;

            /// <summary>
            /// A null medal hides every widget in the slot; otherwise the slot is shown and filled.
            /// </summary>
            public void Load(MedalEntity skillMedal)
            {
                if (skillMedal == null)
                {
                    SetActive(enabled: false);
                    return;
                }
                SetActive(enabled: true);
                nameText.text = skillMedal.Name;
                // The cap is fixed, so a level-5 medal reads "Lv.5/10".
                levelText.text = $"Lv.{skillMedal.Level}/{10}";
                SkillMedalImageSetting skillMedalImageSetting = SkillMedalImageSetting.CreateInstance(skillMedal.IconResourceId);
                // Every image in the slot loads the same icon from one setting instance.
                foreach (Image medalImage in medalImages)
                {
                    skillMedalImageSetting.LazyLoadTo(medalImage, true);
                }
            }

            /// <summary>
            /// Turns the whole slot on or off, including each medal image.
            /// </summary>
            public void SetActive(bool enabled)
            {
                enhanceButton.gameObject.SetActive(enabled);
                detailButton.gameObject.SetActive(enabled);
                nameText.gameObject.SetActive(enabled);
                levelText.gameObject.SetActive(enabled);
                descriptionText.gameObject.SetActive(enabled);
                Image[] array = medalImages;
                foreach (Image image in array)
                {
                    image.gameObject.SetActive(enabled);
                }
            }
        }
    }

    public class PartyEnhanceSkillMedalDialogArgs
    {
        public UnitEntity unit;

        public PartyEnhanceSkillMedalDialogArgs(UnitEntity unit)
        {
            this.unit = unit;
        }
    }
}
