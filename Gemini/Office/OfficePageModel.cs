/*
 * Holds the office page's state: tab menu model, unit detail panel model, tutorial model and the
 * tab to open on entry. Unit parameter changes are relayed through a subject, so listeners hear
 * about units that the detail panel locked or unlocked. DearEventUnitListRefresh walks the scene
 * hierarchy to the DearEvent layer's unit list panel and refreshes it directly.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using Gemini.Tutorial;
using UniRx;
using UnityEngine;

namespace Gemini.Office
{
    public class OfficePageModel : PageModelBase
    {
        public OfficePageTabMenuModel TabMenu { get; private set; } = new OfficePageTabMenuModel();

        /// <summary>
        /// ユニット詳細パネルの状態管理
        /// </summary>
        public UnitDetailPanelModel UnitDetailPanel { get; private set; } = new UnitDetailPanelModel();

        /// <summary>
        /// チュートリアル
        /// </summary>
        public OfficePageTutorialModel Tutorial
        {
            get { return _tutorial; }
        }

        /// <summary>
        /// The tutorial model is created with the page model and is exposed read-only through
        /// Tutorial.
        /// </summary>
        private OfficePageTutorialModel _tutorial = new OfficePageTutorialModel();


        /// <summary>
        /// OfficePageBinder reads this on entering the page and sets it back to Dear on leaving.
        /// </summary>
        public OfficeTabType InitialOfficeTabType { get; set; }

        private Subject<UnitEntity> _onUnitParameterChanged = new Subject<UnitEntity>();

        public IObservable<UnitEntity> OnUnitParameterChanged
        {
            get { return _onUnitParameterChanged; }
        }

        public void ChangeUnitParamter(UnitEntity unit)
        {
            // Every call publishes, even when the same unit is passed twice.
            _onUnitParameterChanged.OnNext(unit);
        }

        public void DearEventUnitListRefresh()
        {
            // The layer is looked up by the DearEventViewLayer type name under the enclosing
            // SceneRoot; if any lookup here returns null, the following line throws.
            var viewLayer = GetComponentInParent<SceneRoot>().GetLayer(nameof(DearEventViewLayer));
            var panel = viewLayer.GetComponentInChildren<DearEventUnitListPanel>();
            panel.RefreshUnitList();
        }

        public override void Initialize(SceneModel model)
        {
        }

        public override void Finalize(SceneModel model)
        {
        }
    }
}
