/*
 * A bullet that steers toward a target. Enemy bullets aim at the controlled character's damage
 * collider, and player bullets at the monster nearest that collider. Each unpaused frame, it may
 * rotate toward the target and then moves forward along its own rotated x axis by speed. Turning
 * is allowed only while frameCount is at most MaxHomingFrame, which comes from baseHomingTime. The
 * direction value only chooses a starting y offset.
 */
using UnityEngine;

namespace Gemini
{
    public class ShootingBulletHoming : ShootingBulletBase
    {
        public float speed = 0.5f;
        private float startY;
        private float targetY;
        private float frameCount;
        private float maxFrequencyAngle = 360f;
        private float MaxHomingFrame = 1f;
        private float SmallOffsetBulletY = 100;

        public override void SetBulletOverRideSpec()
        {
            // baseHomingTime is set in SetBulletSpec just before this hook, but the limit is
            // compared with a frame count. With the default of 0.5, only frame 0 can turn.
            MaxHomingFrame = this.baseHomingTime;

            switch (bulletDirection)
            {
                case BulletDirection.Up:
                case BulletDirection.UpRight:
                case BulletDirection.UpLeft:
                    // The vertical and diagonal directions start the bullet 100 above or below the
                    // spawn point. Right, Left and unknown values keep the current offset.
                    offsetY = SmallOffsetBulletY;
                    break;
                case BulletDirection.DownRight:
                case BulletDirection.Down:
                case BulletDirection.DownLeft:
                    offsetY = SmallOffsetBulletY * -1;
                    break;
                case BulletDirection.OffsetTop:
                    offsetY = 200;
                    break;
                case BulletDirection.OffsetDown:
                    offsetY = -200;
                    break;
                case BulletDirection.OffsetCenter:
                    offsetY = 0;
                    break;
                case BulletDirection.Right:
                case BulletDirection.Left:
                default:
                    break;
            }
            return;
        }

        public void CalcHoming()
        {
            // Both colliders must exist for any turn, even for enemy bullets, which aim only at
            // the player.
            var playerCollider = shootingManager.playerManager.NowControllChara?.DamageAreaCollider;
            var monsterCollider = shootingManager.monsterManager.GetNearMonster(playerCollider?.transform)?.Collider;

            if (playerCollider != null && monsterCollider != null)
            {
                Vector2 diff = (isEnemyBullet ? playerCollider : monsterCollider).bounds.center - transform.position;
                Vector3 currDir = transform.eulerAngles;

                float targetAngle = Mathf.Atan2(diff.y, diff.x);
                float currentAngle = currDir.z * Mathf.Deg2Rad;

                Vector3 currDirV3 = new Vector3(Mathf.Cos(currentAngle), Mathf.Sin(currentAngle));
                // This is the unsigned angle between the current facing and the target, and IsCCw
                // supplies the turn direction.
                float deg = Vector3.Angle(currDirV3, diff.normalized) * Mathf.Deg2Rad;

                if (frameCount <= MaxHomingFrame)
                {
                    if (targetAngle != currentAngle)
                    {
                        float deltaAngle = ((IsCCw(currDirV3.normalized, diff.normalized) ? deg : -deg) * Mathf.Rad2Deg);
                        // Vector3.Angle returns at most 180 degrees, so with a limit of 360 the
                        // rotation always snaps straight to the target angle.
                        var isFrequency = Mathf.Abs(deltaAngle) > this.maxFrequencyAngle;
                        var frequencyDir = Mathf.Sign(deltaAngle);
                        currDir.z = isFrequency ? (currDir.z + this.maxFrequencyAngle * frequencyDir) : (targetAngle * Mathf.Rad2Deg);

                        transform.rotation = Quaternion.Euler(currDir);
                    }
                }
            }
        }

        /// <summary>
        /// A positive 2D cross product means b lies counterclockwise of a. Parallel vectors give 0
        /// and count as clockwise.
        /// </summary>
        public bool IsCCw(Vector2 a, Vector2 b)
        {
            if (Cross(a, b) > 0)
            {
                return true;
            }
            return false;
        }

        public float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        private void Update()
        {
            if (shootingManager.isPause) { return; }
            if (isFirst)
            {
                isFirst = false;
                OffsetYPosition();
            }
            CalcHoming();
            // Translate uses local space by default, so the bullet advances along the direction
            // CalcHoming rotated it to.
            gameObject.transform.Translate(Vector3.right * speed);
            saveCount++;
            if (saveCount > deadLine || this.isRemovePosition())
            {
                Destroy(this.gameObject);
            }
            // Counting after steering means the first frame is frame 0.
            frameCount++;
        }
    }
}
