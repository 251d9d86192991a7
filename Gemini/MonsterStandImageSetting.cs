/*
 * Describes a monster standing image by resource id. MonsterImageConfig gives the bundle and asset
 * names that ImageSettingBase loads.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GeServerAgent.Utility;
using Gemini.Config;
using Gemini.Resource;

namespace Gemini
{
	[CreateAssetMenu(menuName = "Gemini/Monster Stand Image")]
	public class MonsterStandImageSetting : ImageSettingBase
	{
		[SerializeField]
		public string					resourceId;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		MonsterStandImageSetting() {
		}

		public static MonsterStandImageSetting CreateInstance( string resourceId, long monsterId )
		{
			MonsterStandImageSetting setting = ScriptableObject.CreateInstance<MonsterStandImageSetting>();
			// Falls back to the monster id when no resource id is given: ("", 1203) stores "1203",
			// while ("abc", 1203) stores "abc".
			if( String.IsNullOrEmpty( resourceId ) ) 
			{
				setting.resourceId = monsterId.ToString();
			}
			else
			{
				setting.resourceId = resourceId;
			}

			return setting;
		}

		protected override ImageManager.TextureType GetTextureType() {
			return ImageManager.TextureType.MonsterStand;
		}

		protected override string GetAssetBundleName() {
			return MonsterImageConfig.GetStandAssetBundleName(resourceId);
		}

		protected override string GetAssetName() {
			return MonsterImageConfig.GetStandAssetName(resourceId);
		}
	}
}
