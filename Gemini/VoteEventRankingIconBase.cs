/*
 * Provides the shared drawing and sizing for ranking entries. InitializeIcon branches on the
 * section type: for unit, guardian, accessory and item it creates a matching icon under the given
 * root, and for every type it writes the entry's name and vote count into the given texts. The two
 * size lookups map a rank to a fixed pixel size, with a wider table for sound sections. Derived
 * entries call InitializeIcon for each slot they fill and the size lookups from their SetSprite.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Mob;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using Gemini.Resource.Cache;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteEventRankingIconBase : IconBase
    {
        /// <summary>
        /// Fixed icon sizes by rank: 95 for first, 75 for second and third, 57 for others. The two
        /// sound sizes are wider than they are tall.
        /// </summary>
        readonly Vector2 firstIconSize = new Vector2(95, 95);

        readonly Vector2 secondAndThirdIconSize = new Vector2(75, 75);

        readonly Vector2 otherIconSize = new Vector2(57, 57);

        readonly Vector2 firstIconSizeForSound = new Vector2(142, 98);

        readonly Vector2 secondAndThirdIconSizeForSound = new Vector2(118, 82);

        public enum Rank
        {
            First,
            Second,
            Third,
            Other
        }

        /// <summary>
        /// Center is an alias of Middle, so comparisons against Middle also match Center.
        /// </summary>
        public enum Position
        {
            Left,
            Middle,
            Center = Middle,
            Right,
        }

        /// <summary>
        /// セクション情報からVoteEventRankingIconを描画する
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="IconRoot"></param>
        /// <param name="Name"></param>
        /// <param name="VoteQuantity"></param>
        public void InitializeIcon(VoteSectionType sectionType,
                               UnitEntity unit,
                               GuardianEntity guardian,
                               AccessoryEntity accessory,
                               BaseItemEntity item,
                               SoundAlbumEntity.SoundAlbumTrackEntity sound,
                               MobEntity mob,
                               long voteQuantity,
                               Transform IconRoot,
                               Text Name,
                               Text VoteQuantity,
                               Rank rank)
        {
            // If the entity matching the section type is null, the method returns before any text
            // is written, so the name and vote count keep their earlier contents.
            switch (sectionType)
            {
                case VoteSectionType.Unit:

                    if (unit == null) { return; }

                    //ユニットアイコン＋時限スキル設定
                    UnitIcon.GetInstance(unit, IconRoot, true);

                    Name.text = unit.UnitName;

                    VoteQuantity.text = voteQuantity.ToString();

                    break;
                //モンスター実装
                case VoteSectionType.Guardian:

                    if (guardian == null) { return; }

                    var guardianInstance = GuardianIcon.GetInstance(guardian, IconRoot, GuardianIcon.UsingSituation.Illustration);

                    // Example: rank Second gives a 75×75 guardian icon.
                    guardianInstance.GetComponent<RectTransform>().sizeDelta = GetIconSize(rank);

                    guardianInstance.LongClickAble = false;

                    Name.text = guardian.GuardianName;

                    VoteQuantity.text = voteQuantity.ToString();

                    break;
                case VoteSectionType.Accessory:

                    if (accessory == null) { return; }

                    var accessoryInstance = AccessoryIcon.GetInstance(accessory, IconRoot, AccessoryIcon.UsingSituationType.Vote, true);

                    accessoryInstance.GetComponent<RectTransform>().sizeDelta = GetIconSize(rank);
                    // Resets the accessory icon's anchored position to the root's origin after
                    // resizing.
                    accessoryInstance.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

                    Name.text = accessory.AccessoryName;

                    VoteQuantity.text = voteQuantity.ToString();

                    break;
                case VoteSectionType.Item:

                    if (item == null) { return; }


                    // Item icons are created through the shared prefab cache. Long click is turned
                    // off afterwards, unlike the ticket icon in the event panel.
                    var itemInstance = CommonComponentPrefabCache.Instance.MakeItemIcon(IconRoot, item, includeName: false, quantityDisplay: true, iconSize: null, buttonEnabled: true);

                    itemInstance.GetComponent<RectTransform>().sizeDelta = GetIconSize(rank);

                    itemInstance.IsLongClickable = false;

                    Name.text = item.Name;

                    VoteQuantity.text = voteQuantity.ToString();

                    break;

                // Sound and mob sections create no icon and do not read IconRoot; only the name
                // and vote count are written.
                case VoteSectionType.Sound:

                    if (sound == null) { return; }

                    Name.text = sound.name;

                    VoteQuantity.text = voteQuantity.ToString();

                    break;

                //Mob
                case VoteSectionType.Mob:

                    if (mob == null) { return; }

                   
                    Name.text = mob.name;

                    VoteQuantity.text = voteQuantity.ToString();

                    break;
                // Unknown section types leave the entry untouched.
                default:
                    break;
            }

        }

        /// <summary>
        /// Unknown rank values fall back to the first-place size.
        /// </summary>
        protected Vector2 GetIconSize(Rank rank)
        {
            switch (rank)
            {
                case Rank.First:
                    return firstIconSize;
                case Rank.Second:
                case Rank.Third:
                    return secondAndThirdIconSize;
                case Rank.Other:
                    return otherIconSize;
                default:
                    return firstIconSize;
            }
        }

        /// <summary>
        /// Other and any unknown rank fall to the default, so they get the first-place sound size
        /// of 142×98.
        /// </summary>
        protected Vector2 GetIconSizeForSound(Rank rank)
        {
            switch (rank)
            {
                case Rank.First:
                    return firstIconSizeForSound;
                case Rank.Second:
                case Rank.Third:
                    return secondAndThirdIconSizeForSound;
                     
                default:
                    return firstIconSizeForSound;
            }
        }

        /// <summary>
        /// 選択時の処理
        /// </summary>
        protected override void OnSelect()
        {

        }

        /// <summary>
        /// 非選択時の処理
        /// </summary>
        protected override void OnUnselect()
        {
        }
    }
}
