/*
 * Launches an activity of another Android app from Unity through JNI, taking the current Unity
 * activity and starting a VIEW intent aimed at an explicit class.
 */
using UnityEngine;

namespace Gemini.Android
{
    class AndroidDeviceApi
    {
		/// <summary>
		/// Androidのアプリケーションを起動する
		/// </summary>
		public static void OpenApplication()
		{
			// 起動したいアプリケーションのID
			string appName = "com.example.launcher";
			// 起動するアクティビティ名
			string packageName = ".MainActivity";

			AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent");

			intent.Call<AndroidJavaObject>("setAction", "android.intent.action.VIEW");
			// The package comes from appName and the class name is appName + packageName, here
			// "com.example.launcher.MainActivity".
			intent.Call<AndroidJavaObject>("setClassName", appName, appName + packageName);
			currentActivity.Call("startActivity", intent);
		}
	}
}
