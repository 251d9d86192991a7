/*
 * Extension methods on Transform for walking and clearing the hierarchy, reading and writing
 * single position components, tying Animator and Animation speeds to a TimeNode, and building
 * movement coroutines. The movers work in local position and pass a setter, a curve and a
 * time-delta callback to CoroutineUtil.Move. The timer hooks subscribe to tr's update stream and
 * apply the node's total scale each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using static Gemini.CurveUtil;
using System.Threading;

namespace Gemini
{
    public static class TransformExtensions
    {
        public static IEnumerable<Transform> Children(this Transform tr)
        {
            // childCount is read on each step, so the sequence reflects the hierarchy as it is
            // while it is walked.
            for (int i = 0; i < tr.childCount; ++i)
            {
                yield return tr.GetChild(i);
            }
        }

        public static void DestroyChildren(this Transform tr)
        {
            // ToList takes a snapshot of the children before any destroy call, so the loop does
            // not depend on the live child list.
            foreach (var child in tr.Children().ToList())
            {
                if (child != null)
                {
                    Object.Destroy(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Pre-order, depth-first: tr first, then each child's subtree in order, recursively.
        /// </summary>
        public static IEnumerable<Transform> Tree(this Transform tr)
        {
            yield return tr;
            foreach (Transform child in tr)
            {
                foreach (Transform ch in child.Tree())
                {
                    yield return ch;
                }
            }
        }

        /// <summary>
        /// Depth-first search of the descendants only; tr itself is not matched. Each child's
        /// subtree is searched before its next sibling, and the first match wins. Returns null if
        /// no name matches.
        /// </summary>
        public static Transform FindInTree(this Transform tr, string name)
        {
            foreach (Transform node in tr)
            {
                if (node.name == name)
                {
                    return node;
                }
                var child = node.FindInTree(name);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        public static float GetX(this Transform tr)
        {
            return tr.position.x;
        }

        public static float GetY(this Transform tr)
        {
            return tr.position.y;
        }

        public static float GetZ(this Transform tr)
        {
            return tr.position.z;
        }

        public static Vector2 GetXY(this Transform tr)
        {
            return tr.position.XY();
        }

        public static float GetLocalX(this Transform tr)
        {
            return tr.localPosition.x;
        }

        public static float GetLocalY(this Transform tr)
        {
            return tr.localPosition.y;
        }

        public static float GetLocalZ(this Transform tr)
        {
            return tr.localPosition.z;
        }

        public static Vector2 GetLocalXY(this Transform tr)
        {
            return tr.localPosition.XY();
        }

        public static void SetX(this Transform tr, float x)
        {
            // position is a struct copy: one component is changed and the whole vector is written
            // back. The setters below follow the same pattern.
            Vector3 pos = tr.position;
            pos.x = x;
            tr.position = pos;
        }

        public static void SetY(this Transform tr, float y)
        {
            Vector3 pos = tr.position;
            pos.y = y;
            tr.position = pos;
        }

        public static void SetZ(this Transform tr, float z)
        {
            Vector3 pos = tr.position;
            pos.z = z;
            tr.position = pos;
        }

        public static void SetXY(this Transform tr, float x, float y)
        {
            Vector3 pos = tr.position;
            pos.x = x;
            pos.y = y;
            tr.position = pos;
        }

        public static void SetXY(this Transform tr, Vector2 xy)
        {
            tr.SetXY(xy.x, xy.y);
        }

        public static void SetLocalX(this Transform tr, float x)
        {
            Vector3 pos = tr.localPosition;
            pos.x = x;
            tr.localPosition = pos;
        }

        public static void SetLocalY(this Transform tr, float y)
        {
            Vector3 pos = tr.localPosition;
            pos.y = y;
            tr.localPosition = pos;
        }

        public static void SetLocalZ(this Transform tr, float z)
        {
            Vector3 pos = tr.localPosition;
            pos.z = z;
            tr.localPosition = pos;
        }

        public static void SetLocalXY(this Transform tr, float x, float y)
        {
            Vector3 pos = tr.localPosition;
            pos.x = x;
            pos.y = y;
            tr.localPosition = pos;
        }

        public static void SetLocalXY(this Transform tr, Vector2 xy)
        {
            tr.SetLocalXY(xy.x, xy.y);
        }

        public static void AttachTimerToAnimator(this Transform tr, TimeNode timer)
        {
            // The component list is taken once at attach time; Animators added later are not
            // affected, and destroyed ones are skipped by the null check.
            Animator[] animators = tr.GetComponentsInChildren<Animator>();
            tr.UpdateAsObservable().Subscribe(_ =>
            {
                for (int i = 0; i < animators.Length; ++i)
                {
                    if (animators[i] != null)
                    {
                        animators[i].speed = timer.TotalScale;
                    }
                }
            });
        }

        public static void AttachTimerToAnimation(this Transform tr, TimeNode timer)
        {
            Animation[] animations = tr.GetComponentsInChildren<Animation>();
            tr.UpdateAsObservable().Subscribe(_ =>
            {
                for (int i = 0; i < animations.Length; ++i)
                {
                    if (animations[i] != null)
                    {
                        // Iterating an Animation yields its AnimationState entries as objects,
                        // hence the cast.
                        foreach (var clip in animations[i])
                        {
                            ((AnimationState)clip).speed = timer.TotalScale;
                        }
                    }
                }
            });
        }

        public static IEnumerator Move(this Transform tr, Curve<Vector3> curve, float time, TimeNode timeNode, 
            CancellationToken? token = null)
        {
            // Moves localPosition, not world position, matching the local start read by MoveTo and
            // JumpTo.
            return CoroutineUtil.Move(p => tr.localPosition = p, curve, time, () => timeNode.Delta, token);
        }

        public static IEnumerator Move(this Transform tr, Curve<Vector3> curve, Curve<float> easing, float time, TimeNode timeNode)
        {
            return tr.Move(s => curve(easing(s)), time, timeNode);
        }

        public static IEnumerator MoveTo(this Transform tr, Vector3 to, float time, TimeNode timeNode, 
            CancellationToken? token = null)
        {
            return tr.Move(CurveUtil.MakeLine(tr.localPosition, to), time, timeNode, token);
        }

        public static IEnumerator MoveTo(this Transform tr, Vector3 to, Curve<float> easing, float time, TimeNode timeNode)
        {
            // The start is read from localPosition once, so the motion follows the easing along a
            // fixed line to the target.
            return tr.Move(CurveUtil.MakeLine(tr.localPosition, to), easing, time, timeNode);
        }

        public static IEnumerator JumpTo(this Transform tr, Vector3 to, float height, float time, TimeNode timeNode)
        {
            Vector3 from = tr.localPosition;
            // A parabolic arc added to the straight line: the offset 4·height·s·(1 - s) is zero at
            // s = 0 and s = 1 and equals height at s = 0.5.
            var curve = new Curve<Vector3>(s => Vector3.Lerp(from, to, s) - new Vector3(0, 4 * height * s * (s - 1), 0));
            // from is captured at call time, like the MoveTo start.
            return tr.Move(curve, time, timeNode);
        }

        public static IEnumerator QuakeX(this Transform tr, float delta, float speed, float time, TimeNode timeNode,
            CancellationToken? token = null)
        {
            float origin = tr.localPosition.x;
            // speed is the number of sine cycles over the curve's parameter: with speed 3, at s =
            // 1 the value is origin + delta·sin(6π) = origin. Only local x changes.
            var curve = new Curve<float>(s => origin + delta * Mathf.Sin(2 * Mathf.PI * speed * s));
            return CoroutineUtil.Move(x => tr.SetLocalX(x), curve, time, () => timeNode.Delta, token);
        }
    }
}
