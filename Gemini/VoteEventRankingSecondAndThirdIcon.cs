/*
 * Fills one row of an event ranking that holds the second and third places, one per half.
 * Initialize picks the left or right half by position and routes the name to the sound-specific
 * text for sound sections. It leaves shared drawing to InitializeIcon from the base class, then
 * chooses the rank sprites and shows that half. Each call fills and shows only one half, so a row
 * with both places takes two calls. SetSprite places a content image in the chosen half, sized by
 * rank, with a separate size rule for sound sections.
 */
namespace Gemini
{
	using GeServerAgent.Model.Entity.Define;
    using GeServerAgent.Model.Entity.ViewModel.Accessory;
    using GeServerAgent.Model.Entity.ViewModel.Guardian;
    using GeServerAgent.Model.Entity.ViewModel.Item;
    using GeServerAgent.Model.Entity.ViewModel.Mob;
    using GeServerAgent.Model.Entity.ViewModel.Unit;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// イベントランキングの2,3位アイコンコンポーネント<br />
    /// 一つのコンポーネントで左右配置するのが奇妙だが、<br />
    /// Has.を最大限活用するためにこの方法をとった
    /// </summary>
    public class VoteEventRankingSecondAndThirdIcon : VoteEventRankingIconBase
    {
        /// <summary>
        /// 2位の背景
        /// </summary>
        [SerializeField]
        private Sprite SecondSprite;

        /// <summary>
        /// 3位の背景
        /// </summary>
        [SerializeField]
        private Sprite ThirdSprite;

        /// <summary>
        /// 2位のシールアイコン
        /// </summary>
        [SerializeField]
        private Sprite SecondIconSprite;

        /// <summary>
        /// 3位のシールアイコン
        /// </summary>
        [SerializeField]
        private Sprite ThirdIconSprite;

        /// <summary>
        /// 左側のオブジェクトルート
        /// </summary>
        [SerializeField]
        private GameObject LeftObj;

        /// <summary>
        /// 左側の背景
        /// </summary>
        [SerializeField]
        private Image LeftRankImage;

        /// <summary>
        /// 左側のアイコン画像配置場所
        /// </summary>
        [SerializeField]
        private Transform LeftIconRoot;

        /// <summary>
        /// 左側の名前
        /// </summary>
        [SerializeField]
        private Text LeftName;

        /// <summary>
        /// 左側の投票
        /// </summary>
        [SerializeField]
        private Text LeftVoteQuantity;

        /// <summary>
        /// 左側の順位アイコン
        /// </summary>
        [SerializeField]
        private Image LeftRankIcon;

        /// <summary>
        /// 右側のオブジェクトルート
        /// </summary>
        [SerializeField]
        private GameObject RightObj;

        /// <summary>
        /// 右側の背景
        /// </summary>
        [SerializeField]
        private Image RightRankImage;

        /// <summary>
        /// 右側のアイコン画像配置場所
        /// </summary>
        [SerializeField]
        private Transform RightIconRoot;

        /// <summary>
        /// 右側の名前
        /// </summary>
        [SerializeField]
        private Text RightName;

        /// <summary>
        /// 右側の投票
        /// </summary>
        [SerializeField]
        private Text RightVoteQuantity;

        /// <summary>
        /// 右側の順位アイコン
        /// </summary>
        [SerializeField]
        private Image RightRankIcon;

        /// <summary>
        /// ランキングの左に置くサウンド用の名前
        /// </summary>
        [SerializeField]
        private Text LeftNameForSound;

        /// <summary>
        /// 左側のサウンド用のアイコン画像配置場所
        /// </summary>
        [SerializeField]
        private Image LeftImageIcon;

        /// <summary>
        /// 左側のキャラ等のアイコン画像サイズ変更
        /// </summary>
        [SerializeField]
        private RectTransform LeftImageIconRectTransform;

        /// <summary>
        /// ランキングの右に置くサウンド用の名前
        /// </summary>
        [SerializeField]
        private Text RightNameForSound;

        /// <summary>
        /// 右側のサウンド用のアイコン画像配置場所
        /// </summary>
        [SerializeField]
        private Image RightImageIcon;

