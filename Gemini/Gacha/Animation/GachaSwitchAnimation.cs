/*
 * Holds the icon list of a gacha result and creates a GachaRankupProbability over that same list
 * object. Since the list is passed by reference, demotions made by Draw show up in these icons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Gacha;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Gacha.Animation
{
    public class GachaSwitchAnimation
    {
        /// <summary> ガチャ結果 </summary>
        private List<GachaIconListInfo.GachaIcon> _gachaIconList = new List<GachaIconListInfo.GachaIcon>();
        private GachaRankupProbability _gachaRankupProbability;
        public GachaRankupProbability GachaRankupProbability => _gachaRankupProbability;

        public GachaSwitchAnimation(List<GachaIconListInfo.GachaIcon> gachaIconList, GeServerAgent.Model.Entity.Define.Rarity? guaranteedRarity)
        {
            this._gachaIconList = gachaIconList;
            this._gachaRankupProbability = new GachaRankupProbability(gachaIconList, guaranteedRarity);
        }
    }
}
