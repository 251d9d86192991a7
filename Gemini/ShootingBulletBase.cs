/*
 * Holds the state and collision rules shared by player and enemy bullets. Spawners call
 * SetManager, then optionally SetBulletSpeed, then SetBulletSpec. SetBulletSpec reads
 * BaseBulletSpeed and, when a particle object exists, the manager's config, and ends with the
 * subclass hook SetBulletOverRideSpec. Trigger callbacks destroy bullets by the tag they hit and
 * award a just-range score when an enemy bullet leaves the character's just area. Subclasses use
 * OffsetYPosition and isRemovePosition in their own per-frame movement.
 */
using UnityEngine;

namespace Gemini
{
    public abstract class ShootingBulletBase : MonoBehaviour
    {
        internal int bulletPower = 5;
        internal float bulletSpeed = 1f;
        public float bulletXSpeed = 1f;
        public float bulletYSpeed = 1f;
        internal float bulletRange = 1f;

        /// <summary>
        /// This is a limit on unpaused frames, compared with saveCount, which grows by one per
        /// moving frame. SetBulletSpec overwrites it, with a default of 150.
        /// </summary>
        internal float deadLine = 300;

        internal float saveCount = 0;

        internal bool isPenetrating = false;
        internal bool isShooted = false;

        private Sprite BulletImage = null;
        /// <summary>
        /// Stays at 0.75 unless SetBulletSpeed runs before SetBulletSpec.
        /// </summary>
        private float BaseBulletSpeed = 0.75f;
        public BulletDirection bulletDirection = BulletDirection.None;
        public bool isFirst = true;

        [SerializeField]
        public ShootingManager shootingManager = null;
        [SerializeField]
        private ShootingBullet shootingBullet = null;
        [SerializeField]
        private ShootingBulletHoming shootingBulletHoming = null;
        public bool isEnemyBullet = false;
        public bool isBomb = false;
        public float baseHomingTime = 0;
        [SerializeField]
        public bool isSameBullet = true;
        [SerializeField]
        public GameObject particleObject = null;
        /// <summary>
        /// Set by subclass setup and added to the local y once, on the first frame.
        /// </summary>
        public float offsetY = 0;

        public const float OffsetBulletY = 200;
        /// <summary>
        /// Local x bound. Enemy bullets are removed at or left of -700, and other non-bomb bullets
        /// at or right of 700.
        /// </summary>
        public const float MaxBulletX = 700;

        /// <summary>
        /// Set on entering the character's just area and cleared when the score is awarded on exit,
        /// so each entry scores at most once.
        /// </summary>
        private bool isJustNow = false;

        public void SetManager(ShootingManager input)
        {
            shootingManager = input;
        }

        public void SetBulletSpeed(float inputSpeed)
        {
            BaseBulletSpeed = inputSpeed;
        }

        /// <summary>
        /// A call needs shootingManager already set whenever particleObject is assigned, because
        /// the particle scale reads its config.
        /// </summary>
        public void SetBulletSpec(int power, float range, bool penetratingFlag, BulletDirection _dicrection, bool enemyBulletFlag = false, float homingTime = 0.5f, float inputSaveTime = 150)
        {
            this.bulletPower = power;
            this.bulletRange = range;
            this.isPenetrating = penetratingFlag;
            this.isEnemyBullet = enemyBulletFlag;
            this.bulletDirection = _dicrection;
            this.deadLine = inputSaveTime;

            // Enemy bullets get a negative speed so, by default, they travel toward negative x.
            this.bulletSpeed = this.isEnemyBullet ? BaseBulletSpeed * -1 : BaseBulletSpeed;
            // These products can be overwritten by the subclass hook called at the end of this
            // method.
            this.bulletXSpeed *= this.bulletSpeed;
            this.bulletYSpeed *= this.bulletSpeed;
            this.baseHomingTime = homingTime;

            if (particleObject != null)
            {
                particleObject.transform.localScale = new Vector3(shootingManager.config.bulletParticleSize, shootingManager.config.bulletParticleSize, shootingManager.config.bulletParticleSize);
            }
            // The range value scales the whole bullet object uniformly, so a range of 2 doubles
            // both its size and its collider.
            SetRange(bulletRange);
            SetBulletOverRideSpec();
        }

        private void SetRange(float rangePoint)
        {
            this.gameObject.transform.localScale = new Vector3(rangePoint, rangePoint, rangePoint);
        }

        public void SetShooted()
        {
            this.isShooted = true;
        }

        private void Update()
        {
            // Unlike the subclass loops, bombs move here and are never removed by age.
            if (shootingManager.isPause) { return; }
            this.gameObject.transform.Translate(bulletXSpeed, bulletYSpeed, 0);
            saveCount++;
            if (saveCount > deadLine && isBomb == false)
            {
                Destroy(this.gameObject);
            }
        }

        void OnTriggerEnter2D(Collider2D triggerObject)
        {
            // A player bullet is destroyed on a monster unless it penetrates, and always on the
            // remove line. Bombs survive every trigger.
            if (!isEnemyBullet)
            {
                // 敵 or 敵の弾に当たった場合
                if ((triggerObject.CompareTag("STGMonster") && !this.isPenetrating)
                    || triggerObject.CompareTag("STGBulletRemoveLine"))
                {
                    if (!isBomb)
                    {
                        Destroy(this.gameObject);
                    }
                }
            }
            else
            {
                // After the game ends, enemy bullets ignore all collisions.
                if (shootingManager.isEnd) { return; }
                // 敵 or 敵の弾に当たった場合
                if (triggerObject.CompareTag("STGChara") && !this.isPenetrating)
                {
                    if (!isBomb)
                    {
                        Destroy(this.gameObject);
                    }
                }
                else if (triggerObject.CompareTag("STGCharaJustArea"))
                {
                    isJustNow = true;
                }
                else if (triggerObject.CompareTag("STGBomb"))
                {
                    if (!isBomb)
                    {
                        Destroy(this.gameObject);
                    }
                }
            }
        }

        void OnTriggerExit2D(Collider2D triggerObject)
        {
            if (shootingManager.isEnd) { return; }
            if (triggerObject.CompareTag("STGCharaJustArea"))
            {
                    // Only enemy bullets that entered the area and have not yet scored add a
                    // just-range score.
                    if (isJustNow && isEnemyBullet)
                    {
                        isJustNow = false;
                        shootingManager.scoreManager.AddJustRangeScore(0);
                    }
            }
        }

        public void OffsetYPosition()
        {
            // Keeps x and z and shifts only y. Calling it twice would apply the offset twice,
            // which is why subclasses gate it with isFirst.
            this.transform.localPosition = new Vector3(this.transform.GetLocalX(), this.transform.GetLocalY() + offsetY, this.transform.GetLocalZ());
        }

        public bool isRemovePosition()
        {
            var shouldRemove = false;
            // Bombs are never removed by position.
            if (isEnemyBullet && !isBomb)
            {
                shouldRemove = this.gameObject.transform.GetLocalX() <= MaxBulletX * -1;
            }
            else if (!isBomb)
            {
                shouldRemove = this.gameObject.transform.GetLocalX() >= MaxBulletX;
            }
            return shouldRemove;
        }

        public virtual void SetBulletOverRideSpec() { }
    }
}
