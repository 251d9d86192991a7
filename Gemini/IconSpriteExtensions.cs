using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// The icon sprites of rarities, battle attributes and good medal types, from the icon atlas by the
    /// names in IconSpriteName.
    /// </summary>
    public static class IconSpriteExtensions
    {
        /// <summary>The rarity badge; with isBurstLevelMax the "plus" badge (name + IconSpriteName.General.AddPlus).
        /// A rarity without a badge (C) gives null.</summary>
        public static Sprite GetIcon(this Rarity rarity, bool isBurstLevelMax = false)
        {
            string name;
            switch (rarity)
            {
                case Rarity.R: name = IconSpriteName.RarityIcon.R; break;
                case Rarity.SR: name = IconSpriteName.RarityIcon.SR; break;
                case Rarity.SSR: name = IconSpriteName.RarityIcon.SSR; break;
                case Rarity.UR: name = IconSpriteName.RarityIcon.UR; break;
                default: return null;
            }
            return GetIconSprite(isBurstLevelMax ? name + IconSpriteName.General.AddPlus : name);
        }

        /// <summary>The attribute badge; an attribute without one gives null.</summary>
        public static Sprite GetIcon(this BattleAttribute attribute)
        {
            return GetIconSprite(IconSpriteName.Elemental.GetElementalTypeName(attribute));
        }

        /// <summary>The badge of a unit's good medal type; a type without one gives null.</summary>
        public static Sprite GetGoodMedalIcon(this BattleMedalType medalType)
        {
            switch (medalType)
            {
                case BattleMedalType.Power: return GetIconSprite(IconSpriteName.GoodMedalIcon.Power);
                case BattleMedalType.Technique: return GetIconSprite(IconSpriteName.GoodMedalIcon.Technic);
                case BattleMedalType.Bless: return GetIconSprite(IconSpriteName.GoodMedalIcon.Bless);
            }
            return null;
        }

        static Sprite GetIconSprite(string name)
        {
            return string.IsNullOrEmpty(name) ? null : SpriteAtlasCache.Instance.IconAtlas.GetSprite(name);
        }
    }
}
