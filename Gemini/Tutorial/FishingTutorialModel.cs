/*
 * Holds the fishing main panel model, created once with this object, so every reader of
 * FishingMainPanel shares its subjects.
 */
namespace Gemini.Tutorial
{
    public class FishingTutorialModel
    {
        private FishingMainPanelForTutorial _fishingMainPanel = new FishingMainPanelForTutorial();
        
        ///<summary>釣りメインパネル</summary>
        public FishingMainPanelForTutorial FishingMainPanel { get { return _fishingMainPanel; } }
    }
}
