/*
 * Holds a unit id together with its variation number as plain data.
 */
namespace Gemini
{
    using UnityEngine;

    public class HomeUnitEntity
    {
        public long UnitId;
        public int VariationNo;
    }
}
