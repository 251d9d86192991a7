using GeServerAgent.Utility;
using System;
using UniRx;

namespace GeServerAgent.Unity.Injector
{
    public static class TaskInjector
    {
        private static bool _injected;

        public static void Inject()
        {
            if (_injected) {
                return;
            }
            _injected = true;

            TaskUtil.DelayImpl = async dueTime =>
            {
                // Zero or negative delays complete at once. Positive delays await a single delayed
                // UniRx emission.
                if (dueTime > TimeSpan.Zero) {
                    await UniRx.Observable.Delay(UniRx.Observable.Return(UniRx.Unit.Default), dueTime);
                }
            };
        }
    }
}
