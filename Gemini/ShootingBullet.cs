/*
 * A straight-moving bullet. SetBulletOverRideSpec runs at the end of the base SetBulletSpec and
 * turns bulletDirection into per-frame x and y steps. Update then moves the bullet by those steps
 * on each unpaused frame and applies the vertical offset once. It destroys the bullet when its
 * frame count passes deadLine or it crosses the x limit.
 */
using UnityEngine;

namespace Gemini
{
    public class ShootingBullet : ShootingBulletBase
    {
        public override void SetBulletOverRideSpec()
        {
            float xDir = 0;
            float yDir = 0;
            // Resetting to 1 discards the multiplication the base SetBulletSpec already did, so
            // the final steps depend only on the direction table and bulletSpeed.
            bulletXSpeed = 1;
            bulletYSpeed = 1;

            // The eight compass directions clear this flag, while the offset cases and the default
            // keep it set.
            bool keepSpeedSign = true;

            switch (bulletDirection)
            {
                case BulletDirection.Up:
                    xDir = 0.0f;
                    yDir = -0.5f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.UpRight:
                    xDir = 0.5f;
                    yDir = -0.5f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.Right:
                    xDir = 0.5f;
                    yDir = 0.0f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.DownRight:
                    xDir = 0.5f;
                    yDir = 0.5f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.Down:
                    xDir = 0.0f;
                    yDir = 0.5f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.DownLeft:
                    xDir = -0.5f;
                    yDir = 0.5f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.Left:
                    xDir = -0.5f;
                    yDir = 0.0f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.UpLeft:
                    xDir = -0.5f;
                    yDir = -0.5f;
                    keepSpeedSign = false;
                    break;

                case BulletDirection.OffsetTop:
                    xDir = 0.5f;
                    yDir = 0.0f;
                    // offsetY is applied once, on the first unpaused Update, through
                    // OffsetYPosition, shifting the spawn point up by 200.
                    offsetY = 200;
                    keepSpeedSign = true;
                    break;

                case BulletDirection.OffsetDown:
                    xDir = 0.5f;
                    yDir = 0.0f;
                    offsetY = -200;
                    keepSpeedSign = true;
                    break;

                case BulletDirection.OffsetCenter:
                    xDir = 0.5f;
                    yDir = 0.0f;
                    offsetY = 0;
                    keepSpeedSign = true;
                    break;

                default:
                    xDir = 0.5f;
                    yDir = 0.0f;
                    keepSpeedSign = true;
                    break;
            }

            // SetBulletSpec already made bulletSpeed negative for enemy bullets. The compass cases
            // flip it back, so the table alone sets the heading. The others keep it negative and
            // travel toward negative x. For example, with a base of 0.75, an enemy Right bullet
            // steps +0.375 in x per frame, while an enemy OffsetTop bullet steps -0.375.
            if (isEnemyBullet)
            {
                bulletSpeed = keepSpeedSign ? bulletSpeed : bulletSpeed * -1;
            }

            bulletXSpeed *= xDir * bulletSpeed;
            bulletYSpeed *= yDir * bulletSpeed;
        }

        private void Update()
        {
            if (shootingManager.isPause) { return; }
            // The offset is applied here rather than in setup, so it happens after the spawner has
            // placed the bullet.
            if (isFirst)
            {
                isFirst = false;
                OffsetYPosition();
            }
            // A bomb neither moves nor ages here, and isRemovePosition is false for bombs, so this
            // Update never destroys a bomb unless saveCount already exceeds deadLine.
            if (!isBomb)
            {
                gameObject.transform.Translate(bulletXSpeed, bulletYSpeed, 0);
                saveCount++;
            }
            if (saveCount > deadLine || this.isRemovePosition())
            {
                Destroy(this.gameObject);
            }
        }
    }
}
