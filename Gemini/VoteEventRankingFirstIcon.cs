/*
 * Draws the first-place ranking entry. Initialize writes into NameForSound instead of Name for
 * sound sections, hiding Name, and delegates to the shared InitializeIcon with the First rank.
 * SetSprite shows a loaded image in ImageIcon and sizes it from the shared size table. Sound
 * sections use the wider sound sizes, for example 142×98 for first place instead of 95×95.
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
    public class VoteEventRankingFirstIcon : VoteEventRankingIconBase
    {
        /// <summary>
        /// アイコン描画用のTransform
        /// </summary>
        [SerializeField]
        private Transform IconRoot;

        /// <summary>
        /// アイコンの名前
        /// </summary>
        [SerializeField]
        private Text Name;

        /// <summary>
        /// Name text shown instead of Name when the section is a sound section.
        /// </summary>
        [SerializeField]
        private Text NameForSound;
        /// <summary>
        /// アイコンの投票数
        /// </summary>
        [SerializeField]
        private Text VoteQuantity;

        /// <summary>
        /// 画像取得したアイコン
        /// </summary>
        [SerializeField]
        private Image ImageIcon;

        /// <summary>
        /// 画像取得したアイコンのサイズ調整用
        /// </summary>
        [SerializeField]
        private RectTransform ImageIconRectTransform;

        public void Initialize(VoteSectionType sectionType,
                               UnitEntity unit,
                               GuardianEntity guardian,
                               AccessoryEntity accessory,
                               BaseItemEntity item,
                               SoundAlbumEntity.SoundAlbumTrackEntity sound,
                               MobEntity mob,
                               long voteQuantity)
        {
            // Defaults to the normal name text; only the sound branch below swaps it.
            Text name = Name;

            if (sectionType == VoteSectionType.Sound)
            {
                NameForSound.gameObject.SetActive(true);

                Name.gameObject.SetActive(false);

                name = NameForSound;
            }

            // Always uses the First rank, so guardian, accessory and item icons are sized 95×95.
            InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, IconRoot, name, VoteQuantity, Rank.First);
        }

        public void SetSprite(Sprite sprite, VoteEventRankingIconBase.Rank rank, VoteSectionType sectionType)
        {
            // The chosen size is applied to the image's RectTransform after the sprite is assigned
            // and the image is activated.
            Vector2 size = new Vector2(0, 0);

            if (sectionType == VoteSectionType.Sound)
            {
                size = GetIconSizeForSound(rank);
            }
            else
            {
                size = GetIconSize(rank);
            }

            ImageIcon.sprite = sprite;

            ImageIcon.gameObject.SetActive(true);

            this.ImageIconRectTransform.sizeDelta = size;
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
