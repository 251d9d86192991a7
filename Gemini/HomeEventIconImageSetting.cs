/*
 * Describes a home event icon by an image path and a subdirectory. Both go to
 * HomeEventIconImageConfig, which forms the bundle and asset names that ImageSettingBase loads.
 */
namespace Gemini
{
	using UnityEngine;
	using UnityEngine.UI;
	using GeServerAgent;
	using GeServerAgent.Utility;
	using Gemini.Config;
	using Gemini.Resource;

	/// <summary>
	/// The menu entry lets this setting be created as an asset in the Unity editor. imagePath and
	/// subDirectory are then filled in there, since they are public serialized fields.
	/// </summary>
	[CreateAssetMenu(menuName = "Gemini/HomeEventIcon Image")]
	public class HomeEventIconImageSetting : ImageSettingBase {
		public string imagePath;
		public string subDirectory;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		protected HomeEventIconImageSetting() {
		}

		/// <summary>
		/// The code route, as opposed to an editor asset: it builds a new in-memory instance with
		/// both values stored as given.
		/// </summary>
		public static HomeEventIconImageSetting CreateInstance(string imagePath, string subDirectory)
		{
			HomeEventIconImageSetting setting = ScriptableObject.CreateInstance<HomeEventIconImageSetting>();
			setting.imagePath = imagePath;
			setting.subDirectory = subDirectory;

			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.HomeEventIcon;
		}

		protected override string GetAssetBundleName() {
			return HomeEventIconImageConfig.GetAssetBundleName(imagePath, subDirectory);
		}

		protected override string GetAssetName() {
			return HomeEventIconImageConfig.GetAssetName(imagePath, subDirectory);
		}
    }
}
