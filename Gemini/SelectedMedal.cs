/*
 * Holds up to three chosen medals, each tied to a battle unit and an order slot, and publishes
 * itself on OnValueChanged after each change to the list. Select adds a unit-and-medal pair when
 * there is room and the pair is not yet present, gives it the lowest free order from 0 to 2, and
 * plays a voice on the unit. Deselect removes the matching pair and Toggle switches between the
 * two. LinkedMedalType reports a link when three medals share one type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;
using GeServerAgent.Utility;
using UniRx;

namespace Gemini
{
  /// <summary>
  /// メダル選択オブジェクト
  /// </summary>
  public class SelectedMedal
  {
    public IEnumerable<Medal> Medals => medals;

    /// <summary>
    /// メダルの組み合わせで、リンクが成立しているかを取得
    /// </summary>
    /// <returns>なければ Unknown</returns>
    public BattleLinkType LinkedMedalType()
    {
      // Fewer than three medals cannot form a link; with the cap at three, a link means all three
      // medals share one type.
      if (medals.Count < 3)
        return BattleLinkType.Unknown;

      // 3 つ以上含まれる種類があれば、リンクが作られている
      var linkGroup = medals
        .GroupBy(m => m.MedalEntity.BattleMedalType)
        .FirstOrDefault(group => group.Count() >= 3);

      // The group key is a BattleMedalType cast directly to BattleLinkType, so the result carries
      // the medal type's underlying value.
      return linkGroup != null ? (BattleLinkType)linkGroup.Key : BattleLinkType.Unknown;
    }

    public IObservable<SelectedMedal> OnValueChanged => valueChanged;

    public bool IsSelected(BattleUnit unit)
    {
      return medals.Any(m => m.BattleUnit == unit);
    }

    public bool IsSelected(BattleUnit unit, MedalEntity medalEntity)
    {
      return medals.Any(m => m.BattleUnit == unit && m.MedalEntity == medalEntity);
    }

    public int NewOrder()
    {
      // Orders can have gaps after Deselect. For example, with orders 0 and 2 held this returns 1.
      // With all three slots taken First throws, which Select avoids by checking HasMaxSelected
      // first.
      return Enumerable.Range(0, 3).First(i => medals.All(m => m.Order != i));
    }

    public bool HasMaxSelected => medals.Count == 3;

    public void Select(BattleUnit unit, MedalEntity medalEntity)
    {
      if (medalEntity == null)
      {
        GeLogger.Warning("ユニット" + unit.UnitName + "のメダルにnullが設定されています");
        return;
      }

      // The capacity check runs before the duplicate check, so when the selection is full even an
      // already-selected pair only logs a warning here.
      if (HasMaxSelected)
      {
        GeLogger.Warning("メダルの選択数が最大値に達しています");
        return;
      }

      if (!IsSelected(unit, medalEntity))
      {
        var m = new Medal(unit, medalEntity, NewOrder());
        medals.Add(m);

        // The voice and the notification happen only when a medal is actually added.
        unit.PlayVoice(GetVoiceType(medalEntity));

        valueChanged.OnNext(this);
      }
    }

    private VoiceType GetVoiceType(MedalEntity medal)
    {
      // Each call flips a fresh 50/50 coin to pick between the two voice variants.
      var mioToFinaleRandom = RandomUtil.Bool(0.5f);

      // Burst medals take priority over the medal type switch.
      if (medal.IsBurstMedal)
      {
        return mioToFinaleRandom
          ? VoiceType.BattleMedalBurstFinale
          : VoiceType.BattleMedalBurstMio;
      }
      switch (medal.BattleMedalType)
      {
        case BattleMedalType.Attack:
          return mioToFinaleRandom
            ? VoiceType.BattleMedalSkill2Finale
            : VoiceType.BattleMedalSkill2Mio;
        case BattleMedalType.Buff:
          return mioToFinaleRandom
            ? VoiceType.BattleMedalSkill1Finale
            : VoiceType.BattleMedalSkill1Mio;
        case BattleMedalType.Recovery:
          return mioToFinaleRandom
            ? VoiceType.BattleMedalSkill3Finale
            : VoiceType.BattleMedalSkill3Mio;
        // Other medal types always get this one voice, with no coin flip.
        default:
          return VoiceType.BattleMedalSkill2Finale;
      }
    }

    public void Deselect(BattleUnit unit, MedalEntity medalEntity)
    {
      if (medalEntity == null)
      {
        GeLogger.Warning("ユニット" + unit.UnitName + "のメダルにnullが設定されています");
        return;
      }

      // Only the first matching pair is removed, and a notification is sent only when something
      // was removed.
      for (var i = 0; i < medals.Count; i++)
      {
        var m = medals[i];

        if (m.BattleUnit == unit && m.MedalEntity == medalEntity)
        {
          medals.RemoveAt(i);
          valueChanged.OnNext(this);
          return;
        }
      }
    }

    /// <summary>
    /// Returns false after a deselect and true whenever Select was called, even when Select
    /// returned early on a null entity or a full selection.
    /// </summary>
    public bool Toggle(BattleUnit unit, MedalEntity medalEntity)
    {
      if (IsSelected(unit, medalEntity))
      {
        Deselect(unit, medalEntity);
        return false;
      }

      Select(unit, medalEntity);
      return true;
    }

    public void Clear()
    {
      // Clearing an empty selection sends no notification.
      if (medals.Count > 0)
      {
        medals.Clear();
        valueChanged.OnNext(this);
      }
    }

    public class Medal
    {
      public BattleUnit BattleUnit { get; private set; }
      public MedalEntity MedalEntity { get; private set; }
      public int Order { get; private set; }
      public Medal(BattleUnit battleUnit, MedalEntity medalEntity, int order)
      {
        this.BattleUnit = battleUnit;
        this.MedalEntity = medalEntity;
        this.Order = order;
      }
    }

    /// <summary>
    /// The list keeps insertion order, which can differ from the Order values.
    /// </summary>
    List<Medal> medals = new List<Medal>();

    Subject<SelectedMedal> valueChanged = new Subject<SelectedMedal>();
  }
}
