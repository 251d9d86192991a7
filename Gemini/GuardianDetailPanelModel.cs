using GeServerAgent.Model.Entity.ViewModel.Guardian;
using System;
using UniRx;

namespace Gemini
{
    /// <summary>
    /// Carries show and hide requests as a stream; a Request with a null guardian means hide.
    /// </summary>
    public class GuardianDetailPanelModel
    {
        public class Request
        {
            public GuardianEntity Guardian { get; set; }
            public Request(GuardianEntity guardian)
            {
                Guardian = guardian;
            }
        }

        public IObservable<Request> OnRequest { get { return _request; } }
        private Subject<Request> _request = new Subject<Request>();

        public void Show(GuardianEntity guardian)
        {
            _request.OnNext(new Request(guardian));
        }

        public void Hide()
        {
            // Null guardian is the hide signal for subscribers.
            _request.OnNext(new Request(null));
        }
    }
}
