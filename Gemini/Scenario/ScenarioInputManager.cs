/*
 * Turns key and mouse events from a CommonInputModel into per-action callbacks that scenario code
 * assigns to the public properties. Construct it with the model, then call Bind to subscribe to
 * the model's key-down, key-up, mouse-down and mouse-up streams. Each event is routed through
 * OnPushKeyCode or OnClickMouseButton to the matching callback, with true for a press and false
 * for a release. Release drops the model and the callbacks and disposes the four subscriptions,
 * which ends event delivery.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini.Scenario
{
    public class ScenarioInputManager
    {
        /// <summary>
        /// Kept only so Bind can subscribe to it. Release sets it to null, so calling Bind after
        /// Release throws.
        /// </summary>
        private CommonInputModel _inputModel;
        public Action<bool> OnMouseButtonLeft { get; set; }
        public Action<bool> OnMouseButtonRight { get; set; }
        public Action<bool> OnMouseWheelUp { get; set; }
        public Action<bool> OnPushEnter { get; set; }
        public Action<bool> OnPushControl { get; set; }
        public Action<bool> OnPushSpace { get; set; }
        public Action<bool> OnPushF7 { get; set; }
        public Action<bool> OnEscape { get; set; }

        private IDisposable keyDownStream;
        private IDisposable keyUpStream;
        
        private IDisposable mouseDownStream;
        private IDisposable mouseUpStream;

        public ScenarioInputManager(CommonInputModel inputModel)
        {
            _inputModel = inputModel;
        }
        
        /// <summary>
        /// Stores each subscription handle so Release can dispose it later.
        /// </summary>
        public void Bind()
        {
            keyDownStream = _inputModel.OnKeyDown.Subscribe((key) =>
            {
                OnPushKeyCode(key, true);
            });
            
            keyUpStream = _inputModel.OnKeyUp.Subscribe((key) =>
            {
                OnPushKeyCode(key, false);
            });

            mouseDownStream = _inputModel.OnMouseDown.Subscribe((btn) =>
            {
                OnClickMouseButton(btn, true);
            });
            
            mouseUpStream = _inputModel.OnMouseUp.Subscribe((btn) =>
            {
                OnClickMouseButton(btn, false);
            });
        }

        /// <summary>
        /// Only the left and right buttons are forwarded. Other buttons are ignored.
        /// </summary>
        public void OnClickMouseButton(MouseButton btn, bool isDown)
        {
            switch( btn)
            {
            case MouseButton.Left:
                // A callback left null is skipped without error.
                OnMouseButtonLeft?.Invoke(isDown);
                break;

            case MouseButton.Right:
                OnMouseButtonRight?.Invoke(isDown);
                break;
            }
        }

        /// <summary>
        /// Callbacks are cleared before the streams are disposed. Releasing twice is harmless
        /// because every dispose is null-checked.
        /// </summary>
        public void Release()
        {
            _inputModel = null;
            OnMouseButtonLeft       = null;
            OnMouseButtonRight      = null;    
            OnMouseWheelUp          = null;    
            OnPushEnter             = null;  
            OnPushControl           = null;
            OnPushSpace             = null;
            OnPushF7                = null;
            OnEscape                = null;
            
            keyDownStream?.Dispose();
            keyDownStream = null;

            keyUpStream?.Dispose();
            keyUpStream = null;

            mouseDownStream?.Dispose();
            mouseDownStream = null;

            mouseUpStream?.Dispose();
            mouseUpStream = null;
        }

        /// <summary>
        /// Keys other than these four are ignored. Both Return and the keypad Enter trigger
        /// OnPushEnter.
        /// </summary>
        public void OnPushKeyCode(KeyCode key, bool isDown)
        {
            switch (key)
            {
                case KeyCode.Space:
                        OnPushSpace?.Invoke(isDown);
                        break;

                case KeyCode.KeypadEnter:
                case KeyCode.Return:
                        OnPushEnter?.Invoke(isDown);
                        break;

                case KeyCode.Escape:
                        OnEscape?.Invoke(isDown);
                        break;

                case KeyCode.F7:
                        OnPushF7?.Invoke(isDown);
                        break;
            }
        }
    }
}
