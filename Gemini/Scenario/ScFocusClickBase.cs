/*
 * Supplies the shared start sequence and helpers for pause commands. OnStart stores the model,
 * runs the OnStartState hook, then moves to Running. Outside a tutorial, ScenarioCommand.Update
 * skips these commands entirely.
 */
using Gemini.ScenarioEditor;
using UnityEngine;

namespace Gemini.Scenario
{
    /// <summary>
    /// タップするだけの一時停止の為のクラスです。
    /// </summary>
    public class ScFocusClickBase : ScenarioCommand
    {
        /// <summary>
        /// Set in OnStart. SetMaskAlpha returns early while it is null, and FindModel dereferences
        /// it, so both helpers rely on OnStart having run.
        /// </summary>
        protected ScenarioMainModel _model;

        protected override bool NonTutorialSkipCommand { get; } = true;

        public override void OnStart(ScenarioMainModel model)
        {
            _model = model;
            OnStartState(model);
            ToNextState();
        }
        /// <summary>
        /// Override point for subclasses. It runs after _model is set and before the state
        /// advances.
        /// </summary>
        protected virtual void OnStartState(ScenarioMainModel model)
        {

        }

        protected void SetMaskAlpha(float alpha)
        {
            // For example, alpha 0.5 gives half-transparent black on the cross-fade material. The
            // material's front texture is cleared, and the background image is refit with Fit.
            var color = ScenarioColorType.black.GetColor();
            color.a = alpha;
            if (_model == null)
            {
                return;
            }
            _model.ScenarioMainBackGroundPanel?.CrossFadeMaterial?.SetFrontTexture(null);
            _model.ScenarioMainBackGroundPanel?.CrossFadeMaterial?.SetColor(color, false);
            new BackgroundImageResizer().SetImage(_model.ScenarioMainBackGroundPanel.BackgroundImage)
                .SetResizeType(BackgroundImageResizeType.Fit)
                .Resize();
        }

        protected ModelType FindModel<ModelType>() where ModelType : Component
        {
            return _model.SceneModel.FindModel<ModelType>();
        }
    }
}
