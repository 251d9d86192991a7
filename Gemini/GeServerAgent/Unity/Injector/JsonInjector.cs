using GeServerAgent.Utility;
using UnityEngine;

namespace GeServerAgent.Unity.Injector
{
    public static class JsonInjector
    {
        static bool _injected;

        public static void Inject()
        {
            if (_injected)
            {
                return;
            }

            _injected = true;

            // All library JSON conversion goes through JsonUtility, so its serialization rules
            // apply.
            GeJson.FromJsonImpl = JsonUtility.FromJson;
            GeJson.ToJsonImpl = JsonUtility.ToJson;
        }
    }
}
