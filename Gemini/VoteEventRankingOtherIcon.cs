/*
 * Draws one ranking row below first place with up to three entries, in left, middle and right
 * slots. Each Initialize call fills one slot: it writes the rank number, delegates to the shared
 * InitializeIcon with the Other size, and activates that slot. Slots never initialized keep their
 * prefab state. SetSprite shows a loaded image in the chosen slot and sizes it by rank and section
 * type.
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
    public class VoteEventRankingOtherIcon : VoteEventRankingIconBase
    {
        /// <summary>
        /// オブジェクト左
        /// </summary>
        [SerializeField]
        GameObject LeftObj;

        /// <summary>
        /// ランク(左)
        /// </summary>
        [SerializeField]
        private Text LeftRank;

        /// <summary>
        /// アイコン描画用のLeftTransform
        /// </summary>
        [SerializeField]
        private Transform LeftIconRoot;

        //順位
        //アイコン
        /// <summary>
        /// 左アイコンの名前
        /// </summary>
        [SerializeField]
        private Text LeftName;

        /// <summary>
        /// 左アイコンの投票数
        /// </summary>
        [SerializeField]
        private Text LeftVoteQuantity;

        /// <summary>
        /// 左音楽
        /// </summary>
        [SerializeField]
        private Text LeftNameForSound;

        /// <summary>
        /// 画像取得したアイコン(左)
        /// </summary>
        [SerializeField]
        private Image LeftImageIcon;

        /// <summary>
        /// 画像取得したアイコンのサイズ調整用(左)
        /// </summary>
        [SerializeField]
        private RectTransform LeftImageIconRectTransform;

        /// <summary>
        /// オブジェクト中央
        /// </summary>
        [SerializeField]
        GameObject MiddleObj;

        /// <summary>
        /// ランク(中央)
        /// </summary>
        [SerializeField]
        private Text MiddleRank;

        /// <summary>
        /// アイコン描画用のTransform(中央)
        /// </summary>
        [SerializeField]
        private Transform MiddleIconRoot;

        //順位
        //アイコン
        /// <summary>
        /// アイコンの名前(中央)
        /// </summary>
        [SerializeField]
        private Text MiddleName;
        /// <summary>
        /// アイコンの投票数(中央)
        /// </summary>
        [SerializeField]
        private Text MiddleVoteQuantity;

        /// <summary>
        /// Name text reserved for sound entries in the middle slot.
        /// </summary>
        [SerializeField]
        private Text MiddleNameForSound;

        /// <summary>
        /// 画像取得したアイコン(中央)
        /// </summary>
        [SerializeField]
        private Image MiddleImageIcon;

        /// <summary>
        /// 画像取得したアイコンのサイズ調整用(中央)
        /// </summary>
        [SerializeField]
        private RectTransform MiddleImageIconRectTransform;

        /// <summary>
        /// オブジェクト右
        /// </summary>
        [SerializeField]
        GameObject RightObj;

        /// <summary>
        /// ランク(右)
        /// </summary>
        [SerializeField]
        private Text RightRank;

        /// <summary>
        /// アイコン描画用のTransform(右)
        /// </summary>
        [SerializeField]
        private Transform RightIconRoot;

        //順位
        //アイコン
        /// <summary>
        /// アイコンの名前(右)
        /// </summary>
        [SerializeField]
        private Text RightName;
        /// <summary>
        /// アイコンの投票数(右)
        /// </summary>
        [SerializeField]
        private Text RightVoteQuantity;

        /// <summary>
        /// 右音楽
        /// </summary>
        [SerializeField]
        private Text RightNameForSound;

        /// <summary>
        /// 画像取得したアイコン(右)
        /// </summary>
        [SerializeField]
        private Image RightImageIcon;

        /// <summary>
        /// 画像取得したアイコンのサイズ調整用(右)
        /// </summary>
        [SerializeField]
        private RectTransform RightImageIconRectTransform;

        /// <summary>
        /// position picks the slot and rank is the displayed place number. The size passed on is
        /// always Other, so guardian, accessory and item icons come out 57×57.
        /// </summary>
        public void Initialize(VoteSectionType sectionType,
                               UnitEntity unit,
                               GuardianEntity guardian,
                               AccessoryEntity accessory,
                               BaseItemEntity item,
                               SoundAlbumEntity.SoundAlbumTrackEntity sound,
                               MobEntity mob,
                               long voteQuantity,
                               VoteEventRankingIconBase.Position position,
                               int rank)
        {
            // Left and Middle are checked explicitly; every other position value, including Right,
            // goes to the right slot.
            if (position == VoteEventRankingIconBase.Position.Left)
            {
                // The rank text is set before InitializeIcon, so the number still shows even if
                // the entity is null and InitializeIcon returns early.
                LeftRank.text = rank.ToString();

                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, LeftIconRoot, LeftName, LeftVoteQuantity, Rank.Other);

                // The slot is activated even when InitializeIcon returned early because of a null
                // entity.
                LeftObj.gameObject.SetActive(true);
            }
            else if (position == VoteEventRankingIconBase.Position.Middle)
            {
                MiddleRank.text = rank.ToString();

                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, MiddleIconRoot, MiddleName, MiddleVoteQuantity, Rank.Other);

                MiddleObj.gameObject.SetActive(true);

            }
            else
            {
                // Right branch: same steps as the left branch, using the right-hand fields.
                RightRank.text = rank.ToString();

                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, RightIconRoot, RightName, RightVoteQuantity, Rank.Other);

                RightObj.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The size comes from the rank argument, not from the slot. For example, rank Other in a
        /// non-sound section gives 57×57, and rank Other in a sound section falls back to 142×98.
        /// </summary>
        public void SetSprite(Sprite sprite, VoteEventRankingIconBase.Rank rank, VoteEventRankingIconBase.Position position, VoteSectionType sectionType)
        {

            Vector2 size = new Vector2(0, 0);

            if (sectionType == VoteSectionType.Sound)
            {
                size = GetIconSizeForSound(rank);
            }
            else
            {
                size = GetIconSize(rank);
            }

            // Same slot selection as Initialize: any position other than Left or Middle writes to
            // the right slot.
            if (position == VoteEventRankingIconBase.Position.Left)
            {
                LeftImageIcon.sprite = sprite;
                LeftImageIcon.gameObject.SetActive(true);
                this.LeftImageIconRectTransform.sizeDelta = size;

            }
            else if (position == VoteEventRankingIconBase.Position.Middle)
            {
                MiddleImageIcon.sprite = sprite;
                MiddleImageIcon.gameObject.SetActive(true);
                this.MiddleImageIconRectTransform.sizeDelta = size;

            }
            else
            {
                RightImageIcon.sprite = sprite;
                RightImageIcon.gameObject.SetActive(true);
                this.RightImageIconRectTransform.sizeDelta = size;

            }
        }

        #region Unity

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
        #endregion
    }
}
