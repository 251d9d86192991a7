/*
 * Wires the party edit screen's models to its views: the edit model's tab mode drives the panel
 * mode, list-header buttons set that tab mode, and each squad stream redraws its squad panel.
 * Guardian refresh and update events reload every squad of the given party from PartyService and
 * push them into the squad panels by index. Accessory changes redraw only the icons that show the
 * changed unit. Bind must be called once after construction, because the constructor only stores
 * references.
 */
using UnityEngine;
using Gemini;
using System;
using System.Collections.Generic;
using Gemini.Party;
using UniRx;
using GeServerAgent.Model.Service;

using static System.String;

using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Security;
using System.Linq;

namespace Gemini.Party
{
    /// <summary>
    /// パーティ編成パネルのロジック部をホストするクラス　View/Model/Controller分離されないので注意
    /// </summary>
    public class PartyPanelBinder
    {
        #region Properties.
        public PartyPanel PartyPanel { get; }
        public PartyPageModel PartyPageModel { get; }
        public PartyEditModel PartyEditModel { get; }
        public List<SquadPanel> SquadPanels { get; }
        public ListHeader ListHeader { get; }
        #endregion Properties.

        public PartyPanelBinder( PartyPanel view , PartyPageModel model , List<SquadPanel> squadPanels , ListHeader listHeader )
        {
            PartyPanel = view;
            PartyPageModel = model;
            PartyEditModel = model.PartyEditModel;
            SquadPanels = squadPanels;
            ListHeader = listHeader;
        }

        public void Bind()
        {
            // Subscriptions added to PartyPanel are disposed when that component's GameObject is
            // destroyed.
            PartyEditModel.PanelTabMode.Subscribe( mode =>
            {
                PartyPanel.ChangePanelMode( mode );
            } ).AddTo( PartyPanel );

            ListHeader.OnActiveButtonType.Subscribe( buttonType =>
            {
                switch( buttonType )
                {
                    case ListHeader.ButtonType.Unit:
                        // The Unit button picks guest or member units from the page's current tab,
                        // so the same button gives Mode.GuestUnits on the GuestEdit tab and
                        // Mode.MemberUnits on any other tab.
                        var mode = PartyPageModel.TabMenu.CurrentTab == PartyTabType.GuestEdit ? Mode.GuestUnits : Mode.MemberUnits;
                        PartyEditModel.PanelTabMode.Value = mode;
                        break;
                    case ListHeader.ButtonType.Support:
                        PartyEditModel.PanelTabMode.Value = Mode.Support;
                        break;
                    case ListHeader.ButtonType.Guardian:
                        PartyEditModel.PanelTabMode.Value = Mode.Guardian;
                        break;
                    // Accessory leaves PanelTabMode unchanged.
                    case ListHeader.ButtonType.Accessory:
                        break;
                }
            } );

            for ( var i = 0; i < PartyPanel.SquadPanels.Count; i++ )
            {
                var squadPanel = PartyPanel.SquadPanels[i];
                PartyEditModel.Squads[i] // 分隊を連番で管理しているため、-1の通し番号
                    .Where( s => null != s )
                    .Subscribe( squad =>
                    {
                        squadPanel.Refresh( squad );
                    } ).AddTo( squadPanel );
            }

            PartyEditModel.OnRefreshGuardian.Subscribe( partyNumber =>
            {
                // squads[i] feeds SquadPanels[i], so the list returned for the party must hold at
                // least as many squads as there are panels; this path also switches every panel to
                // Mode.Guardian.
                var squads = PartyService.Instance.GetSquads( partyNumber );
                for ( var i = 0; i < SquadPanels.Count; i++ )
                {
                    var squad = squads[i];
                    SquadPanels[i].Refresh( squad , Mode.Guardian );
                }
            } ).AddTo( PartyPanel );

            PartyEditModel.OnUpdateGuardian.Subscribe( partyNumber =>
            {
                // Unlike the refresh event, no mode is passed here, so each panel keeps its
                // current mode and only its squad data is redrawn.
                var squads = PartyService.Instance.GetSquads( partyNumber );
                for ( var i = 0; i < SquadPanels.Count; i++ )
                {
                    var squad = squads[i];
                    SquadPanels[i].Refresh( squad );
                }
            } ).AddTo( PartyPanel );

            PartyPageModel.OnUnitAccessoryChanged.Subscribe( unit =>
            {
                foreach ( var squadPanel in SquadPanels )
                {
                    foreach ( var squadPanelIcon in squadPanel.SquadPanelIcons )
                    {
                        // Icons are matched by PlayerUnitId and empty slots (null UnitEntity) are
                        // skipped; each match keeps its leader flag and takes the guest flag from
                        // its panel's current squad.
                        if ( null != squadPanelIcon && null != squadPanelIcon.UnitEntity && squadPanelIcon.UnitEntity.PlayerUnitId.Value == unit.PlayerUnitId.Value )
                        {
                            squadPanelIcon.Refresh( unit , squadPanelIcon.IsLeader , squadPanel.Model.Squad.Value.IsGuestSquad );
                        }
                    }
                }
            } ).AddTo( PartyPanel );
        }
    }
}
