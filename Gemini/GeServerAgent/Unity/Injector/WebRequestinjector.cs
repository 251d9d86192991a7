using GeServerAgent.Unity.Component;
using GeServerAgent.Utility;

namespace GeServerAgent.Unity.Injector
{
    public static class WebRequestInjector
    {
        static bool _injected;

        public static void Inject()
        {
            if (_injected)
            {
                return;
            }

            _injected = true;

            GePoster.Instance.Bind();  // 先にインスタンスを作ってメインスレッドから起動しておく

            // Every library POST is handed to the GePoster queue, which starts it as a coroutine.
            GeWebRequest.PostImpl = (url, postData, callback) =>
            {
                GePoster.Instance.StartPost(url, postData, callback);
            };
        }
    }
}
