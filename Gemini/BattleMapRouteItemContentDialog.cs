/*
 * Hosts one route panel inside a dialog. The panel is created from a prefab when the dialog
 * deploys, and each show passes the route list, index and battle-map flag on to it. Deploy
 * therefore has to finish before show, because show uses the panel field directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
	/// <summary>
	/// マップのルート 子ダイアログ
	/// </summary>
	public class BattleMapRouteItemContentDialog : DialogComponentBase<BattleMapRouteItemContentDialog.ShowParameter>
	{
		public struct ShowParameter
		{
			public List<StageInfoDialogPanel.Route> Routes;
			public int Index;
			public bool IsBattleMap;
		}

		[SerializeField] private BattleMapRouteItemContentDialogPanel _dialogPanelPrefab;
		private BattleMapRouteItemContentDialogPanel _dialogPanel;

		protected override void OnDialogShow(ShowParameter param)
		{
			_dialogPanel.Show(param.Routes, param.Index, param.IsBattleMap);
		}

		protected override async Task OnDialogDeploy()
		{
			_dialogPanel = await _dialogPanelPrefab.Deploy(_dialogPanelPrefab, this, new LayoutOption(), null);
		}

		protected override void OnDialogUndeploy()
		{
			// 何もしない
		}

		protected override void OnDialogHide()
		{
			// 何もしない
		}
	}
}
