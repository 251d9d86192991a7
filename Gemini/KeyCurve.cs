/*
 * Evaluates a scalar keyframe curve: keys are kept sorted by time with at most one key per time,
 * and a value is found by locating the first key at or after the requested time and interpolating
 * with its predecessor, either linearly or with a cubic segment whose end slopes come from
 * neighbouring keys. Times outside the key range are clamped, extended, or folded back into range
 * by looping or mirroring before interpolation. The colour and vector variants hold one
 * independent curve per component, forward every call to each, and report a time span covering all
 * components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gemini
{
    public class  KeyCurve : CurveUtil.ICurve<float>
    {
        struct Key {
            public float time;
            public float value;
            public Key(float time,float value) {
                this.time = time;
                this.value = value;
            }
        }

        public enum Extrapolation {
            Extend,      // その先に延長
            Clamp,       // 端の値でクランプ
            Mirror,      // 折り返し
            Loop,        // ループ
            SmoothMirror, // 滑らかな折り返し
            SmoothLoop,   // 滑らかなループ
        }

        public enum Interpolation {
            Linear,
            Cubic,
        }

        public Interpolation interpolation { get; set; }

        public Extrapolation extrapolation { get; set; }

        /// <summary>
        /// Sorted by ascending time with unique times; AddKey keeps this order and every lookup
        /// through FindLowerBound depends on it.
        /// </summary>
        private List<Key> keys = new List<Key>();

        public KeyCurve() {
            interpolation = Interpolation.Cubic;
            extrapolation = Extrapolation.Clamp;
        }

        /// <summary>
        /// An empty curve reports 0 for both ends, which is also what GetValue then spans.
        /// </summary>
        public float StartTime => keys.Count > 0 ? keys.First().time : 0;

        public float EndTime => keys.Count > 0 ? keys.Last().time : 0;

        /// <summary>
        /// Used as the index of the first key whose time is not earlier than time; AddKey and
        /// RemoveKey read keys[it] directly, so they first rule out times after the last key.
        /// </summary>
        private int FindLowerBound(float time) =>
            AlgoUtil.FindLowerBound<Key, float>(keys, time, (l, t) => l.time < t);

        /// <summary>
        /// Appends straight away when the time is after every key; otherwise an equal time
        /// overwrites that key and any other time is inserted before the first later key. E.g. with
        /// keys at 0, 1 and 3, adding 2 inserts at index 2, and adding 1 replaces the value at
        /// index 1.
        /// </summary>
        public void AddKey(float time,float value) {
            var new_key = new Key(time, value);
            if(keys.Count == 0 || EndTime < time) {
                keys.Add(new_key);
                return;
            }
            var it = FindLowerBound(time);
            if(keys[it].time == time) {
                keys[it] = new_key;
            } else {
                keys.Insert(it, new_key);
            }
        }

        /// <summary>
        /// Only an exact time match is removed; times after the last key return early so keys[it]
        /// stays in range.
        /// </summary>
        public void RemoveKey(float time) {
            if(keys.Count == 0 || EndTime < time)
                return;
            var it = FindLowerBound(time);
            if(keys[it].time == time) {
                keys.RemoveAt(it);
            }
        }

        public void Clear() => keys.Clear();

        /// <summary>
        /// s is passed through CurveUtil.Line with StartTime and EndTime, the same helper that
        /// blends key values by rate, so it is taken as a position between the first and last key
        /// times.
        /// </summary>
        public float GetValue(float s) => GetValueFromTime(CurveUtil.Line(StartTime, EndTime, s));

        /// <summary>
        /// Empty curves give 0 and one key gives a constant, so both interpolators always see at
        /// least two keys. Clamp is settled here before interpolation; every other mode is handled
        /// inside the interpolators.
        /// </summary>
        public float GetValueFromTime(float time) {
            if(keys.Count == 0)
                return 0;
            if(keys.Count == 1)
                return keys.First().value;
            if(extrapolation == Extrapolation.Clamp) {
                if(time <= StartTime)
                    return keys.First().value;
                if(time >= EndTime)
                    return keys.Last().value;
            }
            switch(interpolation) {
                case Interpolation.Linear: return GetValueFromTimeLinear(time);
                case Interpolation.Cubic: return GetValueFromTimeCubic(time);
            }
            return 0;
        }

        private float GetValueFromTimeLinear(float time) {
            switch(extrapolation) {
                case Extrapolation.Loop:
                case Extrapolation.SmoothLoop:
                    // Loop wraps time into the key range with a modulo that stays non-negative for
                    // times before the start; e.g. keys from 1 to 3 and time 6 give 1 + Mod(5, 2)
                    // = 2.
                    time = StartTime + MathUtil.Mod(time - StartTime, EndTime - StartTime); break;
                case Extrapolation.Mirror:
                case Extrapolation.SmoothMirror:
                    // Mirror folds over a period of twice the length and reflects the second half;
                    // e.g. start 0, end 2 and time 3 give Mod(3, 4) = 3, which exceeds 2, so the
                    // time becomes 4 − 3 = 1.
                    float length = EndTime - StartTime;
                    time = MathUtil.Mod(time - StartTime, 2 * length);
                    if(time > length) {
                        time = 2 * length - time;
                    }
                    time += StartTime;
                    break;
            }

            // The lower clamp at 1 keeps keys[it - 1] valid for times at or before the first key,
            // and the upper clamp covers times after the last key under Extend, so those times use
            // the first or last segment.
            int it = Mathf.Clamp(FindLowerBound(time), 1, keys.Count - 1);
            Key lkey = keys[it - 1], rkey = keys[it];
            // Only the last segment changes: it heads toward the first key's value, so the curve
            // meets itself where time wraps.
            if(it == keys.Count - 1 && extrapolation == Extrapolation.SmoothLoop) {
                // ループしたときに滑らかではないので調整
                rkey.value = keys[0].value;
            }
            // rate is 0 at lkey and 1 at rkey; unique key times keep the divisor non-zero.
            float rate = (time - lkey.time) / (rkey.time - lkey.time);

            return CurveUtil.Line(lkey.value, rkey.value, rate);
        }

        private float GetValueFromTimeCubic(float time) {
            // k1 and k2 bound the segment that contains time; k0 and k3 only shape the slopes at
            // its ends.
            Key k0 = new Key(), k1 = new Key(), k2 = new Key(), k3 = new Key();

            switch(extrapolation) {
                case Extrapolation.Loop:
                case Extrapolation.SmoothLoop:
                    time = StartTime + MathUtil.Mod(time - StartTime, EndTime - StartTime); break;
                case Extrapolation.Mirror:
                case Extrapolation.SmoothMirror:
                    float length = EndTime - StartTime;
                    time = MathUtil.Mod(time - StartTime, 2 * length);
                    if(time > length) {
                        time = 2 * length - time;
                    }
                    time += StartTime;
                    break;
            }

            switch(extrapolation) {
                case Extrapolation.Extend:
                case Extrapolation.Clamp:
                case Extrapolation.Mirror:
                case Extrapolation.Loop:
                    // Neighbour indices are clamped into the list, so at the first segment k0
                    // equals k1 and at the last k3 equals k2, and the slope there becomes a
                    // one-sided difference.
                    int it = FindLowerBound(time);
                    it = Mathf.Clamp(it, 1, keys.Count - 1);
                    k0 = keys[Mathf.Clamp(it - 2, 0, keys.Count - 1)];
                    k1 = keys[Mathf.Clamp(it - 1, 0, keys.Count - 1)];
                    k2 = keys[Mathf.Clamp(it, 0, keys.Count - 1)];
                    k3 = keys[Mathf.Clamp(it + 1, 0, keys.Count - 1)];
                    break;
                // SmoothLoop treats the last key as a copy of the first and invents neighbours
                // across the seam, so the slopes match when time wraps. An exact key time returns
                // that key's value, which also keeps it2 at least 1 here.
                case Extrapolation.SmoothLoop:
                    if(keys.Count <= 2) {
                        return keys[0].value;
                    }
                    int it2 = FindLowerBound(time);
                    if(keys[it2].time == time) {
                        return keys[it2].value;
                    }
                    k1 = keys[it2 - 1];
                    if(it2 == 1) {
                        // Before the second key, k0 is placed one last-segment length before k1
                        // with the second-to-last value; e.g. keys at 0, 1 and 3 put k0 at 0 − (3
                        // − 1) = −2.
                        k0 = new Key(k1.time - (keys[keys.Count - 1].time - keys[keys.Count - 2].time), keys[keys.Count - 2].value);
                    } else {
                        k0 = keys[it2 - 2];
                    }
                    if(it2 == keys.Count - 2) {
                        k2 = keys[it2];
                        k3 = new Key(keys[it2 + 1].time, keys[0].value);
                    } else if(it2 == keys.Count - 1) {
                        // In the last segment the end key takes the first key's value, and k3 is
                        // placed one first-segment length beyond it with keys[1]'s value.
                        k2 = new Key(keys[it2].time, keys[0].value);
                        k3 = new Key(keys[it2].time + (keys[1].time - keys[0].time), keys[1].value);
                    } else {
                        k2 = keys[it2];
                        k3 = keys[it2 + 1];
                    }
                    break;
               // SmoothMirror forces zero slope at both ends: before the second key k0 reflects
               // keys[1] about the first key, and in the last segment k3 takes the same value as
               // k1, so each end difference is 0.
               case Extrapolation.SmoothMirror:
                    if(keys.Count < 2) {
                        return keys[0].value;
                    }
                    int it3 = FindLowerBound(time);
                    if(keys[it3].time == time) {
                        return keys[it3].value;
                    }
                    k1 = keys[it3 - 1];
                    k2 = keys[it3];
                    if(it3 == 1) {
                        k0 = new Key(k1.time - (keys[1].time - keys[0].time), keys[1].value);
                    } else {
                        k0 = keys[it3 - 2];
                    }
                    if(it3 == keys.Count - 1) {
                        k3 = new Key(keys[it3 - 1].time + (keys[it3].time - keys[it3 - 1].time), keys[it3 - 1].value);
                    } else {
                        k3 = keys[it3 + 1];
                    }
                    break;
            }

            // v0 and v1 are the slopes at k1 and k2, each a difference across that key's
            // neighbours. With a and b, they form a cubic in t that gives k1.value at t = 0 and
            // k2.value at t = k2.time − k1.time, with slopes v0 and v1 there; the return evaluates
            // it in nested form.
            float v0 = (k2.value - k0.value) / (k2.time - k0.time);
            float v1 = (k3.value - k1.value) / (k3.time - k1.time);
            float inv_len = 1 / (k2.time - k1.time);
            float a = (v1 + v0 - 2 * (k2.value - k1.value) * inv_len) * inv_len * inv_len;
            float b = (3 * (k2.value - k1.value) * inv_len - (v1 + 2 * v0)) * inv_len;
            float t = time - k1.time;
            return ((a * t + b) * t + v0) * t + k1.value;
        }
    }


    /// <summary>
    /// Each channel is its own KeyCurve; AddKey and RemoveKey touch all four at once, so their key
    /// times stay aligned unless a channel is edited directly through its property.
    /// </summary>
    public class KeyCurveColor : CurveUtil.ICurve<Color>
    {
        public KeyCurve CurveR { get; private set; }
        public KeyCurve CurveG { get; private set; }
        public KeyCurve CurveB { get; private set; }
        public KeyCurve CurveA { get; private set; }

        public KeyCurveColor() {
            CurveR = new KeyCurve();
            CurveG = new KeyCurve();
            CurveB = new KeyCurve();
            CurveA = new KeyCurve();
        }

        public void SetInterpolation(KeyCurve.Interpolation intp) {
            CurveR.interpolation = intp;
            CurveG.interpolation = intp;
            CurveB.interpolation = intp;
            CurveA.interpolation = intp;
        }

        public void SetExtrapolation(KeyCurve.Extrapolation extp) {
            CurveR.extrapolation = extp;
            CurveG.extrapolation = extp;
            CurveB.extrapolation = extp;
            CurveA.extrapolation = extp;
        }

        /// <summary>
        /// Spans every channel, so GetValue's parameter covers the union of the channels' ranges.
        /// </summary>
        public float StartTime => Mathf.Min(CurveR.StartTime, CurveG.StartTime, CurveB.StartTime, CurveA.StartTime);

        public float EndTime => Mathf.Max(CurveR.EndTime, CurveG.EndTime, CurveB.EndTime, CurveA.EndTime);

        public void AddKey(float time,Color value) {
            CurveR.AddKey(time, value.r);
            CurveG.AddKey(time, value.g);
            CurveB.AddKey(time, value.b);
            CurveA.AddKey(time, value.a);
        }

        public void RemoveKey(float time) {
            CurveR.RemoveKey(time);
            CurveG.RemoveKey(time);
            CurveB.RemoveKey(time);
            CurveA.RemoveKey(time);
        }

        public void Clear() {
            CurveR.Clear();
            CurveG.Clear();
            CurveB.Clear();
            CurveA.Clear();
        }

        public Color GetValue(float s) => GetValueFromTime(CurveUtil.Line(StartTime, EndTime, s));

        public Color GetValueFromTime(float time) => new Color(
            CurveR.GetValueFromTime(time), CurveG.GetValueFromTime(time),
            CurveB.GetValueFromTime(time), CurveA.GetValueFromTime(time)
        );
    }

    /// <summary>
    /// Two-component version of the same pattern, with one KeyCurve for x and one for y.
    /// </summary>
    public class KeyCurveVec2 : CurveUtil.ICurve<Vector2>
    {
        public KeyCurve CurveX { get; private set; }
        public KeyCurve CurveY { get; private set; }

        public KeyCurveVec2() {
            CurveX = new KeyCurve();
            CurveY = new KeyCurve();
        }

        public void SetInterpolation(KeyCurve.Interpolation intp) {
            CurveX.interpolation = intp;
            CurveY.interpolation = intp;
        }

        public void SetExtrapolation(KeyCurve.Extrapolation extp) {
            CurveX.extrapolation = extp;
            CurveY.extrapolation = extp;
        }

        public float StartTime => Mathf.Min(CurveX.StartTime, CurveY.StartTime);

        public float EndTime => Mathf.Max(CurveX.EndTime, CurveY.EndTime);

        /// <summary>
        /// Takes a Vector3 and keeps only x and y; z is ignored.
        /// </summary>
        public void AddKey(float time,Vector3 value) {
            CurveX.AddKey(time, value.x);
            CurveY.AddKey(time, value.y);
        }

        public void RemoveKey(float time) {
            CurveX.RemoveKey(time);
            CurveY.RemoveKey(time);
        }

        public void Clear() {
            CurveX.Clear();
            CurveY.Clear();
        }

        public Vector2 GetValue(float s) => GetValueFromTime(CurveUtil.Line(StartTime, EndTime, s));

        /// <summary>
        /// The two-argument Vector3 has z set to 0, which the conversion to Vector2 drops.
        /// </summary>
        public Vector2 GetValueFromTime(float time) => new Vector3(
            CurveX.GetValueFromTime(time), CurveY.GetValueFromTime(time)
        );
    }

    /// <summary>
    /// Three-component version of the same pattern, with one KeyCurve each for x, y and z.
    /// </summary>
    public class KeyCurveVec3 : CurveUtil.ICurve<Vector3>
    {
        public KeyCurve CurveX { get; private set; }
        public KeyCurve CurveY { get; private set; }
        public KeyCurve CurveZ { get; private set; }

        public KeyCurveVec3() {
            CurveX = new KeyCurve();
            CurveY = new KeyCurve();
            CurveZ = new KeyCurve();
        }

        public void SetInterpolation(KeyCurve.Interpolation intp) {
            CurveX.interpolation = intp;
            CurveY.interpolation = intp;
            CurveZ.interpolation = intp;
        }

        public void SetExtrapolation(KeyCurve.Extrapolation extp) {
            CurveX.extrapolation = extp;
            CurveY.extrapolation = extp;
            CurveZ.extrapolation = extp;
        }

        public float StartTime => Mathf.Min(CurveX.StartTime, CurveY.StartTime, CurveZ.StartTime);

        public float EndTime => Mathf.Max(CurveX.EndTime, CurveY.EndTime, CurveZ.EndTime);

        public void AddKey(float time,Vector3 value) {
            CurveX.AddKey(time, value.x);
            CurveY.AddKey(time, value.y);
            CurveZ.AddKey(time, value.z);
        }

        public void RemoveKey(float time) {
            CurveX.RemoveKey(time);
            CurveY.RemoveKey(time);
            CurveZ.RemoveKey(time);
        }

        public void Clear() {
            CurveX.Clear();
            CurveY.Clear();
            CurveZ.Clear();
        }

        public Vector3 GetValue(float s) => GetValueFromTime(CurveUtil.Line(StartTime, EndTime, s));

        public Vector3 GetValueFromTime(float time) => new Vector3(
            CurveX.GetValueFromTime(time), CurveY.GetValueFromTime(time), CurveZ.GetValueFromTime(time)
        );
    }
}
