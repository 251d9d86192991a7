/*
 * Shows a stage's details together with its drop list. ShowDialog deploys the dialog through
 * DialogPrefabCache, then fetches the stage's drops from CommonQuestService by quest type and
 * stage id and stores them. After that it shows the dialog and awaits the panel's display of the
 * stage. The panel is created once per deployment, and undeploy clears both the panel and the
 * drops.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using UnityEngine;
using Gemini.Resource.Cache;

namespace Gemini
{
	public class StageInfoDialog : DialogComponentBase<StageInfoDialog.DialogParameter>
	{
		public class DialogParameter
		{
			public QuestStageEntity QuestStage;
			public DialogParameter(QuestStageEntity questStage)
			{
                this.QuestStage = questStage;
			}
		}

		[SerializeField]
        StageInfoDialogPanel panelPrefab;
        StageInfoDialogPanel _panel;

		List<StageDropItemEntity> stageDrops;
        public List<StageDropItemEntity> StageDrops => stageDrops;

        public static async Task<StageInfoDialog> ShowDialog(DialogParameter param, IDeployerComponent deployer)
		{
            var dialogInstance = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployStageInfoDialog(deployer, null);
            // The drops are fetched before Show, so StageDrops is already filled when the panel
            // displays the stage.
            dialogInstance.stageDrops = await CommonQuestService.Instance.GetStageInfo(param.QuestStage.QuestType, param.QuestStage.StageId);

            dialogInstance.Show(param);
            await dialogInstance.Refresh(param);
			return dialogInstance;
        }

		async Task Refresh(DialogParameter param)
		{
			// If no panel was deployed, the refresh does nothing and ShowDialog still returns the
			// instance.
			if (_panel != null)
			{
                await _panel.Show(param.QuestStage);
            }
        }

        protected override void OnDialogShow(DialogParameter param)
        {
		}

		protected override void OnDialogHide()
		{
            // Hiding only deactivates the object; the panel and drops are kept until undeploy.
            gameObject.SetActive(false);
        }

        protected override async Task OnDialogDeploy()
        {
			if (_panel == null) {
                _panel = await panelPrefab.Deploy(panelPrefab, this, new LayoutOption());
				// The panel is resized here once, right after it is created.
				ScreenUtil.TryResizeForWiderScreen(_panel.transform);
			}
        }

        protected override void OnDialogUndeploy()
        {
			_panel = null;
            stageDrops = null;
        }
	}
}
