/*
 * A deployable dialog that shows a mission's title, description and reward, and passes its OK and
 * Cancel clicks to the OnClickOK and OnClickCancel callbacks the caller assigns. SetMissionText
 * and SetReward fill the content. Each deploy binds the buttons. On the first deploy only, it also
 * adds a dimmer whose click undeploys the dialog.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.PanelMission
{
    public class PanelMissionChallengeDialogPanel : DeployableComponentBase
    {
        [SerializeField] private Text missionTitleText;
        [SerializeField] private Text missionDecriptionText;
        [SerializeField] private Text itemNameText;
        [SerializeField] private RewardIcon rewardIcon;
        [SerializeField] private Button okButton;
        [SerializeField] private Button cancelButton;

        private DialogDimmerButton _dimmer;

        public Action OnClickOK { get; set; }

        public Action OnClickCancel { get; set; }

        public void SetMissionText(string missionTitle, string missionDescription)
        {
            missionTitleText.text = missionTitle;
            missionDecriptionText.text = missionDescription;
        }

        public void SetReward(RewardEntity reward)
        {
            itemNameText.text = reward.Label;
            rewardIcon.Load(reward);
        }

        private void Bind()
        {
            okButton.OnClick(_ =>
            {
                // Both handlers null-check the callback, so a click with no callback assigned does
                // nothing.
                OnClickOK?.Invoke();
            });

            cancelButton.OnClick(_ =>
            {
                OnClickCancel?.Invoke();
            });
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind();

            if (null == _dimmer)
            {
                // At sibling index 1 the dimmer draws above the first child and beneath every
                // later one. It is kept in _dimmer, so a later deploy reuses it instead of
                // creating another.
                _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                _dimmer.transform.SetSiblingIndex(1);
                _dimmer.OnClick = () => { Undeploy(true); };
            }
        }

        public override void OnUndeploy()
        {
        }
    }
}
