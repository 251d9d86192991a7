/*
 * Provides a SpriteAtlas either from an atlas assigned on the asset or by loading it from a bundle
 * through SpriteAtlasManager. SpriteAtlasConfig builds the bundle and asset names from path and
 * name.
 */
using UnityEngine;
using UnityEngine.U2D;
using System.Threading.Tasks;
using System;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Config;

namespace Gemini
{
	[CreateAssetMenu(menuName = "Gemini/SpriteAtlas")]
	public class SpriteAtlasSetting : ScriptableObject
	{
		[SerializeField]
		private SpriteAtlas				resource;

		[SerializeField]
		public string					path;

		[SerializeField]
		public string					name;

		public async Task<SpriteAtlas> Load( bool enableCache = true ) {

			// An atlas set on the asset takes priority, and nothing is loaded for it.
			if( null != resource ) {
				return resource;
			}

			return await LoadToBase(enableCache);
		}

		public SpriteAtlas GetCachedSpriteAtlas() {
			if( null != resource ) {
				return resource;
			}

			return SpriteAtlasManager.Instance.GetSpriteAtlas(GetAssetName());
		}

		/// <summary>
		/// enableCache is not passed on; the manager call takes only the two names.
		/// </summary>
		protected async Task<SpriteAtlas> LoadToBase(bool enableCache) {
			try {
				string bundlePath = GetAssetBundleName();
				if (string.IsNullOrEmpty(bundlePath)) {
					return null;
				}
				string path = GetAssetName();
				if (string.IsNullOrEmpty(path)) {
					return null;
				}

				return await SpriteAtlasManager.Instance.LoadSpriteAtlas(bundlePath, path);
			} catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}

		private string GetAssetBundleName() {
			// The bundle name uses name when it is set and path otherwise, while the asset name
			// below always gets both.
			return SpriteAtlasConfig.GetSpriteAtlasAssetBundleName( string.IsNullOrEmpty( name ) ? path : name );
		}

		private string GetAssetName() {
			return SpriteAtlasConfig.GetSpriteAtlasAssetName( path, name );
		}
		
	}

}
