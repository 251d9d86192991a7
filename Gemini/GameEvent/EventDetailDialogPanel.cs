/*
 * A panel that wires its close button to a settable close callback and re-fits its width whenever
 * the window is resized. OnDeploy first moves the close button when the screen passes a 16:9
 * aspect check, then calls Bind to register these handlers. SetList hands the layout fitter the
 * RectTransforms it should size, and the resize subscription later calls ReSize on that same
 * fitter. Because the close handler reads OnClickClose only when the button is clicked, the
 * callback can be assigned after deployment.
 */
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using Gemini.Raid;
using Gemini.Resource;
using Gemini.Resource.Cache;

//イベント詳細
namespace Gemini.GameEvent
{
    public class EventDetailDialogPanel : DeployableComponentBase
    {
        [SerializeField] private Toggle _rewardToggle;
        [SerializeField] private Toggle _howToPlayToggle;
        [SerializeField] private Button _closeButton;
        [SerializeField] private VerticalLayoutGroup _viewContentForVertical;
        [SerializeField] private Text node;
        [SerializeField] private Image nodeImage;
        [SerializeField] private Image nodeCharacterImage;
        [SerializeField] private RectTransform content;
        [SerializeField] private RectTransform _viewSpace;

        [SerializeField]
        private FlowTextPanel flowTextPanel;

        public Action<DeployableComponentBase> OnCallBack; //本体より呼び出す場合に使用

        [SerializeField] private GeParentSizeFitter fitWidth;
        public Action OnClickClose { get; set; }
        public Action OnClickReward { get; set; }
        public Action OnClickHowToPlay { get; set; }
        public string RewardText { get; set; }
        public string HowToPlayText { get; set; }

        enum DescriptionType
        {
            Reward,
            HowToPlay,
        }

        /// <summary>
        /// Registers the click and resize handlers; it runs from OnDeploy, so each deploy adds
        /// another resize subscription.
        /// </summary>
        private void Bind()
        {
            _closeButton.OnClick(_ =>
            {
                this.OnClickClose?.Invoke();
            });

            // AddTo(this) ties the resize subscription to this component's GameObject, so it is
            // disposed when that object is destroyed.
            SingletonMonoBehaviour<WindowResizeManager>.Instance.OnResizeWindow
                .Subscribe(_ =>
                {
                    fitWidth.ReSize();
                }).AddTo(this);

            string[] SeparatingChars = { "<br>" };
            var eventIds = QuestService.Instance.GetEventQuests().Select(e => e.EventId).ToList();
        }

        private ReactiveProperty<DescriptionType> currentDescription = new ReactiveProperty<DescriptionType>();

        private void SetText(string str)
        {
            Instantiate(node, content.transform);
            node.text = str;
            node.transform.SetAsLastSibling();
        }

        private bool isFirstAppear = true;
        public List<BaseItemEntity> items = new List<BaseItemEntity>();
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // When the aspect check with 16 and 9 passes, the close button is pinned at anchored
            // position (0, 55); otherwise its layout position is left unchanged.
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                _closeButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 55.0f);
            }
            Bind();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Supplies the objects that the fitter works with, which are the ones affected by later
        /// ReSize calls from the window-resize subscription.
        /// </summary>
        public void SetList(List<RectTransform> objects)
        {
            fitWidth.SetObjects(objects);
        }

        public override void OnUndeploy()
        {
        }
    }
}
