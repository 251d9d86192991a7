/*
 * Damped springs that pull a value toward a target, plus a camera controller built on them. Each
 * Update computes S = Stiffness * (Value - Target) + Damping * velocity, lowers velocity by S *
 * dt, and moves Value by the new velocity less half a step of S. CameraSpringController keeps one
 * spring for position and one for orthographic size. It retargets them and writes the camera in
 * fixed substeps of 1/60 s.
 */
namespace Gemini
{
    using UnityEngine;
    using System;

    public class SpringValue<T>
    {
        public T Value { get; protected set; }
        public T Target { get; set; }
        /// <summary>
        /// With unit mass, these defaults give a damping ratio of 8 / (2 * sqrt(25)) = 0.8, so the
        /// motion settles with a slight overshoot.
        /// </summary>
        public float Stiffness { get; set; } = 25;
        public float Damping { get; set; } = 8;

        /// <summary>
        /// Velocity is kept between Update calls, in the same type as the value; Init sets it to
        /// zero.
        /// </summary>
        protected T velocity;
    }

    public class SpringFloat : SpringValue<float>
    {
        public SpringFloat(float value)
        {
            Init(value);
        }

        public void Init(float value)
        {
            // Setting Value and Target together, with zero velocity, leaves the spring at rest.
            Value = Target = value;
            velocity = 0;
        }

        public void Update(float dt)
        {
            // With Value 1, Target 0, velocity 0 and dt 0.1, S is 25 and velocity becomes -2.5.
            // Value then moves by (-2.5 - 1.25) * 0.1 = -0.375, to 0.625.
            var x = Value - Target;
            var S = Stiffness * x + Damping * velocity;
            velocity -= S * dt;
            Value += (velocity - S * dt / 2) * dt;
        }
    }

    public class SpringVector2 : SpringValue<Vector2>
    {
        public SpringVector2(Vector2 value)
        {
            Init(value);
        }

        public void Init(Vector2 value)
        {
            Value = Target = value;
            velocity = Vector2.zero;
        }

        public void Update(float dt)
        {
            var x = Value - Target;
            var S = Stiffness * x + Damping * velocity;
            velocity -= S * dt;
            Value += (velocity - S * dt / 2) * dt;
        }
    }

    public class SpringVector3 : SpringValue<Vector3>
    {
        public SpringVector3(Vector3 value)
        {
            Init(value);
        }

        public void Init(Vector3 value)
        {
            Value = Target = value;
            velocity = Vector3.zero;
        }

        public void Update(float dt)
        {
            var x = Value - Target;
            var S = Stiffness * x + Damping * velocity;
            velocity -= S * dt;
            Value += (velocity - S * dt / 2) * dt;
        }
    }

    public class CameraSpringController
    {
        private const float DT = 1f / 60f;

        public CameraSpringController(Camera camera)
        {
            this.camera = camera;

            var pos = camera.transform.position;
            var size = camera.orthographicSize;

            // The initial target and size are captured from the camera, so both springs start at
            // rest where the camera already is.
            target = () => pos;
            this.size = () => size;
            posSpring = new SpringVector3(pos);
            sizeSpring = new SpringFloat(size);
        }

        public void SetSpring(float stiffness, float damping)
        {
            posSpring.Stiffness = sizeSpring.Stiffness = stiffness;
            posSpring.Damping = sizeSpring.Damping = damping;
        }

        public void SetTarget(Vector3 target)
        {
            this.target = () => target;
        }

        /// <summary>
        /// A Func target is evaluated again in every substep, so the camera can follow a moving
        /// point; the Vector3 overload fixes one point.
        /// </summary>
        public void SetTarget(Func<Vector3> target)
        {
            this.target = target;
        }

        public void SetSize(Func<float> size)
        {
            this.size = size;
        }

        public void SetSize(float size)
        {
            this.size = () => size;
        }

        public void Update(float dt)
        {
            // With dt = 0.04, n is 2, so the loop runs two steps of 1/60 and a final remainder
            // step of about 0.0067. The loop always runs n + 1 times, with the remainder last.
            var n = (int)(dt / DT);

            for (var i = n; i >= 0; i--)
            {
                var d = i==0 ? dt - n * DT : DT; // 端数

                // Size is updated before position in each substep, and the camera is written after
                // every substep.
                sizeSpring.Target = size();
                sizeSpring.Update(d);
                camera.orthographicSize = sizeSpring.Value;
                    
                posSpring.Target = target();
                posSpring.Update(d);
                camera.transform.position = posSpring.Value;
            }
        }

        private Camera camera;
        private Func<Vector3> target;
        private Func<float> size;
        private SpringVector3 posSpring;
        private SpringFloat sizeSpring;
    }
}
