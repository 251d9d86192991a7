/*
 * Shows a raid relief dialog through one static instance. ShowDialog deploys that instance through
 * the quest prefab cache only when none exists yet, then turns off the dimmer and calls Show.
 * OnDialogShow passes the title, raid and callback to the panel, which OnDialogDeploy creates
 * once. When the dialog is undeployed, the static reference is cleared, so the next ShowDialog
 * deploys a new dialog.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini {
	public class RaidReliefDialog : DialogComponentBase<RaidReliefDialog.DialogArgs> {

		private static RaidReliefDialog _dialogInstance;
		[SerializeField] private RaidReliefDialogPanel dialogPanelPrefab;
		private RaidReliefDialogPanel _dialogPanel;

		internal MonoBehaviour Parent {
			get { return Deployer as MonoBehaviour; }
		}

		public class DialogArgs {
			public string Title { get; private set; }
			public RaidQuestEntity Raid { get; private set; }
			/// <summary>
			/// The constructor does not set this, so callers assign it before showing. The panel
			/// awaits it after either relief button is pressed.
			/// </summary>
			internal Func<RaidReliefType, System.Threading.Tasks.Task> Callback { get; set; }

			public DialogArgs (RaidQuestEntity raid, string title) {
				Title = title;
				Raid = raid;
			}
		}

		public static async System.Threading.Tasks.Task ShowDialog (RaidReliefDialog.DialogArgs args, IDeployerComponent deployer) {
			if (_dialogInstance == null) {
				_dialogInstance = await SingletonMonoBehaviour<QuestComponentPrefabCache>.Instance.DeployRaidReliefDialog (deployer);
			}
			// The dimmer is turned off on every show, as well as at deploy, so a reused instance
			// also opens without it.
			_dialogInstance.Dimmer.Enabled = false;
			_dialogInstance.Show (args);
		}

		protected override void OnDialogShow (DialogArgs param) {
			_dialogPanel.Title = param.Title;
			_dialogPanel.Raid = param.Raid;
			_dialogPanel.Callback = param.Callback;
		}

		protected override void OnDialogHide () {
		}

		protected override async System.Threading.Tasks.Task OnDialogDeploy () {
			if (_dialogPanel == null) {
				_dialogPanel = await dialogPanelPrefab.Deploy<RaidReliefDialogPanel> (dialogPanelPrefab, this, new LayoutOption ());
			}
			Dimmer.Enabled = false;
		}

		protected override void OnDialogUndeploy () {
			_dialogInstance = null;
		}
	}
}
