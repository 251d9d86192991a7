/*
 * Builds the icon data shown for each gacha result. LoadIconList walks the result's units and then
 * its items, awaiting one icon at a time, so units come first in the output and items after. Each
 * icon takes sprites out of Unity sprite atlases by name, and those names carry the "(Clone)"
 * suffix that SpriteAtlas.GetSprites puts on the copies it returns. When a name is not found, a
 * blank 110x110 texture is used instead. Unit icons also record which unit ids were already
 * handled in this load, and load stand images for some results into UnitStandList.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.U2D;
using GeServerAgent.Utility;

namespace Gemini.Gacha.Animation
{
    public class GachaIconListInfo
    {
        /// <summary>
        /// Source of the Units entries (UnitEntity key with a bool flag) and the Items list that
        /// LoadIconList reads.
        /// </summary>
        private GachaResultEntityInfo _resultInfo;
        /// <summary> ユニット立ち絵 </summary>
        public Dictionary<string, Sprite> UnitStandList { get { return _unitStand; } }

        /// <summary>
        /// Unit ids already turned into an icon during the current LoadIconList call. It is cleared
        /// at the start of each load, so duplicate detection only spans one result.
        /// </summary>
        private List<long> newComerTable = new List<long>();
        /// <summary>
        /// Stand-image sprites keyed by the unit id written as a decimal string. Only units marked
        /// new are stored here, and the dictionary is cleared on each load.
        /// </summary>
        private Dictionary<string, Sprite> _unitStand = new Dictionary<string, Sprite>();

        /// <summary>
        /// Only stores the result; nothing is loaded until LoadIconList is called.
        /// </summary>
        public GachaIconListInfo(GachaResultEntityInfo resultInfo)
        {
            _resultInfo = resultInfo;
        }

        /// <summary>
        /// Returns one GachaIcon per unit entry and then one per item. gachaCnt counts both kinds,
        /// and a total of 1 marks a single draw, which forces the stand image to load. For example,
        /// 9 units and 1 item give 10, so isSingleGacha is false.
        /// </summary>
        public async Task<List<GachaIcon>> LoadIconList()
        {
            newComerTable.Clear();
            List<GachaIcon> gachaArr = new List<GachaIcon>();
            var gachaUnitDic = _resultInfo.Units;
            var itemList = _resultInfo.Items;
            var gachaCnt = gachaUnitDic.Count + itemList.Count;

            _unitStand.Clear();
            foreach (var unitEntry in gachaUnitDic)
            {
                // GenerateUnitData takes the unit and its flag as a dictionary and reads its first
                // key, so each entry is wrapped in a one-entry dictionary.
                var dic = new Dictionary<UnitEntity, bool>()
                {
                    { unitEntry.Key, unitEntry.Value }
                };
                var iconData = await GenerateUnitData(dic, gachaCnt == 1);
                gachaArr.Add(iconData);
            }

            foreach (var item in itemList)
            {
                var iconData = await GenerateItemData(item);
                gachaArr.Add(iconData);
            }

            return gachaArr;
        }

        /// <summary>
        /// Builds the face sprite name for a unit. For example, unit id 1203 gives
        /// "1203_00_face(Clone)".
        /// </summary>
        private string SearchUnitName(long unitId)
        {
            return string.Format("{0}_{1}_face(Clone)", unitId, "00");
        }

        /// <summary>
        /// Awaits TaskUtil.Delay(0) before doing any work. A null rarity becomes NothingNone, which
        /// falls through to the bronze frame and background. The main icon comes from the atlas for
        /// the item's type, while the frame and background come from the shared IconAtlas.
        /// IsEnhanceItem is true only for the Exchangeable item type.
        /// </summary>
        private async Task<GachaIcon> GenerateItemData(BaseItemEntity item)
        {
            await TaskUtil.Delay(0);
            var rarity = item.Rarity;
            var itemRarity = rarity ?? GeServerAgent.Model.Entity.Define.Rarity.NothingNone;
            var iconName = this.GetItemRarityFrameName(itemRarity);
            var bgName = this.GetItemRarityBgName(itemRarity);
            var spAtlsIcon = ItemUtil.GetSpriteAtlas(item.ItemType);
            var icons = new Sprite[spAtlsIcon.spriteCount];
            spAtlsIcon.GetSprites(icons);
            var mainIconName = ItemUtil.GetSpriteName(item.ItemType, item.ResourceId) + "(Clone)";
            var result = new GachaIcon()
            {
                Rarity = Rarity.NothingNone,
                IsUnit = false,
                IsEnhanceItem = item.ItemType == ItemType.Exchangeable,
                MainIcon = this.GenerateIconInfo(mainIconName, icons)
            };

            var spAtls = SpriteAtlasCache.Instance.IconAtlas;
            var iconAtlasSprites = new Sprite[spAtls.spriteCount];
            spAtls.GetSprites(iconAtlasSprites);
            result.IconFrame = this.GenerateIconInfo(iconName, iconAtlasSprites);
            result.IconBg = this.GenerateIconInfo(bgName, iconAtlasSprites);

            return result;
        }

        /// <summary>
        /// Gold, silver and rainbow have their own frames, and every other rarity uses bronze. For
        /// example, UncapstarGold gives "item_gold_frame(Clone)".
        /// </summary>
        private string GetItemRarityFrameName(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.UncapstarGold:
                    return this.CombineItemRarityFrameName("gold");
                case Rarity.UncapstarSilver:
                    return this.CombineItemRarityFrameName("silver");
                case Rarity.UncapstarRainbow:
                    return this.CombineItemRarityFrameName("rainbow");
                default:
                    return this.CombineItemRarityFrameName("bronze");
            }
        }

        private string GetItemRarityBgName(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.UncapstarGold:
                    return this.CombineItemRarityBgName("gold");
                case Rarity.UncapstarSilver:
                    return this.CombineItemRarityBgName("silver");
                case Rarity.UncapstarRainbow:
                    return this.CombineItemRarityBgName("rainbow");
                default:
                    return this.CombineItemRarityBgName("bronze");
            }
        }

        private string CombineItemRarityFrameName(string rarity)
        {
            return this.CombineItemIconName(rarity, false);
        }
        private string CombineItemRarityBgName(string rarity)
        {
            return this.CombineItemIconName(rarity, true);
        }
        /// <summary>
        /// Builds the item frame or background name. For example, ("silver", true) gives
        /// "item_silver_bg(Clone)".
        /// </summary>
        private string CombineItemIconName(string rarity, bool isBg)
        {
            return "item_" + rarity + "_" + (isBg ? "bg" : "frame") + "(Clone)";
        }

        /// <summary>
        /// Builds a unit icon from the first key of the dictionary and the bool stored under it.
        /// </summary>
        private async Task<GachaIcon> GenerateUnitData(Dictionary<UnitEntity, bool> unit, bool isSingleGacha)
        {
            var unitEntity = unit.Keys.FirstOrDefault();
            var unitId = unitEntity.UnitId;
            var rarity = unitEntity.Rarity;
            // An uncap count below UnitService.EvolutionUncapCount selects atlas 00; any higher
            // count selects atlas 01.
            var gachaAnimAssetPath = (int)unitEntity.UncapCount < UnitService.EvolutionUncapCount ? "00" : "01";
            var spAtls = gachaAnimAssetPath == "00" ? SpriteAtlasCache.Instance.UnitIconAtlas00 : SpriteAtlasCache.Instance.UnitIconAtlas01;
            var icons = new Sprite[spAtls.spriteCount];
            spAtls.GetSprites(icons);
            var gachaIcon = new GachaIcon();

            // Starts from the flag given with the unit. A later copy of the same unit id in this
            // load is forced to not new, so only the first copy is shown as new.
            var isNewComer = unit[unitEntity];
            if (!newComerTable.Contains(unitId))
            {
                newComerTable.Add(unitId);
            }
            else
            {
                isNewComer = false;
            }

            gachaIcon.Rarity = rarity;
            gachaIcon.IsUnit = true;
            gachaIcon.IsNew = isNewComer;

            gachaIcon.MainIcon = this.GenerateIconInfo(this.SearchUnitName(unitId), icons);
            var spAtlsIcon = SpriteAtlasCache.Instance.IconAtlas;
            var iconAtlasSprites = new Sprite[spAtlsIcon.spriteCount];
            spAtlsIcon.GetSprites(iconAtlasSprites);

            gachaIcon.IconFrame = this.GenerateIconInfo(this.GetUnitRarityFrameName(rarity), iconAtlasSprites);
            gachaIcon.IconBg = this.GenerateIconInfo(this.GetUnitRarityBgName(rarity), iconAtlasSprites);
            // The stand image loads when the unit is new, rainbow, or the only result.
            // StandTexture is set in all three cases, but the sprite goes into _unitStand only
            // when the unit is new and its id is not yet a key.
            if (gachaIcon.IsNew || rarity == Rarity.UncapstarRainbow || isSingleGacha)
            {
                // ユニット立ち絵読み込み
                var detail = UnitStandImageSetting.CreateInstance(unitId);
                var standId = await detail.Load();
                if (gachaIcon.IsNew && !_unitStand.ContainsKey(string.Format("{0}", unitId)))
                {
                    _unitStand.Add(string.Format("{0}", unitId), standId);
                }
                gachaIcon.StandTexture = standId.texture;
            }

            return gachaIcon;
        }

        /// <summary>
        /// For example, UncapstarGold gives "common_iconcharacter_Button_background_ssrbg(Clone)".
        /// Any rarity not listed uses "n".
        /// </summary>
        private string GetUnitRarityBgName(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.UncapstarSilver:
                    return this.CombineUnitRarityBgName("sr");
                case Rarity.UncapstarGold:
                    return this.CombineUnitRarityBgName("ssr");
                case Rarity.UncapstarRainbow:
                    return this.CombineUnitRarityBgName("ur");
                case Rarity.VarietyBronze:
                    return this.CombineUnitRarityBgName("r");
                default:
                    return this.CombineUnitRarityBgName("n");
            }
        }
        private string CombineUnitRarityBgName(string rarity)
        {
            return "common_iconcharacter_Button_background_" + rarity + "bg(Clone)";
        }

        /// <summary>
        /// Uses the same mapping as the background. For example, VarietyBronze gives
        /// "common_iconcharacter_Button_frame_rframe(Clone)".
        /// </summary>
        private string GetUnitRarityFrameName(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.UncapstarSilver:
                    return this.CombineUnitRarityFrameName("sr");
                case Rarity.UncapstarGold:
                    return this.CombineUnitRarityFrameName("ssr");
                case Rarity.UncapstarRainbow:
                    return this.CombineUnitRarityFrameName("ur");
                case Rarity.VarietyBronze:
                    return this.CombineUnitRarityFrameName("r");
                default:
                    return this.CombineUnitRarityFrameName("n");
            }
        }
        private string CombineUnitRarityFrameName(string rarity)
        {
            return "common_iconcharacter_Button_frame_" + rarity + "frame(Clone)";
        }
        /// <summary>
        /// Scans the sprites for an exact name match and returns the first one found. The result
        /// pairs the sprite's atlas texture with its textureRect, which is the icon's region inside
        /// that texture. Each miss creates a new default texture.
        /// </summary>
        private GachaIconInfo GenerateIconInfo(string searchName, Sprite[] spriteArr)
        {
            foreach (var sprite in spriteArr)
            {
                if (sprite.name == searchName)
                {
                    var textureRect = sprite.textureRect;
                    var rect = new Rect()
                    {
                        x = textureRect.x,
                        y = textureRect.y,
                        width = textureRect.width,
                        height = textureRect.height,
                    };

                    return new GachaIconInfo()
                    {
                        Texture = sprite.texture,
                        Rect = rect
                    };
                }
            }

            // 上記で返せなかった場合は指定のアイコンが見当たらなかったので、デフォルトの画像(真っ白)を返す
            return new GachaIconInfo()
            {
                Texture = this.GetDefaultTexture(),
                Rect = this.GetDefaultRect()
            };
        }
        /// <summary>
        /// Runs tryAct; if it throws any exception, runs catchAct instead. Either action may be
        /// null.
        /// </summary>
        private void TryCatchAct(Action tryAct, Action catchAct)
        {
            try
            {
                tryAct?.Invoke();
            }
            catch(Exception)
            {
                catchAct?.Invoke();
            }
        }

        /// <summary>
        /// Creates a new 110x110 Texture2D, wraps it in a sprite covering the full rect with a
        /// centred pivot, and returns that sprite's texture.
        /// </summary>
        private Texture GetDefaultTexture()
        {
            var tex = new Texture2D(110, 110);
            return Sprite.Create(tex, GetDefaultRect(), Vector2.one * 0.5f).texture;
        }

        /// <summary>
        /// Matches the 110x110 size of the default texture, so the rect covers the whole image.
        /// </summary>
        private Rect GetDefaultRect()
        {
            return new Rect()
            {
                x = 0,
                y = 0,
                width = 110,
                height = 110,
            };
        }

        /// <summary> ガチャで表示するアイコンに必要な情報 </summary>
        public class GachaIcon
        {
            /// <summary> レアリティ </summary>
            public Rarity Rarity { set; get; }

            /// <summary> ユニットor星ステ</summary>
            public bool IsUnit { set; get; }

            /// <summary> ガチャで初めて入手するかのフラグ </summary>
            public bool IsNew { set; get; }

            /// <summary> エメ石変換のやつかどうか </summary>
            public bool IsFakeSsr { get; set; }

            /// <summary> 立ち絵に使うテクスチャ </summary>
            public Texture StandTexture { set; get; }

            /// <summary> メインアイコン </summary>
            public GachaIconInfo MainIcon { set; get; }

            /// <summary> アイコンフレーム </summary>
            public GachaIconInfo IconFrame { set; get; }

            /// <summary> アイコン背景 </summary>
            public GachaIconInfo IconBg { set; get; }

            /// <summary> 強化アイテムかのフラグ </summary>
            public bool IsEnhanceItem { set; get; }
        }

        /// <summary>
        /// Holds an atlas texture and the pixel rect that locates one icon inside it.
        /// </summary>
        public class GachaIconInfo
        {

            /// <summary> アイコンテクスチャ </summary>
            public Texture Texture { set; get; }

            /// <summary> Rect </summary>
            public Rect Rect { set; get; }
        }
    }
}
