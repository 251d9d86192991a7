/*
 * Turns keyboard keys and on-screen buttons into player actions each frame while the stage is
 * running. The UI callbacks only set push flags, which stay set until UnClickMove or
 * UnClickCommand clears them, so a button acts like a held key. Update reads keys and flags
 * together and forwards them to the player manager. A bomb takes two steps: the press starts a
 * charge and records its start time, and the bomb fires on a later frame once the character's
 * charge time has passed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    ///     シューティングの入力系を制御します
    /// </summary>
    public class ShootingInputManager : MonoBehaviour
    {
        [SerializeField] public ShootingManager shootingManager;
        [SerializeField] public Button bombButton;
        /// <summary>
        /// True while a bomb charge is pending; it blocks all other commands until the bomb fires
        /// or ResetBombInput clears it.
        /// </summary>
        private bool isBombReserving;
        /// <summary>
        /// Counted down by one per Update call, so it is measured in frames; OnClickOption sets it
        /// to 45.
        /// </summary>
        public float pauseWait;
        private const float pauseWaitTime = 45.0f;
        private const float unPauseWaitTime = 6.0f;
        public long bombStartTime = 0;

        private bool pushLeftButton;
        private bool pushRightButton;
        private bool pushUpButton;
        private bool pushDownButton;
        private bool pushShoot;
        private bool pushBumb;
        private bool pushChange;

        private float pushTime = 0;
        private const float pushEnableTime = 0.5f;

        public IEnumerator Init(System.Action callback = null)
        {
            callback?.Invoke();
            yield return null;
        }

        private void Update()
        {
            // The countdown runs before the start, end and pause checks, so it keeps decreasing
            // while the game is paused.
            if (pauseWait > 0)
            {
                pauseWait--;
            }

            if (!shootingManager.isStart || shootingManager.isEnd)
            {
                return;
            }

            if (shootingManager.isPause)
            {
                return;
            }

            CheckKeyBoardInput();
        }

        private void CheckKeyBoardInput()
        {
            CheckMoveKey();
            CheckCommondKey();
        }

        private void CheckMoveKey()
        {
            // Up is checked first, so holding up and down together moves up; in the same way,
            // right wins over left below.
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ||
                pushUpButton)
            {
                shootingManager.playerManager.SetVerticalMove(true);
            }
            else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ||
                     pushDownButton)
            {
                shootingManager.playerManager.SetVerticalMove(false);
            }
            else
            {
                shootingManager.playerManager.StopVerticalMove();
            }

            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ||
                pushRightButton)
            {
                shootingManager.playerManager.SetSideMove(true);
            }
            else if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ||
                     pushLeftButton)
            {
                shootingManager.playerManager.SetSideMove(false);
            }
            else
            {
                shootingManager.playerManager.StopSideMove();
            }
        }

        private void CheckCommondKey()
        {
            // While charging, the current character's bombChargeTime is added to the recorded
            // start; for example, a start of 10 and a charge time of 1.5 fires at 11.5 or later.
            // The early return skips shooting, bombing and character change for the whole charge.
            if (isBombReserving)
            {
                if (shootingManager.GetTotalFrameToSecond() >=
                    shootingManager.playerManager.charaList[shootingManager.playerManager.nowControllCharaIndex]
                        .bombChargeTime + bombStartTime)
                {
                    shootingManager.playerManager.SetBomb();
                    isBombReserving = false;
                }

                return;
            }

            // 判定優先順位高い順
            if (Input.GetKey(KeyCode.Space) || pushShoot) // 通常攻撃
            {
                shootingManager.playerManager.SetShoot();
            }
            // ボム セットと多段判定のため
            else if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Tab) ||
                     pushBumb)
            {
                // A charge starts only while stock is above zero, and the stock is not changed
                // here. pushBumb is not cleared either, so a held button can start another charge
                // after the bomb fires if stock remains.
                if (shootingManager.playerManager.charaList[shootingManager.playerManager.nowControllCharaIndex]
                        .bombStock > 0)
                {
                    shootingManager.directingManager.PlaySeBombCharge(shootingManager.playerManager
                        .charaConfig.charaConfigList[shootingManager.playerManager.nowControllCharaIndex]
                        .bombChargeSePath);
                    shootingManager.directingManager.PlayVoiceReserv();

                    isBombReserving = true;
                    bombStartTime = shootingManager.GetTotalFrameToSecond();
                }
            }

            if (Input.GetKey(KeyCode.Alpha1) || Input.GetKey(KeyCode.Backspace) || pushChange)
            {
                // The button flag is consumed here, but a held Alpha1 or Backspace key calls
                // ChangeChara on every frame it is down.
                pushChange = false;
                shootingManager.playerManager.ChangeChara();
            }
        }

        public void OnClickOption()
        {
            // Ignored unless the stage has started, has not ended and is not already paused.
            if (!shootingManager.isPause && !shootingManager.isEnd && shootingManager.isStart)
            {
                StartCoroutine(shootingManager.SetOption());
                pauseWait = pauseWaitTime;
                shootingManager.SetPause();
            }
        }

        public void SetEnableBombButton(bool input)
        {
            bombButton.interactable = input;
        }

        /// <summary>
        /// Drops any pending charge, so a bomb that was charging will not fire.
        /// </summary>
        public void ResetBombInput()
        {
            bombStartTime = 0;
            isBombReserving = false;
        }

        public void OnClickSideDirectionButton(bool isLeft)
        {
            if (isLeft)
            {
                pushLeftButton = true;
                pushTime = pushEnableTime;
            }
            else
            {
                pushRightButton = true;
                pushTime = pushEnableTime;
            }
        }

        public void OnClickVerticalDirectionButton(bool isUp)
        {
            if (isUp)
            {
                pushUpButton = true;
                pushTime = pushEnableTime;
            }
            else
            {
                pushDownButton = true;
                pushTime = pushEnableTime;
            }
        }

        public void OnClickShoot()
        {
            pushShoot = true;
        }

        public void OnClickBomb()
        {
            pushBumb = true;
        }

        public void OnClickChange()
        {
            pushChange = true;
        }

        /// <summary>
        /// Clears pushChange as well as the direction flags.
        /// </summary>
        public void UnClickMove()
        {
            pushLeftButton = false;
            pushRightButton = false;
            pushUpButton = false;
            pushDownButton = false;
            pushChange = false;
        }

        public void UnClickCommand()
        {
            pushShoot = false;
            pushBumb = false;
            pushChange = false;
        }
    }
}
