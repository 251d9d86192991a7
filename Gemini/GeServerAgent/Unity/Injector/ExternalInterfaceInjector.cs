/*
 * Supplies ExternalInterfaceUtil's player-token loader, which waits until RestApiConfig holds a
 * non-empty CurrentToken and then returns it. A flag makes repeated Inject calls do nothing.
 */
using GeServerAgent.Model.Config;
using GeServerAgent.Utility;

namespace GeServerAgent.Unity.Injector
{
    public static class ExternalInterfaceInjector
    {
        static bool _injected;

        public static void Inject()
        {
            if (_injected) return;
            _injected = true;
            ExternalInterfaceUtil.LoadPlayerTokenImpl = async () =>
            {
                await TaskUtil.WaitUntil("LoadPlayerToken", () => !string.IsNullOrEmpty(RestApiConfig.Instance.CurrentToken), 3000, 600);
                return RestApiConfig.Instance.CurrentToken;
            };
        }
    }
}
