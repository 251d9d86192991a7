/*
 * Holds the battle camera's requested position, zoom and follow target as reactive properties that
 * BattleCameraLayer subscribes to, plus fixed angle and cutin zoom values.
 */
using System;
using UniRx;
using UnityEngine;

namespace Gemini
{
    public class BattleCameraModel
    {
        public float CameraAngle { get { return 45f; } }
        public float DefaultCutinZoom { get { return 2.5f; } }

        public IObservable<Vector3> OnPosition { get { return this.position; } }
        public Vector3 Position { set { this.position.Value = value; } }
        /// <summary>
        /// A ReactiveProperty replays its current value to new subscribers and skips assignments
        /// equal to it.
        /// </summary>
        public ReactiveProperty<Vector3> position = new ReactiveProperty<Vector3>(Vector3.zero);

        public IObservable<float> OnZoom { get { return this.zoom; } }
        public float Zoom { set { this.zoom.Value = value; } }
        public ReactiveProperty<float> zoom = new ReactiveProperty<float>(1f);

        public IObservable<System.Func<Vector3>> OnTarget { get { return this.target; } }
        public System.Func<Vector3> Target { set { this.target.Value = value; } }
        public ReactiveProperty<System.Func<Vector3>> target = new ReactiveProperty<System.Func<Vector3>>();

        /// <summary>
        /// The camera layer checks this before acting on any update.
        /// </summary>
        public bool Trailed { get; set; }

        public void ResetCamera()
        {
            this.Target = null;
            // Vector2.zero converts implicitly to Vector3.zero.
            this.Position = Vector2.zero;
            this.Zoom = 1f;
        }
    }
}
