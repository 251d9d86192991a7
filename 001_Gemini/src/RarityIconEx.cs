using GeServerAgent.Model.Entity.Define;
using Gemini.Resource.Cache;
using UnityEngine;

namespace Gemini
{
    /// <summary>The icons of a rarity and of a unit's good medal type, from the icon atlas.</summary>
    public static class RarityIconEx
    {
        /// <summary>
        /// The rarity's mark (bronze, silver, gold, rainbow), in its shining form for a unit whose
        /// burst level is at its maximum; null for a rarity without a mark.
        /// </summary>
        public static Sprite GetIcon(this Rarity rarity, bool isBurstLevelMax = false)
        {
            string name;
            switch (rarity)
            {
                case Rarity.C:
                case Rarity.BRONZE:
                    name = "rarity_bronze";
                    break;
                case Rarity.SILVER:
                    name = "rarity_silver";
                    break;
                case Rarity.GOLD:
                    name = "rarity_gold";
                    break;
                case Rarity.RAINBOW:
                    name = "rarity_rainbow";
                    break;
                default:
                    return null;
            }
            return SpriteAtlasCache.Instance.IconAtlas.GetSprite(isBurstLevelMax ? name + "_max" : name);
        }

        /// <summary>The mark of the medal type a unit is good at; null for none.</summary>
        public static Sprite GetGoodMedalIcon(this BattleMedalType medalType)
        {
            return medalType == BattleMedalType.None ? null : SpriteAtlasCache.Instance.IconAtlas.GetSprite("good_medal_" + medalType.ToString().ToLowerInvariant());
        }
    }
}
