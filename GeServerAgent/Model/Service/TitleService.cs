using System;
using System.Globalization;
using System.Linq;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.ViewModel.Title;
using GeServerAgent.Utility;

namespace GeServerAgent.Model.Service
{
    /// <summary>The title screen: its look (master "title_resource", by period) and the tap that leaves it.</summary>
    public class TitleService
    {
        public static TitleService Instance { get; } = new TitleService();

        /// <summary>The look of the title screen now: the latest period begun and not ended; empty ids when none is.</summary>
        public TitleResourceEntity GetTitleResource()
        {
            var now = ServerClock.Now;
            var row = MasterData.GetRows("title_resource")
                .Where(r => Parse(r.GetString("start_at")) <= now && (!r.Has("end_at") || now < Parse(r.GetString("end_at"))))
                .OrderByDescending(r => Parse(r.GetString("start_at")))
                .FirstOrDefault();
            return new TitleResourceEntity
            {
                BackgroundResourceId = row?.GetString("background_resource_id"),
                StartButtonResourceId = row?.GetString("start_button_resource_id"),
                BgmResourceId = row?.GetString("bgm_resource_id"),
            };
        }

        /// <summary>Tells the server that the player has entered the game from the title ("title/click"), without waiting.</summary>
        public void TitleClick()
        {
            TaskUtil.RunAndForget(() => ApiClient.Post("title/click", null, true));
        }

        static DateTime Parse(string text)
        {
            return DateTime.ParseExact(text, ServerClock.TimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
