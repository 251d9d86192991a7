/*
 * Each OnLongPointerDownAsObservable call registers a request with its own subject and interval. A
 * pointer down records the event and its unscaled time and re-arms every request; Update, each
 * frame while the press lasts, fires each request once its interval has passed. Releasing the
 * pointer or leaving the object clears the press, so nothing fires after that. Destroying the
 * component completes every subject.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// Raises a long press: the pointer held down on this GameObject for the interval each subscriber
    /// asked for, once per press. While the component is disabled nothing is raised.
    /// </summary>
    [DisallowMultipleComponent]
    public class ObservableLongPointerDownTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        /// <summary>
        /// One subscriber's settings and the subject it listens to.
        /// </summary>
        class Request
        {
            public Button Button;
            public float IntervalSecond;
            public bool IgnoreButtonInteractable;
            /// <summary>
            /// Set once this press has fired the request, and cleared on each pointer down, so a
            /// request fires at most once per press.
            /// </summary>
            public bool Raised;
            public readonly Subject<PointerEventData> Subject = new Subject<PointerEventData>();
        }

        readonly List<Request> requests = new List<Request>();
        /// <summary>
        /// The event of the current press, or null when there is none; it is the value each request
        /// emits.
        /// </summary>
        PointerEventData pressed;
        /// <summary>
        /// Unscaled time of the press, so a paused or slowed time scale does not stretch the hold.
        /// </summary>
        float pressedTime;

        /// <summary>
        /// Each call adds a new request with its own subject, kept until the component is
        /// destroyed.
        /// </summary>
        public IObservable<PointerEventData> OnLongPointerDownAsObservable(Button button, float IntervalSecond, bool ignoreButtonInteractable)
        {
            var request = new Request { Button = button, IntervalSecond = IntervalSecond, IgnoreButtonInteractable = ignoreButtonInteractable };
            requests.Add(request);
            return request.Subject;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            pressed = eventData;
            pressedTime = Time.unscaledTime;
            // Re-arms every request so each can fire once for this new press.
            requests.ForEach(r => r.Raised = false);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pressed = null;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            pressed = null;
        }

        void Update()
        {
            if (pressed == null)
            {
                return;
            }
            var held = Time.unscaledTime - pressedTime;
            // Walks a copy, so a subscriber that registers a new request during OnNext does not
            // change the list being walked.
            foreach (var request in requests.ToArray())
            {
                // Skips a request already fired, one not held long enough, or one whose set button
                // is not interactable unless told to ignore that; with IntervalSecond 0.5, a hold
                // of 0.4 s skips and 0.6 s fires, and a skipped non-interactable request can still
                // fire later in the same press.
                if (request.Raised || held < request.IntervalSecond || (!request.IgnoreButtonInteractable && request.Button != null && !request.Button.interactable))
                {
                    continue;
                }
                request.Raised = true;
                request.Subject.OnNext(pressed);
            }
        }

        void OnDestroy()
        {
            // Completes each subject so its subscribers finish, then empties the list.
            requests.ForEach(r => r.Subject.OnCompleted());
            requests.Clear();
        }
    }
}
