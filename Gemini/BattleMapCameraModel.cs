/*
 * Holds the battle map camera's shared state as UniRx reactive properties. Each one is exposed
 * both as an observable for subscribers and as a plain property for reading and writing, plus a
 * subject that only relays drag deltas. Writing through a setter pushes the new value to the
 * matching OnX subscribers. The second class is a small enemy-group record built from a map event,
 * whose HP ratio decides whether the group counts as dead.
 */
using System;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.BattleMap;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class BattleMapCameraModel
    {
        public enum ModeType
        {
            Auto,
            Mouse,
            Manual,
        }

        public IObservable<float> OnZoom => zoom;

        public float Zoom
        {
            get => zoom.Value;
            set => zoom.Value = value;
        }

        public IObservable<ModeType> OnMode => mode;

        public ModeType Mode
        {
            get => mode.Value;
            set => mode.Value = value;
        }

        public IObservable<bool> OnPaused => paused;

        public bool Paused
        {
            get => paused.Value;
            set => paused.Value = value;
        }

        public IObservable<Vector3> OnManualPosition => manualPosition;

        public Vector3 ManualPosition
        {
            get => manualPosition.Value;
            set => manualPosition.Value = value;
        }


        public IObservable<Vector2> OnDrag => drag;

        /// <summary>
        /// Drag deltas are not stored, so a subscriber attached later never sees earlier drags.
        /// </summary>
        public void Drag(Vector2 delta)
        {
            drag.OnNext(delta);
        }

        public Vector2 InitialCameraPosition { get; set; } = Vector2.zero;


        /// <summary>
        /// The zoom factor feeds MakeSize in the camera logic: 0.6 gives 10 * Lerp(1.5, 0.5, 0.6) =
        /// 9 world units.
        /// </summary>
        public ReactiveProperty<float> zoom = new ReactiveProperty<float>(0.6f);
        public ReactiveProperty<ModeType> mode = new ReactiveProperty<ModeType>(ModeType.Auto);
        public ReactiveProperty<bool> paused = new ReactiveProperty<bool>(false);
        public ReactiveProperty<Vector3> manualPosition = new ReactiveProperty<Vector3>(Vector3.zero);
        public Subject<Vector2> drag = new Subject<Vector2>();
    }

    // 敵部隊
    public class BattleMapEnemyGroup
    {
        public string Name { get; private set; }
        public Vector2 NodePosition { get; private set; }
        public string SpotKey { get; private set; }

        /// <summary>
        /// HpRate starts at 1 (full) and is set to a 0..1 ratio after battle, so 0 or less marks
        /// the group defeated.
        /// </summary>
        public bool IsDead => HpRate <= 0.0f;
        public float HpRate = 1.0f;
        public bool IsActive;

        public BattleMapEnemyGroup(BattleMapData.EventData enemyEvent)
        {
            Name = enemyEvent.SpotKey;
            // Only the x and y of the event position are kept.
            NodePosition = new Vector2(enemyEvent.Position.x, enemyEvent.Position.y);
            SpotKey = enemyEvent.SpotKey;
        }
    }
}
