/*
 * Carries the place that a construction-list dialog is opened for to
 * HeadQuarterConstructionListLayer.
 */
namespace Gemini
{
    public class HeadQuarterConstructionListLayerArgs
    {
        public HeadQuarterPlace place;
        
        public HeadQuarterConstructionListLayerArgs(HeadQuarterPlace place)
        {
            this.place = place;
        }
    }
}
