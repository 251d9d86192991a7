/*
 * Runs registered IApi objects on timers. Each frame, Update advances every subscribed timer by
 * the root time delta. For each timer that fires while its entry is still running, Update assigns
 * an async OnCallAPI delegate and pushes it into a subject. Start subscribes to that subject and
 * awaits each delegate it receives. Stopped entries whose timers fire set a flag, and the list is
 * pruned after the loop because it can't change while it is being enumerated.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;
using GeServerAgent.Utility;
using System.Threading.Tasks;

namespace Gemini
{
    public class ApiCallManager : SingletonMonoBehaviour<ApiCallManager>
    {
        Subject<Func<Task>> _taskCall = new Subject<Func<Task>>();

        List<IApi> _subscribeTasks = new List<IApi>();

        private IObservable<Func<Task>> OnTaskCall => _taskCall;

        public void SubscribeTaskObj(IApi obj)
        {
            _subscribeTasks.Add(obj);
        }

        public void RefreshTaskObjects()
        {
            // Removes every entry whose IsStoped is set, including stopped ones whose timers have
            // not fired.
            _subscribeTasks.RemoveAll(o => o.IsStoped);
        }

        void Start()
        {
            OnTaskCall.Subscribe(async (arg) =>
            {
                if (arg != null)
                {
                    // Null delegates are skipped, so pushing null through the subject does
                    // nothing.
                    await arg.Invoke();
                }


            }).AddTo(this);
        }

        bool _refresh;

        void Update()
        {
            var delta = TimeNode.Root.Delta;
            // The flag is cleared each frame, so pruning only happens on a frame in which a
            // stopped entry fires.
            _refresh = false;
            foreach (var item in _subscribeTasks)
            {
                if (item.IsCall(delta))
                {
                    if (item.IsStoped == false)
                    {

                        item.OnCallAPI = async () =>
                        {
                            await TaskUtil.Delay(0);
                            if (item.Parent != null && !item.IsStoped)
                            {
                            }
                        };

                        _taskCall.OnNext(item.OnCallAPI);
                    }
                    else
                    {
                        _refresh = true;
                    }
                }
            }

            if (_refresh) {
                RefreshTaskObjects();
            }
        }
    }

    public class ApiCallInfo<Type> : IApi where Type : MonoBehaviour
    {
        private Type _parent;
        private float _timer;

        public object Parent { get { return _parent; } }
        public Func<Task> OnCallAPI { get; set; }
        public float NextCallTime { get; set; }
        public bool IsStoped { get; set; }

        public ApiCallInfo(Type parent)
        {
            _parent = parent;
        }

        public bool IsCall(float delta)
        {
            // The timer keeps its overshoot. With NextCallTime 1, reaching 1.2 fires and leaves
            // 0.2. Each call fires at most once per frame, so a backlog of 3.5 is spread over
            // later frames. A NextCallTime of 0 fires every frame.
            _timer += delta;
            if (_timer >= NextCallTime)
            {
                _timer -= NextCallTime;
                return true;
            }

            return false;
        }
    }

}
