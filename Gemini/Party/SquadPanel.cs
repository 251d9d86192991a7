/*
 * Displays one squad: six member icons, a guardian sub-panel, the battle formation icon, the squad
 * name and total power, and a lock overlay for squads that are not yet open. OnDeploy must run
 * first, because it creates the icons and the guardian panel and subscribes to Model.Squad and
 * Model.Mode. The public Refresh sets Model.Squad, whose subscription calls the private Refresh to
 * redraw, while mode changes only switch which parts are visible. A formation change from the
 * selection or detail dialog is written into the current SquadEntity, redrawn, saved to the
 * server, and then announced through OnSquadBattleFormationChange.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini;
using Gemini.Party;
using Gemini.Resource;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Service;
using ServerProvider = GeServerAgent.ServerProvider;

namespace Gemini.Party
{
    using static SquadPanelModel;

    public class SquadPanel : DeployableComponentBase
    {
        public SquadPanelModel Model { get; } = new SquadPanelModel();

        [SerializeField]
        private SquadPanelIcon squadPanelIconPrefab;
        [SerializeField]
        private RectTransform memberUnitsPanel;

        [SerializeField]
        private SquadGuardianPanel guardianPanelPrefab;
        /// <summary>
        /// Deployed from guardianPanelPrefab in OnDeploy; callers use ?. because it is null before
        /// that.
        /// </summary>
        private SquadGuardianPanel _guardianPanel;

        [SerializeField]
        private RectTransform membersArea;


        [SerializeField]
        private Image groupImage;
        [SerializeField]
        private Image profileGroupImage;
        // SquadNameText.fontSize 規定値
        private static readonly int DEFAULT_FONT_SIZE = 22;
        // SquadNameText.fontSize ゲストパーティー編成時
        private static readonly int GUEST_SQUAD_FONT_SIZE = 17;
        [SerializeField]
        private Text squadNameText;
        // 分隊内の戦力合計を表示
        [SerializeField]
        private Text totalPowerText;
        [SerializeField]
        private RectTransform battleFormationIconArea;
        [SerializeField]
        private BattleFormationIcon battleFormationIconPrefab;
        [SerializeField]
        private Button detailButton;
        [SerializeField]
        private Image selectedImage;
        [SerializeField]
        private RectTransform lockPanel;
        [SerializeField]
        private Text lockText;

        // 分隊内のユニットアイコン
        private List<SquadPanelIcon> _squadPanelIcons;
        /// <summary>
        /// Created on the first redraw of a non-null squad and reused afterwards.
        /// </summary>
        private BattleFormationIcon battleFormationIcon;

        /// <summary>
        /// Receives the current squad, the icon's slot number from 1 to 6, and the slot's unit,
        /// which is null for an empty slot.
        /// </summary>
        public Action<SquadEntity, int, UnitEntity> OnMemberIconClick;
        public Action<SquadPanel, SquadEntity> OnSquadBattleFormationChange;

        // ガーディアンパネルのタップに必要
        public Action<GuardianEntity, SquadEntity, int> GuardianPanelOnClick;

        // 分隊内のユニットアイコン
        public List<SquadPanelIcon> SquadPanelIcons { get { return _squadPanelIcons; } }

        // 陣形取得用
        public BattleFormationIcon _battleFormationIcon { get { return battleFormationIcon; } }

        /// <summary>
        /// Setting Model.Squad is what triggers the redraw, through the subscription made in
        /// OnDeploy; a mode is applied afterwards only when one is given. Inside this class, a
        /// one-argument Refresh(squad) call binds to the private overload instead, because C#
        /// prefers the candidate that needs no omitted optional parameter.
        /// </summary>
        public void Refresh(SquadEntity squad , Mode? mode = null)
        {
            Model.Squad.Value = squad;
            if ( mode.HasValue )
            {
                Model.SetConvertedMode( mode.Value );
            }
        }

        private void Refresh(SquadEntity squad)
        {
            // A null squad leaves whatever was drawn before.
            if ( null == squad ) { return; }

            // 表示モードの制御
            RefreshPanel( Model.Mode.Value , Model.Squad.Value );

            // 分隊名
            squadNameText.fontSize = squad.IsGuestSquad
                ? GUEST_SQUAD_FONT_SIZE
                : DEFAULT_FONT_SIZE;

            squadNameText.text = squad.GetName();

            // 陣形
            if ( null == battleFormationIcon )
            {
                battleFormationIcon = Instantiate( battleFormationIconPrefab , battleFormationIconArea.transform );
                battleFormationIcon.transform.localScale = new Vector3( .56f , .56f , 1f );
                // The formation and icon arguments are ignored; a click always opens the selection
                // dialog for Model.Squad.Value.
                battleFormationIcon.OnClick = async ( battleFormationEntity , _icon ) =>
                {
                    await OnBattleFormationIconClick();
                };
            }

            // 陣形表示
            battleFormationIcon.Refresh( squad.GetBattleFormation() );

            // 開放判定
            if ( squad.IsLock() )
            {
                // A locked squad shows power "0" and its required level, so level 20 gives レベル20で;
                // the member icons and the guardian panel are not refreshed.
                lockPanel.gameObject.SetActive( true );
                totalPowerText.text = "0";
                var lockLevel = squad.GetRequiredLevel();
                lockText.text = $"レベル{lockLevel}で";
            }
            else
            {
                lockPanel.gameObject.SetActive( false );
                // 分隊内ユニット
                RefreshMemberUnits();
                // 分隊内ガーディアン
                _guardianPanel?.Refresh(squad);
            }
        }

        private void RefreshPanel(SquadPanelMode mode, SquadEntity squad)
        {
            // Locked squads hide the members, the guardian panel and the formation area in every
            // mode.
            if ( null != squad && squad.IsLock() )
            {
                memberUnitsPanel?.gameObject.SetActive( false );
                _guardianPanel?.gameObject.SetActive( false );
                battleFormationIconArea.gameObject.SetActive( false );
            }
            else
            {
                // Members and formation show in MemberUnits and GuestUnits modes; the guardian panel
                // only in Guardian mode.
                memberUnitsPanel?.gameObject.SetActive( mode == SquadPanelMode.MemberUnits || mode == SquadPanelMode.GuestUnits );
                _guardianPanel?.gameObject.SetActive( mode == SquadPanelMode.Guardian );
                battleFormationIconArea.gameObject.SetActive( mode == SquadPanelMode.MemberUnits || mode == SquadPanelMode.GuestUnits );
            }
        }

        /// <summary>
        /// Does nothing while no squad is set.
        /// </summary>
        public void RefreshTotalPower()
        {
            if ( null != Model.Squad.Value )
            {
                totalPowerText.text = Model.Squad.Value.GetTotalPower().ToString();
            }
        }

        /// <summary>
        /// Requires the six icons created in OnDeploy. Slot ids 1 to 6 index SquadPlayerUnitIds
        /// directly and map to _squadPanelIcons[0] through [5]. An empty slot refreshes its icon
        /// with a null unit, so the icon shows as empty.
        /// </summary>
        private void RefreshMemberUnits()
        {
            RefreshTotalPower();

            var model = ServerProvider.Model.Unit;

            // 6分割ループ
            for ( int iSquadId = 1 ; iSquadId <= 6; ++iSquadId )
            {
                var squadPanelIcon = _squadPanelIcons[iSquadId - 1];

                UnitEntity unit = null;
                if ( Model.Squad.Value.SquadPlayerUnitIds[iSquadId] != null )
                {
                    unit = model.GetUnit( (long)Model.Squad.Value.SquadPlayerUnitIds[iSquadId] );
                }

                // A slot is the leader when its unit id equals LeaderPlayerUnitId.
                bool isLeader = Model.Squad.Value.LeaderPlayerUnitId == Model.Squad.Value.SquadPlayerUnitIds[iSquadId];

                squadPanelIcon.Refresh( unit , isLeader , Model.Squad.Value.IsGuestSquad );
            }
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // スクワッドパネルアイコンのデータ登録処理、クリック処理
            _squadPanelIcons = new List<SquadPanelIcon>();
            // Icons are numbered 1 to 6 in creation order, matching the slot ids used by
            // RefreshMemberUnits.
            for(var i = 1; i <= 6; ++i )
            {
                var squadPanelIcon = Instantiate(squadPanelIconPrefab, membersArea.transform);
                squadPanelIcon.Initialize(i);

                squadPanelIcon.OnClick = ( slotNumber , unitEntity , icon ) =>
                {
                    OnMemberIconClick?.Invoke( Model.Squad.Value , slotNumber , unitEntity );
                };

                _squadPanelIcons.Add(squadPanelIcon);
            }

            // 詳細ボタン
            detailButton.OnClick( async _ =>
            {
                // The dialog gets ChangeBattleFormation as its callback, so a formation chosen
                // there follows the same redraw-and-save path as the formation icon.
                await SquadDetailDialog.ShowDialog( new SquadDetailDialog.DialogArgs( Model.Squad.Value.PartyNumber , Model.Squad.Value.SquadNumber , ChangeBattleFormation ) , this );
            } );

            /////////ガーディアンパネル//////////
            if ( null == _guardianPanel )
            {
                // The guardian panel is deployed only once; a later OnDeploy reuses it but wires
                // its click callback again.
                _guardianPanel = await guardianPanelPrefab.Deploy( guardianPanelPrefab , this , new LayoutOption { MarginLeft = 16 , MarginTop = 50 } );
            }
            _guardianPanel.GuardianPanelOnClick = ( _selectedGuardian , _selectedSquad , squadNumber ) =>
               {
                   GuardianPanelOnClick?.Invoke( _selectedGuardian , _selectedSquad , squadNumber );
               };

            // Subscribe
            Model.Squad.Subscribe( squad =>
            {
                // Resolves to the private Refresh. Both subscriptions are made after the icons and
                // the guardian panel exist, so any squad or mode they deliver finds them in place.
                Refresh( squad );
            } );

            Model.Mode.Subscribe( mode =>
            {
                RefreshPanel( mode , Model.Squad.Value );
            } );
        }

        /// <summary>
        /// After this, RefreshUnit returns early because the icon list is null, and
        /// RefreshMemberUnits cannot run until OnDeploy builds the list again.
        /// </summary>
        public override void OnUndeploy()
        {
            _squadPanelIcons?.Clear();
            _squadPanelIcons = null;
            OnSquadBattleFormationChange = null;
        }

        #region Private methods.

        private async Task OnBattleFormationIconClick()
        {
            // Locked squads ignore formation icon clicks.
            if ( Model.Squad.Value.IsLock() )
            {
                return;
            }
            await BattleFormationSelectDialog.ShowDialog(new BattleFormationSelectDialog.DialogArgs( Model.Squad.Value ,
                async result =>
                 {
                     await ChangeBattleFormationAsync( result.battleFormationId , result.playerUnitIdMap );
                 }) , this );
        }

        /// <summary>
        /// Synchronous callback for SquadDetailDialog. It starts the async change inside a
        /// subscription and routes any exception to ExceptionHandler; the change is applied to
        /// Model.Squad.Value.
        /// </summary>
        private void ChangeBattleFormation( SquadEntity squad , long battleFormationId , Dictionary<int , long?> playerUnitIdMap )
        {
            Observable.ReturnUnit().Subscribe( async _ =>
            {
                try
                {
                    await ChangeBattleFormationAsync( battleFormationId , playerUnitIdMap );
                }
                catch ( Exception e )
                {
                    ExceptionHandler.Instance.Handle( e );
                }
            } );
        }

        private async Task ChangeBattleFormationAsync(long battleFormationId, Dictionary<int,long?> playerUnitIdMap)
        {
            // The entity is changed in place, and only the slots present in the map are
            // overwritten. For example, {1: 100, 4: null} puts unit 100 in slot 1, empties slot 4,
            // and leaves slots 2, 3, 5 and 6 as they were.
            Model.Squad.Value.BattleFormationId = battleFormationId;
            foreach (var idPair in playerUnitIdMap)
            {
                Model.Squad.Value.SquadPlayerUnitIds[idPair.Key] = idPair.Value;
            }

            // Redraws before saving, so the screen already shows the new formation even if the
            // save throws.
            Refresh(Model.Squad.Value);

            // サーバー登録
            var sceneModel = SceneModel.FindModel<PartyPageModel>();
            // The GuestEdit tab saves through the guest squad service; other tabs save this one
            // squad to its party, keyed by the squad's Key. OnSquadBattleFormationChange fires
            // only after the save completes without an exception.
            if ( sceneModel.TabMenu.CurrentTab == PartyTabType.GuestEdit )
            {
                await ServerProvider.Model.GuestSquad.SaveGuestSquad( Model.Squad.Value );
            }
            else
            {
                await ServerProvider.Model.Party.SaveSquads(
                       Model.Squad.Value.PartyNumber ,
                        new Dictionary<string , SquadEntity> { { Model.Squad.Value.Key , Model.Squad.Value } }
                );
            }

            // 編成更新
            OnSquadBattleFormationChange?.Invoke(this, Model.Squad.Value);
        }

        #endregion Private methods.

    	/// <summary>
    	/// Redraws only the icons whose current unit has the same PlayerUnitId, recomputing the
    	/// leader flag from the current squad.
    	/// </summary>
    	public void RefreshUnit(UnitEntity unit)
        {
            if ( null == _squadPanelIcons )
            {
                return;
            }
            foreach ( var squadPanelIcon in _squadPanelIcons )
            {
                if ( null != squadPanelIcon.UnitEntity && squadPanelIcon.UnitEntity.PlayerUnitId.Value == unit.PlayerUnitId.Value )
                {
                    squadPanelIcon.Refresh( unit , Model.Squad.Value.LeaderPlayerUnitId == (long)unit.PlayerUnitId , Model.Squad.Value.IsGuestSquad );
                }
            }
        }

        /// <summary>
        /// Passing true shows profileGroupImage and hides groupImage; passing false does the
        /// opposite.
        /// </summary>
        public void IsActiveSelectImage(bool isActive)
        {
            groupImage.gameObject.SetActive(!isActive);
            profileGroupImage.gameObject.SetActive(isActive);
        }
    }
}
