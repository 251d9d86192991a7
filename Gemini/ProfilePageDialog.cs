/*
 * Profile dialog that deploys one ProfilePageDialogPanel and, on show, fills it with either the
 * player's own profile or a friend's, as chosen by isOwnProfile.
 */
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using UnityEngine;
using System;
using static GeServerAgent.ServerProvider;

namespace Gemini
{
	/// <summary>
	/// プロフィール画面ダイアログ
	/// </summary>
	public class ProfilePageDialog : DialogComponentBase<ProfilePageDialog.ShowParameterType>
	{
		[SerializeField]
		ProfilePageDialogPanel panelPrefab;

		ProfilePageDialogPanel _panel;

		protected override async Task OnDialogDeploy()
		{
			// Deploys only while no panel is held; undeploy clears the field.
			if (_panel == null)
			{
				// 各ページを動的配置して初期化する
				_panel = await panelPrefab.Deploy(this);
				ScreenUtil.TryResizeForWiderScreenBasedOnWebGL(_panel.transform);
			}
		}

		protected override void OnDialogUndeploy()
		{
			_panel = null;
		}

		protected override void OnDialogHide()
		{
		}

		protected override void OnDialogShow(ShowParameterType param)
		{
			// Own profiles use playerProfileEntity and unitEntity, and other profiles use
			// otherPlyerProfileEntity and FriendId. Both get the two sprites, and the fields of
			// the branch not taken are ignored.
			if (param.isOwnProfile)
			{
				_panel.SetOwnProfileInfo(param.favoriteUnitSprite, param.backgroundSprite, param.playerProfileEntity, param.unitEntity);
			}
			else
			{
				_panel.SetOtherProfileInfo(param.favoriteUnitSprite, param.backgroundSprite, param.otherPlyerProfileEntity, param.FriendId);
			}
		}

		/// <summary>
		/// One parameter type serves both cases, so callers fill only the fields for the branch
		/// that isOwnProfile picks.
		/// </summary>
		public class ShowParameterType
		{
			/// <summary>
			/// 自身のページかどうか
			/// </summary>
			public bool isOwnProfile { get; set; }

			/// <summary>
			/// プレイヤーの得意ユニットのスプライト
			/// </summary>
			public Sprite favoriteUnitSprite { get; set; }

			/// <summary>
			/// プレイヤーの設定の背景
			/// </summary>
			public Sprite backgroundSprite { get; set; }

			/// <summary>
			/// 自身のプロフィール情報
			/// </summary>
			public IPlayerProfile playerProfileEntity { get; set; }

			/// <summary>
			/// 得意ユニット
			/// </summary>
			public UnitEntity unitEntity { get; set; }

			/// <summary>
			/// フレンドのプロフィール情報
			/// </summary>
			public IFriendProfile otherPlyerProfileEntity { get; set; }

			/// <summary>
			/// フレンドID
			/// </summary>
			public long FriendId { get; set; }
		}
	}
}
