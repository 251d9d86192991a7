/*
 * Works out the app's version name and numeric version code at startup, stores the code in
 * EnvironmentConfig and keeps a display string. On Android production builds, both values come
 * from the installed package's PackageInfo through JNI. Elsewhere, the name is a fixed default and
 * the code is read from a buildNumber in a Resources manifest. It stays 0 if that is missing or
 * unreadable.
 */
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Utility;
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class VersionUtil
{
	static string _versionDisplayText;
	/// <summary>
	/// Must run before GetVersionDisplayText, which otherwise returns null. A given
	/// dummyVersionCode overrides the code from either source.
	/// </summary>
	public static void Initialize(int? dummyVersionCode = null)
	{
		string versionName = string.Empty;
		int versionCode = 0;
		if (EnvironmentConfig.CurrentClientType == ClientType.PR &&
			Application.platform == RuntimePlatform.Android)
		{
			////正式環境のAPK版情報を取得
			using (AndroidJavaObject pkg = GetPackageInfo())
			{
				versionName = pkg.Get<string>("versionName");
				versionCode = pkg.Get<int>("versionCode");
			}
		}
		else
		{
			//合致するバージョンが見つからなかったため、デフォルト値を代入しています。
			versionName = "5.40.0";
			try
			{
				var jsonFile = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");
				if (jsonFile != null)
				{
					var jsonDict = Json.Deserialize(jsonFile.text) as Dictionary<string, object>;
					if (jsonDict.ContainsKey("buildNumber"))
						versionCode = int.Parse(jsonDict["buildNumber"].ToString());
				}
			}
			catch (Exception e)
			{
				// Load or parse errors are logged and leave versionCode at 0.
				GeLogger.Error(e);
			}
		}

		if (dummyVersionCode.HasValue)
		{
			versionCode = dummyVersionCode.Value;
		}
		EnvironmentConfig.SetCurrentVersionCode(versionCode);

		_versionDisplayText = "Version " + versionName;
	}

	public static string GetVersionDisplayText()
	{
		return _versionDisplayText;
	}

	public static int GetVersionCode()
	{
		return EnvironmentConfig.CurrentVersionCode;
	}

	static AndroidJavaObject GetPackageInfo()
	{
		// Each intermediate Java reference is disposed when the block ends. Only the returned
		// PackageInfo outlives it, and the caller's using statement disposes it.
		using (var ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (var ajo = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
		using (var context = ajo.Call<AndroidJavaObject>("getApplicationContext"))
		using (var aPackMan = context.Call<AndroidJavaObject>("getPackageManager"))
		using (var aPackage = new AndroidJavaClass("android.content.pm.PackageManager"))
		{
			var packageName = context.Call<string>("getPackageName");
			var GET_ACTIVITIES = aPackage.GetStatic<int>("GET_ACTIVITIES");
			return aPackMan.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_ACTIVITIES);
		}
	}
}
