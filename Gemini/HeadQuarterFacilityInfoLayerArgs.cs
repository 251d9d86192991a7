/*
 * Immutable argument bundle for the facility info dialog. It carries the place to show, an
 * optional close callback, whether to show an existing facility or a construction offer, and the
 * construction details that offer needs.
 */
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using System;

namespace Gemini
{
  public class HeadQuarterFacilityInfoLayerArgs
  { 
    public HeadQuarterPlace Place { get; } 
    public Action CloseCallback { get; } 
    public InfoType DisplayInfoType { get; }
    public HeadQuarterConstructionInfo ConstructionInfo { get; }

    /// <summary>
    /// Every argument except place is optional. Leaving infotype at its default selects the
    /// Facility view, in which ConstructionInfo stays null.
    /// </summary>
    public HeadQuarterFacilityInfoLayerArgs(HeadQuarterPlace place, Action closeCallback = null, 
      InfoType infotype = InfoType.Facility, HeadQuarterConstructionInfo constcutionInfo = null)
    {
      Place = place;
      CloseCallback = closeCallback;
      DisplayInfoType = infotype;
      ConstructionInfo = constcutionInfo;

    }

    public enum InfoType
    {
      Facility,
      //エリアを解放して、建設できる状態になったとき
      Construction
    }

    public class HeadQuarterConstructionInfo
    {
      public HeadQuarterFacilityEntity Facility { get; }
      public HeadQuarterConstructionEntity Construction { get; }
      /// <summary>
      /// Used by the construct button to choose between starting construction and only showing the
      /// needed materials.
      /// </summary>
      public bool IsConstructable { get; }

      public HeadQuarterConstructionInfo(HeadQuarterFacilityEntity facility, HeadQuarterConstructionEntity construction, bool isConstructable)
      {
        Facility = facility;
        Construction = construction;
        IsConstructable = isConstructable;
      }
    }
  }
}
