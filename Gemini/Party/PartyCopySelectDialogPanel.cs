/*
 * Panel that lists the party slots as toggle buttons, letting the player pick where the active
 * party is copied. Deploy labels the source, initializes one button per serialized entry with the
 * active party's button disabled, and keeps OK off until some button is on. OK collects the
 * selected numbers, checks whether party 1 may receive the copy, then opens the confirmation
 * dialog. When that dialog confirms, the caller's OnConfirm runs and this dialog hides as well.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Party;
using GeServerAgent.Security;
using ServerProvider = GeServerAgent.ServerProvider;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static Gemini.Party.PartyCopySelectPartyNumberButton;

#endregion

namespace Gemini.Party
{
    public class
        PartyCopySelectDialogPanel :
            DialogPanelBase<PartyCopySelectDialog,
                PartyCopySelectDialog.ShowParameter>
    {
        [SerializeField]
        private Button cancelButton;

        [SerializeField]
        private Button okButton;

        [SerializeField]
        private Text originalPartyNumber;

        [SerializeField]
        private Text originalPartyName;

        [SerializeField]
        private List<PartyCopySelectPartyNumberButton> partyList;

        public override bool UseDialogFrame => true;
        public ReactiveProperty<PartyCopySelectDialog.ShowParameter> Param = new ReactiveProperty<PartyCopySelectDialog.ShowParameter>();
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "コピー先選択";
            var activeParty = ServerProvider.Model.Party.GetParty(
                ServerProvider.Model.Party.ActivePartyNumber);
            originalPartyNumber.text = activeParty.PartyNumber.Value.ToString();
            originalPartyName.text = activeParty.Name;
            // OK starts disabled. The OnSelected subscriptions in Bind enable it again whenever at
            // least one button is on.
            okButton.interactable = false;
            for (int i = 0; i < partyList.Count; i++)
            {
                // The button at index i stands for party i + 1, so a list of five buttons covers
                // parties 1 to 5.
                var party = ServerProvider.Model.Party.GetParty(i + 1);
                partyList[i].Initialize(party.PartyNumber, party.Name, party.PartyNumber == ServerProvider.Model.Party.ActivePartyNumber);
            }

            Bind();
            return Task.CompletedTask;
        }

        private void Bind()
        {
            cancelButton.OnClick(button =>
            {
                _parentDialog.Hide();
            });
            okButton.OnClick(async button =>
            {
                var selectedPartyNumbers = partyList
                    .Where(p => p.IsSelected())
                    .Select(p => p.Model.PartyNumber)
                    .ToList();
                // With nothing selected, no confirmation dialog is opened.
                if (selectedPartyNumbers.Count == 0)
                {
                    return;
                }

                // Party 1 is accepted as a destination only when the active party has a first
                // squad holding at least one unit ID with a value. Otherwise a message is shown
                // and nothing proceeds.
                if (selectedPartyNumbers.Contains(1))
                {
                    var squads = ServerProvider.Model.Party.GetSquads(ServerProvider.Model.Party.ActivePartyNumber);
                    if (squads.Count == 0 ||
                        squads.First().SquadPlayerUnitIds.Where(e => e.Value.HasValue).Count() == 0)
                    {
                        SceneModel.View.ShowMessageDialog("確認", $"第1部隊にユニットが編成されていないため、\n第1パーティーにコピーすることができません。\nコピー先を選択しなおしてください。",
                        () => { });
                        return;
                    }
                }

                // The confirmation dialog performs the actual copy. Its OnConfirm chains to this
                // dialog's caller and then hides this dialog, so both close after a successful
                // copy.
                var panel = await SingletonMonoBehaviour<PartyPagePrefabCache>.Instance.DeployPartyCopyConfirmDialogPrefab(this);
                panel.Show(new PartyCopyConfirmDialog.ShowParameter
                {
                    SelectedPartyNumbers = selectedPartyNumbers,
                    OnConfirm = () =>
                    {
                        Param.Value.OnConfirm();
                        _parentDialog.Hide();
                    },
                    OnCancel = () => { }
                });
            });
            foreach (var party in partyList)
            {
                // The result is recomputed over all buttons on every toggle rather than taken from
                // the emitted flag, so OK reflects the whole selection.
                party.OnSelected.Subscribe(_ =>
                {
                    okButton.interactable = partyList.Any(p => p.IsSelected());
                });
            }
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
