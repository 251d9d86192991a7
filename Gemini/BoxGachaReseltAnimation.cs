/*
 * Plays a box-opening effect. Play hides both box animators and the particle, shows the one picked
 * by number, turns the particle on one second later and hides both after a further delay.
 * ChangeLayer moves the root and all three child objects onto one named render layer.
 */
using GeServerAgent.Utility;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public partial class BoxGachaReseltAnimation : MonoBehaviour
    {
        [SerializeField]
        Animator boxAnim1;
        [SerializeField]
        Animator boxAnim2;
        [SerializeField]
        ParticleSystem openParticle;

        public Animator BoxAnim1 { get => boxAnim1; }

        /// <summary>
        /// 箱の再生
        /// </summary>
        /// <param name="animationNumber">箱に対応したアニメーション番号</param>
        /// <param name="disappearSeconds">消えるまでの時間</param>
        public void Play(int animationNumber, double disappearSeconds = 1)
        {
            Animator animation = null;

            boxAnim1.gameObject.SetActive(false);
            boxAnim2.gameObject.SetActive(false);
            openParticle.gameObject.SetActive(false);

            // Only 1 and 2 select an animator; any other number leaves everything hidden and
            // nothing plays.
            switch (animationNumber)
            {
                case 1:
                    animation = boxAnim1;
                    break;
                case 2:
                    animation = boxAnim2;
                    break;
            }
            if(animation != null)
            {
                // Timing counts from the call: with disappearSeconds 1 the box appears at once,
                // the particle at 1 s, and both vanish at 2 s. A second call before then resets
                // visibility, but the earlier chain still hides its objects when its timer fires.
                Observable.ReturnUnit()
                    .Do(_ =>
                    {
                        animation.gameObject.SetActive(true);
                    })
                    .Delay(System.TimeSpan.FromSeconds(1))
                    .Do(_ =>
                    {
                        openParticle.gameObject.SetActive(true);
                    })
                    .Delay(System.TimeSpan.FromSeconds(disappearSeconds))
                    .Subscribe(_ =>
                    {
                        animation.gameObject.SetActive(false);
                        openParticle.gameObject.SetActive(false);
                    })
                    ;
            }
        }

        public async Task ChangeLayer(string layerName)
        {
            gameObject.layer = LayerMask.NameToLayer(layerName);
            boxAnim1.gameObject.layer = LayerMask.NameToLayer(layerName);
            boxAnim2.gameObject.layer = LayerMask.NameToLayer(layerName);
            openParticle.gameObject.layer = LayerMask.NameToLayer(layerName);

            await TaskUtil.Delay(1);
        }
    }
}