        /// <summary>
        /// 右側のキャラ等のアイコン画像サイズ変更
        /// </summary>
        [SerializeField]
        private RectTransform RightImageIconRectTransform;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="sectionType">投票セクションタイプ</param>
        /// <param name="unit">ユニットエンティティ</param>
        /// <param name="guardian">ガーディアンエンティティ</param>
        /// <param name="accessory">アクセサリエンティティ</param>
        /// <param name="item">アイテムエンティティ</param>
        /// <param name="sound">サウンドエンティティ</param>
        /// <param name="mob">モブエンティティ</param>
        /// <param name="voteQuantity">得票数</param>
        /// <param name="position">配置場所</param>
        /// <param name="rank">順位</param>
        public void Initialize(
            VoteSectionType sectionType,
            UnitEntity unit,
            GuardianEntity guardian,
            AccessoryEntity accessory,
            BaseItemEntity item,
            SoundAlbumEntity.SoundAlbumTrackEntity sound,
            MobEntity mob,
            long voteQuantity,
            Position position,
            Rank rank)
        {
            // Any position other than Left falls to the right half, which is handled the same way
            // with the Right fields.
            if (position == Position.Left)
            {
                Text text = LeftName;
                // SoundはサウンドのNameタグを利用
                if (sectionType == VoteSectionType.Sound)
                {
                    // For sound sections the sound name text is shown and the regular name hidden,
                    // and the sound text is what gets passed on to InitializeIcon.
                    LeftNameForSound.gameObject.SetActive(true);
                    LeftName.gameObject.SetActive(false);
                    text = LeftNameForSound;
                }
                // Shared drawing for all section types goes through the base class, given this
                // half's icon root, name text and vote text.
                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, LeftIconRoot, text, LeftVoteQuantity, rank);
                // Only Rank.Second selects the second-place sprites; every other rank, including
                // any first place, gets the third-place background and seal.
                LeftRankImage.sprite = rank == Rank.Second ? SecondSprite : ThirdSprite;
                LeftRankIcon.sprite = rank == Rank.Second ? SecondIconSprite : ThirdIconSprite;
                // The half becomes visible only after its content and sprites are set.
                LeftObj.gameObject.SetActive(true);
            }
            else
            {
                // Mirrors the left branch with the right-side fields.
                Text text = RightName;
                // SoundはサウンドのNameタグを利用
                if (sectionType == VoteSectionType.Sound)
                {
                    RightNameForSound.gameObject.SetActive(true);
                    RightName.gameObject.SetActive(false);
                    text = RightNameForSound;
                }
                InitializeIcon(sectionType, unit, guardian, accessory, item, sound, mob, voteQuantity, RightIconRoot, text, RightVoteQuantity, rank);
                RightRankImage.sprite = rank == Rank.Second ? SecondSprite : ThirdSprite;
                RightRankIcon.sprite = rank == Rank.Second ? SecondIconSprite : ThirdIconSprite;
                RightObj.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// アイコン画像のセット
        /// </summary>
        /// <param name="sprite">スプライト</param>
        /// <param name="rank">順位</param>
        /// <param name="position">アイコン画像配置場所</param>
        /// <param name="sectionType">投票セクションタイプ</param>
        public void SetSprite(Sprite sprite, Rank rank, Position position, VoteSectionType sectionType)
        {
            // The zero vector is always replaced below, since both branches assign a size.
            Vector2 sizeDelta = new Vector2(0f, 0f);

            // サウンドのときはサイズが特殊のため、別メソッドを利用
            if(sectionType == VoteSectionType.Sound)
            {
                // Sound sections take their rank-based size from the base class's separate sound
                // rule.
                sizeDelta = GetIconSizeForSound(rank);
            }
            else
            {
                sizeDelta = GetIconSize(rank);
            }

            // As in Initialize, any position other than Left targets the right half.
            if (position == Position.Left)
            {
                // The same image field serves every section type; only the size rule differs. The
                // sprite is set, the image shown, then resized.
                LeftImageIcon.sprite = sprite;
                LeftImageIcon.gameObject.SetActive(true);
                LeftImageIconRectTransform.sizeDelta = sizeDelta;
            }
            else
            {
                RightImageIcon.sprite = sprite;
                RightImageIcon.gameObject.SetActive(true);
                RightImageIconRectTransform.sizeDelta = sizeDelta;
            }
        }

        /// <summary>
        /// 選択できないアイコンなので何もしない
        /// </summary>
        protected override void OnSelect() { }

        /// <summary>
        /// 選択できないアイコンなので何もしない
        /// </summary>
        protected override void OnUnselect() { }
    }
}
