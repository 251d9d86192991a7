/*
 * Fills the unlock condition panel. On deploy it resizes for wider WebGL screens and makes the
 * close button hide the owning dialog. Initialized writes the place name and one row per mission
 * into parallel UI lists that are assigned in the inspector.
 */
using GeServerAgent.Model.Entity.ViewModel.Mission;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// 解放条件詳細パネルコンポーネント.
    /// </summary>
    public class ExpeditionReleaseConditionPanel : DialogPanelBase<ExpeditionReleaseConditionDialog, ExpeditionReleaseConditionDialog.ShowParameter>
    {
        [SerializeField]
        private Text placeName = null;
        [SerializeField]
        private Button closeButton = null;
        /// <summary>
        /// The five serialized lists are indexed together by mission position. Each one needs at
        /// least as many entries as there are missions passed in.
        /// </summary>
        [SerializeField]
        private List<RectTransform> missionIconList = null;
        [SerializeField]
        private List<Text> missionDescriptionList = null;
        [SerializeField]
        private List<Slider> missionProgressSliderList = null;
        [SerializeField]
        private List<Text> missionProgressText = null;
        [SerializeField]
        private List<Image> missionCompletedImageList = null;
        /// <inheritdoc/>
        public override bool UseDialogFrame { get => false; }

        /// <inheritdoc/>
        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(gameObject.transform);
            // 閉じるボタンにイベントを設定する
            closeButton.OnClick(_ =>
            {
                _parentDialog.Hide();
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Rows beyond the number of missions keep their previous state. Only the rows that are
        /// used get their icon turned on.
        /// </summary>
        public void Initialized(string placeName, IEnumerable<MissionEntity> missions)
        {
            this.placeName.text = placeName;

            // n is the row index shared by all five lists.
            int n = 0;

            foreach (var mission in missions)
            {
                missionDescriptionList[n].text = mission.Description;
                missionProgressSliderList[n].maxValue = mission.MaxProgress;
                missionProgressSliderList[n].value = mission.Progresss;
                missionProgressText[n].text = $"{mission.Progresss}/{mission.MaxProgress}";
                // The completed mark shows only when progress equals the maximum exactly. For
                // example, 5/5 shows it, while 3/5 or 6/5 leave it hidden.
                missionCompletedImageList[n].gameObject.SetActive(mission.Progresss == mission.MaxProgress);
                missionIconList[n].gameObject.SetActive(true);

                n++;
            }
        }

        protected override void OnPanelUndeploy()
        {

        }
    }

}
