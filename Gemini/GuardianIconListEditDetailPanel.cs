/*
 * Detail view for the guardian picked in an icon list, redrawn directly by RefreshGuardian rather
 * than through a subscription. A guardian fills the name, rarity, element, plus value, stand
 * image, ability icons and burst-medal name; null blanks the texts and hides the images. The
 * detail button is bound in Start and passes the last guardian given, possibly null, to
 * DetailButtonOnClick, so the owner decides what a click does.
 */
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Security;
using System;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 守護獣一覧詳細。 
    /// </summary>
    public class GuardianIconListEditDetailPanel : DeployableComponentBase
    {
        [SerializeField] private Text guardianNameText = null;
        [SerializeField] private Image guardianImage = null;
        [SerializeField] private Image rarityIcon = null;
        [SerializeField] private Text plusValueText = null;
        [SerializeField] private Image elementalIcon = null;
        [SerializeField] private Text skillNameText = null;
        [SerializeField] private RectTransform abilityIconsArea = null;
        [SerializeField] private BlueLongButtonHolder detailButtonHolder = null;

        private Button _detailButton = null;
        /// <summary>
        /// Stored even when null, so a click after clearing reports null to the handler.
        /// </summary>
        private GuardianEntity _guardian = null;

        protected const string PLUS_VALUE_FORMAT = "(+{0})";

        /// <summary>
        /// Optional click handler set by the owner; with none assigned, clicks do nothing because
        /// it is invoked null-conditionally.
        /// </summary>
        public System.Action<GuardianEntity> DetailButtonOnClick;

        public override bool UseFrameWindow => true;

        /// <summary>
        /// 守護獣リフレッシュ。 
        /// </summary>
        public Task RefreshGuardian(GuardianEntity guardian)
        {
            // Stored before the null check so the button always reflects the latest call.
            _guardian = guardian;
            if(guardian == null) 
            {
                SetNullGuardian();
                return Task.CompletedTask;
            }
            guardianNameText.text = guardian.GuardianName;
            var unitRarityIconSet = SingletonMonoBehaviour<Resource.Cache.UnitIconResourceCache>.Instance.UnitRarityIconSet;
            rarityIcon.sprite = guardian.Rarity.GetIcon(false);
            rarityIcon.gameObject.SetActive(true);
            elementalIcon.sprite = unitRarityIconSet.GetElemental(guardian.BattleAttribute);
            elementalIcon.gameObject.SetActive(true);

            // Only positive plus values are shown, e.g. 3 becomes "+3"; zero or below leaves the
            // text empty instead of showing "0".
            if (0 < guardian.PlusValue.Value)
            {
                plusValueText.text = string.Format("+{0}", guardian.PlusValue.Value);
            }
            else
            {
                plusValueText.text = string.Empty;
            }

            // Hidden and cleared before the lazy load so no earlier picture shows; the callback
            // turns it back on once the sprite is set.
            guardianImage.gameObject.SetActive(false);
            guardianImage.sprite = null;
            guardianImage.preserveAspect = true;
            GuardianStandTrimImageSetting.CreateInstance(guardian.IconResourceId).LazyLoadTo(guardianImage, true, image =>
            {
                guardianImage.gameObject.SetActive(true);
            });

            // Same flattening as the single-guardian panel: every spec of every ability in order,
            // one icon per child image, with extra child images hidden.
            var ids = guardian.Abilities.SelectMany(ab => ab.GetAllSpecs().Select(spec => spec.IconResourceId)).ToList();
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

            skillNameText.text = string.Empty;
            if (guardian.BurstMedal != null)
            {
                skillNameText.text = guardian.BurstMedal.Name;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the listed texts and images are reset; the icons under abilityIconsArea keep
        /// whatever state the last guardian left them in.
        /// </summary>
        private void SetNullGuardian()
        {
            // nullだった場合表示を消す。
            guardianNameText.text = "";
            skillNameText.text = "";
            plusValueText.text = "";
            guardianImage.gameObject.SetActive(false);
            rarityIcon.gameObject.SetActive(false);
            elementalIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// The button is created and wired in Start, independent of OnDeploy, so _detailButton
        /// stays null until the object has started.
        /// </summary>
        private void Start()
        {
            Bind();
        }

        private void Bind()
        {
            _detailButton = detailButtonHolder.Deploy(this);
            _detailButton.OnClick(button =>
            {
                DetailButtonOnClick?.Invoke(_guardian);
            });
        }

        /// <summary>
        /// 展開。 
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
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
