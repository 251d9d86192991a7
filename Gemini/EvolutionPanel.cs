/*
 * Plays the limit-break presentation for a unit. Show finds the before and after uncap entities
 * and waits for both stand images and a rarity-based background to load. It then picks a voice
 * setting from the after variation number, shows the panel, plays a jingle and restarts the
 * animation. Taps on the screen go through one subscription per Show. The first tap during the
 * animation jumps it to the end and calls OnFinish. A tap after that hides the panel and opens the
 * result dialog, keeping the page's frame transition off until the dialog's callback turns it back
 * on.
 */
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using UniRx;
using Gemini.Party;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Resource;

namespace Gemini
{
    /// <summary>
    /// 限界突破演出画面
    /// </summary>
    public class EvolutionPanel : DeployableComponentBase
    {
        #region field

        [SerializeField] Image beforeImage;
        [SerializeField] Image afterImage;
        [SerializeField] Image backgroundImage;
        [SerializeField] Button screen;
        [SerializeField] Text nextText;
        [SerializeField] EvolutionResultDialog evolutionResultDialog;
        /// <summary>
        /// Runtime instance of the evolutionResultDialog prefab, created on the first finishing tap
        /// and reused by later taps and later Show calls.
        /// </summary>
        private EvolutionResultDialog _evolutionResultDialog;
        [SerializeField] Animator animator;
        private const string animationName = "LimitBreak_Animation";
        CompositeDisposable disposables;
        /// <summary>
        /// Chooses the tap behaviour: false means a tap skips the animation, true means a tap opens
        /// the result dialog; Show resets it and OnFinish sets it.
        /// </summary>
        bool isAnimationFinished = false;

        #endregion field
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public async Task Show(UnitEntity beforeUnit, UnitEntity afterUnit)
        {
            var limitBreakModel = this.SceneModel.FindModel<Gemini.Party.PartyPageModel>();
            isAnimationFinished = false;
            // Disposing the previous set removes the tap handler from any earlier Show, so only
            // the handler bound to the current units stays live.
            disposables?.Dispose();
            disposables = new CompositeDisposable();

            UnitUncapEntity before = LimitBreakService.Instance.GetCurrentUncapEntity(beforeUnit);
            UnitUncapEntity after = LimitBreakService.Instance.GetCurrentUncapEntity(afterUnit);

            // Both images finish loading before the panel is activated below, so the animation
            // never starts with an empty stand image.
            await LoadImage((long)beforeUnit.UnitId, before, beforeImage);
            await LoadImage((long)afterUnit.UnitId, after, afterImage);

            beforeImage.gameObject.SetActive(true);

            // Rarity C and any unlisted rarity give null, and the background then keeps the sprite
            // it already had.
            var backgroundSpriteName = GetBackgroundSpriteName(afterUnit);
            if (backgroundSpriteName != null)
            {
                var settings = BackgroundImageSetting.CreateInstance(backgroundSpriteName);
                backgroundImage.sprite = await settings.Load();
            }

            var unitId = afterUnit.UnitId;
            var unitUncapEntity = after;
            // A null uncap counts as variation 0. Example: variation 7 gives remainder 2 and
            // Reincarnation2, while remainders of 0 choose no voice.
            switch ((unitUncapEntity == null ? 0 : unitUncapEntity.VariationNumber) % 5)
            {
                case 1:
                    VoiceSetting.CreateInstance(unitId.ToString(), GeServerAgent.Model.Entity.Define.VoiceType.Reincarnation1);
                    break;
                case 2:
                    VoiceSetting.CreateInstance(unitId.ToString(), GeServerAgent.Model.Entity.Define.VoiceType.Reincarnation2);
                    break;
                case 3:
                    VoiceSetting.CreateInstance(unitId.ToString(), GeServerAgent.Model.Entity.Define.VoiceType.Reincarnation3);
                    break;
                case 4:
                    VoiceSetting.CreateInstance(unitId.ToString(), GeServerAgent.Model.Entity.Define.VoiceType.Reincarnation4);
                    break;
            }

            gameObject.SetActive(true);
            // SE再生
            AudioManager.Instance.PlayJingle("se_808.mp3");
            // Normalized time 0 restarts the clip from its first frame on every Show, even if an
            // earlier run had been skipped to the end.
            animator.Play(animationName, 0, 0.0f);

            // 画面タップ時（演出で）次画面へ
            screen.OnClickAsObservable().Subscribe(async _ =>
            {
                if (isAnimationFinished)
                {
                    // Frame transition stays off while the result dialog is open and is restored
                    // only by the callback passed to it.
                    limitBreakModel.IsTransitionInFrame(false);
                    gameObject.SetActive(false);
                    if (_evolutionResultDialog == null)
                    {
                        _evolutionResultDialog = await DialogComponentBase<EvolutionResultDialog.ShowParameter>.DeployAsDialog<EvolutionResultDialog>(evolutionResultDialog, this);
                    }
                    var resultDialog = _evolutionResultDialog;
                    resultDialog.Show(new EvolutionResultDialog.ShowParameter(beforeUnit, afterUnit, () =>
                    {
                        limitBreakModel.IsTransitionInFrame(true);
                    }));
                }
                else
                {
                    // Normalized time 1 jumps to the last frame, and OnFinish then arms the next
                    // tap to open the result dialog.
                    animator.Play(animationName, 0, 1.0f);
                    OnFinish();
                }
            }).AddTo(disposables).AddTo(this);
        }

        private async Task LoadImage(long unitId, UnitUncapEntity uncap, Image characterImage)
        {
            // Uses the same rule as Show: a missing uncap entity selects variation 0.
            int variationNumber = uncap == null ? 0 : uncap.VariationNumber;
            var sprite = await UnitStandImageSetting.CreateInstance(unitId, variationNumber).Load();

            ResourceViewSettingEntity settings = ResourceService.Instance.GetUnitResourceViewSetting(unitId);
            ImageUtility.SetStandImage(characterImage, sprite, settings);
        }

        public void OnFinish()
        {
            // Hides the before image so only the after image remains, and shows the prompt to
            // continue.
            isAnimationFinished = true;
            beforeImage.gameObject.SetActive(false);
            nextText.gameObject.SetActive(true);
        }

        public override void OnUndeploy()
        {
        }

        // ユニットの☆に合わせた背景取得
        private string GetBackgroundSpriteName(UnitEntity unit)
        {
            switch (unit.Rarity)
            {
                case Rarity.C: return null;
                case Rarity.R: return "bg_r.png";
                case Rarity.SR: return "bg_sr.png";
                case Rarity.SSR: return "bg_ssr.png";
                case Rarity.UR: return "bg_ur.png";
            }
            return null;
        }
    }
}
