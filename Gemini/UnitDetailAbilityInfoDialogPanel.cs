/*
 * Dialog showing an ability's name and description, with a close button and an optional dimmer
 * that both invoke OnClickClose. Callers fill the text, call Bind and then set OnClickClose. The
 * handlers read the property at click time, so setting it after Bind still works.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class UnitDetailAbilityInfoDialogPanel : DeployableComponentBase
    {
        [SerializeField] private Text abilityNameText;
        [SerializeField] private Button closeButton;
        [SerializeField] private Text descriptionText;
        [SerializeField] private Button dimmerButton;

        public Action OnClickClose { get; set; }

        public void Bind()
        {
            closeButton.OnClick((_) =>
            {
                OnClickClose?.Invoke();
            });

            // The null check lets a panel prefab come without a dimmer button.
            if (null != dimmerButton)
            {
                dimmerButton.OnClick((_) =>
                {
                    OnClickClose?.Invoke();
                });
            }
        }
        
        public void AddAbilityDescriptionText(AbilityEntity abilityEntity)
        {
            abilityNameText.text = abilityEntity.Name;
            // Without a top-level description, the text joins every spec description, each
            // followed by a newline; two specs A and B give "A\nB\n".
            if (string.IsNullOrEmpty(abilityEntity.Description))
            {
                descriptionText.text = "";
                // 複数
                foreach (var spec in abilityEntity.GetAllSpecs())
                {
                    descriptionText.text += spec.Description + "\n";
                }
            }
            else
            {
                descriptionText.text = abilityEntity.Description;
            }
        }

        public override System.Threading.Tasks.Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
