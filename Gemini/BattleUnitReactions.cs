/*
 * Unity asset, created from the asset menu, that stores one reaction ActionEffectData per Type.
 * GetEffect and SetEffect map each enum value to its serialized field through parallel switches.
 * When a reaction type is added, the enum, a field and both switches must all change together.
 */
using UnityEngine;

namespace Gemini
{
	[CreateAssetMenu(menuName = "Gemini/BattleUnitReactions")]
	public class BattleUnitReactions : ScriptableObject
	{
		/// <summary>
		/// None has no field, so it reads as null and writes are ignored.
		/// </summary>
		public enum Type
		{
			Damage,
			BigDamage,
			Heal,
			Evade,
			Invincible,
			Death,
			Miss,
			Jump,
			Burst,
			
			None,
		}

		[SerializeField] private ActionEffectData damage = null;
		[SerializeField] private ActionEffectData damageTest = null;
		[SerializeField] private ActionEffectData bigDamage = null;
		[SerializeField] private ActionEffectData heal = null;
		[SerializeField] private ActionEffectData evade = null;
		[SerializeField] private ActionEffectData invincible = null;
		[SerializeField] private ActionEffectData death = null;
		[SerializeField] private ActionEffectData jump = null;
		[SerializeField] private ActionEffectData miss = null;
		[SerializeField] private ActionEffectData burst = null;

		/// <summary>
		/// Returns null for None, for values outside the enum, or for any field left unassigned in
		/// the asset.
		/// </summary>
		public ActionEffectData GetEffect(Type type)
		{
			switch (type)
			{
				case BattleUnitReactions.Type.Damage:
					return damage;
				case BattleUnitReactions.Type.BigDamage:
					return bigDamage;
				case BattleUnitReactions.Type.Heal:
					return heal;
				case BattleUnitReactions.Type.Evade:
					return evade;
				case BattleUnitReactions.Type.Invincible:
					return invincible;
				case BattleUnitReactions.Type.Death:
					return death;
				case BattleUnitReactions.Type.Jump:
					return jump;
				case BattleUnitReactions.Type.Miss:
					return miss;
				case BattleUnitReactions.Type.Burst:
					return burst;
				default:
					return null;
			}
		}

		/// <summary>
		/// None and unlisted values change nothing.
		/// </summary>
		public void SetEffect(Type type, ActionEffectData data)
		{
			switch (type)
			{
				case BattleUnitReactions.Type.Damage:
					damage = data;
					break;
				case BattleUnitReactions.Type.BigDamage:
					bigDamage = data;
					break;
				case BattleUnitReactions.Type.Heal:
					heal = data;
					break;
				case BattleUnitReactions.Type.Evade:
					evade = data;
					break;
				case BattleUnitReactions.Type.Invincible:
					invincible = data;
					break;
				case BattleUnitReactions.Type.Death:
					death = data;
					break;
				case BattleUnitReactions.Type.Jump:
					jump = data;
					break;
				case BattleUnitReactions.Type.Miss:
					miss = data;
					break;
				case BattleUnitReactions.Type.Burst:
					burst = data;
					break;
				default:
					return;
			}
		}
	}
}
