/*
 * Shows one ability's name and description on an icon and forwards presses of its detail button to
 * the detailClick callback. Refresh fills both texts and then calls Bind, so the button is hooked
 * up each time an ability is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using System.Linq;
using System;
using GeServerAgent.Utility;

namespace Gemini
{
    [ExecuteInEditMode]
    public class AbilityIcon : IconBase
    {
        public enum AbilityType
        {
            None,
            Unit,
            Accessory,
        }

        [SerializeField]
        Text titleText;
        [SerializeField]
        Text descriptionText;


        [SerializeField]
        Button detailButton;

        [SerializeField]
        UnitDetailAbilityInfoDialogPanel unitDetailAbilityInfoDialogPanelPrefab;

        public Action detailClick;

        AbilityType abilityType;

        public AbilityType IconAbilityType { get => abilityType; set => abilityType = value; }

        public void Refresh(AbilityEntity ability)
        {
            titleText.text = ability.Name;
            // When the ability has no description of its own, the text is built from its specs'
            // descriptions, one per line. With no specs, the text stays empty.
            if (string.IsNullOrEmpty(ability.Description))
            {
                descriptionText.text = "";
                var specs = ability.GetAllSpecs();
                if (specs.Any())
                {
                    descriptionText.text = string.Join("\n", specs.Select(s => s.Description).ToList());
                }
            }
            else
            {
                descriptionText.text = ability.Description;
            }

            Bind();
        }

        public void Bind()
        {
            detailButton.OnClick(_ =>
            {
                // detailClick is read at press time, so a callback assigned after Bind still runs,
                // and a null callback is skipped.
                detailClick?.Invoke();
            });
        }

        protected override void OnSelect() { }
        protected override void OnUnselect() { }
    }
}
