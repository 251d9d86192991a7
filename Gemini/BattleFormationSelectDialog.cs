/*
 * Shows the battle formation selection dialog for a squad. ShowDialog deploys the dialog from
 * DialogPrefabCache, keeps it in a static field and shows it. The show hook only pushes the
 * arguments into a subject. The deploy hook subscribes to that subject, so each show refreshes the
 * panel asynchronously, and then deploys the panel if none is held.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class BattleFormationSelectDialog : DialogComponentBase<BattleFormationSelectDialog.DialogArgs>
    {
        /// <summary>
        /// Carries the squad to show and the callback that receives the chosen result.
        /// </summary>
        public class DialogArgs
        {
            public SquadEntity Squad { get; private set; }
            public Action<DialogResult> OnOk { get; private set; }

            public DialogArgs(SquadEntity squad, Action<DialogResult> onOk)
            {
                Squad = squad;
                OnOk = onOk;
            }
        }

        public class DialogResult
        {
            public long battleFormationId;
            public System.Collections.Generic.Dictionary<int, long?> playerUnitIdMap;
        }

        [SerializeField] private Gemini.BattleFormationSelectDialogPanel dialogPanelPrefab;

        private Gemini.BattleFormationSelectDialogPanel _dialogPanel;

        private static BattleFormationSelectDialog _dialogInstance;
        /// <summary>
        /// Relays show arguments to the subscription made in OnDialogDeploy. As a UniRx Subject it
        /// keeps no past values, so a show pushed before that subscription exists reaches no one.
        /// </summary>
        public UniRx.Subject<BattleFormationSelectDialog.DialogArgs> _onDialogShow = new UniRx.Subject<BattleFormationSelectDialog.DialogArgs>();


        public static async Task ShowDialog(DialogArgs args, IDeployerComponent deployer)
        {
            _dialogInstance = await DialogPrefabCache.Instance.DeployBattleFormationSelectDialog(deployer);

            _dialogInstance.Show(args);
        }

        public Action<DialogResult> OnOk;

        protected override void OnDialogShow(DialogArgs param)
        {
            _onDialogShow.OnNext(param);

        }

        protected override void OnDialogHide()
        {
            _dialogInstance = null;
        }

        protected override async Task OnDialogDeploy()
        {
            _onDialogShow
            .Subscribe(async param =>
            {
            // The subscriber is an async lambda that nothing awaits, so failures from Refresh are
            // handed to ExceptionHandler here instead of propagating.
            try
            {
                await _dialogPanel?.Refresh(param);
            }
            catch (System.Exception err)
            {
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(err);
            }
            })
            .AddTo(this);

            if (null == _dialogPanel)
            {
                // Deployed only when no panel is held; OnDialogUndeploy clears the field so that
                // the next deploy creates the panel again.
                _dialogPanel = await Deploy(dialogPanelPrefab, this);
            }
        }

        protected override void OnDialogUndeploy()
        {
            _dialogPanel = null;
        }
    }
}
