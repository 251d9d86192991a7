using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// One unit of the squad detail dialog: its icon, name and level, for a player unit, a unit
    /// of a stage squad or a guest's unit.
    /// </summary>
    public class SquadDetailDialogUnitItem : MonoBehaviour
    {
        [SerializeField] private RectTransform iconArea;
        [SerializeField] private Text unitNameText;
        [SerializeField] private Text levelText;

        private UnitIcon _icon;

        public UnitEntity Unit { get; private set; }

        public void Load(long playerUnitId)
        {
            Load(GeServerAgent.ServerProvider.Model.Unit.GetUnit(playerUnitId));
        }

        public void Load(StageUnitEntity unit)
        {
            Load(unit.GetUnit());
        }

        public void Load(GuestSquadUnitEntity unit)
        {
            Load(unit.UnitEntity);
        }

        public void Load(UnitEntity unit)
        {
            Unit = unit;
            if (_icon != null)
            {
                Destroy(_icon.gameObject);
                _icon = null;
            }
            unitNameText.text = unit?.UnitName ?? string.Empty;
            levelText.text = unit == null ? string.Empty : $"Lv.{(int)unit.Level}";
            if (unit != null)
            {
                _icon = UnitIcon.GetInstance(unit, iconArea, true, false);
            }
        }
    }
}
