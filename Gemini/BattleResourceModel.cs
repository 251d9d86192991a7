/*
 * Serializable container for the assets a battle needs, with access through read-only properties.
 * LoadAsync must run before StatusEffectResource is used. It also tracks the action players it is
 * given, so Unload can stop them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource;
using UnityEngine;
using BattleStatusEffectSubType = GeServerAgent.Model.Entity.Define.BattleStatusEffectSubType;

namespace Gemini
{
    /// <summary> バトルで使うリソース群 </summary>
    [Serializable]
    public class BattleResourceModel
    {
        [SerializeField] private BattleUnitReactions characterReactions;
        [SerializeField] private BattleUnitReactions enemyReactions;
        [SerializeField] private ActionEffectData turnEndAction;
        [SerializeField] private ActionEffectPlayerResource playerResource;
        [SerializeField] private BattleStatusEffectIconSet statusEffectIcons;

        public BattleUnitReactions CharacterReactions => characterReactions;

        public BattleUnitReactions EnemyReactions => enemyReactions;

        public ActionEffectData TurnEndAction => turnEndAction;

        public ActionEffectPlayerResource PlayerResource => playerResource;


        public BattleStatusEffectIconSet.Icon GetIcon(BattleStatusEffectSubType subType) =>
            statusEffectIcons.GetIcon(subType);

        /// <summary>
        /// Stays null until LoadAsync has finished awaiting the load.
        /// </summary>
        public BattleStatusEffectResource StatusEffectResource { get; private set; }

        public async Task LoadAsync()
        {
            // Published to the static BaseActionPlayer.resource, so it is reachable without a
            // reference to this model.
            BaseActionPlayer.resource = PlayerResource;

            // The load must finish before Find below runs, because the heal effect is taken from
            // this resource.
            StatusEffectResource = await ActionEffectManager.Instance.LoadStatusEffectResource();

            // 回復
            characterReactions.SetEffect(BattleUnitReactions.Type.Heal, StatusEffectResource.Find(BattleStatusEffectSubType.HealingHealothonMidBoss2).data);
        }

        public void Unload()
        {
            // Every tracked player is stopped, including ones already disposed since the last
            // AddActionPlayer.
            actionPlayers.ForEach(p => p.Stop());
            actionPlayers.Clear();
        }

        public void AddActionPlayer(BattleActionPlayer player)
        {
            // Disposed players are pruned on each add, so the list only grows with live players.
            actionPlayers.RemoveAll(p => p.IsDisposed);
            actionPlayers.Add(player);
        }

        private List<BattleActionPlayer> actionPlayers = new List<BattleActionPlayer>();
    }
}
