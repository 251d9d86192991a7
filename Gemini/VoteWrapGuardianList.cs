/*
 * Fills a wrapped guardian list for voting. Each guardian becomes a vote view entry keyed by its
 * primary key, and rows are bound to icons through the refresh callback. The entries come back
 * typed as the base view data.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using UnityEngine;

namespace Gemini
{
  public class VoteWrapGuardianList : WrapGuardianListBase
  {
    [SerializeField] private WrapGuardianIcon _iconPrefab;

    protected override Component IconPrefab => _iconPrefab;


    public override IEnumerable<WrapGuardianListViewData> InitializeGuardians(
      IEnumerable<GuardianEntity> guardianList,
      WrapGuardianListViewData.UsingSituationEnum usingSituation,
      bool hasRemoveButton = false)
    {
      foreach (var guardian in guardianList)
      {
        // Only the vote subtype is created, which is what lets VoteGuardianSectionLayer cast the
        // result back.
        var data = new VoteWrapGuardianListViewData(guardian, usingSituation);
        _listBody.Add(guardian.GetPrimaryKey(), data);
      }

      _listBody.ApplyAndUpdateData((data, rect, index) =>
      {
        (data as VoteWrapGuardianListViewData).Refresh(rect, index);
        (data as VoteWrapGuardianListViewData).SetIcon(rect);
        // Each refreshed row is refreshed, bound to its icon, and then reported through
        // OnRefreshData.
        OnRefreshData?.Invoke(data as VoteWrapGuardianListViewData);
      });

      // The declared return type is the base view data, so callers cast again to reach vote
      // members.
      return _listBody.AllIcons.Cast<VoteWrapGuardianListViewData>();
    }
  }
}
