/*
 * Shows squad details in one of two ways. The argument path deploys the dialog through
 * DialogPrefabCache on every ShowDialog call and calls Show, so OnDialogShow loads the panel at
 * the index in the args. The guest path shows the instance on the page dialog view layer,
 * activates it and loads the guest squad straight into the panel. The panel is deployed only once
 * and scaled on screens wider than 16:9. Hiding the dialog clears the static instance, and
 * undeploying it clears the panel.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini {
	public class SquadDetailDialog : DialogComponentBase<SquadDetailDialog.DialogArgs> {

		private static SquadDetailDialog _dialogInstance;

		public class DialogArgs {
            /// <summary>部隊パーティー番号</summary>
			public int partyNumber;
            /// <summary>部隊インデックス</summary>
			public int index;
            /// <summary>ステージに表示する部隊一覧</summary>
            public List<StageSquadEntity> stageSquads = null;
			public Action<SquadEntity, long, Dictionary<int, long?>> changeBattleFormation;
			/// <summary>
			/// squadNumber is 1-based and becomes a 0-based index, so squad 3 gives index 2. A
			/// partyNumber of 99 makes the panel load guest squads instead of a party.
			/// </summary>
			public DialogArgs (int partyNumber, int squadNumber, Action<SquadEntity, long, Dictionary<int, long?>> changeBattleFormation = null) {
				this.partyNumber = partyNumber;
				index = squadNumber - 1;
				this.changeBattleFormation = changeBattleFormation;
			}
            /// <summary>
            /// This constructor leaves partyNumber at 0 and changeBattleFormation null. A non-null
            /// stageSquads is what makes the panel take the stage path.
            /// </summary>
            public DialogArgs(int index, List<StageSquadEntity> stageSquads)
            {
                this.index = index;
                this.stageSquads = stageSquads;
            }
		}

		[SerializeField] private SquadDetailDialogPanel dialogPanelPrefab;
		private SquadDetailDialogPanel _dialogPanel;

		public static async Task ShowDialog (DialogArgs args, IDeployerComponent deployer) {
			_dialogInstance = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeploySquadDetailDialog (deployer);
			_dialogInstance.Show (args);
		}

		/// <summary>
        /// ゲストの部隊を表示する
        /// </summary>
        /// <param name="guestSquad"></param>
        /// <param name="deployer"></param>
		public static async Task ShowDialog(GuestSquadEntity guestSquad, IDeployerComponent deployer)
		{
			_dialogInstance = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeploySquadDetailDialog(deployer);
			// This goes through the page dialog view layer instead of Show(args), so no DialogArgs
			// are supplied for this path.
			SingletonMonoBehaviour<DialogPrefabCache>.Instance.GetPageDialogViewLayer().Show(_dialogInstance);
            _dialogInstance.gameObject.SetActive(true);
			_dialogInstance.ShowGuestSquad(guestSquad);
		}

		private void ShowGuestSquad(GuestSquadEntity guestSquad)
		{
			_dialogPanel?.Load(guestSquad);
			_dialogPanel.gameObject.SetActive(true);
		}

		protected override void OnDialogShow (DialogArgs param) {
			_dialogPanel?.Load (param.index, param);
		}

		protected override void OnDialogHide () {
			_dialogInstance = null;
		}

		protected override async Task OnDialogDeploy () {

			if (null == _dialogPanel) {
				// The left margin of -530 is half the 1060 width, so with the center anchor the
				// panel sits centered horizontally.
				_dialogPanel = await dialogPanelPrefab.Deploy<SquadDetailDialogPanel>(
					dialogPanelPrefab,
					this,
                    new LayoutOption
                    {
                        UseCenterAnchor = true,
                        MarginLeft = -530,
                        Width = 1060,
                        Height = 720
                    }
                );
                // For example, a 2340x1080 screen is wider than 16:9, so the panel gets the
                // wide-screen scale. A 1920x1080 screen keeps the default scale.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    _dialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                }
			}
		}

		protected override void OnDialogUndeploy () {
			_dialogPanel = null;
		}
	}
}
