/*
 * Tutorial relay for the unit icon list. One channel sends a selection number with a callback that
 * takes a WrapUnitIcon, and another signals that the unit list panel has been deployed.
 */
using System;
using UniRx;

namespace Gemini.Tutorial
{
    public class DearEventUnitIconSelectInfo
    {
        /// <summary>
        /// Selected position; its range is not checked here.
        /// </summary>
        public int SelectNumber { get; set; }
        public Action<WrapUnitIcon> SendUnitListViewData { get; set; }
    }

    /// <summary>
    /// チュートリアルで使用する、ユニットアイコンを管理　の View
    /// </summary>
    public class DearEventViewLayerForTutorial
    {
        private Subject<DearEventUnitIconSelectInfo> _unitIconSelectInfo = new Subject<DearEventUnitIconSelectInfo>();
        public IObservable<DearEventUnitIconSelectInfo> OnUnitIconSelectInfo { get { return _unitIconSelectInfo; } }
        public void InvokeUnitIconSelectInfo(DearEventUnitIconSelectInfo unitIconSelectInfo)
        {
            _unitIconSelectInfo.OnNext(unitIconSelectInfo);
        }

        /// <summary>
        /// Unit.Default is the only value sent, so subscribers learn only that deployment happened.
        /// </summary>
        private Subject<Unit> _deployedUnitListPanel = new Subject<Unit>();
        public IObservable<Unit> OnDeployedUnitListPanel { get { return _deployedUnitListPanel; } }
        public void DeployedUnitListPanel()
        {
            _deployedUnitListPanel.OnNext(Unit.Default);
        }
    }
}
