/*
 * A dialog shell that hosts one FishingDetailDialogPanel built from a serialized prefab. Deploy
 * creates the panel once and reuses it after that. Show activates the panel and passes the whole
 * ShowParameter to SetSeafood. Hide only deactivates it. Because OnDialogShow is async void and
 * nothing awaits it, its own try/catch is the only place errors from SetSeafood are handled.
 */
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Gemini
{
    public class FishingDetailDialog : DialogComponentBase<FishingDetailDialog.ShowParameter>
    {
        /// <summary>
        /// Carries the seafood to show, the list that previous/next paging walks through, and an
        /// action the panel runs after a successful move to another zone.
        /// </summary>
        public class ShowParameter
        {
            public FishingSeafoodEntity fishingSeafoodEntity;
            public Action closeAction;
            public List<FishingSeafoodEntity> seafoodsList;
        }

        /// <summary>
        /// ダイアログコンテンツ
        /// </summary>
        [SerializeField]
        private FishingDetailDialogPanel fishingDetailDialogPanelPrefab = default;
        private FishingDetailDialogPanel _fishingDetailDialogPanel;

        /// <summary>
        /// リスト
        /// </summary>
        private FishingBaitList _fishingBaitList;

        /// <summary>
        /// SetSeafood is called directly on the field, so OnDialogDeploy must already have created
        /// the panel; the ?. on the activation line does not cover that call.
        /// </summary>
        protected override async void OnDialogShow(ShowParameter param)
        {
            try
            {
                _fishingDetailDialogPanel?.gameObject.SetActive(true);
                await _fishingDetailDialogPanel.SetSeafood(param);
            }
            catch (Exception ex)
            {
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
            }
        }

        protected override void OnDialogHide()
        {
            _fishingDetailDialogPanel?.gameObject.SetActive(false);
        }

        protected override async Task OnDialogDeploy()
        {
            var LayoutOption = new ListLayoutOption();

            // 詳細画面を生成
            if (_fishingDetailDialogPanel == null)
            {
                // The null check means later deploys reuse the panel that already exists and do
                // not create a second one.
                _fishingDetailDialogPanel = await fishingDetailDialogPanelPrefab.Deploy(fishingDetailDialogPanelPrefab, this, LayoutOption);
            }
        }

        protected override void OnDialogUndeploy() { }
    }
}
