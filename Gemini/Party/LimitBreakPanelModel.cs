/*
 * An event hub for the limit-break screen. Each of its four UniRx subjects is exposed as an
 * IObservable and pushed through a matching method. This lets panels signal a unit selection, an
 * item-button tap, a finished limit break and a list refresh without holding references to each
 * other. No subject is ever completed here, so subscribers stay attached until they dispose their
 * own subscriptions.
 */
using System;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini.Party
{
    public class LimitBreakPanelModel
    {
        Subject<UnitEntity> selectUnit = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnSelectUnit { get => selectUnit; }
        public void SelectUnit(UnitEntity unit)
        {
            selectUnit.OnNext(unit);
        }

        private Subject<UnitEntity> selectItemBtn = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnSelectItemBtn { get => selectItemBtn; }
        public void SelectItemBtn(UnitEntity unit)
        {
            selectItemBtn.OnNext(unit);
        }

        private Subject<UnitEntity> completeLimitBreak = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnCompleteLimitBreak { get => completeLimitBreak; }
        public void CompleteLimitBreak(UnitEntity unit)
        {
            completeLimitBreak.OnNext(unit);
        }

        private Subject<UnitEntity> refreshUnits = new Subject<UnitEntity>();
        public IObservable<UnitEntity> OnRefreshUnits { get => refreshUnits; }
        public void RefreshUnits(UnitEntity unit)
        {
            refreshUnits.OnNext(unit);
        }
    }
}
