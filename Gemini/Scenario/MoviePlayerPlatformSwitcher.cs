/*
 * Keeps the scene model given at construction, and on every PlayMovie call constructs a new
 * MoviePlayerDialogForAndroid with it without keeping the instance.
 */
using UnityEngine;
using Gemini.Config;
using Gemini.Scenario;

namespace Gemini.Scenario
{
    public class MoviePlayerPlatformSwitcher
    {
        SceneModel _model;

        public MoviePlayerPlatformSwitcher(SceneModel model)
        {
            _model = model;
        }

        /// <summary>
        /// ムービーを再生する
        /// </summary>
        public void PlayMovie()
        {
            new MoviePlayerDialogForAndroid(_model);
        }
    }
}
