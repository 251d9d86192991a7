/*
 * Runs named states with optional start and end callbacks. Each Update calls the current state's
 * OnUpdate, and a returned name different from the current one switches states through Start.
 * Start calls OnEnd on the old state, then OnStart on the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini
{
    public class StateMachine
    {
        private class State
        {
            public string Name;
            public Func<string> OnUpdate;
            public Action OnStart;
            public Action OnEnd;
        }

        private List<State> states = new List<State>();
        private State currentState;
        
        public string Current => currentState?.Name;
        
        public void AddState(string name, Func<string> OnUpdate, Action OnStart = null, Action OnEnd = null)
        {
            states.Add(new State()
            {
                Name = name,
                OnUpdate = OnUpdate,
                OnStart = OnStart,
                OnEnd = OnEnd,
            });
        }
        
        public void Start(string stateName)
        {
            currentState?.OnEnd?.Invoke();
            // Duplicate names resolve to the first added. An unknown name leaves no current state,
            // so Update does nothing until Start is called again.
            currentState = states.FirstOrDefault(s => s.Name == stateName);
            currentState?.OnStart?.Invoke();
        }
        
        public void Stop()
        {
            currentState?.OnEnd?.Invoke();
            currentState = null;
        }
        
        public void Update()
        {
            if (currentState == null)
            {
                return;
            }
            
            string nextState = currentState.OnUpdate();
            // Returning null or the current name keeps the state without rerunning its callbacks.
            if (nextState != null && nextState != currentState.Name)
            {
                Start(nextState);
            }
        }
    }
}
