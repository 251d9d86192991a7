/*
 * Dialog wrapper for the favourite unit selection panel: it deploys the panel once with a fixed
 * centred layout, and each show hands the caller's close and change callbacks to the panel and
 * then re-applies the list sort. Undeploying clears the reference so the panel is deployed again
 * next time.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini
{
    public class FavouriteDialog : DialogComponentBase<FavouriteDialog.ShowParameterType>
    {
        public class ShowParameterType
        {
            /// <summary>
            /// OnClose is handed the home unit info from ChangedClose just before the dialog hides;
            /// OnChange is passed through to the change component unchanged.
            /// </summary>
            public Action<HomeUnitEntity> OnClose { get; set; }
            public Func<HomeUnitEntity, HomeUnitEntity> OnChange { get; set; }
        }

        [SerializeField] private FavouriteDialogPanel favouriteDialogPanelPrefab;
        public FavouriteDialogPanel _favouriteDialogPanel;

        [SerializeField] private FavouriteUnitChangeComponent test;

        protected override async Task OnDialogDeploy()
        {
            if (_favouriteDialogPanel == null)
            {
                var layoutOption = new LayoutOption()
                {
                    MarginLeft = 140,
                    Width = 1000,
                    Height = 557,
                    UseCenterAnchor = true,

                };
                _favouriteDialogPanel = await favouriteDialogPanelPrefab.Deploy(favouriteDialogPanelPrefab, this, layoutOption);
            }
        }
        protected override void OnDialogHide() { return; }

        protected override void OnDialogShow(ShowParameterType param)
        {
            if (_favouriteDialogPanel != null)
            {
                _favouriteDialogPanel.OnChange = param.OnChange;
                _favouriteDialogPanel.OnClose = param.OnClose;

            }
            _favouriteDialogPanel.InitializeUnitList();
        }

        protected override void OnDialogUndeploy()
        {
            _favouriteDialogPanel = null;
        }
    }
}
