/*
 * Shows a battle formation as a grid of tinted cells and reports clicks with both the formation
 * and the icon. Refresh stores the entity and colours each cell by whether its index appears in
 * the formation's positions. Awake wires the button once, so later Refresh calls only change the
 * data.
 */
using Gemini.Config;
using GeServerAgent.Model;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using static GeServerAgent.ServerProvider;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent;
using GeServerAgent.Utility;

namespace Gemini
{
    public class BattleFormationIcon : IconBase
    {
        [SerializeField]
        Image image;
        [SerializeField]
        Image[] cells;

        public BattleFormationEntity BattleFormation { get; private set; }

        public Action<BattleFormationEntity, BattleFormationIcon> OnClick { get; set; }

        /// <summary>
        /// Controls whether the main image receives pointer hits.
        /// </summary>
        public bool RaycastTarget
        {
            get { return image.raycastTarget; }
            set { image.raycastTarget = value; }
        }

        public void Awake()
        {
            // The formation is read when the click happens, so a click reports whichever entity
            // the latest Refresh set.
            this.IconButton.OnClick(_et => OnClick?.Invoke(BattleFormation, this));
        }

        public void Refresh(BattleFormationEntity battleFormation)
        {
            BattleFormation = battleFormation;

            // Occupied cells are cyan; empty cells are grey.
            var activeColor = new Color(0, 1, 1);
            var inactiveColor = new Color(0.4823f, 0.4823f, 0.4823f);

            var cellBoolArray = GetFormationCellBools(battleFormation);
            // cells[i] reflects position value i from a nine-entry flag array.
            for (int i = 0; i < cells.Length; i++)
                cells[i].color = cellBoolArray[i] ? activeColor : inactiveColor;
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }

        /// <summary>
        /// Returns nine flags. Null logs a warning and leaves them all false; otherwise each
        /// position, cast to int, sets its index, so positions 0 and 4 set flags 0 and 4, and
        /// repeated positions change nothing.
        /// </summary>
        bool[] GetFormationCellBools(BattleFormationEntity battleFormation)
        {
            var result = Enumerable.Repeat(false, 9).ToArray();
            if (battleFormation == null)
            {
                GeLogger.Warning("battleFormation is null at GetFormationCellBools");
                return result;
            }
            
            foreach (var position in battleFormation.Positions)
            {
                result[(int)position] = true;
            }
            return result;
        }
    }
}
