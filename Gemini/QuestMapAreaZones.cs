/*
 * Manages the zone icons on the quest map. Entering the map layer, or changing difficulty while no
 * zone is pointed, rebuilds one icon per challengeable zone of the current area at its map
 * coordinates. Choosing a zone instead shows a single pointed icon at iconPosition with the dimmer
 * on. Each icon goes into _list, which the clear handler empties, and each shown icon is passed to
 * QuestModel.InitZoneIcon so the name layer can label it. View-layer and QuestModel events
 * subscribed in Bind drive all of this and switch the dimmer.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Area;
using Gemini.UI;
using GeServerAgent.Model.Entity.Define;
using Gemini;
using GeServerAgent.Model.Service;

namespace Gemini
{
	/// <summary>
	/// クエスト地図のエリアゾーン表示コンポーネント
	/// </summary>
	public class QuestMapAreaZones : DefaultBinder
	{
		/// <summary>
		/// All icons spawned by this component; the clear handler destroys them and empties the
		/// list.
		/// </summary>
		private List<QuestMapAreaZoneIcon> _list = new List<QuestMapAreaZoneIcon>();
		public SceneFlag MySceneFlag => SceneFlag.Quest;

		public QuestModel PageModel { get; private set; }
		public SceneModel SceneModel { get; private set; }

		public ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.QuestMap;

		[SerializeField]
		public GameObject iconPosition;

		[SerializeField]
		QuestMapAreaZoneIcon areaZoneIconPrefab;

		[SerializeField]
		public GameObject dimmer;

	
		/// <summary> 選択中のゾーン </summary>
		QuestMapAreaZoneIcon pointingIcon;
		public override void Bind( SceneModel model )
		{
			PageModel = model.FindModel<QuestModel>();
			this.SceneModel = model;
			// Lets model code reach this component through PageModel.
			PageModel.GetQuestMapAreaZones = () => this;
			model.View.OnLayerChangeTo(MyLayerFlagName).Subscribe(async layer =>
			{
				OnEnterMyLayer(model);
			}).AddTo(Disposables).AddTo(model);

			// Leaving the map layer signals a zone clear unless the next layer is the stage list.
			model.View.OnLayerLeaveFrom(MyLayerFlagName).Subscribe(layer =>
			{
				OnLeaveMyLayer(model);
			}).AddTo(Disposables).AddTo(model);

			model.View.OnLayerChangeTo(ViewLayerFlagName.QuestStageList)
			.Subscribe(viewLayerFlagName =>
			{
				// On the stage list this stays visible only for main story quests.
				gameObject.SetActive(PageModel.questType.Value == QuestType.MainStory);
			}).AddTo(Disposables).AddTo(this);

			model.View.OnLayerChangeTo(ViewLayerFlagName.QuestMain)
			.Subscribe(viewLayerFlagName =>
			{
				dimmer.transform.gameObject.SetActive(false);
			}).AddTo(Disposables).AddTo(this);


			// クエストメニューに挑戦するボタンを押したとき
			model.View.OnLayerChangeTo(ViewLayerFlagName.QuestMap).Subscribe(l =>
			{
				dimmer.transform.gameObject.SetActive(false);
			}).AddTo(Disposables);


			PageModel.OnDimmerSetActive
			.Subscribe(active =>
			{
				dimmer.transform.gameObject.SetActive(active);
			}).AddTo(Disposables);

			// エリアゾーンクリア
			PageModel.OnZoneClear.Subscribe(active =>
			{
				// Name labels made for these icons notice the destruction on their next Update and
				// remove themselves.
				for (int i = 0; i < _list.Count; ++i)
				{
					var icon = _list[i];
					Destroy(icon.gameObject);
				}
				_list.Clear();
				pointingIcon = null;
			}).AddTo(Disposables);

			PageModel.OnNotSelectedZoneClear.Subscribe(active =>
			{
				RemoveNotSelectedZone();
			}).AddTo(Disposables);

			// 挑戦するゾーンにポイントしてアニメーションを流す
			PageModel.OnZoneToPoint.Subscribe(zone =>
			{
				// A zone clear is signalled before the pointed icon is created and added.
				PageModel.ZoneClear.OnNext(Unit.Default);

				this.pointingIcon = CreateIcon(zone);
				// Placed at iconPosition rather than at the zone's map coordinates, and given no
				// PolygonCollider2D.
				pointingIcon.transform.position = this.iconPosition.transform.position;

				// ゾーンアイコンを登録
				PageModel.InitZoneIcon(pointingIcon);

				this._list.Add(pointingIcon);


				dimmer.transform.gameObject.SetActive(true);
				this.gameObject.SetActive(true);
			}).AddTo(Disposables);

			// Difficulty changes rebuild only while this object is active in the hierarchy and no
			// zone is pointed, so a pointed view is not replaced.
			PageModel.OnDifficulty.Where(_ => this.gameObject.activeInHierarchy && pointingIcon == null).Subscribe(d => UpdateAreaZoneAsync()).AddTo(Disposables);
		}

		protected void OnEnterMyLayer( SceneModel model )
		{
			gameObject.SetActive( true );
			UpdateAreaZoneAsync();
			model.World.isChangeSameScreenBackground = false;
		}

		protected void OnLeaveMyLayer( SceneModel model )
		{
			// Moving on to the stage list keeps the current icons alive.
			if (this.SceneModel.View.CurrentFlagName != ViewLayerFlagName.QuestStageList){
				PageModel.ZoneClear.OnNext(Unit.Default);
			 }
		}

		/// <summary>
		/// エリアゾーンの表示を更新
		/// </summary>
		protected void UpdateAreaZoneAsync()
		{
			// NonAnimationBlock stays true for the rebuild and is reset on both exit paths.
			this.SceneModel.View.NonAnimationBlock = true;
			PageModel.ZoneClear.OnNext(Unit.Default);

			
			// Null when PageModel or CurrentArea is null or no zone list is returned; nothing is
			// then built.
			var areaZoneList = PageModel?.CurrentArea?.FindChallengeableZones(PageModel.Difficulty);

			if (areaZoneList == null) {
				this.SceneModel.View.NonAnimationBlock = false;
				return;
			} 

			var newZone = AreaService.Instance.GetLatestZone(PageModel.Difficulty);
			QuestMapAreaZoneIcon newZoneIcon = null;


			foreach (var zone in areaZoneList)
			{
				var icon = CreateIcon(zone);
				// Coordinates are divided by 100, e.g. PositionX 250 and PositionY -120 give world
				// position (2.5, -1.2, 0).
				icon.transform.position = new Vector3(zone.PositionX / 100f, zone.PositionY / 100f, 0);
				icon.gameObject.AddComponent<PolygonCollider2D>();
				
				// The newly appearing zone's icon is hidden and not registered, so it gets no name
				// label yet; it goes to NewZoneAnimation instead.
				if (PageModel.IsAppearNewZone && newZone.ZoneId == zone.ZoneId ) {
					newZoneIcon = icon;
					icon.gameObject.SetActive(false);
				} else 
				{
					// ゾーンアイコンを登録
					PageModel.InitZoneIcon(icon);
				}
				// Hidden new-zone icons are tracked too, so a clear destroys them.
				this._list.Add(icon);
			}

			if (newZoneIcon != null)
			{
				PageModel.NewZoneAnimation.OnNext(newZoneIcon);
			}
			this.SceneModel.View.NonAnimationBlock = false;
		}


		protected QuestMapAreaZoneIcon CreateIcon(AreaZoneEntity zone)
		{
			var iconManager = GameObject.Instantiate(areaZoneIconPrefab, this.transform);
			iconManager.InitializeAsync(zone);

			return iconManager;
		}

		/// <summary>
		/// Destroys every tracked icon whose ZoneId differs from currentAreaZone's and keeps the
		/// matching ones.
		/// </summary>
		protected void RemoveNotSelectedZone() {

			// Icons are collected first and removed afterwards because _list cannot change while
			// foreach enumerates it.
			List<QuestMapAreaZoneIcon> altList = new List<QuestMapAreaZoneIcon>();
			

			foreach(QuestMapAreaZoneIcon currentIcon in _list)
			{
				if (PageModel.currentAreaZone.Value.ZoneId != currentIcon.Entity.ZoneId) {
					altList.Add(currentIcon);
				}	
			}

			altList.ForEach(i =>
			{
				Destroy(i.gameObject);
				_list.Remove(i);
			});
		}

	}
}
