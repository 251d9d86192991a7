/*
 * Registers UtilityTest's methods with the runtime unit test toolkit when Unity starts running.
 */
using RuntimeUnitTestToolkit;
using UnityEngine;

namespace Gemini
{
    public static class UnitTestLoader
    {
        [RuntimeInitializeOnLoadMethod]
        public static void Register()
        {
            UnitTest.RegisterAllMethods<UtilityTest>();
        }
    }
}
