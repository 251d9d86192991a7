/*
 * Master data for one kind of headquarters facility: its type, display text and images, and the
 * highest level it can reach.
 */
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Entity.ViewModel.HeadQuarter
{
    /// <summary>A kind of facility (master data).</summary>
    public class HeadQuarterFacilityEntity
    {
        /// <summary>
        /// Construction, destruction, spec and place records point back to a facility through a
        /// FacilityId of their own.
        /// </summary>
        public long FacilityId { get; set; }
        public HeadQuarterFacilityType FacilityType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageResourceId { get; set; }
        public string IconResourceId { get; set; }
        /// <summary>
        /// Nothing in this class checks a level against this maximum.
        /// </summary>
        public int MaxLevel { get; set; }
        /// <summary>A facility that cannot be moved.</summary>
        public bool IsStable { get; set; }
    }
}
