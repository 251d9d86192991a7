/*
 * Fills the header of the affection event screen with one unit's data, and adjusts the header's
 * layout to the screen's aspect. UpdateStatus copies into the serialized UI fields the unit's
 * name, lock state, element and rarity icons, four base stats and the bonus values fetched from
 * UnitService. It then turns every particle off and, if asked, awaits SetStandImage. SetStandImage
 * loads the portrait sprite asynchronously and drops any result that a newer request has
 * overtaken. PlayParticle, PlayDearMaxParticle and HideDearMaxParticle replay or hide the
 * particles, and each returns at once when particles are disabled in the options. Start runs once
 * to shift child elements on wide screens.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Threading.Tasks;

namespace Gemini
{
    /// <summary>
    /// 親愛度イベントの見出しコンポーネント
    /// </summary>
    public class DearEventPresentPanel : DeployableComponentBase
    {
        /// <summary>
        /// 立ち絵画像
        /// </summary>
        [SerializeField]
        private Image standImage = null;

        /// <summary>
        /// ユニット名テキスト
        /// </summary>
        [SerializeField]
        private Text unitNameText = null;

        /// <summary>
        /// 属性アイコン
        /// </summary>
        [SerializeField]
        private Image elementalIcon = null;

        /// <summary>
        /// レアリティアイコン
        /// </summary>
        [SerializeField]
        private Image rarityIcon = null;

        /// <summary>
        /// 因子コネクターアイコン
        /// </summary>
        [SerializeField]
        private GameObject protectionIcon = null;

        /// <summary>
        /// ユニット親愛度アイコン
        /// </summary>
        [SerializeField]
        private UnitHeartIcon unitHeartIcon = null;

        /// <summary>
        /// HPの基礎値
        /// </summary>
        [SerializeField]
        private Text hpValueText = null;

        /// <summary>
        /// HPの覚醒での増加量
        /// </summary>
        [SerializeField]
        private Text hpPlusText = null;

        /// <summary>
        /// 攻撃力の基礎値
        /// </summary>
        [SerializeField]
        private Text atkValueText = null;

        /// <summary>
        /// 攻撃力の覚醒での増加量
        /// </summary>
        [SerializeField]
        private Text atkPlusText = null;

        /// <summary>
        /// 防御力の基礎値
        /// </summary>
        [SerializeField]
        private Text defValueText = null;

        /// <summary>
        /// 防御力の覚醒での増加量
        /// </summary>
        [SerializeField]
        private Text defPlusText = null;

        /// <summary>
        /// 活性力の基礎値
        /// </summary>
        [SerializeField]
        private Text movValueText = null;

        /// <summary>
        /// 活性力の覚醒での増加量
        /// </summary>
        [SerializeField]
        private Text movPlusText = null;

        /// <summary>
        /// ソートボタン
        /// </summary>
        [SerializeField]
        private Button sortButton = null;

        /// <summary>
        /// ソートボタンプロパティ
        /// </summary>
        public Button SortButton { get { return sortButton; } }

        /// <summary>
        /// フィルター
        /// </summary>
        [SerializeField]
        private Button filterButton = null;

        /// <summary>
        /// フィルターボタンプロパティ
        /// </summary>
        public Button FilterButton { get { return filterButton; } }

        /// <summary>
        /// エピソードボタン
        /// </summary>
        [SerializeField]
        private Button episodeButton = null;

        /// <summary>
        /// エピソードボタンプロパティ
        /// </summary>
        public Button EpisodeButton { get { return episodeButton; } }

        /// <summary>
        /// 曜日別ボタン
        /// </summary>
        [SerializeField]
        private Button dayOfWeekButton = null;

        /// <summary>
        /// 曜日別ボタンプロパティ
        /// </summary>
        public Button DayOfWeekButton { get { return dayOfWeekButton; } }

        /// <summary>
        /// ユニットのイメージ
        /// </summary>
        [SerializeField]
        private GameObject unitImage = null;

        /// <summary>
        /// 自動売却ボタン
        /// </summary>
        [SerializeField]
        private Toggle autoSellToggle = null;

        /// <summary>
        /// Read-only access to the auto-sell toggle; nothing in this component reads or changes its
        /// state.
        /// </summary>
        public Toggle AutoSellToggle { get { return autoSellToggle; } }

        /// <summary>
        /// Layout targets that are used only by Start, which shifts them on wide screens.
        /// </summary>
        [SerializeField]
        private GameObject leftStatusRoot = null;
        [SerializeField]
        private GameObject affectionEventCheckButton = null;
        [SerializeField]
        private GameObject line = null;
        [SerializeField]
        private GameObject descriptionText = null;
        [SerializeField]
        private GameObject frameWindow = null;

        /// <summary>
        /// Jingle that PlayDearMaxParticle plays, but only when a matching affection-max particle
        /// exists.
        /// </summary>
        private const string DearMaxJingle = "se_806.mp3";
        /// <summary>
        /// General particle object; UpdateStatus and Start deactivate it, and PlayParticle
        /// re-enables it.
        /// </summary>
        [SerializeField]
        private GameObject particle;

        // 親愛度Maxのパーティクル
        [SerializeField]
        private GameObject _dear100Particle;
        // 親愛度Maxのパーティクル
        [SerializeField]
        private GameObject _dear150Particle;
        /// <summary>
        /// This clip is read only for its length, through DearAnimeTime.
        /// </summary>
        [SerializeField]
        private AnimationClip _dearAnime;

        /// <summary>
        /// Read-only accessors so that callers can reach the particle objects directly.
        /// </summary>
        public GameObject Particle { get { return particle; } }
        public GameObject Dear100Particle { get { return _dear100Particle; } }
        public GameObject Dear150Particle { get { return _dear150Particle; } }
        /// <summary>
        /// AnimationClip.length is in seconds, so this is the duration of the assigned clip.
        /// </summary>
        public float DearAnimeTime { get { return _dearAnime.length; } }

        /// <summary>
        /// Vertical shifts used by Start: FrameWindowOffsetY moves children down on screens wider
        /// than 17:8, PanelOffsetY moves them up on screens between 16:9 and 17:8, and
        /// WindowOffsetY moves the panel itself.
        /// </summary>
        private const float FrameWindowOffsetY = 30.5f;
        private const float WindowOffsetY = -12.5f;
        private const float PanelOffsetY = 30.5f;
        /// <summary>
        /// The episode button's final anchored position in both wide layouts.
        /// </summary>
        private const float EpisodeButtonX = -46.0f;
        private const float EpisodeButtonY = -0.0f;

        /// <summary>
        /// 展開時コールバック
        /// </summary>
        /// <param name="deployer">デプロイヤー</param>
        /// <param name="layoutOption">オプション</param>
        /// <returns>処理結果を表すTask</returns>
        /// <remarks>初期化処理</remarks>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption = LayoutOption.Default)
        {
            // There is nothing to prepare at deploy time, so this returns an already completed
            // task and awaiting it does not delay the deployer.
            return Task.CompletedTask;
        }

        /// <summary>
        /// 展開解除時コールバック
        /// </summary>
        /// <remarks>後始末</remarks>
        public override void OnUndeploy() {}

        /// <summary>
        /// ユニットリストの初期化
        /// </summary>
        /// <returns></returns>
        private async Task InitializeList()
        {
        }

        /// <summary>
        /// Wraps a bonus value in parentheses with a plus sign; for example, a bonus of 120 becomes
        /// "(+120)".
        /// </summary>
        private readonly String PLUS_VALUE_FORMAT = "(+{0})";

        /// <summary>
        /// ステータスの更新
        /// </summary>
        /// <param name="unit">ユニットデータ</param>
        /// <param name="isNeedStandImage">立ち絵を更新するか</param>
        /// <returns></returns>
        public async Task UpdateStatus(UnitEntity unit, bool isNeedStandImage = true)
        {
            // The unit must be non-null, because every field below reads from it directly.
            unitNameText.text = unit.UnitName;
            protectionIcon.SetActive(unit.IsLock);
            elementalIcon.sprite = unit.BattleAttribute.GetIcon();
            // SetNativeSize resets the rect to the sprite's pixel size, so the 0.8 scale applied
            // after it gives 80% of that size on every update rather than compounding.
            elementalIcon.SetNativeSize();
            elementalIcon.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);

            // The sprite depends on IsBurstLevelMax as well as rarity, so a max-burst unit can
            // show a different icon for the same rarity.
            rarityIcon.sprite = unit.Rarity.GetIcon(unit.IsBurstLevelMax);
            rarityIcon.SetNativeSize();
            rarityIcon.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);

            hpValueText.text = unit.HitPoint.ToString();
            atkValueText.text = unit.Attack.ToString();
            defValueText.text = unit.Defense.ToString();
            movValueText.text = unit.Activity.ToString();
            // The heart icon receives only the unit id and works out its own display from it.
            unitHeartIcon.SetUnit(unit.UnitId);

            // Bonus values come from UnitService for this unit and are shown beside the base
            // values set above.
            var unitPlusValueEntity = UnitService.Instance.GetUnitPlusValue(unit);

            hpPlusText.text = string.Format(PLUS_VALUE_FORMAT, unitPlusValueEntity.HitPointPlus.ToString());
            atkPlusText.text = string.Format(PLUS_VALUE_FORMAT, unitPlusValueEntity.AttackPlus.ToString());
            defPlusText.text = string.Format(PLUS_VALUE_FORMAT, unitPlusValueEntity.DefensePlus.ToString());
            movPlusText.text = string.Format(PLUS_VALUE_FORMAT, unitPlusValueEntity.ActivityPlus.ToString());
            particle.SetActive(false); //パーティクル未使用
            DeactivateDearParticles(); // 親愛度MAXパーティクル未使用
            //立ち絵の初期化
            if (isNeedStandImage)
            {
                // The portrait is loaded last, so all text and icons are already filled while the
                // sprite loads. Passing false leaves the portrait that is currently shown.
                await SetStandImage(unit);
            }
        }

        //親愛度MAXパーティクル
        private void DeactivateDearParticles()
        {
            // Turns off both affection-max particles. UpdateStatus, Start and HideDearMaxParticle
            // all use it.
            Dear100Particle.SetActive(false);
            Dear150Particle.SetActive(false);
        }

        public void PlayParticle()
        {
            // When particle systems are disabled in the options, nothing is toggled.
            if (!OptionService.Instance.OptionData.IsEnabledParticleSystem)
            {
                return;
            }
            
            // Turning an active object off and then on again makes SetActive(true) re-enable it. A
            // repeated call therefore restarts the particle instead of being a no-op.
            if (particle.activeSelf)
            {
                particle.SetActive(false);
            }
            particle.SetActive(true);
        }

        /// <summary>
        /// 親愛度MAXパーティクル
        /// </summary>
        /// <param name="friendshipPoint"></param>
        public void PlayDearMaxParticle(int friendshipPoint)
        {
            if (!OptionService.Instance.OptionData.IsEnabledParticleSystem)
            {
                return;
            }
            
            // For example, friendshipPoint 10000 selects Dear100Particle. Any value without a
            // match returns null, so neither the jingle nor a particle plays.
            var dearParticle = FindDearParticle(friendshipPoint);
            if (dearParticle == null){ return; }
            SingletonMonoBehaviour<AudioManager>.Instance.PlayJingle(DearMaxJingle);
            dearParticle.SetActive(false);
            // The off/on pair re-enables the particle, even if it is still active from a previous
            // play.
            dearParticle.SetActive(true);
            //親愛度MAXでも立ち絵より前に出ないため、最後に並び替え
            dearParticle.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Matches exact values only: 10000 gives Dear100Particle, 15000 gives Dear150Particle, and
        /// a value in between, such as 12000, gives null.
        /// </summary>
        private GameObject FindDearParticle(int friendshipPoint)
        {
            switch (friendshipPoint)
            {
                case 10000:
                    return Dear100Particle;
                case 15000:
                    return Dear150Particle;
                default:
                    return null;
            }
        }

        public void HideDearMaxParticle()
        {
            // When particles are disabled in the options, this returns without touching the
            // particle objects.
            if (!OptionService.Instance.OptionData.IsEnabledParticleSystem)
            {
                return;
            }

            DeactivateDearParticles();
        }

        // 最新の立ち絵読み込み要求の番号
        private int standImageRequestId = 0;

        /// <summary>
        /// 立ち絵の再設定
        /// </summary>
        /// <param name="unit">ユニットデータ</param>
        /// <returns></returns>
        private async Task SetStandImage(UnitEntity unit)
        {
            // Hides the portrait first, so the previous unit's image is not shown while the new
            // sprite loads.
            standImage.gameObject.SetActive(false);
            int variationNumber = 0;
            // Without an uncap entity the variation stays 0, which picks the unit's default
            // portrait resources.
            var uncapSetting = LimitBreakService.Instance.GetCurrentUncapEntity(unit);
            if (uncapSetting != null)
            {
                variationNumber = uncapSetting.VariationNumber;
            }

            // Each call takes a fresh number before awaiting. If call A gets 1 and call B gets 2
            // before A's load finishes, only B's result is used.
            var requestId = ++standImageRequestId;
            var sprite = await UnitStandImageSetting.CreateInstance(unit.UnitId, variationNumber).Load();
            // A newer call has started since this load began, so this sprite is dropped and the
            // portrait is left to that newer call.
            if (requestId != standImageRequestId)
            {
                return;
            }

            // If the load returns no sprite, the portrait stays hidden from the first step.
            if (null != sprite)
            {
                // The view setting is looked up with the same unit id and variation as the sprite,
                // so the placement matches the loaded image.
                var standImageViewSetting = GeServerAgent.ServerProvider.Model.Resource.GetUnitResourceViewSetting(unit.UnitId, variationNumber);

                ImageUtility.SetStandImage(standImage, sprite, standImageViewSetting);
                standImage.gameObject.SetActive(true);
            }
        }

        private void Start() {
            // Cached before branching, because both wide layouts set its anchored y.
            var dayOfWeekRectTransform = dayOfWeekButton.gameObject.transform as RectTransform;
            // The 17:8 test must come first: any screen wider than 17:8 is also wider than 16:9.
            // With else-if, only one layout applies, and screens no wider than 16:9 keep the
            // prefab layout.
            if (ScreenUtil.ScreenIsWiderAspectThan(17, 8))
            {
                Debug.LogErrorFormat("full screen");
                // The scale and SetPosition call are the same in both wide branches; only the
                // offsets below differ.
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, null, new Vector2(204.0f, 0.0f), new Vector2(0.0f, -120.0f));
                
                //縦
                episodeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(EpisodeButtonX, episodeButton.GetComponent<RectTransform>().anchoredPosition.y - FrameWindowOffsetY);
                // The x values are fixed, and y is shifted relative to the prefab position, here
                // by 30.5 down. Start runs once per component, so the shift is applied only once.
                leftStatusRoot.transform.localPosition = new Vector2(475.0f, leftStatusRoot.transform.localPosition.y - FrameWindowOffsetY);
                affectionEventCheckButton.transform.localPosition = new Vector2(690.0f, affectionEventCheckButton.transform.localPosition.y - FrameWindowOffsetY);
                line.transform.localPosition = new Vector2(77.0f, line.transform.localPosition.y - FrameWindowOffsetY);
                descriptionText.transform.localPosition = new Vector2(100.0f, descriptionText.transform.localPosition.y - FrameWindowOffsetY);
                unitImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(100.0f, 500.0f);
                frameWindow.transform.localPosition = new Vector3(frameWindow.transform.GetLocalX(), frameWindow.transform.GetLocalY() - FrameWindowOffsetY, frameWindow.transform.GetLocalZ());
                // The panel moves by -12.5 + 50 = 37.5 up on these screens, against 12.5 down in
                // the 16:9 branch.
                this.gameObject.transform.localPosition = new Vector3(gameObject.transform.GetLocalX(),gameObject.transform.GetLocalY() + WindowOffsetY + 50, gameObject.transform.GetLocalZ());
                
                // This later assignment is the one that remains, placing the episode button at
                // (-46, 0).
                episodeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(EpisodeButtonX, EpisodeButtonY);
                // The day-of-week button's y becomes -3 here, against -41 in the 16:9 branch.
                dayOfWeekRectTransform.anchoredPosition = new Vector2(dayOfWeekRectTransform.anchoredPosition.x, -3.0f);
            }
            else if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            { 
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(gameObject, null, new Vector2(204.0f, 0.0f), new Vector2(0.0f, -120.0f));
                
                //横
                episodeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(EpisodeButtonX, episodeButton.GetComponent<RectTransform>().anchoredPosition.y + PanelOffsetY);
                // The same children as the wider branch, shifted 30.5 up instead of down.
                leftStatusRoot.transform.localPosition = new Vector2(475.0f, leftStatusRoot.transform.localPosition.y + PanelOffsetY);
                affectionEventCheckButton.transform.localPosition = new Vector2(690.0f, affectionEventCheckButton.transform.localPosition.y + PanelOffsetY);
                line.transform.localPosition = new Vector2(77.0f, line.transform.localPosition.y + PanelOffsetY);
                descriptionText.transform.localPosition = new Vector2(100.0f, descriptionText.transform.localPosition.y + PanelOffsetY);
                unitImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(100.0f, 500.0f);
                frameWindow.transform.localPosition = new Vector3(frameWindow.transform.GetLocalX(), frameWindow.transform.GetLocalY() + FrameWindowOffsetY, frameWindow.transform.GetLocalZ());
                // Only WindowOffsetY applies here, so the panel moves 12.5 down.
                this.gameObject.transform.localPosition = new Vector3(gameObject.transform.GetLocalX(),gameObject.transform.GetLocalY() + WindowOffsetY, gameObject.transform.GetLocalZ());
                episodeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(EpisodeButtonX, EpisodeButtonY);
                dayOfWeekRectTransform.anchoredPosition = new Vector2(dayOfWeekRectTransform.anchoredPosition.x, -41.0f);
            }

            // Runs for every aspect ratio, including screens that match neither branch, so all
            // particles start inactive.
            particle.SetActive(false);//パーティクル未使用
            DeactivateDearParticles(); // 親愛度MAXパーティクル未使用
        }
    }
}
