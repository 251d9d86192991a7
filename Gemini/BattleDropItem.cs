/*
 * Animates a dropped coin or box sprite. Initialize stores the start position, velocity, pull
 * target and floor height, and these must be set before Drop. Drop runs a gravity fall that
 * bounces on the floor and fades in, then sets the state to Wait; Pull later moves the sprite to
 * the pull target while fading it out and then sets Get. OnState lets other code react to these
 * state changes, and both animations run on TimeNode.Battle time.
 */
using System.Collections;
using static Gemini.Util;
using UnityEngine;

namespace Gemini
{
    public class BattleDropItem : MonoBehaviour
    {
        public enum StateType
        {
            Drop,   // 落下中( ∼) 落下が終わると待機に移行
            Wait,   // 待機中
            Get     // 取得された( ∼) 取得が終わると消える
        }
        //ドロップアイテムの種類
        public enum ItemType
        {   Coin,
            Box
        }

        /// <summary>
        /// Starts as Drop; only the coroutines change it, to Wait after the last bounce and to Get
        /// after the pull.
        /// </summary>
        private readonly UniRx.ReactiveProperty<StateType> state = new UniRx.ReactiveProperty<StateType>(StateType.Drop);
        public StateType State
        {
            get { return state.Value; }
        }
        public System.IObservable<StateType> OnState { get { return state; } }

        public ItemType Item { get; private set; }

        [SerializeField]
        private SpriteRenderer spriteRenderer;
        private Vector3 initialPos;
        private Vector3 initialVelocity;
        private Vector3 pullPos;
        private float floorHeight;

        private float Alpha
        {
            get { return spriteRenderer.color.a; }
            set { spriteRenderer.SetAlpha(value); }
        }

        public void Initialize(ItemType item, Vector3 initialPos, Vector3 initialVelocity, Vector3 pullPos, float floorHeight)
        {
            this.Item = item;
            this.initialPos = initialPos;
            this.initialVelocity = initialVelocity;
            this.pullPos = pullPos;
            this.floorHeight = floorHeight;
        }

        public void Drop()
        {
            StartCoroutine(DropAction(0.25f, 4));
        }

        private IEnumerator DropAction(float restitution, int collisions)
        {
            
            transform.position = initialPos;
            Alpha = 0f;

            // Gravity is 9.8 units per second squared downward; each frame moves the position by v
            // t + g t²/2 and then updates the velocity.
            Vector3 p = initialPos, v = initialVelocity, g = new Vector3(0f, -9.8f, 0f);

            while (collisions > 0)
            {
                float t = TimeNode.Battle.Delta;

                p += v * t + .5f * g * t * t;
                v += g * t;

                // Below the floor the item is clamped to it and its vertical velocity is reversed
                // and scaled by the restitution, so hitting at -4 bounces at +1 with 0.25;
                // horizontal velocity is kept, and the loop stops after the fourth contact.
                if (p.y < floorHeight)
                {
                    p.y = floorHeight;
                    v.y *= -restitution;
                    --collisions;
                }

                transform.position = p;

                // At 60 frames per second each step adds about 0.17, so full opacity comes after
                // six frames.
                if (Alpha < 1f)
                {
                    // 0.1秒で出現
                    Alpha = Mathf.Min(1f, Alpha + t / 0.1f);
                }

                yield return null;
            }

            state.Value = StateType.Wait;   // 落下中おわり、こちらは自動で待機状態へ移行
        }

        public void Pull(float delay)
        {
            StartCoroutine(PullAction(1f, delay));
        }

        private IEnumerator PullAction(float time, float delay)
        {
            yield return TimeNode.Battle.Wait(delay);

            Vector3 startPos = transform.position;

            yield return CoroutineUtil.Move(
                (t) =>
                {
                    // Fades out over the final quarter of the pull: t = 0.875 gives alpha 0.5 and
                    // t = 1 gives 0.
                    if (t > .75f) {
                        Alpha = (1f - t) / (1f - 0.75f);
                    }
                    transform.position = Vector3.Lerp(startPos, pullPos, t);
                },
                CurveUtil.QuintEaseInOut, time, () => TimeNode.Battle.Delta
            );

            state.Value = StateType.Get;    // 取得にいき、おわったら消える
        }
    }
}
