/*
 * Fills a profile panel for one unit from the profile that UnitService returns: the
 * self-introduction line, the joined descriptions, the illustrator and the voice actor. When
 * VoiceEnabled is set, it also plays the unit's profile voice. ResetView runs first, so a missing
 * profile leaves blank text with only the "Design：" and "CV：" prefixes. Voice is stopped on reset
 * and on disable, in both cases only when VoiceEnabled is set.
 */
using System;
using System.Threading.Tasks;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 図鑑ユニットプロフィールパネル
    /// </summary>
    public class PictureBookUnitProfilePanel : DeployableComponentBase
    {
        /// <summary>
        /// セリフのText
        /// </summary>
        [SerializeField]private Text selifText;
        
        /// <summary>
        /// プロフィールのText
        /// </summary>
        [SerializeField]private Text profileText;
        
        /// <summary>
        /// イラストレーターのText
        /// </summary>
        [SerializeField]private Text illustrator;
        
        /// <summary>
        /// キャラクターボイスのText
        /// </summary>
        [SerializeField]private Text characterVoice;

        /// <summary>
        /// ユニットのボイスを再生するかどうか
        /// </summary>
        public bool VoiceEnabled { get; set; }

        public override bool UseFrameWindow => false;

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
        
        /// <summary>
        ///　選択ユニットにより、表示更新する
        /// </summary>
        /// <param name="unit"></param>
        public void CreateProfiles(UnitEntity unit)
        {
            //ちゃんと取得したいので初期化処理
            ResetView();

            //ユニットプロフィールを取得 
            UnitProfileEntity profile =
                UnitService.Instance.GetUnitProfile(unit.UnitId);

            // With no profile, the fields stay at their reset values and no voice plays.
            if (profile == null)
            {
                return;
            }

            //台詞とプロフィールのセット
            string selife =
                string.IsNullOrEmpty(profile.SelfIntroductionFirst) ? string.Empty : profile.SelfIntroductionFirst;

            // The descriptions are joined with the platform newline, then "<br>" is replaced by
            // "\n". For example, ["A<br>B", "C"] becomes "A\nB", then the newline, then "C".
            var joinProfile =
                string.Join(Environment.NewLine, profile.Descriptions).Replace("<br>", "\n");

            // An empty line is assigned unchanged; otherwise it goes through ChangeAtoB with the
            // platform newline and the "\\n" and "<br>" markers.
            selifText.text = selife == string.Empty ? selife : selife.ChangeAtoB(Environment.NewLine,new string[]{"\\n", "<br>"});
            profileText.text = joinProfile;

            illustrator.text = "Design：" + profile.Illustrator;
            // The R18 configuration chooses which voice actor field is shown.
            characterVoice.text = "CV：" + (EnvironmentConfig.IsR18 ? profile.VoiceActorR18 : profile.VoiceActor);

            // The voice is looked up by the unit ID as a string.
            if (VoiceEnabled)
            {
                // プロフィールボイスの再生
                VoiceSetting.CreateInstance(unit.UnitId.ToString(),
                        VoiceType.UnitProfile)
                    .PlayVoice();
            }
        }
        
        /// <summary>
        /// 初期化
        /// </summary>
        public void ResetView()
        {
            selifText.text = string.Empty;
            profileText.text = string.Empty;
            illustrator.text = "Design：";
            characterVoice.text = "CV：";
            StopVoice();
        }

        /// <summary>
        /// 非表示になったときには興味がないので音声を止める。
        /// </summary>
        private void OnDisable()
        {
            StopVoice();
        }
        
        private void StopVoice()
        {
            // A panel with voice disabled never calls VoiceManager, so it leaves any playing voice
            // untouched.
            if (VoiceEnabled)
            {
                VoiceManager.Instance.StopVoice();
            }
        }
    }
}
