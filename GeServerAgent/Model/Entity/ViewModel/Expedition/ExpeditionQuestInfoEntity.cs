/*
 * Carries one expedition spot's data as settable properties: its name, duration, a gold cost, two
 * item cost slots, and the conditions a squad must meet and the rewards it can earn.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>An expedition spot: how long it takes, what it costs, the conditions on the squad and the rewards.</summary>
    public class ExpeditionQuestInfoEntity
    {
        public long ExpeditionAreaSpotID { get; set; }
        public string ExpeditionAreaSpotName { get; set; }
        public TimeSpan RequiredTime { get; set; }
        public long RequiredGold { get; set; }
        /// <summary>
        /// Each item cost slot is a type, an id and a quantity; the type and quantity are nullable,
        /// the id is not.
        /// </summary>
        public ItemType? RequiredItemType1 { get; set; }
        public long SubId1 { get; set; }
        public int? Quantity1 { get; set; }
        public ItemType? RequiredItemType2 { get; set; }
        public long SubId2 { get; set; }
        public int? Quantity2 { get; set; }
        public List<ExpeditionAreaSpotTaskConditionEntity> Condition { get; set; } = new List<ExpeditionAreaSpotTaskConditionEntity>();
        public List<ExpeditionAreaSpotRewardsEntity> Reward { get; set; } = new List<ExpeditionAreaSpotRewardsEntity>();
    }
}
