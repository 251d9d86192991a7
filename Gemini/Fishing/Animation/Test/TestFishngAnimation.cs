/*
 * Starts the file, download, interface and JSON services and the resource and sound managers in a
 * fixed order, then initializes the fishing main panel, so the panel can be run in a scene on its
 * own.
 */
using System;
using GeServerAgent.Model.Config;
using GeServerAgent.Unity;
using GeServerAgent.Unity.Injector;
using GeServerAgent.Utility;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using Gemini.UI;
using Gemini.UI.Anim;
using UnityEngine;

namespace Gemini.Fishing.Animation.Test
{
	public class TestFishngAnimation : MonoBehaviour
	{
		[SerializeField] private FishingMainPanel _fishingMainPanel;

		private void Start()
		{
			// An async lambda stored as an Action runs as async void, so Start returns at the
			// first await and the remaining steps finish over later frames.
			Action action = async () =>
			{
				GeZip.Initialize();
				FileInjector.Inject();
				DownloaderInjector.Inject();
				ExternalInterfaceInjector.Inject();
				JsonInjector.Inject();

				ImageManager.Instance.Bind();
				ScenarioJsonManager.Instance.Bind();
				UnitEmoteType2Manager.Instance.Bind();

				// The awaited steps run one after another, and the panel is initialized only after
				// all of them have completed.
				await AssetBundleLoader.Instance.Initialize();

				await UnitStandImageSetting.CreateInstance(GameConfig.Data.LoadingUnitId, 0).Preload();

				await AudioManager.Instance.Initialize();
				await VoiceManager.Instance.Initialize();
				await SpriteAtlasCache.Instance.Initialize();

				await _fishingMainPanel.InitializeAsync();
			};

			action();
		}
	}
}
