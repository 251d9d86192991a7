/*
 * Identifies one voice clip by path, given directly or built by VoiceConfig from a unit ID and
 * voice type. Url turns the path into an asset URL on each access. PlayVoice, Preload and
 * LoadOnFrame each hand that URL to VoiceManager, which does the loading and playback.
 */
using Gemini.Config;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.Define;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini {

	/// <summary>
	/// ボイス設定クラス
	/// </summary>
	[CreateAssetMenu(menuName = "Gemini/Voice")]
	public class VoiceSetting : ScriptableObject {

		[SerializeField]
		private AudioClip voice;

		[SerializeField]
		private string voicePath = "";

		private VoiceSetting() { }

		/// <summary>
		/// ボイスファイル名に値を設定します。
		/// </summary>
		/// <param name="voicePath">ボイスファイル名</param>
		/// <returns>ボイス設定オブジェクト</returns>
		public static VoiceSetting CreateInstance(string voicePath) {
			var setting = ScriptableObject.CreateInstance<VoiceSetting>();
			setting.voicePath = voicePath;
			return setting;
		}

		public static VoiceSetting CreateInstance(string unitId, VoiceType voiceType) {
			var setting = ScriptableObject.CreateInstance<VoiceSetting>();
			setting.voicePath = VoiceConfig.GetAssetPath(unitId, voiceType);
			return setting;
		}

		private string Url {
			get {
				// Computed on every read, with the second argument fixed to false.
				return VoiceConfig.GetVoiceAssetUrl(voicePath, false);
			}
		}

		public void PlayVoice() {
			VoiceManager.Instance.PlayVoice(Url);
		}

		/// <summary>
		/// 先読み
		/// </summary>
		public async Task<AudioClip> Preload() {
			return await VoiceManager.Instance.LoadVoice(Url);
		}

		/// <summary>
		/// Coroutine form of Preload: it yields on whatever VoiceManager.LoadOnFrame returns and
		/// gives no clip back to the caller.
		/// </summary>
		public IEnumerator LoadOnFrame() {
			yield return VoiceManager.Instance.LoadOnFrame(Url);
		}
	}

}
