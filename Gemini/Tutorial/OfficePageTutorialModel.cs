/*
 * Groups the office page tutorial models, creating one instance each of the unit list, command
 * panel, present and episode relays with this object and always returning those same instances. It
 * also keeps a private list of buttons that is changed through add and remove methods.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace Gemini.Tutorial
{
    public class OfficePageTutorialModel
    {
        /// <summary>
        /// SetButtonClickBanList keeps this list free of duplicates.
        /// </summary>
        private List<Button> ButtonClickBanList = new List<Button>();

        private DearEventViewLayerForTutorial _dearEvent = new DearEventViewLayerForTutorial();
        private DearEventCommandPanelForTutorial _commandPanel = new DearEventCommandPanelForTutorial();
        private DearEventPresentBinderForTutorial _presentBinder = new DearEventPresentBinderForTutorial();
        private DearEventEpisodeBinderForTutorial _episodeBinder = new DearEventEpisodeBinderForTutorial();

        public DearEventViewLayerForTutorial DearEvent { get { return _dearEvent; } }
        public DearEventCommandPanelForTutorial CommandPanel { get { return _commandPanel; } }
        public DearEventPresentBinderForTutorial PresentBinder { get { return _presentBinder; } }
        public DearEventEpisodeBinderForTutorial EpisodeBinder { get { return _episodeBinder; } }
        
        public void SetButtonClickBanList(Button targetBtn)
        {
            // Contains makes adding the same button again a no-op; the check is a linear scan of
            // the list.
            if (!ButtonClickBanList.Contains(targetBtn))
                ButtonClickBanList.Add(targetBtn);
        }

        public void RemoveButtonClickList(Button targetBtn)
        {
            // Removing a button that is not in the list does nothing.
            if (ButtonClickBanList.Contains(targetBtn))
                ButtonClickBanList.Remove(targetBtn);
        }
    }
}
