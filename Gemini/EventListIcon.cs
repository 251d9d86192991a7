using System.Threading.Tasks;
using Gemini.Config;
using GeServerAgent.Model.Entity.ViewModel.Event;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// Banner icon for one event entry; it stays inactive until its image has loaded.
    /// </summary>
    public class EventListIcon : IconBase
    {
        [SerializeField]private Image bunnerImage;

        public async Task InitializeAsync(EventDestinationEntity EventDestination)
        {
            var eventBanner = BannerImageSetting.CreateInstance(
                BannerImageConfig.BannerType.Home,
                EventDestination.BannerResourceId);

            // Caching is off, forcing a fresh load rather than a cached sprite; the object is activated only
            // after the await, so no empty banner is shown.
            bunnerImage.sprite = await eventBanner.Load(enableCache: false);
            gameObject.SetActive(true);
        }

        protected override void OnSelect()
        {
        }

        protected override void OnUnselect()
        {
        }
    }
}
