/*
 * Fills a wrapped accessory list for voting. Each accessory becomes a vote view entry keyed by its
 * primary key. The refresh callback binds rows to icons, and the entries are returned so the
 * caller can attach handlers.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using UnityEngine;


namespace Gemini
{
  public class VoteWrapAccessoryList : WrapAccessoryListBase
  {
    [SerializeField] private VoteWrapAccessoryIcon _iconPrefab;

    protected override Component IconPrefab => _iconPrefab;


    public IEnumerable<VoteWrapAccessoryListViewData> InitializeAccessories(
      IEnumerable<AccessoryEntity> accessoryList,
      WrapAccessoryListViewData.UsingSituationEnum usingSituation)
    {
      foreach (var accessory in accessoryList)
      {
        var data = new VoteWrapAccessoryListViewData(accessory, usingSituation);
        // Entries are keyed by the accessory's primary key, and the caller later matches them back
        // to contents through AccessoryId.
        _listBody.Add(accessory.GetPrimaryKey(), data);
      }

      // For every refreshed row, the entry is refreshed, its icon is bound, and then OnRefreshData
      // is notified.
      _listBody.ApplyAndUpdateData((data, rect, index) =>
      {
        (data as VoteWrapAccessoryListViewData).Refresh(rect, index);
        (data as VoteWrapAccessoryListViewData).SetIcon(rect);
        OnRefreshData?.Invoke(data as VoteWrapAccessoryListViewData);
      });
      _listBody.SetEmptyText(DefaultEmptyText);

      // The cast returns the entries added above as vote view data, which lets the caller set
      // Action and click handlers.
      return _listBody.AllIcons.Cast<VoteWrapAccessoryListViewData>();
    }
  }
}
