using System;
using System.Collections.Generic;

namespace GeServerAgent.Model.Entity.ViewModel.Expedition
{
    /// <summary>A squad out on an expedition: where, with whom, and how long is left.</summary>
    public class ExpeditionSquadEntity
    {
        public int SquadNumber { get; set; }
        public long ExpeditionAreaSpotId { get; set; }
        public string ExpeditionAreaSpotName { get; set; }
        public List<long> ExpeditionUnitIds { get; set; } = new List<long>();
        public List<long> ExpeditionPlayerUnitIds { get; set; } = new List<long>();
        /// <summary>Seconds the expedition takes.</summary>
        public long RequiredTime { get; set; }
        public TimeSpan RemainingTime { get; set; }
        /// <summary>The expedition was shortened (finished early).</summary>
        public bool IsShortening { get; set; }
        public long AddExpeditionPoint { get; set; }
    }
}
