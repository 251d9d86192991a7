using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;
using UnityEngine.Playables;

namespace Gemini.Gacha.Animation
{
    /// <summary>
    /// Base of the streams that show one orb per prize (C06 and C09): holds the prizes and finds
    /// the effect prefabs of a rarity in the animation setting's table.
    /// </summary>
    public class GachaC06C09Stream : GachaControlStreamBase
    {
        /// <summary>The prizes, in the order their tracks are numbered.</summary>
        protected List<GachaIconListInfo.GachaIcon> _gachaIconList = new List<GachaIconListInfo.GachaIcon>();
        /// <summary>How many prizes there are; tracks past it are muted.</summary>
        protected int _gachaCount;

        public GachaC06C09Stream() : base() { }

        public GachaC06C09Stream(PlayableDirector timeline, GachaAnimationSwitchState gachaAnimationState, GachaAnimationSetting gachaAnimationSetting)
            : base(timeline, gachaAnimationState, gachaAnimationSetting)
        {
        }

        public GachaC06C09Stream SetGachaIconList(GachaAnimationSetting gachaAnimationSetting, List<GachaIconListInfo.GachaIcon> gachaIconList)
        {
            _gachaAnimationSetting = gachaAnimationSetting;
            _gachaIconList = gachaIconList;
            _gachaCount = gachaIconList.Count;
            return this;
        }

        /// <summary>The effect prefabs of a rarity by part ("c06_tama", "c09_tama"); the table is built on first use.</summary>
        protected Dictionary<string, List<GameObject>> GetGachaAnimationPrefab(Rarity rarity)
        {
            if (!_gachaAnimationSetting.RarityAnimationPrefabTable.ContainsKey(rarity))
            {
                _gachaAnimationSetting.SetTable();
            }
            return _gachaAnimationSetting.RarityAnimationPrefabTable[rarity];
        }
    }
}
