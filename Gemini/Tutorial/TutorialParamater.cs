/*
 * Holds tutorial callbacks and flags; IsEpisodeScenario reads as false whenever
 * TutorialActiveCheck reports no active tutorial.
 */
using System;

namespace Gemini.Tutorial
{
    public class TutorialParamater
    {
        TutorialActiveCheck _activeCheck = new TutorialActiveCheck ();

        bool _isEpisodeScenario;

        public Action ListScrollToTop { get; set; }

        public Action CallTutorialResume { get; set; }

        public bool CookingTime { get; set; }

        public Action CallBack { get; set; }

        public bool IsEpisodeScenario{
            get {
                // The stored value is kept while inactive: after it is set to true, it reads false
                // while inactive and true again once the tutorial is active with a next step.
                if ( !_activeCheck.IsActive () ) {
                    return false;
                }
                return _isEpisodeScenario;
            }
            set {
                _isEpisodeScenario = value;
            }
        }
    }
}
