/*
 * How a quantity is compared: Equal (0), GreaterEqual (1) or LessEqual (2).
 */
namespace GeServerAgent.Model.Entity.Define
{
    public enum QuantityCompareType
    {
        Equal = 0,
        GreaterEqual = 1,
        LessEqual = 2,
    }
}
