/*
 * Temple is defined as Shelter, so both are 0 and compare equal.
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum HeadQuarterFacilityType
    {
        Shelter = 0,
        Temple = Shelter,
        Production = 1,
    }
}
