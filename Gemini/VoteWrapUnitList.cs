/*
 * Fills a wrapped unit list for voting. Each unit becomes a vote view entry, keyed by its
 * PlayerUnitId as a string rather than a primary key. The refresh callback binds rows to icons,
 * and the entries are returned.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using UnityEngine;

namespace Gemini
{
  public class VoteWrapUnitList : WrapUnitListBase
  {
    [SerializeField] private VoteWrapUnitIcon _iconPrefab;

    protected override Component IconPrefab => _iconPrefab;


    public override IEnumerable<WrapUnitListViewData> InitializeUnits(
      IEnumerable<UnitEntity> unitList,
      WrapUnitListViewData.UsingSituationEnum situation,
      bool hasRemoveButton = false)
    {
      foreach (var unit in unitList)
      {
        var data = new WrapVoteUnitListViewData(unit, situation);
        // PlayerUnitId is turned into its decimal string to form the key, so the id 42 is stored
        // as "42".
        _listBody.Add(unit.PlayerUnitId.ToString(), data);
      }

      _listBody.ApplyAndUpdateData((data, rect, index) =>
      {
        (data as WrapVoteUnitListViewData).Refresh(rect, index);
        (data as WrapVoteUnitListViewData).SetIcon(rect);
        // Each refreshed row is refreshed, bound to its icon, and then reported through
        // OnRefreshData.
        OnRefreshData?.Invoke(data as WrapVoteUnitListViewData);
      });

      return _listBody.AllIcons.Cast<WrapVoteUnitListViewData>();
    }
  }
}
