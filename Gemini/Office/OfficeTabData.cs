/*
 * Pairs a tab label with the view layer flag it opens; both are set by the constructor and stay
 * writable.
 */
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Office
{
    public class OfficeTabData
    {
        public string Label { set; get; }
        public ViewLayerFlagName ViewLayerFlagName { set; get; }
        public OfficeTabData(string label, ViewLayerFlagName viewLayerFlagName)
        {
            Label = label;
            ViewLayerFlagName = viewLayerFlagName;
        }
    }
}
