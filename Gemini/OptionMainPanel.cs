/*
 * Hosts the options dialog as tabs. Bind links the Android toggle list to a reactive tab index;
 * each index change deploys the matching panel once, caches it and shows only that panel. OnDeploy
 * captures the option data that Close and the dimmer write back and that OK compares against to
 * decide whether the emote player needs a reload, so it must run before those buttons are used.
 * OnUndeploy disposes the index and forgets the cached panels.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Option;
using System.Threading.Tasks;
using UniRx;
using Gemini.Resource.Sound;

namespace Gemini
{
    public class OptionMainPanelArgs
    {
    }

    public class OptionMainPanel : DeployableComponentBase
    {
        [SerializeField] private GameObject TogglesObject;
        [SerializeField] private GameObject TogglesForAndroidObject;

        [SerializeField] private List<Toggle> Toggles = null;
        [SerializeField] private List<Toggle> TogglesForAndroid = null;

        [SerializeField] private List<DeployableComponentBase> Panels = null;

        [SerializeField] private List<DeployableComponentBase> PanelsForAndroid = null;

        private const int DefaultIndex = 0;

        [SerializeField] private Button CloseButton = null;

        [SerializeField] private Button OkButton = null;

        [SerializeField] private GameObject panelObject = null;
        
        /// <summary>
        /// Selecting the tab at this index hides both OK and Close.
        /// </summary>
        public const int DownloadTabIndex = 3;

        public int OrderIndex;
        
        private ReactiveProperty<int> Index = new ReactiveProperty<int>();

        /// <summary>
        /// Panels already deployed, keyed by tab index, so revisiting a tab reuses its panel
        /// instead of deploying it again.
        /// </summary>
        private Dictionary<int, DeployableComponentBase> DeployDictionary =
            new Dictionary<int, DeployableComponentBase>();

        public System.Action OnClickClose { get; set; }

        public System.Action OnClickOk { get; set; }

        private DialogDimmerButton _dimmer;

        public DialogDimmerButton Dimmer
        {
            get { return _dimmer; }
        }

        public override bool UseFrameWindow
        {
            get { return false; }
        }
        
        private PlayerOption playerOption;
        
        /// <summary>
        /// True when the emote-animation flag captured at deploy differs from the current one, e.g.
        /// captured true and now false gives true.
        /// </summary>
        private bool IsNeedToReloadEmotePlayer()
        {
            return !(playerOption.IsEnabledEmoteAnimation == OptionService.Instance.OptionData.IsEnabledEmoteAnimation);
        }

        private List<Toggle> _toggles;
        private List<DeployableComponentBase> _panels;

        public void Bind(SceneModel model)
        {
            // Android向けのボタンだけでよい
            _toggles = TogglesForAndroid;
            _panels = PanelsForAndroid;
            TogglesForAndroidObject.SetActive(true);
            // Turning a toggle on plays the button sound and selects its tab; index is copied so
            // each lambda keeps its own value rather than the shared loop variable.
            for (int i = 0; i < _toggles.Count; i++)
            {
                int index = i;
                _toggles[i].OnValueChangedAsObservable().Where(b => b == true)
                    .Subscribe(_ =>
                    {
                        AudioManager.Instance.PlaySe(SystemSE.Button);
                        this.Index.Value = index;
                    }).AddTo(this);
            }

            // A ReactiveProperty pushes its current value on subscribe, so this runs at once for
            // the current index before OrderIndex is applied.
            Index.Subscribe(async Index =>
                {
                    // The same index reads _panels, so PanelsForAndroid needs at least as many
                    // entries as TogglesForAndroid.
                    if (Index < 0 || _toggles.Count <= Index)
                    {
                        return;
                    }

                    if (DeployDictionary.ContainsKey(Index) == false)
                    {
                        var panel = _panels[Index];
                        var deployedPanel = await panel.Deploy(panel, this, new LayoutOption(), panelObject.transform);
                        DeployDictionary.Add(Index, deployedPanel);
                    }

                    // Both buttons are made visible first so that leaving the download tab
                    // restores them.
                    OkButton.gameObject.SetActive(true);
                    CloseButton.gameObject.SetActive(true);
                    if (Index == DownloadTabIndex)
                    {
                        OkButton.gameObject.SetActive(false);
                        CloseButton.gameObject.SetActive(false);
                    }
                    
                    foreach (var pair in DeployDictionary)
                    {
                        pair.Value.gameObject.SetActive(pair.Key == Index);
                    }
                })
                .AddTo(this);

            // Close writes the option data captured in OnDeploy back to OptionService, dropping
            // changes the tab panels made, then hides the dialog.
            CloseButton.OnClick(_ =>
            {
                OptionService.Instance.OptionData = playerOption;
                SceneModel.View.HideDialog(new OptionDialogArgs());
            });
            
            Index.Value = OrderIndex;
            // OK keeps the edited option data and requests an emote player reload only when the
            // animation flag changed.
            OkButton.OnClick(_ =>
            {
                SceneModel.View.HideDialog(new OptionDialogArgs()
                {
                    reloadEmotePlayer = IsNeedToReloadEmotePlayer()
                });
            });
            

            Index.Value = OrderIndex;
            {
                var optionIndex = OrderIndex;
                // 直接_toggles[index].isOnを代入すると、OnValueChangedAsObservableが動作しないことがあった
                // 強制的にTrueを代入して通知させる
                _toggles[optionIndex].isOn = true;
            }
            // OrderIndex = 0で初期化する。次回表示の場合、画面HomeMainからの場合はHomeMainで指定のインデックスを指定するが、
            // Path画面からの場合は以前の情報が読まれるため、OrderIndexを初期化する必要がある
            OrderIndex = 0;
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // The dimmer is created only once; clicking it does the same restore-and-hide as the
            // close button.
            if (null == _dimmer)
            {
                _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                _dimmer.OnClick = () =>
                {
                    OptionService.Instance.OptionData = playerOption;
                    SceneModel.View.HideDialog(new OptionDialogArgs());
                };
            }

            // Captured on every deploy; the close button, the dimmer and IsNeedToReloadEmotePlayer
            // read it later.
            playerOption = OptionService.Instance.DeepClone();
        }

        public override void OnUndeploy()
        {
            // Disposing Index ends the index subscription made in Bind.
            Index.Dispose();
            DeployDictionary.Clear();

            OnClickClose = null;
            OnClickOk = null;
        }
    }
}
