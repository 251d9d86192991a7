/*
 * Shows a scrollable list of every place that holds a facility when a HeadQuarterListLayerArgs
 * dialog is requested. It rebuilds the list whenever the HeadQuarterModel reports changed places
 * while the layer is visible. Each rebuild destroys the rows tracked in items before it creates
 * new ones. Each row's level-up action opens the enhance dialog for its place.
 */
using Gemini.Resource.Cache;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using System.Linq;

namespace Gemini
{

	public class HeadQuarterListLayer : DeployerBinder
	{

		[SerializeField] private Button closeButton;

		[SerializeField] GameObject facilityPanel;

		[SerializeField] private ScrollRect facilityScroll;

		[SerializeField] HeadQuarterListFacilityItem facilityItemPrefab;

		[SerializeField] GameObject headQuarterListPanel; ///< UI全体のサイズ調整用

		private DialogDimmerButton _dimmer;

		public override void Bind(SceneModel model)
		{
			var hq = model.FindModel<HeadQuarterModel>();
			var layer = GetComponent<ViewLayer>();
			// インフォウィンドウ関連
			model.View.OnShowDialog.Where(a => a.args is HeadQuarterListLayerArgs).Select(a => (HeadQuarterListLayerArgs)a.args).Subscribe(async a =>
			{
				// The dimmer is deployed once, on the first show. Hiding through it leaves the
				// rows in place until the next rebuild clears them.
				if (null == _dimmer)
				{
					_dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
					_dimmer.OnClick = () => layer.Hide();
				}
				UpdateList(hq, layer);				
				
				if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
				{
					headQuarterListPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				}
				layer.Show();
			}).AddTo(Disposables);

			hq.OnPlacesChanged.Where(_=> layer.IsVisible).Subscribe(_ =>
			{
				UpdateList(hq, layer);
			}).AddTo(Disposables);

			closeButton.OnClick(_ => {
				layer.Hide();
				Clear();
			});
		}

		/// <summary>
		/// Rows created by UpdateList, kept so that Clear can destroy them.
		/// </summary>
		List<GameObject> items = new List<GameObject>();
		public void UpdateList(HeadQuarterModel hq,ViewLayer layer)
		{
			Clear();

			foreach (var p in hq.Places.Where(p => p.HasFacility))
			{
				var f = p.FacilityEntity;
				var item = Instantiate(facilityItemPrefab, facilityScroll.content);
				item.Initialize(hq.Model, p, () => {
					hq.Model.View.ShowDialog(new HeadQuarterEnhanceLayerArgs(p));
				});
				items.Add(item.gameObject);
			}
		}

		public void Clear()
		{
			foreach (var item in items)
			{
				Destroy(item);
			}
			items.Clear();
		}
	}
}
