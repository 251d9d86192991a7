/*
 * Maps each rare coin type to the sprite name the game looks up for it in its atlases.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;

namespace GeServerAgent.Model.Config
{
    /// <summary>Item settings.</summary>
    public static class ItemConfig
    {
        /// <summary>Names of item sprites in the game's atlases.</summary>
        public static class ItemSpriteName
        {
            /// <summary>
            /// Only Rainbow and RainbowPlatinum are listed, so indexing any other RareCoinType
            /// throws KeyNotFoundException; a new coin type needs an entry here.
            /// </summary>
            public static readonly Dictionary<RareCoinType, string> RareCoinMap = new Dictionary<RareCoinType, string>
            {
                { RareCoinType.Rainbow, "rare_coin_rainbow" },
                { RareCoinType.RainbowPlatinum, "rare_coin_rainbow_platinum" },
            };
        }
    }
}
