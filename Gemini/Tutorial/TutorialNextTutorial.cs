/*
 * Returns TutorialService's next tutorial unchanged, which may be null when none is pending.
 */
using GeServerAgent.Model.Entity.ViewModel.Tutorial;
using GeServerAgent.Model.Service;

namespace Gemini.Tutorial
{
    public class TutorialNextTutorial
    {
        public TutorialEntity GetNextTutorial()
        {
            return TutorialService.Instance.GetNextTutorial();
        }
    }
}
