/*
 * Reports the tutorial as active only when TutorialService says it is active and also has a next
 * tutorial; if either condition is false, the result is false.
 */
using GeServerAgent.Model.Service;

namespace Gemini.Tutorial
{
    public class TutorialActiveCheck
    {
        public bool IsActive()
        {
            return TutorialService.Instance.IsTutorialActive() && TutorialService.Instance.GetNextTutorial() != null;
        }
    }
}
