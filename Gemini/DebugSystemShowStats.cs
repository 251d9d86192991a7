using UnityEngine;
#if (!UNITY_3_5 && (!UNITY_FLASH || UNITY_EDITOR))

#endif

using GeServerAgent.Utility;

namespace Gemini
{
    [ExecuteInEditMode]
    public class DebugSystemShowStats : MonoBehaviour
    {
        public bool show = true;
        public bool showFPS;
        public bool showInEditor;

        private float lastCollect;
        private float lastCollectNum;
        private float delta;
        private float lastDeltaTime;
        private int allocRate;
        private int lastAllocMemory;
        private float lastAllocSet = -9999;
        private int allocMem;
        private int collectAlloc;
        private int peakAlloc;

        public void Memo()
        {

        }

        public static void WriteMemoryGeLoggerDebug(string str, long ticksTime)
        {

        }

    }
}
