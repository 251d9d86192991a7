/*
 * Holds the animation viewer's state and broadcasts changes through UniRx subjects.
 * ShowAnimationLayer stores the unit and animation type before signalling, and Load must follow it
 * because Load branches on that type. Load fetches either Spine prefabs with their action effects
 * and a standing effect, or an emote asset bundle, and then fires OnLoadUnit. Unload signals
 * subscribers, disposes the load subscription, drops every loaded reference and asks Unity to
 * release unused assets. The remaining methods only push values into their subjects for views to
 * react to.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using Gemini.Config;
using System;
using System.Threading.Tasks;
using Gemini.Resource;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
	public class PictureBookAnimationModel : MonoBehaviour, ISceneModel
	{
		[SerializeField]
		private ActionEffectPlayerResource playerResource;

		[SerializeField]
		private BackgroundImageSetting[] background;
		/// <summary>
		/// There is no bounds check, so i must lie within the serialized background array.
		/// </summary>
		public BackgroundImageSetting GetBackground(int i) => background[i];

		public AnimationType animationType { get; private set; }
		public bool IsSpineAnimation => animationType == AnimationType.Spine;
		public bool IsEmoteAnimation => animationType == AnimationType.Emote;

		private IDisposable loadingDisposable;
		public UnitEntity Unit { get; private set; }
		public GameObject[] UnitPrefabs { get; private set; }
		public ActionData GetAction(int i) => actions[i];
		/// <summary>
		/// Slot 3 holds the burst action, and each skill action goes to slot BattleMedalType - 1. A
		/// slot with no matching medal stays null.
		/// </summary>
		private ActionData[] actions = new ActionData[4];

		private string[] actionNames = new string[4];
		public string GetActionName(int i) => actionNames[i];

		public ActionEffectData WaitAction { get; private set; }

		/// <summary>
		/// エモートのAssetBundle
		/// </summary>
		public AssetBundle EmoteAssetBundle { get; private set; }

		/// <summary>
		/// ロードしているAssetBundle名
		/// </summary>
		public string EmoteAssetBundleName => EmoteResourceConfig
			.GetEmoteType2AssetBundleName(Unit.UnitId);

		/// <summary>
		/// EmoteAssetBundle内のエモートプレハブのパス
		/// </summary>
		public string EmoteAssetName => EmoteResourceConfig
			.GetEmoteType2AssetName(Unit.UnitId, Unit.VariationNumber, "mid");

		public IObservable<UniRx.Unit> OnLoadUnit => loadUnit;
		private Subject<UniRx.Unit> loadUnit = new Subject<UniRx.Unit>();

		public IObservable<UniRx.Unit> OnUnload => unload;
		private Subject<UniRx.Unit> unload = new Subject<UniRx.Unit>();

		public IObservable<int> OnPlayAction => playAction;
		private Subject<int> playAction = new Subject<int>();
		public void PlayAction(int index) => playAction.OnNext(index);

		public IObservable<UniRx.Unit> OnStopAction => stopAction;
		private Subject<UniRx.Unit> stopAction = new Subject<UniRx.Unit>();
		public void StopAction() => stopAction.OnNext(UniRx.Unit.Default);

		public IObservable<int> OnSetBackground => setBackground;
		private Subject<int> setBackground = new Subject<int>();
		public void SetBackground(int index) => setBackground.OnNext(index);

		public IObservable<UniRx.Unit> OnShowAnimationLayer => showAnimationLayer;
		private Subject<UniRx.Unit> showAnimationLayer = new Subject<UniRx.Unit>();

		public void ShowAnimationLayer(UnitEntity unit, AnimationType type)
		{
			Unit = unit;
			animationType = type;
			showAnimationLayer.OnNext(UniRx.Unit.Default);
		}

		public IObservable<UniRx.Unit> OnHideAnimationLayer => hideAnimationLayer;
		private Subject<UniRx.Unit> hideAnimationLayer = new Subject<UniRx.Unit>();

		public void HideAnimationLayer() => hideAnimationLayer.OnNext(UniRx.Unit.Default);

		public void Initialize(SceneModel model)
		{
			BaseActionPlayer.resource = playerResource;
		}
		public void Finalize(SceneModel model)
		{
		}

		public void Load(SceneModel model)
		{
		}

		public void Load()
		{
			// Observable.ReturnUnit emits once, so the async handler starts immediately. The
			// subscription is kept so Unload can dispose it, and AddTo(this) ties it to this
			// component's lifetime.
			loadingDisposable = Observable
				.ReturnUnit()
				.Subscribe(async _ =>
				{
					if (IsSpineAnimation)
					{
						await LoadUnitAsync();
					}
					if (IsEmoteAnimation)
					{
						await LoadEmoteAsync();
					}
					// Both loaders catch their own exceptions, so this signal also fires after a
					// failed load. Subscribers see the failure as a null UnitPrefabs or
					// EmoteAssetBundle.
					loadUnit.OnNext(UniRx.Unit.Default);
				})
				.AddTo(this);
		}

		private async Task LoadUnitAsync()
		{
			try
			{
				UnitPrefabs = await SpineAnimationManager
					.Instance
					.LoadUnitAnimationsAsync(Unit.UnitId, Unit.VariationNumber);

				// A fresh array is created on each load so that actions from a previously loaded
				// unit do not carry over.
				actions = new ActionData[4];
				// バーストモーション
				var burstMedal = GeServerAgent.Model.Service.MedalService.Instance.GetBurstMedalByUnitId(Unit.UnitId);
				if (burstMedal != null)
				{
					actionNames[3] = burstMedal.Name;
					var effectData
						= await ActionEffectSetting
							.CreateInstance(burstMedal.EffectResourceId, ActionEffectConfig.EffectType.General)
							.Load();
					actions[3] = new ActionData(effectData, null);
				}

				// スキルモーション
				foreach (var skillMedal in GeServerAgent.Model.Service.MedalService.Instance.GetSkillMedalsByUnitId(Unit.UnitId))
				{
					// Medal types are counted from 1, so a BattleMedalType with value 1 lands in
					// slot 0.
					var index = (int)skillMedal.BattleMedalType - 1;
					actionNames[index] = skillMedal.Name;
					var mainActionEffectData
						= await ActionEffectSetting
							.CreateInstance(skillMedal.EffectResourceId, ActionEffectConfig.EffectType.General)
							.Load();

					ActionEffectData subActionEffectData = null;
					// The sub effect loads only for a two-for-one unit whose medal has a non-empty
					// sub effect id. Otherwise SubAction stays null.
					if (Unit.IsTwoForOne && !string.IsNullOrEmpty(skillMedal.SubEffectResourceId))
					{
						subActionEffectData
							= await ActionEffectSetting
								.CreateInstance(skillMedal.SubEffectResourceId, ActionEffectConfig.EffectType.General)
								.Load();
					}

					actions[index] = new ActionData(mainActionEffectData, subActionEffectData);
				}

				// The standing effect id is the unit id followed by "/stand".
				WaitAction =
					await ActionEffectSetting
						.CreateInstance($"{Unit.UnitId}/stand", ActionEffectConfig.EffectType.General)
						.Load();
			}
			catch (Exception)
			{
				// On any failure UnitPrefabs is set to null as the failure marker. Actions
				// assigned before the failure stay in place.
				UnitPrefabs = null;
			}
		}

		private async Task LoadEmoteAsync()
		{
			try
			{
				UnitEmoteType2Manager.Instance.ClearCache();

				EmoteAssetBundle = await UnitEmoteType2Manager
					.Instance
					.LoadAssetBundle(EmoteAssetBundleName);
			}
			catch (Exception)
			{
				EmoteAssetBundle = null;
			}
		}

		public void Unload()
		{
			unload.OnNext(UniRx.Unit.Default);
			loadingDisposable?.Dispose();

			if (UnitPrefabs != null)
			{
				UnitPrefabs = null;
			}
			if (WaitAction != null)
			{
				WaitAction = null;
			}
			for (var i = 0; i < actions.Length; i++)
			{
				if (actions[i] != null)
				{
					actions[i] = null;
				}
			}

			if (EmoteAssetBundle != null)
			{
				EmoteAssetBundle = null;
				UnitEmoteType2Manager.Instance.ClearCache();
			}

			// This runs after every reference is dropped, so the released prefabs, effects and
			// bundle are no longer referenced from here when Unity unloads unused assets.
			Resources.UnloadUnusedAssets();
		}

		public enum AnimationType
		{
			Spine = 0,
			Emote = 1,
		}

		public class ActionData
		{
			public ActionEffectData MainAction { get; }
			public ActionEffectData SubAction { get; }

			public ActionData(ActionEffectData mainAction, ActionEffectData subAction)
			{
				MainAction = mainAction;
				SubAction = subAction;
			}
		}
	}
}
