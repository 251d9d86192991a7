/*
 * Dialog that reports rewards just claimed for panel missions. It shows either one reward in the
 * serialized icon or one cloned icon per mission, and it calls OnClickOK once when either OK or
 * close is pressed. On deploy it stretches a blocker over the screen and binds both buttons.
 */
using Gemini.Config;
using GeServerAgent.Model.Entity.ViewModel.Item;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.PanelMission
{
    public class PanelMissionNotificationDialogPanel : DeployableComponentBase
    {
        [SerializeField]
        private RewardIcon rewardIcon;

        [SerializeField]
        private Text itemNameText;

        [SerializeField]
        private Transform IconParent;

        [SerializeField]
        private Button okButton;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Graphic blocker;

        /// <summary>
        /// GridLayoutGroup of IconParent, looked up on first use in AddReward.
        /// </summary>
        private GridLayoutGroup _contentLayout;

        /// <summary>
        /// Run once by the OK or close button, then cleared.
        /// </summary>
        public Action OnClickOK { get; set; }

        public void SetReward(RewardEntity reward)
        {
            this.itemNameText.text = reward.Label;
            this.rewardIcon.Load(reward);
        }

        /// <summary>
        /// Clones the serialized icon once per mission into IconParent and then hides the original,
        /// so only the clones remain; an empty list only hides it.
        /// </summary>
        public void AddReward(List<GeServerAgent.Model.Entity.ViewModel.Mission.MissionEntity> missions)
        {
            foreach (var mission in missions)
            {

                RewardIcon newRewardIcon = UnityEngine.Object.Instantiate(this.rewardIcon);
                newRewardIcon.gameObject.SetActive(true);
                newRewardIcon.Load(mission.Reward);

                // アイコンの称号テキストにタイトル名表示
                Text text = newRewardIcon.GetComponentInChildren<Text>();
                if (text != null)
                {
                    text.text = mission.Reward.Label;
                }

                if (this._contentLayout == null)
                {
                    this._contentLayout = IconParent.GetComponent<GridLayoutGroup>();
                }

                // アイコンの配置
                newRewardIcon.transform.SetParent(IconParent);
                newRewardIcon.transform.localScale = Vector3.one;
                newRewardIcon.transform.localPosition = Vector3.zero;

                // アイコンサイズはAtlasImageSettingのispriteResizeと異なり、Grid Layout Group 下の cell size. 
                float maxSize = 110f;
                if (this._contentLayout != null)
                {
                    // Icons are square at the smaller cell side, so a 120 by 100 cell gives 100 by
                    // 100; without a grid, 110 is used.
                    maxSize = this._contentLayout.cellSize.x > this._contentLayout.cellSize.y ? this._contentLayout.cellSize.y : this._contentLayout.cellSize.x;
                }
                RectTransform rect = newRewardIcon.IconRectTransform;
                if (rect != null)
                {
                    // アンカー中央基準
                    rect.anchorMin = rect.anchorMax = Vector2.one * 0.5f;
                    rect.sizeDelta = new Vector2(maxSize, maxSize);
                }
            }
            this.ClearReward();
        }

        public void ClearReward()
        {
            this.rewardIcon.gameObject.SetActive(false);
        }

        private void Bind()
        {
            // Both buttons share the callback and clear it after use, so after the first press of
            // either one, further presses do nothing.
            this.okButton.OnClick(_ =>
            {
                OnClickOK?.Invoke();
                OnClickOK = null;
            });

            this.closeButton.OnClick(_ =>
            {
                OnClickOK?.Invoke();
                OnClickOK = null;
            });
        }

        public override System.Threading.Tasks.Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Requires a GameObject tagged UICamera that has a Camera component.
            var uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

            // The blocker is first fitted to the screen through the UI camera, then widened and
            // heightened by 1.3, so 1000 by 600 becomes 1300 by 780 and overhangs the screen
            // edges.
            var rectTransform = blocker.GetComponent<RectTransform>();

            // 画面のサイズに合わせて、RectTransformを修正する
            rectTransform.SetWorldCornersToScreen(uiCamera);

            //画面のサイズに合わせて、blockerをさらに二回り大きくする
            rectTransform.SetWidth(rectTransform.rect.width * 1.3f, false);
            rectTransform.SetHeight(rectTransform.rect.height * 1.3f, false);


            Bind();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
        }
    }
}
