/*
 * Draws one ranking row of up to three sound entries in left, middle and right slots. Entries are
 * text only, so InitializeIcon receives a null icon root. Each Initialize call writes the rank,
 * name and vote count into one slot, activates it, and sets the grid alignment. SetSprite only
 * swaps the sprite of the chosen slot's image, without resizing or activating it.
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
    public class VoteEventRankingOtherIconForSound : VoteEventRankingIconBase
    {
        /// <summary>
        /// ゲームオブジェクト左
        /// </summary>
        [SerializeField]
        GameObject LeftObj;

        /// <summary>
        /// ランク(左)
        /// </summary>
        [SerializeField]
        private Text LeftRank;

        /// <summary>
        /// アイコンの名前
        /// </summary>
        [SerializeField]
        private Text LeftName;

        
        /// <summary>
        /// アイコンの投票数
        /// </summary>
        [SerializeField]
        private Text LeftVoteQuantity;

        /// <summary>
        /// 画像取得したアイコン(左)
        /// </summary>
        [SerializeField]
        private Image LeftImageIcon;


        /// <summary>
        /// ゲームオブジェクト中央
        /// </summary>
        [SerializeField]
        GameObject MiddleObj;

        /// <summary>
        /// ランク(中央)
        /// </summary>
        [SerializeField]
        private Text MiddleRank;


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
        /// 画像取得したアイコン(中央)
        /// </summary>
        [SerializeField]
        private Image MiddleImageIcon;
       
        /// <summary>
        /// ゲームオブジェクト右
        /// </summary>
        [SerializeField]
        GameObject RightObj;

        /// <summary>
        /// ランク(右)
        /// </summary>
        [SerializeField]
        private Text RightRank;

       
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
        /// 画像取得したアイコン(右)
        /// </summary>
        [SerializeField]
        private Image RightImageIcon;

        /// <summary>
        /// Grid whose child alignment is rewritten on every Initialize call, so the last slot
        /// filled decides the row's alignment.
        /// </summary>
        [SerializeField]
        UnityEngine.UI.GridLayoutGroup group;

        /// <summary>
        /// position picks the slot; any value other than Left or Middle goes to the right slot.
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
            if (position == VoteEventRankingIconBase.Position.Left)
            {
                LeftRank.text = rank.ToString();

                // A null root is fine for the sound section because InitializeIcon's sound branch
                // never reads it.
                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, null, LeftName, LeftVoteQuantity, Rank.Other);

                LeftObj.gameObject.SetActive(true);
                // Filling the left or middle slot centres the grid's children.
                group.childAlignment = TextAnchor.UpperCenter;
            }
            else if (position == VoteEventRankingIconBase.Position.Middle)
            {
                MiddleRank.text = rank.ToString();

                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, null, MiddleName, MiddleVoteQuantity, Rank.Other);

                MiddleObj.gameObject.SetActive(true);
                group.childAlignment = TextAnchor.UpperCenter;

            }
            else
            {
                RightRank.text = rank.ToString();

                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, null, RightName, RightVoteQuantity, Rank.Other);

                RightObj.gameObject.SetActive(true);
                // Filling the right slot last switches to left alignment. For example, filling
                // left, middle, then right leaves UpperLeft, while filling only left and middle
                // leaves UpperCenter.
                group.childAlignment = TextAnchor.UpperLeft;
            }
        }

        /// <summary>
        /// Assigns the sprite only. Visibility and size of the image come from the prefab, not from
        /// this call.
        /// </summary>
        public void SetSprite(Sprite sprite, VoteEventRankingIconBase.Rank rank, VoteEventRankingIconBase.Position position)
        {
            if (position == VoteEventRankingIconBase.Position.Left)
            {
                LeftImageIcon.sprite = sprite;
            }
            else if (position == VoteEventRankingIconBase.Position.Middle)
            {
                MiddleImageIcon.sprite = sprite;
            }
            else
            {
                RightImageIcon.sprite = sprite;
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
