/*
 * Publishes show and hide requests for an accessory detail panel on one stream; subscribers to
 * OnRequest treat a non-null accessory as show and null as hide.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using UniRx;

namespace Gemini
{
    public class AccessoryDetailPanelModel
    {
        private Subject<Request> _request = new Subject<Request>();
        /// <summary>
        /// Exposed only as IObservable, so outside code can subscribe but cannot push requests
        /// itself.
        /// </summary>
        public IObservable<Request> OnRequest => _request;
        
        /// <summary>
        /// A request with a null accessory means hide.
        /// </summary>
        public class Request
        {
            public AccessoryEntity Accessory { get; set; }
            
            public Request(AccessoryEntity accessory)
            {
                Accessory = accessory;
            }
        }

        public void Show(AccessoryEntity accessory)
        {
            _request.OnNext(new Request(accessory));
        }

        public void Hide()
        {
            _request.OnNext(new Request(null));
        }

    }
}
