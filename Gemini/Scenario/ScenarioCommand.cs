/*
 * Base class of the scenario commands: a four-step state machine driven by Update. Update calls
 * OnStart, OnExecute, OnFinish or OnDead according to the state. At Next, it initializes
 * nextCommand and makes it the model's current command. Subclasses override the hooks and call
 * ToNextState to move on. The default hooks advance immediately, so a plain command passes through
 * in four Updates.
 */
using Gemini.Resource;
using Gemini.ScenarioEditor;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini.Scenario
{
    public class ScenarioCommand
    {
        [SerializeField, Tooltip("R18かどうか")]
        protected bool gml = false;
        public string Path { set; get; }
        public string Guid { set; get; }
        public State state;
        /// <summary>
        /// Command that replaces this one in the model once the state reaches Next.
        /// </summary>
        public ScenarioCommand nextCommand;
        public bool skippable;

        protected CommandLoader commandLoader = null;
        public bool IsLoad { get; set; } = true;

        /// <summary>
        /// When true, Update sends the command straight to Next unless a tutorial is active or the
        /// player manager is in tutorial mode.
        /// </summary>
        protected virtual bool NonTutorialSkipCommand { get; }

        /// <summary>
        /// While false, ToNextState does nothing and the state stays where it is.
        /// </summary>
        protected bool canProceedNextState = true;

        /// <summary>
        /// Binds the loader and the R18 flag and returns this instance. The as cast yields null if
        /// the instance is not of the requested type.
        /// </summary>
        public virtual CommandType Instance<CommandType>(CommandLoader command, bool isR18 = false) where CommandType : ScenarioCommand
        {
            this.gml = isR18;
            this.commandLoader = command;
            return this as CommandType;
        }

        public virtual void InitializeConstructor()
        {
        }

        public enum State
        {
            Start,
            Running,
            Finished,
            Next
        }

        public int Line { set; get; }

        public void Update(ScenarioMainModel model, float delta)
        {
            if (NonTutorialSkipCommand && (TutorialInfo.Instance.IsTutorialActive() == false && ScenarioPlayerManager.IsTutorial == false))
            {
                this.state = State.Next;
            }

            // チュートリアルの時のみ、料理シーンでは焼き上がり以外は再生されないように
            if (TutorialInfo.Instance.IsTutorialActive() && TutorialInfo.Instance.GetNextTutorial().StepNumber == 12 && TutorialInfo.Instance.Param.CookingTime)
            {
                // During tutorial step 12 with CookingTime set, every command except
                // ScCompletedCooking is skipped. ScCompletedCooking clears the flag and runs
                // normally.
                if (this.GetType() == typeof(ScCompletedCooking) == false)
                {
                    this.state = State.Next;
                }
                else
                {
                    TutorialInfo.Instance.Param.CookingTime = false;
                }
            }


            switch (this.state)
            {
                case State.Start: OnStart(model); break;
                case State.Running: OnExecute(model, delta); break;
                case State.Finished: OnFinish(model); break;
                case State.Next:
                    OnDead(model);
                    // Resets nextCommand to Start before it takes over.
                    if (nextCommand != null)
                    {
                        nextCommand.Initialize();
                    }

                    // The swap happens only while the model holds a current command. A null
                    // nextCommand leaves the model with none.
                    if (model != null && model.Command != null)
                    {
                        model.Command = nextCommand;
                    }
                    break;
            }
        }

        private void OnPreload(List<IPreloadable> take)
        {
            foreach (var preload in take)
            {
                if (preload != null)
                {
                    preload.Preload();
                }
            }
        }

        public void ToNextState()
        {
            if (!canProceedNextState)
            {
                return;
            }

            // Stops at Next, so extra calls cannot push the state past the last value.
            if (state != State.Next)
            {
                state++;
            }
        }

        /// <summary>
        /// Called on a command just before it becomes current, and clears skippable as well.
        /// </summary>
        public virtual void Initialize()
        {
            state = State.Start;
            skippable = false;
        }

        public virtual void OnStart(ScenarioMainModel model)
        {
            ToNextState();
        }

        public virtual void OnExecute(ScenarioMainModel model, float delta)
        {
            ToNextState();
        }

        public virtual void OnFinish(ScenarioMainModel model)
        {
            ToNextState();
        }

        public virtual void OnDead(ScenarioMainModel model)
        {
        }
    }
}
