using System;
using System.Threading.Tasks;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;

namespace GeServerAgent.Model.Service
{
    /// <summary>The server's clock, as the answers' server_time set it and the frames carry it on.</summary>
    public class TimeService
    {
        public static TimeService Instance { get; } = new TimeService();

        public DateTime NowOnServer => ServerClock.Now;

        /// <summary>Asks the server for its time ("time/now").</summary>
        public async Task Synchoronize()
        {
            await ApiClient.Post("time/now");
        }
    }
}
