/*
 * Shows one guardian's details in a deployable panel driven by a reactive property. Show and
 * Refresh push a guardian with forced notification. The subscription made in OnDeploy then redraws
 * the name, rarity, element, plus-value counter, stand image, ability icons and burst-medal name.
 * Hide pushes null, which the subscriber ignores, and deactivates the object. OnDeploy creates
 * both the subscription and the detail button, so SetDetailButtonActive needs it to have run
 * first. The detail button opens an editable detail dialog for the guardian shown at click time.
 */
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Security;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class GuardianDetailPanel : DeployableComponentBase
    {
        [SerializeField] private Text guardianNameText = null;
        [SerializeField] private Image guardianImage = null;
        [SerializeField] private Image rarityIcon = null;
        [SerializeField] private RectTransform plusTextRoot;
        [SerializeField] private Text plusValueText = null;
        [SerializeField] private Text plusSlashLabel = null;
        [SerializeField] private Text plusMaxText = null;
        [SerializeField] private RectTransform reachPlusMaxTextRoot;
        [SerializeField] private Image elementalIcon = null;
        [SerializeField] private Text skillNameText = null;
        [SerializeField] private RectTransform abilityIconsArea = null;
        [SerializeField] private BlueLongButtonHolder detailButtonHolder = null;
        private Button _detailButton = null;
        protected const string PLUS_VALUE_FORMAT = "(+{0})";
        /// <summary>
        /// Holds the guardian being shown, with null meaning hidden; all drawing happens in the
        /// subscriber created in OnDeploy, not in the methods that set it.
        /// </summary>
        private ReactiveProperty<GuardianEntity> _guardian = new ReactiveProperty<GuardianEntity>();

        public override bool UseFrameWindow => true;

        /// <summary>
        /// 守護獣リフレッシュ。 
        /// </summary>
        public void Refresh(GuardianEntity guardian)
        {
            // SetValueAndForceNotify makes the subscriber redraw even when the same entity
            // instance is passed again; a plain Value assignment would skip an equal value.
            _guardian.SetValueAndForceNotify(guardian);
        }

        /// <summary>
        /// 守護獣表示。
        /// </summary>
        public void Show(GuardianEntity guardian)
        {
            _guardian.SetValueAndForceNotify(guardian);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// 守護獣非表示。
        /// </summary>
        public void Hide()
        {
            // The subscriber returns early on null, so the previous texts and sprites stay on the
            // now inactive object until the next Show.
            _guardian.Value = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 守護獣詳細ボタン表示
        /// </summary>
        public void SetDetailButtonActive(bool isActive)
        {
            _detailButton.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// 展開。 
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Starts inactive; only Show turns the panel on.
            gameObject.SetActive(false);
            // Subscribing replays the current value at once, null on a fresh panel, which the
            // guard below skips. After that it redraws on every later push.
            _guardian
                .Subscribe(guardian =>
                {
                    if (guardian == null)
                    {
                        return;
                    }

                    // ★守護獣名設定する。
                    guardianNameText.text = guardian.GuardianName;

                    // ★レアリティ設定する。
                    var unitRarityIconSet = SingletonMonoBehaviour<Resource.Cache.UnitIconResourceCache>.Instance.UnitRarityIconSet;
                    rarityIcon.sprite = guardian.Rarity.GetIcon(false);

                    // ★属性設定する。
                    elementalIcon.sprite = unitRarityIconSet.GetElemental(guardian.BattleAttribute);

                    // Both counter roots are hidden first so that exactly one of them is shown
                    // afterwards: either the max-reached marker or the current/max text.
                    reachPlusMaxTextRoot.gameObject.SetActive(false);
                    plusTextRoot.gameObject.SetActive(false);
                    int currentPlusValue = guardian.PlusValue.Value;
                    int maxPlusValue = guardian.MaxPlusValue;
                    // Example: plus 5 of max 5 shows only the max-reached marker, while plus 3 of
                    // max 5 shows "+3" and "+5" under plusTextRoot.
                    if (currentPlusValue >= maxPlusValue)
                    {
                        reachPlusMaxTextRoot.gameObject.SetActive(true);
                    }
                    else
                    {
                        string plusValueString = string.Format("+{0}", currentPlusValue);
                        
                        Config.TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusMaxText);
                        Config.TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusSlashLabel);
                        // Zero or below loses its plus sign: 0 formats as "+0" and becomes "0",
                        // and -2 formats as "+-2" and becomes "-2".
                        if (currentPlusValue <= 0)
                        {
                            plusValueString = plusValueString.Replace("+", "");
                            Config.TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusValueText);
                        }
                        else
                        {
                            Config.TextOutlineConfig.SwitchColor(TextColorType.TextWhite_LineBlue, plusValueText);
                        }
                        
                        plusValueText.text = plusValueString;
                        plusMaxText.text = string.Format("+{0}", maxPlusValue);

                        // Sizes the root to the sum of the value, slash and max text widths so the
                        // group spans all three.
                        plusTextRoot.SetWidthDelta(plusValueText.rectTransform.sizeDelta.x
                                                   + plusSlashLabel.rectTransform.sizeDelta.x
                                                   + plusMaxText.rectTransform.sizeDelta.x);
                        plusTextRoot.gameObject.SetActive(true);
                    }

                    // The image is hidden and cleared before the lazy load starts, so the previous
                    // guardian's picture never shows; the load callback reactivates it once the
                    // new sprite is set.
                    guardianImage.gameObject.SetActive(false);
                    guardianImage.sprite = null;
                    guardianImage.preserveAspect = true;
                    GuardianStandTrimImageSetting.CreateInstance(guardian.IconResourceId).LazyLoadTo(guardianImage, true, image =>
                    {
                        guardianImage.gameObject.SetActive(true);
                    });

                    // ★スキルアイコン設定。 
                    var ids = guardian.Abilities.SelectMany(ab => ab.GetAllSpecs().Select(spec => spec.IconResourceId)).ToList();
                    // Passing true includes inactive children, so slots hidden for an earlier
                    // guardian are found and reused.
                    var imageList = abilityIconsArea.GetComponentsInChildren<Image>(true);
                    for (int i = 0; i < imageList.Length; ++i)
                    {
                        var image = imageList[i];
                        if (i < ids.Count)
                        {
                            var sprite = Resource.Cache.SpriteAtlasCache.Instance.AbilityIconAtlas.GetSprite(ids[i]);
                            image.gameObject.SetActive(true);
                            image.sprite = sprite;
                        }
                        else
                        {
                            image.gameObject.SetActive(false);
                        }
                    }

                    // ★バーストメダル設定する。
                    skillNameText.text = string.Empty;
                    if (guardian.BurstMedal != null)
                    {
                        skillNameText.text = guardian.BurstMedal.Name;
                    }
                });

            // The handler reads _guardian.Value at click time rather than capturing a guardian, so
            // it always targets the one currently displayed.
            _detailButton = detailButtonHolder.Deploy(this);
            _detailButton.OnClick(button =>
            {
                SceneModel.View.ShowDialog(
                    new DetailDialogArgs()
                    {
                        dataId = _guardian.Value.PlayerGuardianId,
                        dataType = DetailDataType.PlayerGuardian,
                        editable = true
                    }
                );
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// 解放。 
        /// </summary>
        public override void OnUndeploy()
        {
        }
    }
}
