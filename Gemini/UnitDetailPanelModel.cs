/*
 * Sends show and hide requests for the unit detail panel through a UniRx subject. Subscribers to
 * OnRequest receive a Request carrying the unit, or a null UnitEntity for Hide.
 */
using System;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini
{
	/// ユニット詳細パネルのModel
	public class UnitDetailPanelModel
	{
		/// 要求
		public class Request
		{
			/// 対象ユニットの詳細情報表示
			public UnitEntity UnitEntity { get; set; }

			public Request(UnitEntity unit)
			{
				UnitEntity = unit;
			}
		}

		/// 要求の通知
		public IObservable<Request> OnRequest { get { return _request; } }
		private Subject<Request> _request = new Subject<Request>();

		/// 表示要求
		public void Show(UnitEntity unit)
		{
			_request.OnNext(new Request(unit));
		}

		public void Hide()
		{
			// A null unit is the hide signal; Show with null sends the same request.
			_request.OnNext(new Request(null));
		}
	}
}
