/*
 * The player-side character in the shooting mode. Init loads its stats by character id from the
 * data accessor, then builds its visuals. The visuals are either Spine skeletons for a normal and
 * a limit-break form, or a static image when one is assigned. Enemy bullets and monsters that
 * touch it subtract their power from Hp, and when Hp reaches 0 the death is passed to the player
 * manager. It also picks the bullet prefab the character fires and counts down an invincibility
 * window on each unpaused frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Gemini.Resource;
using Spine.Unity;
using System;

namespace Gemini
{
    public class ShootingChara : MonoBehaviour
    {
        [SerializeField]
        public ShootingPlayerManager playerManager = null;
        [SerializeField]
        public ShootingDataAccesser dataAccesser = null;
        /// <summary>
        /// Replaced in SetUseBullet with the basic or the homing prefab, so any inspector value is
        /// overwritten during Init.
        /// </summary>
        [SerializeField]
        public GameObject playerBullet = null;
        [SerializeField]
        public GameObject playerBasicBullet = null;
        [SerializeField]
        public GameObject playerHomingBullet = null;

        [SerializeField]
        public GameObject playerBomb = null;

        [SerializeField]
		private GameObject charaObject = null;
		[SerializeField]
		private SkeletonGraphic skeletonGraphic = null;
		[SerializeField]
		private GameObject charaGodObject = null;
		[SerializeField]
		private SkeletonGraphic skeletonGodGraphic = null;
		[SerializeField]
		private Image charaImage = null;
        [SerializeField]
        private ParticleSystem bombParticle = null;
        [SerializeField]
        private Image triggerImage = null;
        [SerializeField]
        private CapsuleCollider2D damageArea = null;
        [SerializeField]
        private CapsuleCollider2D justArea = null;

        public CapsuleCollider2D DamageAreaCollider { get { return damageArea; } }

        internal BulletType buttleType = BulletType.Standerd;
        internal bool isPenetrating = false;
        /// <summary>
        /// Any value above 0 makes the character fire the homing bullet.
        /// </summary>
        internal float homingTime = 00;
        internal bool infinityBomb = false;

        public bool isLimitBreak = false;
        /// <summary>
        /// Decremented by 1 per unpaused Update, so it counts frames, and any positive value blocks
        /// all damage.
        /// </summary>
        public float invincibleTime = 0.0f;

        private const string ObjectTagBullet = "STGMonsterBullet";
        private const int DeadLineHp = 0;
        private const float FadeTime = 0.5f;
        private const string AnimNameDeath = "death";
        private const string AnimNameDemage = "damage";

        internal int charaId = 1; // キャラID

        // キャラクター基礎ステータス
        internal long unitId = 5001010300;      // ユニットID
        internal int Hp = 1;                    // HP
        internal bool isAlive = true;           // 生存判定
        internal int powerPoint = 1;            // パワー
        internal float rangePoint = 1f;         // 範囲
        internal float speedPoint = 1f;         // 速度
        internal float shootCoolTime = 1f;      // 攻撃インターバル秒
        internal float deadXRange = 1f;         // 当たり判定X
        internal float deadYRange = 1f;         // 当たり判定Y
        internal float justRange = 1f;          // ジャストガード範囲
        internal float bombChargeTime = 3f;     // ボム待機時間
        internal float bombPowerPoint = 5f;     // ボムパワー

        internal int bombStock = 1;           // ボムストック
        /// <summary>
        /// Holds the Unix epoch until SetDeath records the local time of death.
        /// </summary>
        public DateTime deadTime = new DateTime(1970, 1, 1);     // 撃沈した時間

        public IEnumerator Init(int newCharaId)
        {
            charaId = newCharaId;
            // Data must load first, because the graphics step uses the unitId copied there.
            yield return StartCoroutine(InitCharaData());
            yield return StartCoroutine(InitCharaGraph());
            yield return null;
        }

        private IEnumerator InitCharaData()
        {
            // The accessor returns a ShootingChara used only as a value holder. Its hit-box size
            // goes to the collider and trigger image, not to this object's deadXRange and
            // deadYRange fields.
            ShootingChara sChara = this.dataAccesser.GetCharaData(this.charaId);
            this.unitId = sChara.unitId;
            this.Hp = sChara.Hp;
            this.isAlive = true;
            this.powerPoint = sChara.powerPoint;
            this.rangePoint = sChara.rangePoint;
            this.speedPoint = sChara.speedPoint;
            this.shootCoolTime = sChara.shootCoolTime;
            this.buttleType = sChara.buttleType;
            this.isPenetrating = sChara.isPenetrating;
            this.homingTime = sChara.homingTime;
            this.justRange = sChara.justRange;
            this.bombStock = sChara.bombStock;
            this.bombPowerPoint = sChara.bombPowerPoint;
            this.bombChargeTime = sChara.bombChargeTime;
            this.damageArea.direction = CapsuleDirection2D.Vertical;
            this.damageArea.size = new Vector2(sChara.deadXRange, sChara.deadYRange);
            this.triggerImage.rectTransform.SetWidth(sChara.deadXRange);
            this.triggerImage.rectTransform.SetHeight(sChara.deadYRange);
            // Zero scale hides the hit-box image until SetTriggerImage restores it.
            this.triggerImage.transform.localScale = new Vector3(0, 0, 0);
			// Runs after homingTime is copied, so the prefab choice reflects the loaded data.
			SetUseBullet();
			yield return null;
		}

		private IEnumerator InitCharaGraph()
		{
			if (charaImage == null)
			{
				// Both Spine loads start together. Each completion callback adds one, and the loop
				// waits until both have reported.
				var finishCount = 0;
				StartCoroutine(SpineAnimationManager.Instance.LoadUnitAnimationCoroutine(unitId, (int)UnitAnimeType.CharaOnly, result =>
				{
					charaObject = result;
				}
				, () =>{finishCount++;}));
				StartCoroutine(SpineAnimationManager.Instance.LoadUnitAnimationCoroutine(unitId, (int)UnitAnimeType.LimitOver, result =>
				{
					charaGodObject = result;
				}
				, () => { finishCount++; }));
				while(finishCount < 2) {
					yield return null;
				}
                var ske = charaObject.GetComponent<SkeletonAnimation>();
				// Copies the skeleton data into the UI graphic and starts the looping stand pose.
				// Update(0) and UpdateMesh draw that pose immediately instead of on the next
				// frame.
				this.skeletonGraphic.skeletonDataAsset = ske.SkeletonDataAsset;
				this.skeletonGraphic.Initialize(true);
				this.skeletonGraphic.AnimationState.SetAnimation(0, "stand", true);
				this.skeletonGraphic.Update(0);
				this.skeletonGraphic.UpdateMesh();

				var skeGod = charaGodObject.GetComponent<SkeletonAnimation>();
				this.skeletonGodGraphic.skeletonDataAsset = skeGod.SkeletonDataAsset;
				this.skeletonGodGraphic.Initialize(true);
				this.skeletonGodGraphic.AnimationState.SetAnimation(0, "stand", true);
				this.skeletonGodGraphic.Update(0);
				this.skeletonGodGraphic.UpdateMesh();
				// The limit-break form is built but stays hidden until SetLimitBreak.
				this.charaGodObject.gameObject.SetActive(false);
				this.skeletonGodGraphic.gameObject.SetActive(false);
			} else {
				// With a static image, both skeleton forms are hidden and never built.
				this.charaImage.gameObject.SetActive(true);
				charaObject.gameObject.SetActive(false);
				this.skeletonGraphic.gameObject.SetActive(false);
				this.charaGodObject.gameObject.SetActive(false);
				this.skeletonGodGraphic.gameObject.SetActive(false);
			}

			yield return null;
		}

        /// <summary>
        /// Switches the visible skeleton to the limit-break form and starts a looping attack_dash.
        /// The static-image variant only sets the flag and plays the particle.
        /// </summary>
        public void SetLimitBreak()
        {
			if (charaImage == null)
			{
				charaObject.gameObject.SetActive(false);
				this.skeletonGraphic.gameObject.SetActive(false);
				this.charaGodObject.gameObject.SetActive(true);
				this.skeletonGodGraphic.gameObject.SetActive(true);
				playerManager.SetAnim("attack_dash", true);
			}
			
            this.isLimitBreak = true;
            this.bombParticle.gameObject.SetActive(true);
            this.bombParticle.Play();
        }

        void OnTriggerEnter2D(Collider2D triggerObject)
        {
            // 生存確認
            if (!this.isAlive || playerManager.shootingManager.isEnd || this.invincibleTime > 0)
            {
                return;
            }
            if (triggerObject.CompareTag(ObjectTagBullet))
            {
                var bullet = triggerObject.GetComponent<ShootingBulletBase>();
                // Hp can go below zero. For example, Hp 8 hit by power 5 drops to 3 and survives,
                // and a second hit drops it to -2, which counts as death.
                this.Hp = this.Hp - bullet.bulletPower;
                if (this.Hp <= DeadLineHp)
                {
                    // メンバー死亡
                    SetDeath();
                }
                else
                {
                    StartCoroutine(SetDamage());
                }
            }
            // A monster body deals damage equal to its powerPoint, the same way a bullet does.
            if (triggerObject.CompareTag("STGMonster"))
            {
                var monster = triggerObject.GetComponent<ShootingMonster>();
                this.Hp = this.Hp - monster.powerPoint;
                if (this.Hp <= DeadLineHp)
                {
                    // メンバー死亡
                    SetDeath();
                }
                else
                {
                    StartCoroutine(SetDamage());
                }
            }
        }

        public void SetDeath()
        {
            // Clearing isAlive first makes later triggers return early, so death is handled once.
            this.isAlive = false;
            this.deadTime = DateTime.Now;
            // Resets the reborn timer for the manager's currently controlled index, not for a
            // stored index of this character.
            this.playerManager.ResetAddRebornTime(playerManager.nowControllCharaIndex);
            // The damage animation plays once, without looping, as the death visual.
            SetAnim(AnimNameDemage, false);
            playerManager.SetDeath(0.5f);
        }

        private void Update()
        {
            if (playerManager.shootingManager.isPause) { return; }
            if (invincibleTime > 0)
            {
                invincibleTime--;
            }
        }

        public IEnumerator SetDamage()
        {
            yield return null;
        }

        /// <summary>
        /// Chooses the form by whether the normal skeleton is active, then reinitializes that
        /// graphic from its data asset before setting the animation. It does nothing when a static
        /// image is used.
        /// </summary>
        public void SetAnim(string animationName, bool isLoop = true)
		{
			if (charaImage == null)
			{
                SkeletonGraphic currentGraph = null;
				SkeletonAnimation currentAnim = null;
				if (skeletonGraphic.gameObject.activeSelf)
				{
					currentAnim = charaObject.GetComponent<SkeletonAnimation>();
                    currentGraph = this.skeletonGraphic;
				}
				else
                {
                    currentAnim = charaGodObject.GetComponent<SkeletonAnimation>();
                   	currentGraph = this.skeletonGodGraphic;
				}
				currentGraph.skeletonDataAsset = currentAnim.SkeletonDataAsset;

				currentGraph.Initialize(true);
				currentGraph.AnimationState.SetAnimation(0, animationName, isLoop);
				currentGraph.Update(0);
				currentGraph.UpdateMesh();

				currentGraph.gameObject.SetActive(true);
			}
		}

        private void SetUseBullet()
        {
            // Zero or negative homing time falls back to the basic bullet.
            if (homingTime > 0)
            {
                this.playerBullet = this.playerHomingBullet;
            }
            else
            {
                this.playerBullet = this.playerBasicBullet;
            }
        }

        public void SetTriggerImage()
        {
            this.triggerImage.transform.localScale = new Vector3(1, 1, 1);
        }
    }
}
