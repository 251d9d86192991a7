
/*
 * Applies a named color filter. It enables the UI camera's post effect, updates its mono/sepia
 * material, then recolors every loaded emote player through FilterEmote.
 */
namespace Gemini.Scenario
{
	public class FilterEffectMode
	{
		private ScenarioMainModel _model;

		public FilterEffectMode(ScenarioMainModel model)
		{
			_model = model;
		}

		public void SwitchFilter(string filterName)
		{
            // The post effect on the scene model's UI camera is preferred; the model's UICamera is
            // the fallback when that chain yields null.
            var cameraPostEffect = _model.SceneModel?.Camera?.Ui?.GetComponent<Gemini.CameraEffect.PostEffect>() ?? 
                                   _model.UICamera.GetComponent<Gemini.CameraEffect.PostEffect>();
            cameraPostEffect.enabled = true;
			cameraPostEffect.FilterName = filterName;
			var filterMaterial = new FilterMaterial(filterName);
			filterMaterial.UpdateMaterial(cameraPostEffect.MonoSepiaMat);

			var emotes = _model.ScenarioMainEmotePlayer.EmotePlayers;
			var filterEmote = new FilterEmote(filterName);
			foreach (var emote in emotes)
			{
				if (emote == null) continue;

				filterEmote.UpdateEmoteColor(emote.Emote);
			}
		}
	}
}
