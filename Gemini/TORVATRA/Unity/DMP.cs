/*
 * Forwards a spend amount to a static Java method through Unity's Android JNI bridge.
 */
using UnityEngine;

namespace TORVATRA.Unity
{
    public class DMP
    {
        public static void Spend(double amount)
        {
            new AndroidJavaClass("com.torvatra.asdk.api.dmp.AiadSdkWrapper").CallStatic("spend", amount);
        }
    }
}
