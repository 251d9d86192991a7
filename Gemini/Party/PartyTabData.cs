/*
 * Carries a tab's label and view layer flag for the party page; the constructor sets both, and
 * both stay settable afterward.
 */
using UnityEngine;

using GeServerAgent.Model.Entity.Define;

namespace Gemini.Party
{
    // Partyページで使用するタブ情報を渡すクラス
    public class PartyTabData
    {
        public string Label { get; set; }
        public ViewLayerFlagName ViewLayerFlagName { get; set; }

        public PartyTabData(string label, ViewLayerFlagName viewLayerFlagName)
        {
            Label = label;
            ViewLayerFlagName = viewLayerFlagName;
        }
    }
}
