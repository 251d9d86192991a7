/*
 * Panel that shows the party being copied and its destination parties, then performs the copy.
 * Deploy fills the source labels from the active party, builds a grid icon list and wires the
 * buttons. After that, each new value the owning dialog assigns to Param replaces the destination
 * list and rebuilds the icons. OK sends the active party number and the current destination list
 * to the party model. Only after that completes does it call the caller's OnConfirm and hide.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Party;
using ServerProvider = GeServerAgent.ServerProvider;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Gemini.Party
{
    public class
        PartyCopyConfirmDialogPanel :
            DialogPanelBase<PartyCopyConfirmDialog,
                PartyCopyConfirmDialog.ShowParameter>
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
        private PartyCopyPartyIcon partyIconPrefab;

        [SerializeField]
        private GameObject partyIconParent;

        private CommonIconList list;
        /// <summary>
        /// The dialog sets this on every show. The subscription in Bind skips the value current at
        /// subscribe time, so only later assignments rebuild the icons.
        /// </summary>
        public ReactiveProperty<PartyCopyConfirmDialog.ShowParameter> Param = new ReactiveProperty<PartyCopyConfirmDialog.ShowParameter>();

        public override bool UseDialogFrame => true;

        /// <summary>
        /// These are the destination numbers sent to the copy call. The field is replaced by
        /// reference whenever a non-null list arrives through Param.
        /// </summary>
        private List<int> dstPartyNumbers = new List<int>();

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "コピー確認";
            var activeParty = ServerProvider.Model.Party.GetParty(
                ServerProvider.Model.Party.ActivePartyNumber);
            originalPartyNumber.text = activeParty.PartyNumber.Value.ToString();
            originalPartyName.text = activeParty.Name;

            var listLayoutOption = new ListLayoutOption
            {
                Width = 472,
                MarginTop = 0,
                MarginLeft = -472,
                Height = 163,
                UseCenterAnchor = true,
                SpacingScrollbarForSide = 8,
                BodyType = BodyType.GridLayoutGroup
            };
            list = await ListPrefabCache.Instance.CommonIconListPrefab.Deploy(
                ListPrefabCache.Instance.CommonIconListPrefab, this, listLayoutOption,
                partyIconParent.transform);
            // The grid's padding and spacing are overridden right after the shared list prefab is
            // deployed under partyIconParent.
            list.ListBody.GridLayoutGroup.padding = new RectOffset(20, 0, 17, 17);
            list.ListBody.GridLayoutGroup.spacing = new Vector2(12, 11);
            Bind();
        }

        private void Bind()
        {
            cancelButton.OnClick(button =>
            {
                _parentDialog.Hide();
            });
            okButton.OnClick(async button =>
            {
                try
                {
                    // If the copy throws, OnConfirm and Hide are skipped, the dialog stays open
                    // and the exception goes to the shared handler.
                    await ServerProvider.Model.Party.CopyParties(
                        ServerProvider.Model.Party.ActivePartyNumber, dstPartyNumbers);
                    Param.Value.OnConfirm();
                    _parentDialog.Hide();
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            });
            Param
            .SkipLatestValueOnSubscribe()
            .Subscribe(p =>
            {
                SetDstPartyNumbers(p.SelectedPartyNumbers);
            });
        }

        public void SetDstPartyNumbers(List<int> partyNumbers)
        {
            // A null list leaves the previous destinations and icons unchanged.
            if (partyNumbers == null)
            {
                return;
            }
            dstPartyNumbers = partyNumbers;
            CreatePartyIcons(dstPartyNumbers);
        }

        public void CreatePartyIcons(List<int> partyNumbers)
        {
            // Clearing first means each call shows only the given numbers. For example, passing
            // [2, 4] after [3] yields two icons, not three.
            list.Clear();

            foreach (int partyNumber in partyNumbers)
            {
                var party = ServerProvider.Model.Party.GetParty(partyNumber);
                var partyIcon = UnityEngine.Object.Instantiate(partyIconPrefab);
                partyIcon.Initialize(partyNumber, party.Name);
                // Each icon is keyed by its party number as a string.
                list.AddIcon<PartyCopyPartyIcon>(partyIcon, partyNumber.ToString());
            }
        }

        protected override void OnPanelUndeploy()
        {
        }
    }
}
