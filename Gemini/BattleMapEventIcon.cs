/*
 * Shows a battle-map event icon with good and bad markers and a trigger count for a squad.
 * GetValuation rates an event for a squad. Strong-enemy events compare the attribute of the
 * squad's first unit with the route attribute. Status and blessing events depend on whether the
 * squad ability can run the event, and all other types rate None. SetValuation turns the rating
 * into markers and fills the trigger count only for Good. IsRouteEvent lists the event types
 * treated as route events.
 */
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using GeServerAgent.Model.Entity.ViewModel.Quest.Battle;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class BattleMapEventIcon : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image good;
        [SerializeField] private Image bad;
        [SerializeField] private Image balloon;
        [SerializeField] private Text triggerCount;

        public void SetIcon(Sprite sprite) => icon.sprite = sprite;

        public void HideBalloon() => balloon.gameObject.SetActive(false);

        /// <summary>
        /// None means "not rated", which is what event types without a rule and unknown attributes
        /// produce.
        /// </summary>
        public enum Valuation
        {
            None,
            Bad,
            Normal,
            Good,
        }
        public void SetValuation(BattleMapEvent ev, BattleMapSquad squad, BattleAttribute routeAttribute)
        {
            var eval = GetValuation(ev, squad, routeAttribute);
            good.gameObject.SetActive(eval == Valuation.Good);
            bad.gameObject.SetActive(eval == Valuation.Bad);
            
            // For ratings other than Good the trigger count label is not touched, so it keeps
            // whatever state it had before.
            if(eval == Valuation.Good)
                SetTriggerCount(ev, squad);
        }

        public void SetTriggerCount(BattleMapEvent ev, BattleMapSquad squad)
        {
            // FindTriggerCount yields a nullable value; when it is null the label is hidden and
            // its text cleared.
            var tc = squad.SquadAbility.FindTriggerCount(ev);
            triggerCount.gameObject.SetActive(tc != null);
            triggerCount.text = tc != null ? tc.Value.ToString() : null;
        }

        public static Valuation GetValuation(BattleMapEvent ev, BattleMapSquad squad, BattleAttribute routeAttribute)
        {
            var val = Valuation.None;
            switch (ev.EventType)
            {
                case BattleMapEventType.EnemyStrong:
                    // Only the first unit's attribute counts, and First() throws
                    // InvalidOperationException if the squad has no units.
                    val = GetBattleAttributeValuation(squad.Units.First().BattleAttribute, routeAttribute);
                    break;

                case BattleMapEventType.Status:
                case BattleMapEventType.Blessing:
                    val = GetAbilityValuation(ev, squad);
                    break;
            }

            return val;
        }

        /// <summary>
        /// Fire beats Wind, Wind beats Earth, Earth beats Water and Water beats Fire, giving Good,
        /// while the reverse pairing gives Bad. For example, a Water squad on a Fire route is Good
        /// and a Fire squad on a Water route is Bad. Light and Dark are Good against each other and
        /// never Bad. NonAttribute is always Normal, and any other squad attribute falls through to
        /// None.
        /// </summary>
        private static Valuation GetBattleAttributeValuation(BattleAttribute squad, BattleAttribute route)
        {
            switch (squad)
            {
                case BattleAttribute.Fire:
                    switch (route)
                    {
                        case BattleAttribute.Water: return Valuation.Bad;
                        case BattleAttribute.Wind: return Valuation.Good;
                        default: return Valuation.Normal;
                    }

                case BattleAttribute.Water:
                    switch (route)
                    {
                        case BattleAttribute.Earth: return Valuation.Bad;
                        case BattleAttribute.Fire: return Valuation.Good;
                        default: return Valuation.Normal;
                    }

                case BattleAttribute.Wind:
                    switch (route)
                    {
                        case BattleAttribute.Earth: return Valuation.Good;
                        case BattleAttribute.Fire: return Valuation.Bad;
                        default: return Valuation.Normal;
                    }

                case BattleAttribute.Earth:
                    switch (route)
                    {
                        case BattleAttribute.Wind: return Valuation.Bad;
                        case BattleAttribute.Water: return Valuation.Good;
                        default: return Valuation.Normal;
                    }

                case BattleAttribute.Light:
                    return route == BattleAttribute.Dark ? Valuation.Good : Valuation.Normal;

                case BattleAttribute.Dark:
                    return route == BattleAttribute.Light ? Valuation.Good : Valuation.Normal;

                case BattleAttribute.NonAttribute: return Valuation.Normal;
            }

            return Valuation.None;
        }

        private static Valuation GetAbilityValuation(BattleMapEvent ev, BattleMapSquad squad)
        {
            // Abilities are rated only Bad or Good, never Normal.
            if (!squad.SquadAbility.IsExecutable(ev))
                return Valuation.Bad;

            return Valuation.Good;
        }

        /// <summary>
        /// FeatureMovement and LimitFeatureMovement count as route events here even though
        /// GetValuation rates them None.
        /// </summary>
        public static bool IsRouteEvent(BattleMapEventType type)
        {
            switch (type)
            {
                case BattleMapEventType.EnemyStrong:
                case BattleMapEventType.Status:
                case BattleMapEventType.Blessing:
                case BattleMapEventType.FeatureMovement:
                case BattleMapEventType.LimitFeatureMovement:
                    return true;
            }

            return false;
        }
    }
}
