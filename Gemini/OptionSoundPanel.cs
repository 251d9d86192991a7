/*
 * Binds the BGM, sound-effect and voice volume widgets to the shared player option data from
 * OptionService, and pushes each effective volume to AudioManager or VoiceManager. Initialize
 * first sets every widget from the data. OnDeploy or SetInit then subscribes handlers that write
 * slider moves, mute buttons and the master toggle back into that same data object and call the
 * matching Update method. Each Update method derives an effective volume that is zero whenever the
 * master or channel mute is set, and applies it to the text, buttons, slider and audio output.
 */
#region

using System.Threading.Tasks;
using GeServerAgent.Model.Service;
using Gemini.Resource.Sound;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Gemini
{
    public class OptionSoundPanel : DeployableComponentBase
    {
        [Header("BGM")]
        [SerializeField]
        private Slider bgmSlider;

        [SerializeField]
        private Button bgmMuteOnButton;

        [SerializeField]
        private Button bgmMuteOffButton;

        [SerializeField]
        private Text bgmVolumeText;

        [Header("SE")]
        [SerializeField]
        private Slider seSlider;

        [SerializeField]
        private Button seMuteOnButton;

        [SerializeField]
        private Button seMuteOffButton;

        [SerializeField]
        private Text seVolumeText;

        [Header("VOICE")]
        [SerializeField]
        private Slider voiceSlider;

        [SerializeField]
        private Button voiceMuteOnButton;

        [SerializeField]
        private Button voiceMuteOffButton;

        /// <summary>
        /// Optional sample voice played when a drag on the voice slider ends; when it is null the
        /// end-drag handler does nothing.
        /// </summary>
        [SerializeField]
        private VoiceSetting sampleVoice;

        [SerializeField]
        private Text voiceVolumeText;

        [Header("Master")]
        [SerializeField]
        private Toggle masterOnToggle;

        /// <summary>
        /// Only written in Initialize, as the opposite of masterOnToggle; the master mute flag
        /// itself is changed solely by masterOnToggle's handler.
        /// </summary>
        [SerializeField]
        private Toggle masterOffToggle;
        

        /// <summary>
        /// Must run before the subscriptions in OnDeploy and SetInit, so the slider and toggle
        /// values those subscriptions first observe already match the data.
        /// </summary>
        private void Initialize(GeServerAgent.Model.Entity.ViewModel.Option.PlayerOption data)
        {
            UpdateBgm(data);
            UpdateSe(data);
            UpdateVoice(data);

            masterOnToggle.isOn = !data.MasterMute;
            masterOffToggle.isOn = data.MasterMute;
        }

        /// <summary>
        /// Example: BgmVolume 70 with no mutes shows "70", shows the mute-on button, sets the
        /// slider to 70 and passes 0.7 to CalcBgmVolume. With BgmMute or MasterMute set, the same
        /// data yields 0, the mute-off button and the slider at 0, while BgmVolume stays 70 for
        /// unmuting.
        /// </summary>
        private void UpdateBgm(GeServerAgent.Model.Entity.ViewModel.Option.PlayerOption data)
        {
            var currentVolume = data.MasterMute || data.BgmMute ? 0 : data.BgmVolume;
            bgmVolumeText.text = currentVolume.ToString();
            bgmMuteOnButton.gameObject.SetActive(currentVolume > 0);
            bgmMuteOffButton.gameObject.SetActive(currentVolume == 0);
            // Writing the slider value raises its change event when the value differs, re-entering
            // the slider handler; that handler leaves the stored volume alone while a mute is set,
            // so forcing 0 here does not erase it.
            bgmSlider.value = currentVolume;
            // The integer volume is divided by 100, so 70 becomes 0.7, before CalcBgmVolume
            // converts it.
            AudioManager.Instance.BgmVolume = Config.SoundVolumeConfig.CalcBgmVolume(currentVolume / 100F);
        }

        /// <summary>
        /// Same derivation as UpdateBgm, using SeMute and SeVolume and feeding
        /// AudioManager.SeVolume.
        /// </summary>
        private void UpdateSe(GeServerAgent.Model.Entity.ViewModel.Option.PlayerOption data)
        {
            var currentVolume = data.MasterMute || data.SeMute ? 0 : data.SeVolume;
            seVolumeText.text = currentVolume.ToString();
            seMuteOnButton.gameObject.SetActive(currentVolume > 0);
            seMuteOffButton.gameObject.SetActive(currentVolume == 0);
            seSlider.value = currentVolume;
            AudioManager.Instance.SeVolume = Config.SoundVolumeConfig.CalcSeVolume(currentVolume / 100F);
        }

        /// <summary>
        /// Same derivation again, except the result goes to VoiceManager rather than AudioManager.
        /// </summary>
        private void UpdateVoice(GeServerAgent.Model.Entity.ViewModel.Option.PlayerOption data)
        {
            var currentVolume = data.MasterMute || data.VoiceMute ? 0 : data.VoiceVolume;
            voiceVolumeText.text = currentVolume.ToString();
            voiceMuteOnButton.gameObject.SetActive(currentVolume > 0);
            voiceMuteOffButton.gameObject.SetActive(currentVolume == 0);
            voiceSlider.value = currentVolume;
            VoiceManager.Instance.VoiceVolume = Config.SoundVolumeConfig.CalcVoiceVolume(currentVolume / 100F);
        }

        /// <summary>
        /// The option object is read once and captured by every handler, so all edits land directly
        /// on OptionService's data; the method completes synchronously.
        /// </summary>
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            var optionService = OptionService.Instance;
            var data = optionService.OptionData;

            Initialize(data);
            // UniRx emits the slider's current value on subscribe, so this handler runs once
            // immediately; since Initialize already set the slider, that call stores back the same
            // value or, while muted, changes nothing. AddTo ends the subscription when the slider
            // is destroyed.
            bgmSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                // Under master mute nothing is stored and UpdateBgm snaps the slider back to 0;
                // dragging to 50 while master is muted leaves BgmVolume unchanged.
                if (!data.MasterMute)
                {
                    // Dragging a muted channel above 0 unmutes it and stores the new value, while
                    // the 0 written by UpdateBgm keeps the mute.
                    if (data.BgmMute && value > 0F)
                    {
                        data.BgmMute = false;
                    }

                    if (!data.BgmMute)
                    {
                        // The cast truncates, so a fractional slider value such as 49.6 is stored
                        // as 49.
                        data.BgmVolume = (int)value;
                    }
                }

                UpdateBgm(data);
            }).AddTo(bgmSlider);

            seSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                if (!data.MasterMute)
                {
                    if (data.SeMute && value > 0F)
                    {
                        data.SeMute = false;
                    }

                    if (!data.SeMute)
                    {
                        data.SeVolume = (int)value;
                    }
                }

                UpdateSe(data);
            }).AddTo(seSlider);

            voiceSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                if (!data.MasterMute)
                {
                    if (data.VoiceMute && value > 0F)
                    {
                        data.VoiceMute = false;
                    }

                    if (!data.VoiceMute)
                    {
                        data.VoiceVolume = (int)value;
                    }
                }

                UpdateVoice(data);
            }).AddTo(voiceSlider);

            // Plays a button sound once the drag ends, so the new effect level is heard after it
            // is set.
            seSlider.OnEndDragAsObservable().Subscribe(_ =>
            {
                AudioManager.Instance.PlaySe(SystemSE.Button);
            }).AddTo(seSlider);

            voiceSlider.OnEndDragAsObservable().Subscribe(_ =>
            {
                if (sampleVoice != null)
                {
                    sampleVoice.PlayVoice();
                }
            }).AddTo(voiceSlider);

            // The mute-on button is the one shown while the channel is audible; mute flags keep
            // the stored volume, so unmuting restores it.
            bgmMuteOnButton.OnClick(_ =>
            {
                data.BgmMute = true;
                UpdateBgm(data);
            });

            bgmMuteOffButton.OnClick(_ =>
            {
                data.BgmMute = false;
                UpdateBgm(data);
            });

            seMuteOnButton.OnClick(_ =>
            {
                data.SeMute = true;
                UpdateSe(data);
            });

            seMuteOffButton.OnClick(_ =>
            {
                data.SeMute = false;
                UpdateSe(data);
            });

            voiceMuteOnButton.OnClick(_ =>
            {
                data.VoiceMute = true;
                UpdateVoice(data);
            });

            voiceMuteOffButton.OnClick(_ =>
            {
                data.VoiceMute = false;
                UpdateVoice(data);
            });

            // Only the on toggle is observed: when it turns off, MasterMute becomes true and all
            // three channels drop to 0 without touching their stored volumes. Its first emission
            // on subscribe rewrites the same flag Initialize displayed.
            masterOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.MasterMute = !b;
                UpdateBgm(data);
                UpdateSe(data);
                UpdateVoice(data);
            }).AddTo(masterOnToggle);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reapplies the stored options to the widgets and audio output, and does nothing when
        /// OptionService has no data.
        /// </summary>
        public override void OnUndeploy()
        {
            var optionService = OptionService.Instance;
            var data = optionService.OptionData;

            if (data == null)
            {
                return;
            }
            
            UpdateBgm(data);
            UpdateSe(data);
            UpdateVoice(data);
        }
        
        /// <summary>
        /// Performs the same data load and handler wiring as OnDeploy, without a deployer or
        /// layout.
        /// </summary>
        public Task SetInit()
        {
            var optionService = OptionService.Instance;
            var data = optionService.OptionData;

            Initialize(data);
            bgmSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                if (!data.MasterMute)
                {
                    if (data.BgmMute && value > 0F)
                    {
                        data.BgmMute = false;
                    }

                    if (!data.BgmMute)
                    {
                        data.BgmVolume = (int)value;
                    }
                }

                UpdateBgm(data);
            }).AddTo(bgmSlider);

            seSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                if (!data.MasterMute)
                {
                    if (data.SeMute && value > 0F)
                    {
                        data.SeMute = false;
                    }

                    if (!data.SeMute)
                    {
                        data.SeVolume = (int)value;
                    }
                }

                UpdateSe(data);
            }).AddTo(seSlider);

            voiceSlider.OnValueChangedAsObservable().Subscribe(value =>
            {
                if (!data.MasterMute)
                {
                    if (data.VoiceMute && value > 0F)
                    {
                        data.VoiceMute = false;
                    }

                    if (!data.VoiceMute)
                    {
                        data.VoiceVolume = (int)value;
                    }
                }

                UpdateVoice(data);
            }).AddTo(voiceSlider);

            seSlider.OnEndDragAsObservable().Subscribe(_ =>
            {
                AudioManager.Instance.PlaySe(SystemSE.Button);
            }).AddTo(seSlider);

            voiceSlider.OnEndDragAsObservable().Subscribe(_ =>
            {
                if (sampleVoice != null)
                {
                    sampleVoice.PlayVoice();
                }
            }).AddTo(voiceSlider);

            bgmMuteOnButton.OnClick(_ =>
            {
                data.BgmMute = true;
                UpdateBgm(data);
            });

            bgmMuteOffButton.OnClick(_ =>
            {
                data.BgmMute = false;
                UpdateBgm(data);
            });

            seMuteOnButton.OnClick(_ =>
            {
                data.SeMute = true;
                UpdateSe(data);
            });

            seMuteOffButton.OnClick(_ =>
            {
                data.SeMute = false;
                UpdateSe(data);
            });

            voiceMuteOnButton.OnClick(_ =>
            {
                data.VoiceMute = true;
                UpdateVoice(data);
            });

            voiceMuteOffButton.OnClick(_ =>
            {
                data.VoiceMute = false;
                UpdateVoice(data);
            });

            masterOnToggle.OnValueChangedAsObservable().Subscribe(b =>
            {
                data.MasterMute = !b;
                UpdateBgm(data);
                UpdateSe(data);
                UpdateVoice(data);
            }).AddTo(masterOnToggle);

            return Task.CompletedTask;
        }
    }
}
