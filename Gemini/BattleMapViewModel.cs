/*
 * Holds UI notification streams for the battle map. Log messages are built with the unit leader's
 * cached face sprite, kept in a list and then announced. Cut-in messages are announced without
 * being stored. Information and route sub-window requests are forwarded as unit group indices.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Gemini
{
  public class BattleMapViewModel
  {
    public class LogMessage
    {
      public Sprite icon;
      public string message;

      public LogMessage(Sprite icon, string message)
      {
        this.icon = icon;
        this.message = message;
      }
    }
    /// <summary>
    /// Keeps every log message in the order it was added; nothing here ever removes one.
    /// </summary>
    List<LogMessage> logMessages = new List<LogMessage>();
    public System.IObservable<LogMessage> OnAddLogMessage { get { return addLogMessage; } }
    Subject<LogMessage> addLogMessage = new Subject<LogMessage>();

    public void AddLogMessage(BattleMapUnitGroup unitGroup, string message)
    {
      // The work runs inside a subscription to a single-value observable, not directly in the
      // method.
      Observable.ReturnUnit()
                .Subscribe(_ =>
                {
                  // Uses the already cached face sprite instead of loading one, so the icon
                  // depends on whatever the cache holds at this point.
                  LogMessage log = new LogMessage(UnitFaceImageSetting.CreateInstance((long)unitGroup.Leader.UnitId, unitGroup.Leader.VariationNumber).GetCachedSprite(), message);
                  // ログ保存.
                  logMessages.Add(log);

                  // ログ追加を通知.
                  addLogMessage.OnNext(log);
                });
    }

    /// <summary>
    /// A cut-in carries its source unit group and event action, so subscribers can react to the
    /// unit group and the action as well as show the text.
    /// </summary>
    public class CutInMessage
    {
      public BattleMapUnitGroup unitGroup;
      public string message;
      public BattleMapEventAction action;

      public CutInMessage(BattleMapUnitGroup unitGroup, string message, BattleMapEventAction action)
      {
        this.unitGroup = unitGroup;
        this.message = message;
        this.action = action;
      }
    }
    public System.IObservable<CutInMessage> OnAddCutInMessage { get { return addCutInMessage; } }
    Subject<CutInMessage> addCutInMessage = new Subject<CutInMessage>();

    public void AddCutInMessage(BattleMapUnitGroup unitGroup, string message, BattleMapEventAction action)
    {
      CutInMessage cutInMessage = new CutInMessage(unitGroup, message, action);

      // カットイン追加を通知.
      addCutInMessage.OnNext(cutInMessage);
    }

    public System.IObservable<int> OnShowInformation { get { return showInformation; } }
    public Subject<int> showInformation = new Subject<int>();

    /// <summary>
    /// The index is expected to be a BattleMapUnitGroup.Index value; the stream passes it on
    /// without checking it.
    /// </summary>
    public void ShowInformation(int unitGroupIndex)
    {
      showInformation.OnNext(unitGroupIndex);
    }

    public System.IObservable<int> OnUpdateRouteSubWindow { get { return updateRouteSubWindow; } }
    public Subject<int> updateRouteSubWindow = new Subject<int>();

    public void UpdateRouteSubWindow(int unitGroupIndex)
    {
      updateRouteSubWindow.OnNext(unitGroupIndex);
    }
  }
}
