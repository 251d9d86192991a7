/*
 * Hosts a single RaidEventPanel that is created from the serialized prefab on first deploy and
 * resized for wider WebGL screens, then handed each show parameter.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Service;
using UniRx;

namespace Gemini.Raid
{
	/// <summary>
	/// メイン画面で参加中のレイド
	/// </summary>
	public class RaidEvent : DialogComponentBase<RaidEvent.ShowParameter>
	{
		#region パネルインスタンス(パネル化したらDeployerに任せる)

		[SerializeField] RaidEventPanel panel;
		RaidEventPanel _panel;

		#endregion

		protected override async Task OnDialogDeploy()
		{
			//パネル(今のところ一つしかないので潔くOnDialogDeployの中で)
			if (_panel == null)
			{
				// The null check makes later deploys reuse the first instance; OnDialogShow calls
				// _panel directly, so deploy must have run first.
				_panel = await this.panel.Deploy(this.panel, this, new LayoutOption());
				ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(_panel.transform);
			}
		}

		protected override void OnDialogHide()
		{
		}

		protected override void OnDialogShow(ShowParameter param)
		{
			_panel.Initialize(param);
		}

		protected override void OnDialogUndeploy()
		{
		}

		#region Parameter

		/// <summary>
		/// Data carried to the panel: the event entity, a callback and the two claimable reward
		/// counts.
		/// </summary>
		public class ShowParameter
		{

			public RaidEventEntity RaidEvent { get; set; }
			public Action OpenCallBack { get; set; }
			public int AcceptableDiscoverDefeatRewardQuantity { get; set; }
			public int AcceptableTotalDamageRewardQuantity { get; set; }
		}

		#endregion
	}
}
