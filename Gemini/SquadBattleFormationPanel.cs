/*
 * Shows a squad's members on nine icons placed by battle formation and tracks which slot is
 * active. OnDeploy subscribes to the active slot and builds the icons once. Refresh clears every
 * icon, puts the unit of each of six slots on the icon at that slot's formation position, and
 * rebuilds the map from slot number to icon. The active slot is a ReactiveProperty: a change
 * highlights one icon, unhighlights the rest and raises OnMemberSelected, and icon clicks feed it.
 * Refresh needs OnDeploy to have run first, and GetMemberIcon only knows the slots mapped by the
 * last Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using Gemini.Party;

namespace Gemini
{
    public class SquadBattleFormationPanel : DeployableComponentBase
    {
        /// <summary>
        /// Passed to each icon when it is created.
        /// </summary>
        [SerializeField] private bool _selectable = true;
        [SerializeField] private RectTransform squadMembersArea;
        [SerializeField] private SquadMemberIcon squadMemberIconPrefab;

        private List<SquadMemberIcon> _squadMemberIcons;
        /// <summary>
        /// Keyed by 1-based slot number. Refresh fills it and OnUndeploy clears it.
        /// </summary>
        private Dictionary<int, SquadMemberIcon> _slotNumberToSquadMemberIconMap = new Dictionary<int, SquadMemberIcon>();
        private ReactiveProperty<int?> _activeSlotNumber = new ReactiveProperty<int?>();

        public List<SquadMemberIcon> SquadMemberIcons => _squadMemberIcons;
        public int? ActiveSlotNumber
        {
            get => _activeSlotNumber.Value;
            set => _activeSlotNumber.Value = value;
        }
        public Action<UnitEntity> OnMemberSelected;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            _activeSlotNumber.Subscribe(OnActiveSlotNumberChange);

            // Icons are only created when none exist, so a redeploy reuses them. Each icon's index
            // 0 to 8 is the panel position that Refresh looks up.
            if (_squadMemberIcons == null || _squadMemberIcons.Count <= 0)
            {
                _squadMemberIcons = new List<SquadMemberIcon>();
                var parent = squadMembersArea.transform;
                for (var i = 0; i < 9; i++)
                {
                    var gameObject = Instantiate(squadMemberIconPrefab, parent);
                    gameObject.Initialize(i, _selectable);
                    gameObject.OnClick = OnMemberIconClick;
                    _squadMemberIcons.Add(gameObject);
                }
            }

            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
            _slotNumberToSquadMemberIconMap.Clear();
            _activeSlotNumber.Dispose();
        }

        public void Refresh(SquadEntity squad, BattleFormationEntity battleFormation, long? leaderPlayerUnitID)
        {
            // A slot with no unit ID stays null and is shown as an empty icon.
            var unitDic = squad.SquadPlayerUnitIds.ToDictionary(kv => kv.Key,
                kv => kv.Value == null? null : GeServerAgent.ServerProvider.Model.Unit.GetUnit(kv.Value.Value));
            Refresh(unitDic, battleFormation, leaderPlayerUnitID);
        }

        public void Refresh(Dictionary<int, UnitEntity> formationSlotNumberToUnit,
            BattleFormationEntity battleFormation, long? leaderPlayerUnitID)
        {
            // 値はパネル上の位置。得られた値+1がスロット番号
            var formationPosToSlotNumberMap = new Dictionary<int, int>();
            // Slots 1 to 6 read Positions[0] to Positions[5]; for example, Positions[0] = 4 puts
            // slot 1 on icon 4. Positions must be distinct, because Add throws on a repeated key,
            // and each must lie within 0 to 8 to index the nine icons.
            for (var slotNumber = 0; slotNumber < 6; slotNumber++)
            {
                var formationPos = (int)battleFormation.Positions[slotNumber];
                formationPosToSlotNumberMap.Add(formationPos, slotNumber + 1);
            }

            _slotNumberToSquadMemberIconMap.Clear();
            // With six distinct positions, the three icons that no slot uses stay cleared.
            ClearMemberIcons();

            var unitService = GeServerAgent.ServerProvider.Model.Unit;
            foreach (var kv in formationPosToSlotNumberMap)
            {
                var slotIndex = kv.Key;
                var slotNumber = kv.Value;

                // A slot missing from the dictionary leaves unit as null and shows an empty icon.
                formationSlotNumberToUnit.TryGetValue(slotNumber, out var unit);

                var memberIcon = _squadMemberIcons[slotIndex];
                // isLeader is true only for a non-null unit whose PlayerUnitId equals
                // leaderPlayerUnitID, so a null leader ID marks no one.
                memberIcon.Refresh(slotNumber, unit,
                    isLeader: unit != null &&
                              leaderPlayerUnitID == (long)unit.PlayerUnitId);
                memberIcon.OnChangeUnitParameter(SceneModel.FindModel<PartyPageModel>());
                _slotNumberToSquadMemberIconMap.Add(slotNumber, memberIcon);
            }

            var selectedSlotNumber = _activeSlotNumber.Value;
            // A ReactiveProperty publishes only when its value changes, so the slot is set to
            // null, which the handler ignores, and then set back to force a notification. This
            // highlights the active slot again on the refreshed icons and passes the slot's new
            // unit to OnMemberSelected.
            _activeSlotNumber.Value = default;
            _activeSlotNumber.Value = selectedSlotNumber;
        }

        public SquadMemberIcon GetMemberIcon(int slotNumber)
        {
            // Throws KeyNotFoundException for a slot that the last Refresh did not map.
            return _slotNumberToSquadMemberIconMap[slotNumber];
        }

        private void OnActiveSlotNumberChange(int? slotNumber)
        {
            // A null or unmapped slot changes nothing, so the previous highlight stays.
            if (slotNumber != null && _slotNumberToSquadMemberIconMap.ContainsKey((int)slotNumber))
            {
                foreach (var kv in _slotNumberToSquadMemberIconMap)
                {
                    var memberIcon = kv.Value;
                    if (kv.Key == slotNumber)
                    {
                        memberIcon.Select();
                        OnMemberSelected?.Invoke(memberIcon.UnitEntity);
                    }
                    else
                    {
                        memberIcon.Unselect();
                    }
                }
            }
        }

        private void OnMemberIconClick(int iconIndex, int? slotNumber, UnitEntity unit, bool isSelected)
        {
            // A selected click with a slot number makes that slot active, and the subscription
            // then highlights it if the value changed. Every branch raises OnMemberSelected with
            // the clicked unit, which may be null.
            if (isSelected)
            {
                if (slotNumber != null)
                {
                    _activeSlotNumber.Value = (int)slotNumber;
                }
                OnMemberSelected?.Invoke(unit);
            }
            else if (unit != null)
            {
                OnMemberSelected?.Invoke(unit);
            }
            else
            {
                OnMemberSelected?.Invoke(null);
            }
        }

        private void ClearMemberIcons()
        {
            foreach (SquadMemberIcon memberIcon in _squadMemberIcons)
            {
                memberIcon.Clear();
            }
        }

        public void RefreshUnitEntity()
        {
            // Replaces each occupied icon's unit with the one UnitService now holds under the same
            // PlayerUnitId, so the icons show current data. Empty icons are skipped.
            foreach (var squadMemberIcon in _squadMemberIcons)
            {
                if (squadMemberIcon.UnitEntity != null)
                {
                    squadMemberIcon.SetUnitEntity(UnitService.Instance.GetUnit(squadMemberIcon.UnitEntity.PlayerUnitId));
                }
            }
        }
    }
}
