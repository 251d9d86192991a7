/*
 * Describes a monster face image by resource id. MonsterImageConfig maps the id to the names that
 * ImageSettingBase loads, and the setting can also be made as an asset from the editor menu.
 */
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource;

namespace Gemini
{
	[CreateAssetMenu(menuName = "Gemini/Monster Face Image")]
	public class MonsterFaceImageSetting : ImageSettingBase
	{
		[SerializeField]
		public string					resourceId;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		MonsterFaceImageSetting() {
		}

		public static MonsterFaceImageSetting CreateInstance(string resourceId)
		{
			MonsterFaceImageSetting setting = ScriptableObject.CreateInstance<MonsterFaceImageSetting>();
			// ToString on a string returns the same text, but a null id throws here, so callers
			// must pass a non-null id.
			setting.resourceId = resourceId.ToString();

			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.MonsterFace;
		}

		protected override string GetAssetBundleName() {
			return MonsterImageConfig.GetFaceAssetBundleName(resourceId);
		}

		protected override string GetAssetName() {
			return MonsterImageConfig.GetFaceAssetName(resourceId);
		}
	}
}
