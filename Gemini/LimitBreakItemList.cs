/*
 * Builds the list of limit-break material rows. Each added item gets its own instance of the row
 * prefab, which is filled through Refresh and registered in _listBody under the item's Id as a
 * string.
 */
using UnityEngine;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini
{
    /// <summary>
    /// リストの作成または更新
    /// </summary>
    public class LimitBreakItemList : ListBase
    {

        #region Public Methods

        [SerializeField]
        private LimitBreakItemIcon limitBreakIcon;

        public override string DefaultEmptyText
        {
            // An empty list shows no message.
            get { return string.Empty; }
        }

        public LimitBreakItemIcon AddIcon(BaseItemEntity item)
        {
            var icon = GameObject.Instantiate<LimitBreakItemIcon>(limitBreakIcon);

            icon.Refresh(item);
            _listBody.Add(item.Id.ToString(), icon);

            return icon;
        }

        #endregion
    }
}
