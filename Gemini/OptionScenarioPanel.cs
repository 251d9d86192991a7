/*
 * Shows the scenario playback options (message speed, auto speed, window opacity, voice waiting,
 * auto mode after choices) and writes user changes into the option object held by OptionService.
 * Initialize fills the controls from a PlayerOption; OnDeploy calls it and then subscribes each
 * control so that later edits update that same object.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class OptionScenarioPanel : DeployableComponentBase
    {
        [SerializeField] private Slider messageSlider = null;
        [SerializeField] private Slider automodeSlider = null;
        [SerializeField] private Slider opacitySlider = null;
        [SerializeField] private Toggle fullPlayOnToggle = null;
        [SerializeField] private Toggle fullPlayOffToggle = null;
        [SerializeField] private Toggle automodeOnToggle = null;
        [SerializeField] private Toggle automodeOffToggle = null;
        [SerializeField] private Text opacityText = null;
        
        public void Initialize(PlayerOption data)
        {
            messageSlider.value = data.MessageSpeed;
            automodeSlider.value = data.AutoMessageSpeed;
            opacitySlider.value = data.MessageWindowOpacity;
            opacityText.text = opacitySlider.value.ToString();
            fullPlayOnToggle.isOn = data.IsWaitingVoiceInAutoMode;
            // Each on/off pair is set as complements, so one of the two shows as selected.
            fullPlayOffToggle.isOn = !data.IsWaitingVoiceInAutoMode;
            automodeOnToggle.isOn = data.IsContinuedAutoModeAfterChoices;
            automodeOffToggle.isOn = !data.IsContinuedAutoModeAfterChoices;
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Edits below go to the object returned here; OptionMainPanel's close path later
            // replaces it with the value it captured on deploy.
            var data = OptionService.Instance.OptionData;
            Initialize(data);

            // メッセージ速度
            messageSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                // Slider values are truncated to int, e.g. 2.7 is stored as 2.
                data.MessageSpeed = (int) value;
            }).AddTo(messageSlider);
            // オート速度
            automodeSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                data.AutoMessageSpeed = (int) value;
            }).AddTo(automodeSlider);
            // 透明度
            opacitySlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                data.MessageWindowOpacity = (int) value;
                // The label shows the slider's raw value rather than the stored int.
                opacityText.text = opacitySlider.value.ToString();
            }).AddTo(opacitySlider);
            // 全再生
            fullPlayOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.IsWaitingVoiceInAutoMode = b;
            }).AddTo(fullPlayOnToggle);
            // 継続モード
            automodeOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.IsContinuedAutoModeAfterChoices = b;
            }).AddTo(automodeOnToggle);
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
            
        }
    }
}
