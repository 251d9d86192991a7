/*
 * A deployable dialog that shows a reward name with a complete-reward notice, and reports its
 * close button through the OnClickClose callback, which is bound on each deploy.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.PanelMission
{
    /// <summary>
    /// コンプリート報酬獲得案内ダイアログ
    /// </summary>
    public class PanelMissionCompletedDialogPanel : DeployableComponentBase
    {
        [SerializeField] private Button closeButton;
        [SerializeField] private Text descriptionText;

        public Action OnClickClose { get; set; }

        public void SetDescriptionText(string description)
        {
            // For a description "X", the text is the reward-name label, X, a line break, then the
            // notice.
            descriptionText.text = "報酬名 " + description + "\n" + "コンプリート報酬を受け取れます";
        }

        private void Bind()
        {
            closeButton.OnClick(_ =>
            {
                OnClickClose?.Invoke();
            });
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind();
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
