/*
 * Raid defeat panel with two message lines and separate areas for item icons and reward-type
 * labels. On deploy it binds the cancel button to the OnClose delegate. AddItem places an icon and
 * its type label into their areas, and Clear destroys every child of both areas.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class RaidDefeatDialogPanel : DialogPanelBase<RaidDefeatDialog, RaidDefeatDialog.DialogArgs>
    {
        [SerializeField]
        private Text message1 = default;
        [SerializeField]
        private Text message2 = default;
        [SerializeField]
        private GameObject itemArea = default;
        [SerializeField]
        private GameObject rewardTypeArea = default;
        [SerializeField]
        private Button cancelButton = default;

        /// <summary>
        /// The owner assigns this; the bound cancel handler awaits it.
        /// </summary>
        public System.Func<Task> OnClose;

        public string Message1
        {
            get { return message1.text; }
            set { message1.text = value; }
        }

        public string Message2
        {
            get { return message2.text; }
            // A space is prepended, so the getter returns the text with that leading space.
            set { message2.text = " " + value; }
        }

        public override bool UseDialogFrame => true;

        private void Bind(SceneModel model)
        {
            cancelButton.OnCancel(async _ =>
            {
                await OnClose();
            });
        }

        public void AddItem(Transform icon, Transform type)
        {
            // Passing false to SetParent keeps local position, rotation and scale instead of world
            // values, so each child takes its place in the area's layout.
            icon.transform.SetParent(itemArea.transform, false);
            type.transform.SetParent(rewardTypeArea.transform, false);
        }

        public void Clear()
        {
            foreach (Transform child in itemArea.transform)
            {
                // Destroy is deferred to the end of the frame, so the children stay in the
                // hierarchy until then.
                Destroy(child.gameObject);
            }
            foreach (Transform child in rewardTypeArea.transform)
            {
                Destroy(child.gameObject);
            }
        }

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Bind(deployer.SceneModel);

            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
