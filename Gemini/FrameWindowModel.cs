/*
 * Holds the current frame window type as a reactive value; the setter always notifies, so
 * subscribers run on every assignment, even with an unchanged value.
 */
using System;
using UniRx;

namespace Gemini
{
    public class FrameWindowModel
    {
        private ReactiveProperty<FrameWindowType> _windowType = 
            new ReactiveProperty<FrameWindowType>();

        public FrameWindowType CurrentWindowType
        {
            get => _windowType.Value;
            set => _windowType.SetValueAndForceNotify(value);
        }
        
        public IObservable<FrameWindowType> OnCurrentWindowType => _windowType;
    }
}
