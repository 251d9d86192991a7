/*
 * Turns an ActionEffectData name and a BattleAttribute into a hit sound-effect ID and a hit
 * particle ID, then resolves those IDs through the shared audio and particle managers. Each ID
 * lookup switches on the name into one of two listed groups or a default. Select then picks one of
 * seven IDs by attribute. The overloads that take data only forward data.name, so the string
 * overloads hold all of the mapping.
 */
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini {
  // ActionEffectDataの拡張メソッド
  public static class ActionEffectDataExtensions {
    // ActionEffectDataと属性から被弾エフェクトを取得する
    public static ParticleSystem GetHitParticleSystem(this ActionEffectData data, BattleAttribute a)
    {
      // An attribute that Select has no case for yields an empty ID, so no lookup is made and null
      // is returned.
      var id = data.GetHitParticleSystemId(a);
      if (!string.IsNullOrEmpty(id)) {
        var particleSystemManager = Gemini.Resource.ParticleSystemManager.Instance;
        return particleSystemManager.FindCommon(id);
      }
      return null;
    }

    public static AudioClip GetHitSe(this ActionEffectData data, BattleAttribute a)
    {
      var audioManager = Gemini.Resource.Sound.AudioManager.Instance;
      // Unlike the particle lookup, this passes the ID on without an empty check, so an unlisted
      // attribute sends an empty string to LoadSystemSe.
      return audioManager.LoadSystemSe(data.GetHitSeId(a));
    }

    public static string GetHitSeId(this ActionEffectData data, BattleAttribute a)
    {
      return GetHitSeId(data.name, a);
    }

    public static string GetHitSeId(string actionEffectDataName, BattleAttribute a)
    {
      // Names must match exactly and case-sensitively. A null or unlisted name reaches default,
      // which returns the same IDs as the first group. Only the None column differs between the
      // two groups.
      switch (actionEffectDataName)
      {
        case "attack_magic_A":
        case "attack_magic_item":
        case "attack_gun":
        case "attack_repier":
        case "attack_sword":
        case "attack_twin_sword":
        case "attack_bow": return Select(a, "se_542", "se_544", "se_543", "se_545", "se_546", "se_547", "se_659");
        case "attack_magic_B":
        case "attack_spell":
        case "attack_big_gun":
        case "attack_spear":
        case "attack_big_sword": return Select(a, "se_542", "se_544", "se_543", "se_545", "se_546", "se_547", "se_660");
        default:                 return Select(a, "se_542", "se_544", "se_543", "se_545", "se_546", "se_547", "se_659");
      }
    }

    public static string GetHitParticleSystemId(this ActionEffectData data, BattleAttribute a) {
      return GetHitParticleSystemId(data.name, a);
    }

    public static string GetHitParticleSystemId(string actionEffectDataName, BattleAttribute a)
    {
      // Here every column differs between the two groups, unlike the sound IDs, and default again
      // repeats the first group.
      switch (actionEffectDataName)
      {
        case "attack_magic_A":
        case "attack_magic_item":
        case "attack_gun":
        case "attack_repier":
        case "attack_sword":
        case "attack_twin_sword":
        case "attack_bow": return Select(a, "ef_01_976", "ef_04_979", "ef_02_977", "ef_03_978", "ef_05_980", "ef_06_981", "ef_07_982");
        case "attack_magic_B":
        case "attack_spell":
        case "attack_big_gun":
        case "attack_spear":
        case "attack_big_sword": return Select(a, "ef_01_970", "ef_04_973", "ef_02_971", "ef_03_972", "ef_05_974", "ef_06_975", "ef_07_976");
        default:                 return Select(a, "ef_01_976", "ef_04_979", "ef_02_977", "ef_03_978", "ef_05_980", "ef_06_981", "ef_07_982");
      }
    }

    /// <summary>
    /// Argument order is fire, water, wind, earth, light, dark, none, and callers' string lists
    /// must follow it. Any other attribute value returns an empty string.
    /// </summary>
    static string Select(BattleAttribute attribute, string fire, string water, string wind, string earth, string light, string dark, string none)
    {
      switch (attribute) {
        case BattleAttribute.Fire:  return fire;
        case BattleAttribute.Water: return water;
        case BattleAttribute.Wind:  return wind;
        case BattleAttribute.Earth: return earth;
        case BattleAttribute.Light: return light;
        case BattleAttribute.Dark:  return dark;
        case BattleAttribute.None:  return none;
        default: return "";
      }
    }
  }
}
