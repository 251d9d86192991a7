using GeServerAgent.Model.Entity.Define;

namespace Gemini
{
    public partial class HomeCharacterBinder
    {
        /// <summary>
        /// Gives the waiting character another of its wait loops, picked at random; the wait motion
        /// timer calls it again each time it runs out.
        /// </summary>
        private void ChangeWaitMotion()
        {
            SetLoop(EmoteLoopType.Wait00, EmoteLoopType.Wait01, EmoteLoopType.Wait02);
        }
    }
}
