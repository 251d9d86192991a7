/*
 * Keeps the open gachas, held gacha tickets and failed ticket draws in three lists that start
 * empty; the plain getters hand back those same lists, not copies.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.Gacha
{
    /// <summary>The gachas open now, the player's gacha tickets and the ticket draws that failed.</summary>
    public class CurrentGachaEntity
    {
        public List<GachaViewEntity> Gachas { get; set; } = new List<GachaViewEntity>();
        public List<CurrentTicketGachaEntity> TicketGachas { get; set; } = new List<CurrentTicketGachaEntity>();
        public List<CurrentTicketGachaEntity> FailedGachaTickets { get; set; } = new List<CurrentTicketGachaEntity>();

        public List<GachaViewEntity> GetGachaList() => Gachas;

        /// <summary>
        /// Builds a new list of the gachas whose GachaTabType2 equals tabType, empty when none
        /// match.
        /// </summary>
        public List<GachaViewEntity> GetGachaList(GachaTabType2 tabType) => Gachas.Where(g => g.GachaTabType2 == tabType).ToList();

        public List<CurrentTicketGachaEntity> GetTicketGachaList() => TicketGachas;

        public List<CurrentTicketGachaEntity> GetFailedGachaTicketList() => FailedGachaTickets;

        /// <summary>
        /// Guards against null, as a setter can replace the list.
        /// </summary>
        public bool HasFailedGachaTicket() => FailedGachaTickets != null && FailedGachaTickets.Count > 0;
    }
}
