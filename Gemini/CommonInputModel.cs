/*
 * Forwards raw Unity mouse input to a scene model that other code observes as Rx streams.
 * CommonInputBinder gets its CommonInputModel once, from Binder or Bind, whichever comes first.
 * Until then, Update looks for an object named CommonInputKeyModel each time its timer passes 10.
 * Once a model is held, each frame reports presses and releases of three mouse buttons and turns
 * scroll-wheel movement into WheelUp or WheelDown presses. CommonInputModel republishes these as
 * observables and deactivates itself while the scene reports an Android movie playing.
 */
using System;
using UnityEngine;
using Gemini;
using UniRx;

namespace Gemini
{
    public class CommonInputBinder : DefaultBinder
    {

        void Update()
        {
            timer += TimeNode.UI.UnscaledDelta;

            if (inputModel != null)
            {
                CheckMouseButton(inputModel);

                return;
            }

            // The timer resets only when a search runs, so a search happens at most once per 10
            // accumulated units.
            if (timer < 10) return;
            timer = 0;

            // This lookup does not set isBinded, so a later Bind or Binder call can still replace
            // a model found here.
            inputModel = GameObject.Find("CommonInputKeyModel")?.GetComponent<CommonInputModel>();
        }

        void CheckKeyCode(CommonInputModel inInputModel)
        {
            // Walks every KeyCode value on each call and checks down before up, so a key pressed
            // and released in the same frame reports only the down.
            foreach (var key in System.Enum.GetValues(typeof(KeyCode)))
            {
                var keyCode = (KeyCode)key;
                if (Input.GetKeyDown(keyCode))
                {
                    inInputModel.SendKeyCodeDown(keyCode);
                } else if (Input.GetKeyUp(keyCode))
                {
                    inInputModel.SendKeyCodeUp(keyCode);
                }
            }
        }
        void CheckMouseButton(CommonInputModel inInputModel)
        {
            const int maxMouseButton = 3;
            // Button indices 0 to 2 are cast straight to MouseButton values.
            for (var i = 0; i < maxMouseButton; ++i)
            {
                if (Input.GetMouseButtonDown(i))
                {
                    inInputModel.SendMouseDown((MouseButton)i);
                } else if (Input.GetMouseButtonUp(i))
                {
                    inInputModel.SendMouseUp((MouseButton)i);
                }
            }

            // The wheel produces only down events, one for each frame with a non-zero axis, and
            // never a matching up.
            var mouseWheel = Input.GetAxis(MouseWheel);
            if (mouseWheel > 0.0f)
            {
                inInputModel.SendMouseDown(MouseButton.WheelUp);
            } else if (mouseWheel < 0.0f)
            {
                inInputModel.SendMouseDown(MouseButton.WheelDown);
            }
        }
        
        private static readonly string MouseWheel = "Mouse ScrollWheel";
        
        private bool isBinded = false;
        private CommonInputModel inputModel = null;
        private float timer = 0;


        public void Binder(CommonInputModel inputModel)
        {
            // Only the first of Binder and Bind takes effect; later calls are ignored.
            if (isBinded) return;
            isBinded = true;

            this.inputModel = inputModel;
        }

        public override void Bind(SceneModel model)
        {
            if (isBinded) return;
            isBinded = true;

            inputModel = model.FindModel<CommonInputModel>();
        } 
    }
    
    public class CommonInputModel : MonoBehaviour, ISceneModel
    {
        private Subject<KeyCode> keyDown = new Subject<KeyCode>();
        private Subject<KeyCode> keyUp = new Subject<KeyCode>();
        private Subject<MouseButton> mouseDown = new Subject<MouseButton>();
        private Subject<MouseButton> mouseUp = new Subject<MouseButton>();

        public IObservable<KeyCode> OnKeyDown => keyDown;
        public IObservable<KeyCode> OnKeyUp => keyUp;
        public IObservable<MouseButton> OnMouseDown => mouseDown;
        public IObservable<MouseButton> OnMouseUp => mouseUp;
        
        public void SendKeyCodeDown(KeyCode key)
        {
            keyDown.OnNext(key);
        }
        public void SendKeyCodeUp(KeyCode key)
        {
            keyUp.OnNext(key);
        }
        public void SendMouseDown(MouseButton btn)
        {
            mouseDown.OnNext(btn);
        }
        public void SendMouseUp(MouseButton btn)
        {
            mouseUp.OnNext(btn);
        }

        public void Initialize(SceneModel model)
        {
            // The subscription is disposed when either this object or the model goes away, and the
            // null checks cover a callback arriving after this object is destroyed.
            model.OnMoviePlayingForAndroid.Subscribe(isPlaying =>
            {
                if (this != null && this.gameObject != null)
                {
                    this.gameObject.SetActive(!isPlaying);
                }
            }).AddTo(this).AddTo(model);
        }

        public void Finalize(SceneModel model)
        {
        }

        public void Load(SceneModel model)
        {
        }
    }
}
