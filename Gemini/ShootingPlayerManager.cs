/*
 * Controls the player's party in a shooting stage. Init loads each character from the ids given by
 * the data accessor, shows only the controlled one and fills the per-character revive timers.
 * Shooting, bombing, switching and moving all act on charaList[nowControllCharaIndex] and on the
 * shared Rigidbody2D. The flags isShootOK, isChangeOK and isDeading are toggled through
 * ShootingManager.MethodInterval to give cooldowns and lock input while dying. SetDeath starts a
 * revive countdown and forces a switch after the death time, while Update counts the countdowns
 * down and marks characters alive again; Init must run first because it fills the timer lists.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gemini
{
    
    public class ShootingPlayerManager : MonoBehaviour {
        
        [SerializeField]
        public ShootingManager shootingManager;
        
        [SerializeField]
        public List<ShootingChara> charaList;
        
        [SerializeField]
        public ShootingCharaConfig charaConfig;
        
        [SerializeField]
        public List<int> charaIdList;

        /// <summary>
        /// False during the cooldown started by SetShoot; the move methods also slow the character
        /// while it is false.
        /// </summary>
        private bool isShootOK = true;
        
        /// <summary>
        /// Index shared by charaList, charaConfig.charaConfigList, charaAnimatorList and
        /// charaIconList, so those lists must be in the same order.
        /// </summary>
        public int nowControllCharaIndex;
        
        [SerializeField]
        private UnityEngine.UI.Text bombStockText;
        
        [SerializeField]
        public List<UnityEngine.UI.Text> rebornTimeText = new List<Text>();
        
        /// <summary>
        /// Bonus seconds per character added by UseRebornItem; Update subtracts them from the
        /// remaining revive time.
        /// </summary>
        List<float> AddRebonrTimeList = new List<float>();
        
        /// <summary>
        /// Holds the remaining revive time in seconds per character, not a flag. SetDeath sets it
        /// and Update lowers it every frame, so it goes negative for living characters.
        /// </summary>
        public List<float> isAliveList = new List<float>();

        [SerializeField] 
        public Rigidbody2D charaCurrentObject;
        
        [SerializeField]
        private ShootingBulletBase bombBullet;
        
        [SerializeField] 
        private GameObject bombArea;
        
        [SerializeField]
        private ParticleSystem bombParticlePrefab;
        
        [SerializeField] 
        private List<ShootingCharaIcon> charaIconList;
        /// <summary>
        /// Seconds a character waits after death; SetDeath writes this value into isAliveList.
        /// </summary>
        private float RebornTime = 30f;

        /// <summary>
        /// Seconds in which further switches are refused after switching to a different character.
        /// </summary>
        const float changeCoolTime = 5f;
        private bool isBombOK;
        private bool isChangeOK;

        [SerializeField] 
        private GameObject charaBullet;

        [SerializeField] 
        private GameObject bulletCanvas;

        [SerializeField] 
        private Animator charaAnimator;
        
        [SerializeField] 
        private List<Animator> charaAnimatorList;

        [SerializeField] 
        private ShootingBulletBase charaBulletInfo;

        const int dispOffsetTime = 1;
        
        public int deadCount;
        
        /// <summary>
        /// World units added to a new bullet's y so that it spawns above the character.
        /// </summary>
        const float BulletOffsetY = 1;

        /// <summary>
        /// True during the death delay set up by SetDeath; it blocks voluntary switches and zeroes
        /// movement.
        /// </summary>
        private bool isDeading;
        
        public ShootingChara NowControllChara => charaList[nowControllCharaIndex];

        /// <summary>
        /// Initialises characters one after another, waiting for each. Only the first
        /// min(charaList.Count, charaIdList.Count) characters are handled.
        /// </summary>
        public System.Collections.IEnumerator Init(System.Action callback = null)
        {
            charaIdList = shootingManager.dataAccesser.GetShootingCharaList();
            for (int i = 0; i < charaList.Count && i < charaIdList.Count; i++)
            {
                yield return StartCoroutine(charaList[i].Init(charaIdList[i]));
            }

            deadCount = 0;
            
            yield return null;

            for (var i = 0; i < charaList.Count && i < charaIdList.Count; i++)
            {
                charaList[i].gameObject.SetActive(i == nowControllCharaIndex);
                // Zero means no pending revive wait, which GetNextNumber treats as selectable.
                isAliveList.Add(0);
                AddRebonrTimeList.Add(0);
            }

            // Switching is allowed from the start only when there is at least one character.
            isChangeOK = charaList.Any();
            
            ChangeCharaIcon(nowControllCharaIndex);
            SetBombStockText(charaList[nowControllCharaIndex].bombStock);
            
            callback?.Invoke();
            yield return null;
        }

        /// <summary>
        /// Uses the character's own bullet prefab when it has one, otherwise the shared
        /// charaBullet; SetShoot(GameObject) then moves the bullet to the character.
        /// </summary>
        public void SetShoot()
        {
            // Further presses are ignored until the cooldown callback sets the flag back to true.
            if (!isShootOK)
            {
                return;
            }

            GameObject bullet;

            if (charaList[nowControllCharaIndex].playerBullet != null)
            {
                bullet = Instantiate(charaList[nowControllCharaIndex].playerBullet,
                transform.position, Quaternion.identity);
            }
            else
            {
                bullet = Instantiate(charaBullet,transform.position,Quaternion.identity);
            }
       
            // Both prefabs must carry a ShootingBulletBase, since the result is used without a
            // null check.
            ShootingBulletBase bulletBase = bullet.GetComponent<ShootingBulletBase>();
            bulletBase.SetManager(shootingManager);
            
            bulletBase.SetBulletSpec(charaList[nowControllCharaIndex].powerPoint, charaList[nowControllCharaIndex].rangePoint,
                charaList[nowControllCharaIndex].isPenetrating, BulletDirection.None, false, charaList[nowControllCharaIndex].homingTime, 150f);

            SetShoot(bullet);
            
            // Passes one callback that clears isShootOK and one that sets it again, with the
            // character's shootCoolTime as the interval.
            StartCoroutine(shootingManager.MethodInterval(() => { isShootOK = false; }, () => { isShootOK = true; },
                charaList[nowControllCharaIndex].shootCoolTime));
        }

        /// <summary>
        /// Places a spawned bullet: it moves to the character, goes under bulletCanvas, gets scale
        /// 1 and moves up by BulletOffsetY, then the character's shoot sound plays.
        /// </summary>
        public void SetShoot(GameObject sphere)
        {
            
            sphere.transform.position = charaList[nowControllCharaIndex].gameObject.transform.position;
            // SetParent keeps the world position, so the position set above survives the
            // reparenting; the local scale is reset right after.
            sphere.transform.SetParent(bulletCanvas.transform);
            sphere.transform.localScale = new Vector3(1, 1, 1);
            sphere.transform.position = new Vector3(sphere.transform.position.x, sphere.transform.position.y + BulletOffsetY,
                sphere.transform.position.z);

            shootingManager.directingManager.PlaySeShoot(charaConfig.charaConfigList[nowControllCharaIndex].shootSePath);
        }
        
        /// <summary>
        /// Does nothing at zero stock. An infinityBomb character fires without spending stock, so
        /// its button and text are left unchanged.
        /// </summary>
        public void SetBomb()
        {
            if (charaList[nowControllCharaIndex].bombStock <= 0)
            {
                return;
            }

            if (!charaList[nowControllCharaIndex].infinityBomb)
            {
                charaList[nowControllCharaIndex].bombStock--;
                // For example, stock 1 becomes 0 here and the bomb button is disabled.
                shootingManager.inputManager.SetEnableBombButton(charaList[nowControllCharaIndex].bombStock > 0);
                SetBombStockText(charaList[nowControllCharaIndex].bombStock);
            }

            // Configures the single shared bombBullet on every use; its power is truncated to int
            // and it is always penetrating.
            bombBullet.SetBulletSpec((int)charaList[nowControllCharaIndex].bombPowerPoint, 1f,
                true, BulletDirection.None,
                false, 0.5f, 150f);

            charaList[nowControllCharaIndex].SetLimitBreak();

            shootingManager.directingManager.PlaySeBombVoice();
            shootingManager.directingManager.PlaySeBomb(charaConfig.charaConfigList[nowControllCharaIndex].bombSePath);
            StartCoroutine(SetBombArea());
        }

        /// <summary>
        /// Shows the bomb area for config.bombAreaActiveTime seconds, then hides it.
        /// </summary>
        IEnumerator SetBombArea()
        {
            bombArea.gameObject.SetActive(true);
            yield return new WaitForSeconds(shootingManager.config.bombAreaActiveTime);
            bombArea.gameObject.SetActive(false);
        }

        /// <summary>
        /// Without force, refuses while the switch cooldown runs or during the death delay, and
        /// only refreshes the icons. With no character alive, hides the current one and fails. A
        /// forced switch, which SetDeath uses, skips the voice and grants invincibility instead.
        /// </summary>
        public bool ChangeChara(bool forceChange = false)
        {
            int nextCharaIndex = GetNextNumber();
            
            if (!forceChange)
            {
                if (!isChangeOK || nextCharaIndex < 0 || isDeading)
                {
                    ChangeCharaIcon(nowControllCharaIndex);
                    return false;
                }
            }

            if (!GetAllCharaAlive())
            {
                charaList[nowControllCharaIndex].gameObject.SetActive(false);
                return false;
            }

            // The cooldown starts only for a real switch, not when GetNextNumber returned the
            // current index.
            if (nextCharaIndex != nowControllCharaIndex)
            {
                SetChangeCoolTime();
            }
            
            charaList[nowControllCharaIndex].gameObject.SetActive(false);
            // The next character stays hidden once the game has ended.
            charaList[nextCharaIndex].gameObject.SetActive(!shootingManager.isEnd);
            
            charaAnimatorList[nextCharaIndex].SetBool("rest", false);
            if (forceChange)
            {
                charaAnimatorList[nextCharaIndex].SetBool("change", true);
            }
            nowControllCharaIndex = nextCharaIndex;
            shootingManager.inputManager.SetEnableBombButton(charaList[nowControllCharaIndex].bombStock > 0);
            SetAnim("attack_dash", true);
            
            ChangeCharaIcon(nowControllCharaIndex);
            if (!forceChange)
            {
                shootingManager.directingManager.PlaySeChangeVoice();
            }
            else
            {
                // Converts seconds to frames; for example 2 seconds at frameRate 60 gives 120.
                charaList[nowControllCharaIndex].invincibleTime = shootingManager.config.invincibleTime *
                                                                  shootingManager.frameRate;
            }

            // Clears any pending bomb press so that it does not carry over to the new character.
            shootingManager.inputManager.ResetBombInput();
            SetBombStockText(charaList[nowControllCharaIndex].bombStock);

            return true;
        }

        /// <summary>
        /// キャラアイコン変更
        /// </summary>
        /// <param name="target">対象者の番号（０スタート)</param>
        private void ChangeCharaIcon(int target)
        {
            // The icon state comes from nowControllCharaIndex and isAlive, not from target;
            // charaIconList must not be longer than charaList.
            for (int i = 0; i < charaIconList.Count; i++)
            {
                if (nowControllCharaIndex == i)
                {
                    charaIconList[i].SetActiveIcon();
                }
                else if (charaList[i].isAlive)
                {
                    charaIconList[i].SetRestIcon();
                }
                else
                {
                    charaIconList[i].SetUnAliveIcon();
                }
            }
        }

        /// <summary>
        /// Rotates through three characters (0→1→2→0), trying the next one and then the one after
        /// it. A candidate qualifies if it is alive or its revive timer is at or below 0. For
        /// example, from 0 with character 1 waiting 12 seconds and character 2 alive, the result is
        /// 2. If neither qualifies, or the index is above 2, the current index is returned.
        /// </summary>
        private int GetNextNumber()
        {
            int nextCharaIndex = nowControllCharaIndex;
            switch (nowControllCharaIndex)
            {
                case 0:
                    if (charaList[1].isAlive || isAliveList[1] <= 0)
                    {
                        nextCharaIndex = 1;   
                    }
                    else if (charaList[2].isAlive || isAliveList[2] <= 0)
                    {
                        nextCharaIndex = 2;
                    }
                    break;
                case 1:
                    if (charaList[2].isAlive || isAliveList[2] <= 0)
                    {
                        nextCharaIndex = 2;
                    }
                    else if (charaList[0].isAlive || isAliveList[0] <= 0)
                    {
                        nextCharaIndex = 0;   
                    }
                    break;
                case 2:
                    if (charaList[0].isAlive || isAliveList[0] <= 0)
                    {
                        nextCharaIndex = 0;   
                    }
                    else if (charaList[1].isAlive || isAliveList[1] <= 0)
                    {
                        nextCharaIndex = 1;
                    }
                    break;
                    
            }

            return nextCharaIndex;
        }

        private void SetChangeCoolTime()
        {
            StartCoroutine(shootingManager.MethodInterval(() => { isChangeOK = false; }, () => { isChangeOK = true; },
                changeCoolTime));
        }

        private void SetBulletStatus()
        {
            charaBulletInfo.SetShooted();
        }

        /// <summary>
        /// deadCount feeds the perfect-bonus reduction in ShootingScoreManager. Input is locked for
        /// deathTime, and then a forced switch follows.
        /// </summary>
        public void SetDeath(float deathTime)
        {
            deadCount++;
            shootingManager.directingManager.PlaySeDamageVoice();
            isAliveList[nowControllCharaIndex] = RebornTime;
            charaAnimator.SetBool("dead", true);
            charaAnimatorList[nowControllCharaIndex].SetBool("rest", true);
            charaAnimatorList[nowControllCharaIndex].SetBool("change", false);
            StartCoroutine(
                shootingManager.MethodInterval(() => { isDeading = true;}, () => { isDeading = false;
                    ChangeChara(true);
                    }, deathTime));
        }

        public void SetSideMove(bool isLeft)
        {
            if (isDeading)
            {
                StopSideMove();
                return;
            }

            // isLeft true keeps speedPoint's sign and false negates it. For example, speed 5 with
            // shootingLateSpeed 0.5 during the shot cooldown gives 2.5.
            float speed = charaList[nowControllCharaIndex].speedPoint;
            if (!isLeft)
            {
                speed *= -1;
            }

            if (!isShootOK)
            {
                speed *= shootingManager.config.shootingLateSpeed;
            }
            
            // Only x is replaced, so a vertical move set in the same frame is kept.
            charaCurrentObject.velocity = new Vector2(speed, charaCurrentObject.velocity.y);
        }

        /// <summary>
        /// Same scaling as SetSideMove, applied to y only.
        /// </summary>
        public void SetVerticalMove(bool isUp)
        {
            if (isDeading)
            {
                StopVerticalMove();
                return;
            }

            float speed = charaList[nowControllCharaIndex].speedPoint;
            if (!isUp)
            {
                speed *= -1;
            }
            if (!isShootOK)
            {
                speed *= shootingManager.config.shootingLateSpeed;
            }
            
            charaCurrentObject.velocity = new Vector2(charaCurrentObject.velocity.x, speed);
        }

        public void StopSideMove()
        {
            charaCurrentObject.velocity = new Vector2(0,charaCurrentObject.velocity.y);
        }

        public void StopVerticalMove()
        {
            charaCurrentObject.velocity = new Vector2(charaCurrentObject.velocity.x, 0);
        }

        public void SetAnim(string animName,bool isLoop)
        {
            charaList[nowControllCharaIndex].SetAnim(animName, isLoop);
        }

        /// <summary>
        /// True when at least one character is alive.
        /// </summary>
        public bool GetAllCharaAlive()
        {
            return charaList.Any(x => x.isAlive);
        }

        /// <summary>
        /// Adds config.RebornItemValue to every character's bonus, living ones included; the bonus
        /// stays until ResetAddRebornTime clears it.
        /// </summary>
        public void UseRebornItem()
        {
            for (int i = 0; i < rebornTimeText.Count && i < charaList.Count; i++)
            {
                AddRebonrTimeList[i] +=  shootingManager.config.RebornItemValue;
            }
        }
        
        private void Update()
        {
            // While paused or before the start, movement is stopped each frame and the revive
            // timers do not advance.
            if (shootingManager.isPause || !shootingManager.isStart)
            {
                this.StopSideMove();
                this.StopVerticalMove();
                return;
            }

            // 待機時間が0になったら復活させる
            for (int i = 0; i < rebornTimeText.Count && i < charaList.Count; i++)
            {
                // Lowers the timer by one frame's share; at frameRate 60, 30 seconds takes 1800
                // updates.
                isAliveList[i] -= 1f / shootingManager.frameRate;
                if (!charaList[i].isAlive && isAliveList[i] - AddRebonrTimeList[i] > 0)
                {
                    // Shows the remaining whole seconds minus the bonus, plus 1; for example 12.4
                    // left with a bonus of 5 gives 12 - 5 + 1 = 8.
                    rebornTimeText[i].text = $"{(int)isAliveList[i] - AddRebonrTimeList[i] + 1}";
                    // Fill fraction of elapsed time; with config.RebornTime 30, 12.4 left and a
                    // bonus of 5, it is (30 - 12.4 + 5) / 30 ≈ 0.75.
                    charaIconList[i].SetFrameAmount((shootingManager.config.RebornTime - isAliveList[i] + AddRebonrTimeList[i]) /
                                              shootingManager.config.RebornTime);
                }
                else
                {
                    // This branch also runs every frame for living characters, keeping isAlive
                    // true and refreshing their icons.
                    rebornTimeText[i].text = "";
                    charaList[i].isAlive = true;
                    if (i != nowControllCharaIndex)
                    {
                        charaIconList[i].SetRestIcon();
                    }
                    else
                    {
                        charaIconList[i].SetActiveIcon();
                    }
                }
            }
        }

        public void ResetAddRebornTime(int index)
        {
            AddRebonrTimeList[index] = 0;
        }

        public void SetTriggerImage()
        {
            foreach (var chara in charaList)
            {
                chara.SetTriggerImage();
            }
        }

        public void SetBombStockText(int stock)
        {
            bombStockText.text = $"{stock}";
        }
    }
}
