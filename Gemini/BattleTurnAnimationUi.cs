/*
 * Shows the battle turn number as digit sprites on two sets of images, a static display and an
 * overlay that Animation shows for one second. SetTurnNumber fills the static display, and the
 * overlay copies its sprites and visibility, so the two never diverge.
 */
using System;
using GeServerAgent.Security;
using Sprite = UnityEngine.Sprite;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class BattleTurnAnimationUi : BattleTurnAnimation
    {
        [SerializeField]
        private GameObject animationNumber;
        [SerializeField]
        private Image[] animNumberImages = new Image[3];

        /// <summary>
        /// Slots 0 and 1 hold tens and ones for turns of 10 or more; slot 2 alone shows turns below
        /// 10. For turn 7, slots 0 and 1 are hidden and slot 2 shows 7. For turn 23, slots 0 and 1
        /// show 2 and 3 and slot 2 is hidden.
        /// </summary>
        public override void SetTurnNumber(int turn)
        {
            int tens = turn / 10;
            int ones = turn % 10;
            int singleDigit = turn < 10 ? turn : 0;
            this.turnNumber[0].sprite = this.numbers[tens];
            this.turnNumber[1].sprite = this.numbers[ones];
            this.turnNumber[2].sprite = this.numbers[singleDigit];
            this.turnNumber[0].gameObject.SetActive(tens > 0);
            this.turnNumber[1].gameObject.SetActive(tens > 0);
            this.turnNumber[2].gameObject.SetActive(turn < 10);

            // The overlay copies the static images after they are set, so it takes their sprites
            // and visibility as they now stand.
            this.animNumberImages[0].sprite = this.turnNumber[0].sprite;
            this.animNumberImages[1].sprite = this.turnNumber[1].sprite;
            this.animNumberImages[2].sprite = this.turnNumber[2].sprite;
            this.animNumberImages[0].gameObject.SetActive(this.turnNumber[0].gameObject.activeSelf);
            this.animNumberImages[1].gameObject.SetActive(this.turnNumber[1].gameObject.activeSelf);
            this.animNumberImages[2].gameObject.SetActive(this.turnNumber[2].gameObject.activeSelf);
        }

        /// <summary>
        /// The overlay is hidden by a one-second delay measured on TimeNode.UI, not by a stored
        /// timer. Each call therefore schedules its own independent hide.
        /// </summary>
        public void Animation(int turn)
        {
            this.SetTurnNumber(turn);
            this.animationNumber.gameObject.SetActive(true);
            Observable.ReturnUnit()
                .Delay(1f, TimeNode.UI)
                .Subscribe(x => { this.animationNumber.gameObject.SetActive(false); });
        }
    }
}
