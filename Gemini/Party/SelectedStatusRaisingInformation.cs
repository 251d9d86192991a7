/*
 * An immutable pair of the selected material IDs and the unit to raise. The constructor keeps the
 * given collection reference as is, so callers here pass a freshly built list each time.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Party
{
    /// <summary>
    /// 選択中の強化素材リストと、強化するユニットの情報
    /// </summary>
    public class SelectedStatusRaisingInformation
    {
        public IReadOnlyCollection<long> SelectedMaterialIdList { get; }
        public UnitEntity BaseEntity { get; }

        /// <summary>
        /// 選択中の強化素材リストと、強化するユニットの情報
        /// </summary>
        public SelectedStatusRaisingInformation(IReadOnlyCollection<long> selectedMaterialIdList,
            UnitEntity baseEntity)
        {
            SelectedMaterialIdList = selectedMaterialIdList;
            BaseEntity = baseEntity;
        }
    }
}
