/*
 * Loads the map animation for a quest zone as a GameObject through QuestMapAnimationManager. The
 * key is the zone's IconResourceId with ".png" removed, which QuestMapAnimationConfig turns into
 * bundle and asset names. Load and Preload await the same checked load, while LazyLoad hands the
 * names and a callback to the manager instead.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;
using GeServerAgent.Model.Entity.ViewModel.Area;
using Gemini.Resource;
using GeServerAgent.Utility;
using Gemini.Config;

namespace Gemini
{
	public class QuestMapAnimationSetting : ScriptableObject
	{
		[SerializeField]
		public AreaZoneEntity			zone;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		QuestMapAnimationSetting() 
		{
		}

		public static QuestMapAnimationSetting CreateInstance(AreaZoneEntity zone)
		{
			QuestMapAnimationSetting setting = ScriptableObject.CreateInstance<QuestMapAnimationSetting>();
			setting.zone = zone;

			return setting;
		}

		public async Task<GameObject> Load() {
			return await LoadToBase();
		}

		/// <summary>
		/// Skips the zone-id and empty-name checks that LoadToBase makes; errors are logged and
		/// rethrown.
		/// </summary>
		public void LazyLoad( System.Action<GameObject> callback ) {
			try {
				var bundlePath	= GetAssetBundleName();
				var path		= GetAssetName();
				QuestMapAnimationManager.Instance.LazyLoadAnimation( bundlePath, path, callback );
			} catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}

		/// <summary>
		/// 事前呼出.
		/// </summary>
		public async Task Preload() {
			await LoadToBase();
		}

		private string GetAssetBundleName() {
			// Replace removes every ".png", not only a trailing one; for example, "zone01.png"
			// gives "zone01".
			return QuestMapAnimationConfig.GetSpineAnimationAssetBundleName( zone.IconResourceId.ToString().Replace(".png", "") );
		}

		private string GetAssetName() {
			return QuestMapAnimationConfig.GetSpineAnimationAssetName( zone.IconResourceId.ToString().Replace(".png", "") );
		}

		private async Task<GameObject> LoadToBase() {
			try {
				// Zone ids below 1 give null before any name is built.
				if( zone.ZoneId < 1 ) {
					return null;
				}
				string bundlePath = GetAssetBundleName();
				if (string.IsNullOrEmpty(bundlePath)) {
					return null;
				}
				string path = GetAssetName();
				if (string.IsNullOrEmpty(path)) {
					return null;
				}

				return await QuestMapAnimationManager.Instance.LoadAnimation( bundlePath, path );
			} catch (Exception e) {
				GeLogger.Error(e);
				throw;
			}
		}
	}
}
