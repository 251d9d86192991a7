/*
 * Debug panel that plays a scenario by the resource id typed into an input field. Bind needs a
 * game object named "SceneModel" to exist; it then wires the field and the play button. The button
 * deploys the scenario main dialog and shows it with the typed id. When the scenario ends, the
 * dialog runs home's CallEnterMyLayerAsync, restores audio and hides itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Scenario;
using Gemini.Resource;
using Gemini.Resource.Cache;

namespace Gemini.ScenarioDebug
{
	public class DebugDownloadScenario : MonoBehaviour, IDeployerComponent
	{
		[SerializeField]
		private InputField inputField;

		[SerializeField]
		private Button playButton;

		private SceneModel sceneModel;

		public System.Action OnClose { get; set; }
		public List<IDeployableComponent> DeployedComponents { get; set; }

        public SceneModel SceneModel { get { return sceneModel; } }
        private string scenarioPath = "";

		public void Bind()
		{
			var model = GameObject.Find("SceneModel")?.GetComponent<SceneModel>();
            // Without a scene model nothing is wired, so the field and the button stay inert.
            if (model == null)
            {
                return;
            }
			sceneModel = model;
            inputField.onValueChanged.AddListener((string s) => { scenarioPath = s; });
            playButton.OnClick(async _ => {

                // The audio saved here is put back by RestoreAudioClipAndPlayBgm in OnScenarioEnd,
                // so the two calls bracket the scenario.
                SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.SaveAudioClip();
                var scenarioMain = await SingletonMonoBehaviour<ScenarioDialogPrefabCache>.Instance.DeployScenarioMainDialog(this);
                scenarioMain.Show(
                    new ScenarioMainDialog.ShowParameterType(true)
                    {
                        ScenarioResourceId = scenarioPath,
                        IsBackSceneFlag = true,
                        OnScenarioEnd = () => {
                            sceneModel.FindModel<HomeModel>()?.TutorialModel.Invoke(new HomeInvokeMethodInfo { MethodName = "CallEnterMyLayerAsync" });
                            SingletonMonoBehaviour<ScenarioPlayerManager>.Instance.RestoreAudioClipAndPlayBgm();
                            scenarioMain.Hide();
                        }
                    }
                    );
                // OnClose fires right after Show returns, not when the scenario finishes.
                OnClose?.Invoke();
            });
		}

		public Transform GetTransform() => this.transform;
	}
}
