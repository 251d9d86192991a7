/*
 * Holds headquarters scene state: the places built from the service in InitializeAsync, the
 * facility image manager and atlases, and the current selection. Construct, Enhance,
 * CompleteConstruction and Destruct each call the server, refresh the place, raise OnPlacesChanged
 * and re-raise OnSelect so that views rebuild. Their exceptions go to ExceptionHandler instead of
 * propagating. InitializeAsync must run first, because it sets the Model, Places and ImageManager
 * these operations use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.U2D;
using UniRx;
using System.Linq;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider.Model;

namespace Gemini {

    public class HeadQuarterModel : MonoBehaviour, ISceneModel,ISceneAsyncModel
	{
		public SceneModel Model { get; private set; }

        public HeadQuarterStageData StageData;
		
		private HeadQuarterPlace selectedPlace; // 選択されている施設場所

		public List<HeadQuarterPlace> Places { get; private set; } = new List<HeadQuarterPlace>();

		private Subject<HeadQuarterModel> onPlacesChanged = new Subject<HeadQuarterModel>();
		public IObservable<HeadQuarterModel> OnPlacesChanged { get { return onPlacesChanged; } }

		public HeadQuarterPlace SelectedPlace { get { return selectedPlace; } }

		private Subject<HeadQuarterPlace> onSelect = new Subject<HeadQuarterPlace>();
		public IObservable<HeadQuarterPlace> OnSelect { get { return onSelect; } }

		private Subject<HeadQuarterPlace> onDeselect = new Subject<HeadQuarterPlace>();
		public IObservable<HeadQuarterPlace> OnDeselect { get { return onDeselect; } }

		private Subject<HeadQuarterPlace> onSuccessConstruction = new Subject<HeadQuarterPlace>();
		public IObservable<HeadQuarterPlace> OnSuccessConstruction { get { return onSuccessConstruction; } }

		private Subject<HeadQuarterPlace> onFailConstruction = new Subject<HeadQuarterPlace>();
		public IObservable<HeadQuarterPlace> OnFailConstruction { get { return onFailConstruction; } }

		[SerializeField] SpriteAtlasSetting facilityAtlasSetting;

		[SerializeField] SpriteAtlasSetting facilityIconAtlasSetting;


		public global::FacilityImageManager ImageManager { get; private set; }

		/// <summary>
		/// 施設を選択する
		/// </summary>
		public void Select(HeadQuarterPlace place)
		{
			// Selecting the place that is already selected raises nothing. Otherwise the previous
			// selection gets OnDeselect before the new one gets OnSelect; null is accepted and
			// clears the selection.
			if (selectedPlace == place) return;
			if (selectedPlace != null)
			{
				onDeselect.OnNext(selectedPlace);
			}

			selectedPlace = place;
			onSelect.OnNext(place);
		}

		public void Reselect()
		{
			onSelect.OnNext(SelectedPlace);
		}

		public async Task Construct(HeadQuarterPlace place,long facilityId, int facilityLevel)
		{
			try
			{
				// The server call comes first; if it throws, the place is not refreshed and no
				// event fires.
				await HeadQuarter.ConstructFacility(place.Entity.PlaceId, facilityId, facilityLevel);

				await place.LoadResourceAsync(this,ImageManager);

				place.UpdateEntity();

				onPlacesChanged.OnNext(this);

				Reselect();
			}
			catch (System.Exception e)
			{
				ExceptionHandler.Instance.Handle(e);
			}
		}

		public async Task Enhance(HeadQuarterPlace place)
		{
			// Enhancing builds the same facility one level higher; e.g. level 3 requests level 4.
			// FacilityId must have a value.
			await Construct(place, place.Entity.FacilityId.Value, place.Entity.FacilityLevel + 1);
		}

		public void CompleteConstruction(HeadQuarterPlace place,bool forced = false)
		{
			// Runs the completion asynchronously and returns at once. Callers learn the outcome
			// only through OnSuccessConstruction or OnFailConstruction.
			Observable.ReturnUnit().Subscribe(async _ =>
			{
				try
				{
					if(await HeadQuarter.CompleteProcess(place.Entity.PlaceId,forced))
					{
						await place.LoadResourceAsync(this, ImageManager);

						place.UpdateEntity();

						// 施設が更新された
						onPlacesChanged.OnNext(this);

						// OnPlacesChanged fires before the success event, so lists rebuild before
						// the completion dialog appears.
						onSuccessConstruction.OnNext(place);

						Reselect();

						var homeModel = Model.FindModel<HomeModel>();
						// The HomeModel may be absent from the scene, in which case the call is
						// skipped. The reload is started but not awaited.
						homeModel?.ReloadParameterAsync();
						
					}
					else
					{
						onFailConstruction.OnNext(place);
					}
				}
				catch(System.Exception e)
				{
					ExceptionHandler.Instance.Handle(e);
				}
			});
		}

		public void Destruct(HeadQuarterPlace place)
		{
			Observable.ReturnUnit().Subscribe(async _ =>
			{
				try
				{
					await HeadQuarter.DestructFacility(place.Entity.PlaceId);
					// Clearing the selection raises OnDeselect for any selected place and OnSelect
					// with null. Reselect below raises OnSelect with null again.
					Select(null);
					place.UpdateEntity();

					await place.LoadResourceAsync(this, ImageManager);

					onPlacesChanged.OnNext(this);

					Reselect();
				}
				catch (System.Exception e)
				{
					ExceptionHandler.Instance.Handle(e);
				}
			});
		}

		public async Task InitializeAsync(SceneModel model)
		{
			Model = model;

			Places = HeadQuarterService.Instance.GetAllPlaces().Select(p => new HeadQuarterPlace(p)).ToList();

			// The image manager is created and initialized only once, while Places is rebuilt on
			// every call.
			if (ImageManager == null)
			{
				ImageManager = new global::FacilityImageManager(this);
				await ImageManager.Initialize();
			}

			// 施設アイコンロード
			foreach (var p in Places)
			{
				await p.LoadResourceAsync(this, ImageManager);
			}

			// A failed player data update is handled here and does not fail initialization.
			// Failures earlier in this method do propagate.
			try
			{
				// プレイヤーデータの更新
				await HeadQuarter.UpdatePlayerData();
			}
			catch (System.Exception e)
			{
				ExceptionHandler.Instance.Handle(e);
			}
		}

		public Task LoadAsync(SceneModel model)
		{
			return Task.CompletedTask;
		}

		public void Initialize(SceneModel model)
		{

		}

		public void Finalize(SceneModel model)
		{

		}

		public void Load(SceneModel model)
		{
		
		}

        public SpriteAtlasSetting FacilityAtlasSetting => facilityAtlasSetting;

		public SpriteAtlas FacilityAtlas => facilityAtlasSetting.GetCachedSpriteAtlas();

		public SpriteAtlasSetting FacilityIconAtlasSetting => facilityIconAtlasSetting;

		public SpriteAtlas FacilityIconAtlas => facilityIconAtlasSetting.GetCachedSpriteAtlas();

	}
}
