using GeServerAgent.Utility;
using UnityEngine;

namespace GeServerAgent.Unity.Injector
{
    public static class FileInjector
    {
        static bool _injected;

        public static void Inject()
        {
            // Repeated calls return early, so the cache hooks are installed only once.
            if (_injected)
            {
                return;
            }

            _injected = true;

            GeFileCache.SetPathRoot(Application.temporaryCachePath);

            GeFileCache.IsFileCacheAvailable = () => true;

            // Loads the TextAsset at Resources/TestMasterCsv/<masterName>. A missing asset logs a
            // warning and returns an empty string, not null.
            GeFileCache.LoadMasterCsvFromUnityResource = masterName => {
                var path = "TestMasterCsv/" + masterName;
                var asset = Resources.Load(path) as TextAsset;
                if (null == asset)
                {
                    GeLogger.Warning(path + " is null");
                    return string.Empty;
                }

                return asset.text;
            };
        }
    }
}
