/*
 * Plays a sound effect through AudioManager, either by a path or by an AudioClip set on the asset.
 */
using UnityEngine;
using Gemini.Config;
using Gemini.Resource.Sound;

namespace Gemini
{
	using GeServerAgent.Utility;

	/// <summary>
	/// SEの情報.
	/// </summary>
	[CreateAssetMenu(menuName = "Gemini/SE")]
    public class SESetting : ScriptableObject	{
		[SerializeField]
		public AudioClip				se;
		[SerializeField]
		public string					sePath;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		SESetting() {
		}

		public static SESetting CreateInstance(string sePath)
		{
			SESetting scenarioSetting = ScriptableObject.CreateInstance<SESetting>();
			scenarioSetting.sePath = sePath;

			return scenarioSetting;
		}

		public void Play()
		{
			// The path wins when both are set; the clip is used only when sePath is null or empty.
			if( string.IsNullOrEmpty( sePath ) ) {
				AudioManager.Instance.PlaySe(se, 1f, false);
			}
			else
			{
				AudioManager.Instance.PlaySe(sePath, 1f, false);
			}
		}
	}
}
