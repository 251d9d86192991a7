/*
 * Abstract base for system scenario commands described by three strings: scene type, command and
 * value. OnStart stores the model, lets the subclass act through InvokeSceneModel, and then
 * advances. FindModel and IsTutorialActive give subclasses access to the current scene's models
 * and to the tutorial state.
 */
using UnityEngine;

using Gemini.Config;
using Gemini.ScenarioEditor;

namespace Gemini.Scenario
{
    public abstract class ScSystemBase : ScenarioCommand
    {
        [SerializeField]
        protected string sceneType;

        [SerializeField]
        protected string command;

        [SerializeField]
        protected string value;

        /// <summary>
        /// This is assigned only in OnStart, before InvokeSceneModel runs. FindModel needs it, so
        /// it can be used only from that call onward.
        /// </summary>
        protected ScenarioMainModel model;

        protected abstract void InvokeSceneModel();

        public ScSystemBase()
        {
        }

        public ScSystemBase(string sceneType, string command, string value)
        {
            this.sceneType = sceneType;
            this.command = command;
            this.value = value;
        }

        public override void OnStart(ScenarioMainModel model)
        {
            this.model = model;
            InvokeSceneModel();
            ToNextState();
        }

        protected ModelType FindModel<ModelType>() where ModelType : Component
        {
            return model.SceneModel.FindModel<ModelType>();
        }

        protected bool IsTutorialActive()
        {
            return TutorialInfo.Instance.IsTutorialActive();
        }
    }
}
