/*
 * Shows a turn number with three digit images and exposes the Animator on the same object,
 * captured in Awake so callers can drive the turn animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
    public class BattleTurnAnimation : MonoBehaviour
    {
        [SerializeField] protected Sprite[] numbers = new Sprite[10];
        [SerializeField] protected Image[] turnNumber = new Image[3];
        public Animator Anim { get; private set; }
        void Awake()
        {
            Anim = GetComponent<Animator>();
        }
        /// <summary>
        /// Shows only the last three digits, e.g. 1234 draws 2, 3, 4; leading zeros are hidden, so
        /// 5 shows one digit, 40 shows two and 105 shows three.
        /// </summary>
        public virtual void SetTurnNumber(int turn)
        {
            int[] d = {
                turn / 100 % 10,
                turn / 10 % 10,
                turn % 10
            };
            for (int i = 0; i < turnNumber.Length; ++i)
            {
                turnNumber[i].sprite = numbers[d[i]];
            }
            turnNumber[0].gameObject.SetActive(d[0] > 0);
            // Each lower digit appears if the one above it is shown or it is non-zero, which keeps
            // inner zeros like the 0 in 105 visible; a turn of 0 hides all three.
            turnNumber[1].gameObject.SetActive(turnNumber[0].gameObject.activeSelf || d[1] > 0);
            turnNumber[2].gameObject.SetActive(turnNumber[1].gameObject.activeSelf || d[2] > 0);
        }

    }
}
