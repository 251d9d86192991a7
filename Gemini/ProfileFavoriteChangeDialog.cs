/*
 * Dialog shell that deploys its ProfileFavoriteChangePanel once and passes the show parameters to
 * the panel's Initialize each time it is shown.
 */
using GeServerAgent.Model.Entity.ViewModel.Unit;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// 得意ユニット変更用ダイアログ
    /// </summary>
    public class ProfileFavoriteChangeDialog : DialogComponentBase<ProfileFavoriteChangeDialog.ShowParameterType>
    {
        [SerializeField]
        ProfileFavoriteChangePanel panelPrefab;

        ProfileFavoriteChangePanel _panel;

        protected override async Task OnDialogDeploy()
        {
            // Deploys only when no panel is held; OnDialogUndeploy clears the field so the next
            // deploy builds a new one.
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
			// Needs OnDialogDeploy to have run first, since _panel is null before it and after
			// undeploy.
			_panel.Initialize(param.favoriteUnitInfo, param.changeFavoriteUnit);
		}

		public class ShowParameterType
		{
			public UnitEntity favoriteUnitInfo; // 得意ユニット
			public Func<HomeUnitEntity, Task> changeFavoriteUnit; //得意ユニットを設定するメソッド（サーバ側で呼ぶ）
		}
    }
}
