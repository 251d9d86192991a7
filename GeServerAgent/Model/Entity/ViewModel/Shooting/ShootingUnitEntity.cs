/*
 * Holds one unit's figures for the shooting game as plain settable properties with no logic, so
 * nothing here checks their ranges, units or how they relate to each other.
 */
namespace GeServerAgent.Model.Entity.ViewModel.Shooting
{
    /// <summary>A unit's spec in the shooting game.</summary>
    public class ShootingUnitEntity
    {
        public long shootingUnitId { get; set; }
        public long unitId { get; set; }
        public long hitPoint { get; set; }
        public long powerPoint { get; set; }
        public float speedPoint { get; set; }
        public float shootCoolTime { get; set; }
        public bool isPenetrating { get; set; }
        public float bombChargeTime { get; set; }
        /// <summary>
        /// Held as a float, unlike the whole-number powerPoint, so fractional values are kept as
        /// given.
        /// </summary>
        public float bombPowerPoint { get; set; }
        public float homingTime { get; set; }
        public int bombStock { get; set; }
        public bool isInfinityBomb { get; set; }
        public float deadXRange { get; set; }
        public float deadYRange { get; set; }
    }
}
