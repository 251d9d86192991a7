/*
 * Home menu dialog content with a button that plays a scenario from the home screen. Initialize
 * finds the enclosing CommonDialog and disables its OK button, and SetMenu applies a scene type to
 * a customise pallet and enables that button again. Clicking the scenario button saves the current
 * audio, opens the scenario dialog and closes the menu. The scenario's end callback hides the
 * scenario dialog, resets the home leave voice flag and restores the audio and BGM.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Threading.Tasks;
using Gemini.Scenario;
using Gemini.Resource;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using static GeServerAgent.ServerProvider.Model;

namespace Gemini
{
    public class HomeMenuAprilDialogPanel : DeployableComponentBase
    {
        [SerializeField] private Button aprilScenarioButton;
        private CommonDialog BaseDialog;

        public void Initialize(IDeployerComponent deployer, HomeModel model)
        {
            // Must run before SetMenu, which relies on BaseDialog being set.
            BaseDialog = GetComponentInParent<CommonDialog>();
            BaseDialog.InteractableOkButton(false);

            aprilScenarioButton.OnClick(async _ =>
            {
                model.IsPlayHomeLeaveVoice(true);
                // Saved before the scenario starts so that the end callback can restore it along
                // with the BGM.
                SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.SaveAudioClip();
                var dialog = await SingletonMonoBehaviour<ScenarioDialogPrefabCache>.Instance.DeployScenarioMainDialog(deployer);
                var param = new ScenarioMainDialog.ShowParameterType(true)
                {
                    ScenarioResourceId = "Event/ex109/ep01",
                    IsTutorialFlag = false,
                    IsBackSceneFlag = true,
                    IsDenialSystem = true,
                    IsAprilEvent = true,
                };
                param.OnScenarioEnd = () =>
                {
                    dialog.Hide();
                    model.IsPlayHomeLeaveVoice(false);
                    SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.RestoreAudioClipAndPlayBgm();
                };
                dialog.Show(param);
                BaseDialog.Close();
            });
        }

        private void SetMenu(HomeMenuCustomizePallet pallet, int sceneType)
        {
            pallet.SetSceneType(sceneType);

            BaseDialog.InteractableOkButton(true);
        }

        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption) { return Task.CompletedTask; }
        public override void OnUndeploy() { return; }
        void Update()
        {
        }
    }
}
