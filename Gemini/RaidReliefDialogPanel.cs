/*
 * Offers two relief choices for a raid: Take for all members, and TakeFollow for friends. Each
 * button handler calls RequestRelief on the raid unless IsUnSummonQuest is set, then hides the
 * parent dialog and awaits Callback with the chosen type. Any exception goes to the shared
 * ExceptionHandler. RaidReliefDialog sets Raid and Callback before the dialog appears.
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
	public class RaidReliefDialogPanel : DialogPanelBase<RaidReliefDialog, RaidReliefDialog.DialogArgs> {
		public override bool UseDialogFrame { get { return true; } }

		[SerializeField] private Button allMembers;
		[SerializeField] private Button friend;

		public Func<RaidReliefType, System.Threading.Tasks.Task> Callback { get; set; }
		public RaidQuestEntity Raid { get; set; }

		protected override System.Threading.Tasks.Task OnPanelDeploy (IDeployerComponent deployer, LayoutOption layoutOption) {
			allMembers.OnClick (async (Button button) => {
				try {
					if(!Raid.IsUnSummonQuest) { await Raid.RequestRelief (RaidReliefType.Take); }
					// Hide runs before the callback, so the dialog is already closed while the
					// callback runs. If RequestRelief throws, the dialog stays open and the
					// callback is skipped.
					_parentDialog.Hide ();
		    		await Callback(RaidReliefType.Take);
				} catch (Exception e) {
					SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle (e);
				}
			});
			friend.OnClick (async (Button button) => {
				try {
					if (!Raid.IsUnSummonQuest) { await Raid.RequestRelief (RaidReliefType.TakeFollow); }
					_parentDialog.Hide ();
		    		await Callback(RaidReliefType.TakeFollow);
				} catch (Exception e) {
					SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle (e);
				}
			});
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected override void OnPanelUndeploy () {
		}
	}
}
