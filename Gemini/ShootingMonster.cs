/*
 * Drives one enemy in the shooting stage. The manager builds a template with SetEnemyData and
 * SetEnemyGraph, clones it and calls Spawn. From then on, Update moves the clone left each frame,
 * fires bullets from moveList bands keyed to the current HP percentage, and latches whether the
 * monster has entered the visible canvas. Monsters with positionMoveList entries act as bosses:
 * they walk to a fixed x position, then hand movement to motionAnim, whose bool flags change with
 * HP on damage or on pause release. Bullet or bomb triggers subtract HP, throttled by isDamaging.
 * Reaching zero scores, rolls a drop and destroys the object after a fade, while touching the area
 * line removes it without scoring.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Gemini
{
    /// <summary>
    /// シューティングモンスターの挙動クラスです
    /// </summary>
    public class ShootingMonster : MonoBehaviour
    {
        /// <summary>
        /// モンスターオブジェクトのクラス
        /// </summary>
        private RectTransform rect;
        /// <summary>
        /// シューティングマネージャー
        /// </summary>
        [SerializeField] private ShootingManager shootingManager;
        /// <summary>
        /// シューティングモンスターマネージャー
        /// </summary>
        [SerializeField] public ShootingMonsterManager monsterManager;
        /// <summary>
        /// シューティングデータアクセス
        /// </summary>
        [SerializeField] public ShootingDataAccesser dataAccesser;
        /// <summary>
        /// モンスターのタイプ
        /// </summary>
        public STGMonsterType monsterType;
        /// <summary>
        /// モンスターの画像
        /// </summary>
        [SerializeField] public ShootingMonsterGraphic monsterGraphic;
        /// <summary>
        /// アイテムプレハブ
        /// </summary>
        [SerializeField] public GameObject stgItem;
        /// <summary>
        /// アニメーター
        /// </summary>
        [SerializeField] public Animator anim;
        /// <summary>
        /// アニメーター
        /// </summary>
        [SerializeField] public Animator motionAnim;
        /// <summary>
        /// 自機の弾オブジェクト
        /// </summary>
        private const string ObjectTagBullet = "STGBullet";
        /// <summary>
        /// エリア判定オブジェクト
        /// </summary>
        private const string ObjectTagAreaLine = "STGAreaLine";
        /// <summary>
        /// 死ぬ死に用のライン
        /// </summary>
        private const int DeadLineHp = 0;
        /// <summary>
        /// フェード時間
        /// </summary>
        private const float FadeTime = 1.5f;
        /// <summary>
        /// 死亡アニメーション名
        /// </summary>
        private const string AnimNameDeath = "death";
        /// <summary>
        /// ダメージモーション名
        /// </summary>
        private const string AnimNameDemage = "damage";
        /// <summary>
        /// 画像オブジェクト
        /// </summary>
        [SerializeField] private GameObject charaObject;
        /// <summary>
        /// 画像オブジェクト
        /// </summary>
        [SerializeField] private SkeletonGraphic skeletonGraphic;
        /// <summary>
        /// リジッドボディ
        /// </summary>
        private Rigidbody2D thisRigidbody;
        /// <summary>
        /// 射撃中フラグ
        /// </summary>
        private bool nowShoting;
        /// <summary>
        /// 発射位置のオフセット Y方向
        /// </summary>
        private const float BulletOffsetY = 0f;
        /// <summary>
        /// モンスター弾オブジェクト
        /// </summary>
        [SerializeField] private GameObject monsterBullet;
        /// <summary>
        /// モンスター追尾弾オブジェクト
        /// </summary>
        [SerializeField] private GameObject monsterHomingBullet;
        /// <summary>
        /// バレットキャンバス
        /// </summary>
        [SerializeField] private GameObject bulletCanvas;
        /// <summary>
        /// 当たり判定用コライダー
        /// </summary>
        [SerializeField] private CapsuleCollider2D capsuleCollider2D;
        /// <summary>
        /// プレハブの当たり判定を使うかどうか
        /// </summary>
        [SerializeField] public bool isUsePrefabCollider;
        /// <summary>
        /// モンスター番号
        /// </summary>
        public int myIndex;
        /// <summary>
        /// 画像番号
        /// </summary>
        public int resourceIndex;
        /// <summary>
        /// モンスターのバレットの種類
        /// </summary>
        public BulletType buttleType;
        /// <summary>
        /// 画像表示フラグ
        /// </summary>
        [SerializeField] public bool isImageFix = true;
        #region インスペクター
        /// <summary>
        /// モンスターID
        /// </summary>
        [Header("パラメーター")] public long stgMonsterId = 1;
        /// <summary>
        /// モンスターの画像ID
        /// </summary>
        public string resourceId = "10026";
        /// <summary>
        /// モンスターの画像タイプ
        /// </summary>
        public bool isSprite = true;
        /// <summary>
        /// モンスターの体力
        /// </summary>
        public long Hp = 5;
        /// <summary>
        /// モンスターの最大体力
        /// </summary>
        public long MaxHp = 5;
        /// <summary>
        /// モンスターの生存フラグ
        /// </summary>
        private bool isAlive = true;
        /// <summary>
        /// モンスターの攻撃力
        /// </summary>
        public int powerPoint = 1;
        /// <summary>
        /// モンスターの射程
        /// </summary>
        public int rangePoint = 1;
        /// <summary>
        /// モンスターの速度
        /// </summary>
        public float speedPoint = 0.075f;
        /// <summary>
        /// モンスターの射撃間隔
        /// </summary>
        public float shootCoolTime = 5f;
        /// <summary>
        /// モンスターのバレットの向き
        /// </summary>
        public BulletDirection buttleDirection = BulletDirection.Left;
        /// <summary>
        /// モンスターの横判定幅
        /// </summary>
        public float deadXRange = 55;
        /// <summary>
        /// モンスターの縦判定幅
        /// </summary>
        public float deadYRange = 55;
        /// <summary>
        /// モンスターの画像サイズ
        /// </summary>
        [SerializeField] public float resourceSize = 1;
        /// <summary>
        /// 射撃間隔（秒）
        /// </summary>
        public float shootChunk = 1f;
        /// <summary>
        /// 討伐時のスコア
        /// </summary>
        public long killedScore = 100;
        /// <summary>
        /// 行動パターンリスト
        /// </summary>
        [SerializeField] public List<STGMonsterMove> moveList = new List<STGMonsterMove>();
        /// <summary>
        /// ポジション移動リスト
        /// </summary>
        [SerializeField]  public List<STGMonsterPositionMove> positionMoveList = new List<STGMonsterPositionMove>();
        /// <summary>
        /// ドロップアイテム情報
        /// </summary>
        public STGMonsterDrpo monsterDrops = new STGMonsterDrpo();
        #endregion
        /// <summary>
        /// コライダー
        /// </summary>
        public CapsuleCollider2D Collider => capsuleCollider2D;

        /// <summary>
        /// 現在の生死情報
        /// </summary>
        public bool IsAlive => isAlive;
        /// <summary>
        /// 弾の貫通フラグ
        /// </summary>
        public bool isPenetrating;
        /// <summary>
        /// 追尾弾の継続時間
        /// </summary>
        public float homingTime;
        /// <summary>
        /// デバック時用のヒットエリアのオフセット位置
        /// </summary>
        [SerializeField] public float deadXOffset;
        /// <summary>
        /// デバック時用のヒットエリアのオフセット位置
        /// </summary>
        [SerializeField] public float deadYOffset;
        /// <summary>
        /// ボス判定
        /// </summary>
        public bool isBoss;
        /// <summary>
        /// ダメージ中
        /// </summary>
        public bool isDamaging;
        /// <summary>
        /// ダメージ間隔(秒)
        /// </summary>
        const float DamageChunkTime = 0.25f;
        /// <summary>
        /// 上下に動く
        /// </summary>
        public bool isMoveUp = true;
        /// <summary>
        /// 探知範囲内
        /// </summary>
        public bool InRange => inRange;
        /// <summary>
        /// 生成完了
        /// </summary>
        public bool isSpawned = false;
        /// <summary>
        /// 探知範囲内
        /// </summary>
        private bool inRange;
        /// <summary>
        /// 攻撃許可フラグ
        /// </summary>
        public bool isAllowAttack = true;
        /// <summary>
        /// スポーン完了時間
        /// </summary>
        internal float spawnCompleteTime = 0;
        /// <summary>
        /// ターゲットゲームスピード
        /// </summary>
        private float targetMotionSpeed;
        /// <summary>
        /// ボスの座標
        /// </summary>
        const float BossXPosition = -300;
        /// <summary>
        /// ボスの上限値
        /// </summary>
        const float BossYPosTopLimit = 175;
        /// <summary>
        /// ボスの下限値
        /// </summary>
        const float BossYPosBottomLimit = -175;
        /// <summary>
        /// 動作初期化完了フラグ
        /// </summary>
        private bool isMotionInited;

        /// <summary>
        /// Caches the Rigidbody2D that SetDeath later switches off, so a dying monster stops taking
        /// part in physics and trigger contacts.
        /// </summary>
        public void Start()
        {
            thisRigidbody = this.gameObject.GetComponent<Rigidbody2D>();
        }
        /// <summary>
        /// 当たり判定スポーンする
        /// </summary>
        public void Spawn()
        {
            // Marks the clone live so Update starts moving and shooting it; the manager calls this
            // right after Instantiate, before parenting and placing the clone.
            this.isSpawned = true;
            // The configured spawn time is multiplied by 60 and then decremented once per unpaused
            // Update, so it works as a frame countdown; while it stays above zero,
            // OnTriggerEnter2D ignores every contact. Example: a config value of 0.5 gives 30
            // Updates of immunity.
            spawnCompleteTime = monsterManager.shootingManager.config.MonsterSpawnCompleteTime * 60f;
        }
        /// <summary>
        /// データをプリロードする
        /// </summary>
        /// <param name="inputData">インプットデータ</param>
        /// <param name="inputIndex">モンスター番号</param>
        public void SetEnemyData(ShootingMonster inputData, int inputIndex, bool isBossFlag)
        {
            //データを外部から注入
            this.stgMonsterId = inputData.stgMonsterId;
            this.resourceId = inputData.resourceId;
            this.isSprite = inputData.isSprite;
            this.Hp = inputData.Hp;
            // MaxHp is reset to the copied Hp, so the clone starts full and the HP percentage used
            // by SetShooting and UpdateBossAnim begins at 100.
            this.MaxHp = this.Hp;
            this.powerPoint = inputData.powerPoint;
            this.rangePoint = inputData.rangePoint;
            this.speedPoint = inputData.speedPoint;
            this.shootCoolTime = inputData.shootCoolTime;
            // Bullet type and direction are fixed here whatever the template holds; the type and
            // direction of each shot come from its moveList entry in SetShooting instead.
            this.buttleType = BulletType.normal;
            this.buttleDirection = BulletDirection.None;
            this.isPenetrating = inputData.isPenetrating;
            this.homingTime = inputData.homingTime;
            this.deadXRange = inputData.deadXRange;
            this.deadYRange = inputData.deadYRange;
            this.isBoss = isBossFlag;
            this.killedScore = inputData.killedScore;
            // Assigning the list shares the same reference with inputData, so the sort below also
            // reorders the source monster's list.
            this.moveList = inputData.moveList;
            // Sorted by runLine in descending order, so SetShooting visits the full-HP bands
            // first; e.g. runLine values 50, 100, 80 become 100, 80, 50.
            this.moveList.Sort((x, y) => y.runLine.CompareTo(x.runLine));
            this.positionMoveList = inputData.positionMoveList;
            this.shootChunk = inputData.shootChunk;
            this.monsterDrops = inputData.monsterDrops;
            this.resourceSize = inputData.resourceSize;
            // Must run after deadXRange and deadYRange are copied, since the collider size is
            // taken from them.
            SetRadius();
            this.myIndex = inputIndex;
            // motionAnim stays off until BossMove brings a boss to its x position and enables it,
            // so the animator cannot move the monster during its approach.
            this.motionAnim.enabled = false;
        }
        /// <summary>
        /// モンスターのグラフィックをセットする
        /// </summary>
        /// <returns>IEnumerator</returns>
        public IEnumerator SetEnemyGraph()
        {
            // Hands the resource id, monster type, fixed-image flag and size to the graphic
            // component; the manager starts this for each template right after SetEnemyData.
            yield return monsterGraphic.InitMonsterGraph(resourceId, monsterType, isImageFix, resourceSize);
        }
        #region 判定設定
        /// <summary>
        /// 判定範囲を設定する
        /// </summary>
        private void SetRadius()
        {
            // The capsule is oriented along its longer side; e.g. deadXRange 80 and deadYRange 55
            // give Horizontal. When both are equal, neither branch runs and the prefab's own
            // direction is kept.
            if(deadXRange > deadYRange)
            {
                capsuleCollider2D.direction = CapsuleDirection2D.Horizontal;
            }
            else if(deadXRange < deadYRange)
            {
                capsuleCollider2D.direction = CapsuleDirection2D.Vertical;
            }
            // With isUsePrefabCollider set, the size and offset authored on the prefab are kept,
            // and only the direction above may change.
            if (!isUsePrefabCollider)
            {
                capsuleCollider2D.size = new Vector2(deadXRange, deadYRange);
                capsuleCollider2D.offset = new Vector2(deadXOffset, deadYOffset);
            }
        }
        #endregion
        private void Update()
        {
            // Checked before the spawn and pause gate, so range is tracked even while paused. Once
            // true it is never recomputed, which makes InRange a latch that GetNearMonster relies
            // on.
            if (!inRange)
            {
                inRange = IsInRange();
            }

            // Unspawned templates, dead monsters and a paused game neither count down, move nor
            // shoot.
            if (!isSpawned || !isAlive || shootingManager.isPause)
            {
                return;
            }

            // Counts down the spawn immunity set in Spawn, one step per Update.
            spawnCompleteTime--;

            // A new SetMoving coroutine is started every frame; each one performs a single
            // movement step and ends after its yield.
            StartCoroutine(SetMoving());

            // nowShoting is held true by the cooldown started in SetShooting, so a volley fires at
            // most once per shootChunk interval; SetMoveLock stops shooting entirely while
            // movement goes on.
            if (!nowShoting && isAllowAttack)
            {
                SetShooting();
            }
        }

        /// <summary>
        /// ポーズ
        /// </summary>
        public void SetPause()
        {
            // Saves the current speed so UnLockPause can restore it. SetPause must run first, or
            // the restore uses the default of zero.
            targetMotionSpeed = motionAnim.speed;
            motionAnim.speed = 0f;
        }
        /// <summary>
        /// ポーズ解除
        /// </summary>
        public void UnLockPause()
        {
            // Restores the saved speed; UpdateBossAnim may then overwrite it with the moveSpeed of
            // the band matching the current HP.
            motionAnim.speed = targetMotionSpeed;
            //ボスならアニメを再設定
            UpdateBossAnim();
        }

        /// <summary>
        /// 探知範囲内かどうか
        /// </summary>
        /// <returns></returns>
        public bool IsInRange()
        {
            // Tests the collider's bounds.min point against the four world corners of the
            // manager's canvas. GetWorldCorners stores those corners as bottom-left, top-left,
            // top-right and bottom-right, and the monster counts as in range only when the point
            // lies strictly inside all four. Until the manager's Init fills the corners they are
            // zero vectors, and the test is false.
            if (capsuleCollider2D != null)
            {
                var bounds = capsuleCollider2D.bounds;
                var objectBound = bounds.min;
                return monsterManager.CanvasCorners[0].x < objectBound.x && monsterManager.CanvasCorners[0].y < objectBound.y &&
                    monsterManager.CanvasCorners[1].x < objectBound.x && monsterManager.CanvasCorners[1].y > objectBound.y &&
                    monsterManager.CanvasCorners[2].x > objectBound.x && monsterManager.CanvasCorners[2].y > objectBound.y &&
                    monsterManager.CanvasCorners[3].x > objectBound.x && monsterManager.CanvasCorners[3].y < objectBound.y;
            }
            // Without a collider the monster never counts as in range, so GetNearMonster never
            // picks it.
            return false;
        }

        /// <summary>
        /// 移動処理
        /// </summary>
        public IEnumerator SetMoving()
        {
            // Monsters without position moves drift left by speedPoint per frame; any entry in
            // positionMoveList switches to boss movement.
            if (!positionMoveList.Any())
            {
                // Translate uses the object's own space by default, so the step follows the
                // monster's local x axis.
                this.transform.Translate(1 * -this.speedPoint, 0, 0);
            }
            else
            {
                StartCoroutine(BossMove());
            }
            yield return null;
        }

        /// <summary>
        /// ボスの移動挙動
        /// </summary>
        private IEnumerator BossMove()
        {
            // Phase one walks left by speedPoint each frame until the local x reaches
            // BossXPosition (-300); e.g. a speed of 2 from x=100 takes 200 frames.
            if(this.gameObject.transform.GetLocalX() > BossXPosition)
            {
                transform.Translate(this.speedPoint * -1f, 0, 0);
            }
            else if (positionMoveList.Any() && isMotionInited == false)
            {
                // Phase two runs once, because this flag blocks re-entry. It enables the motion
                // animator and gives it the first entry with runLine of at least 100, the full-HP
                // band. Later calls change nothing here, and the animator alone drives movement.
                isMotionInited = true;
                motionAnim.enabled = true;
                //HP満タン時の動作を設定
                SetBossMotion(positionMoveList.Find(x => x.runLine >= 100));
            }
            else if (!positionMoveList.Any())
            {
                if (isMoveUp)
                {
                    if (this.gameObject.transform.GetLocalY() < BossYPosTopLimit)
                    {
                        transform.Translate(0, this.speedPoint * 1f, 0);
                    }
                    else
                    {
                        isMoveUp = false;
                    }
                }
                else
                {
                    //上下する動き
                    if (this.gameObject.transform.GetLocalY() > BossYPosBottomLimit)
                    {
                        transform.Translate(0, this.speedPoint * -1f, 0);
                    }
                    else
                    {
                        isMoveUp = true;
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Bossモーションを再設定する
        /// </summary>
        /// <param name="inputParameter"></param>
        private void SetBossMotion(STGMonsterPositionMove inputParameter)
        {
            // All movement flags are cleared first, so at most one animator bool is true at a
            // time.
            SetAnimFlagAllOff();
            // moveSpeed scales the whole motion animator; a flag type not listed below leaves
            // every bool off and only changes the speed.
            motionAnim.speed = inputParameter.moveSpeed;
            switch (inputParameter.moveFlagType)
            {
                case STGMoveFlag.VerticalMove:
                    motionAnim.SetBool("vertical", true);
                    break;
                case STGMoveFlag.VerticalRandom:
                    motionAnim.SetBool("verticalRandom", true);
                    break;
                case STGMoveFlag.GarudaMove:
                    motionAnim.SetBool("garudaMove", true);
                    break;
                case STGMoveFlag.Hatinoji:
                    motionAnim.SetBool("hatinoji", true);
                    break;
                case STGMoveFlag.Sannoji:
                    motionAnim.SetBool("sannoji", true);
                    break;
                case STGMoveFlag.DelayVerticalRandom:
                    motionAnim.SetBool("delayVerticalRandom", true);
                    break;
                case STGMoveFlag.DelayHatinoji:
                    motionAnim.SetBool("delayHatinoji", true);
                    break;
                case STGMoveFlag.MonikaMove:
                    motionAnim.SetBool("monikaMove", true);
                    break;
                case STGMoveFlag.hardRinne:
                    motionAnim.SetBool("hardRinne", true);
                    break;
                case STGMoveFlag.hardGaruda:
                    motionAnim.SetBool("hardGaruda", true);
                    break;
                case STGMoveFlag.hardMonika:
                    motionAnim.SetBool("hardMonika", true);
                    break;
            }
        }

        /// <summary>
        /// フラグ設定用アニメーション
        /// </summary>
        private void SetAnimFlagAllOff()
        {
            motionAnim.SetBool("vertical", false);
            motionAnim.SetBool("verticalRandom", false);
            motionAnim.SetBool("garudaMove", false);
            motionAnim.SetBool("hatinoji", false);
            motionAnim.SetBool("sannoji", false);
            motionAnim.SetBool("delayVerticalRandom", false);
            motionAnim.SetBool("delayHatinoji", false);
            motionAnim.SetBool("monikaMove", false);
            motionAnim.SetBool("hardRinne", false);
            motionAnim.SetBool("hardGaruda", false);
            motionAnim.SetBool("hardMonika", false);
        }
        /// <summary>
        /// 攻撃ロック
        /// </summary>
        public void SetMoveLock()
        {
            // Only blocks SetShooting in Update; movement and damage handling continue.
            isAllowAttack = false;
        }
        /// <summary>
        /// 攻撃オープン
        /// </summary>
        public void SetMoveUnLock()
        {
            isAllowAttack = true;
        }
        /// <summary>
        /// アニメ時間をリセットする
        /// </summary>
        public void ResetAnimTime()
        {
            motionAnim.SetFloat("animTime", 0);
        }
        /// <summary>
        /// 射撃開始
        /// </summary>
        public void SetShooting()
        {
            // Each entry whose band holds the current HP percentage fires one bullet, so
            // overlapping bands fire several bullets per volley. The percentage uses integer math
            // on longs: Hp 3 of MaxHp 5 gives 60, so an entry with runLine 100 and StopLine 50
            // fires (100 >= 60 and 50 < 60), while one with StopLine 60 does not.
            foreach(var move in moveList)
            {
                //stop〜run間の時に動作する
                if (move.runLine >= Hp * 100 / MaxHp && move.StopLine < Hp * 100 / MaxHp)
                {
                    GameObject bulletObject = null;
                    // Homing entries use the homing prefab; every other type uses the plain bullet
                    // prefab.
                    if (move.type == BulletType.homing)
                    {
                        bulletObject = Instantiate(monsterHomingBullet, this.transform.position, Quaternion.identity);
                    }
                    else
                    {
                        bulletObject = Instantiate(monsterBullet, this.transform.position, Quaternion.identity);
                    }
                    // Power, range, penetration and homing time come from this monster, while
                    // speed, direction and save time come from the move entry.
                    ShootingBulletBase bullet = bulletObject.GetComponent<ShootingBulletBase>();
                    bullet.SetManager(shootingManager);
                    bullet.SetBulletSpeed(move.bulletSpeed);
                    bullet.SetBulletSpec(powerPoint, rangePoint, isPenetrating, move.direction, true, homingTime, move.SaveTime);
                    // RunShooting reparents and places the bullet and plays the shot sound once
                    // for each bullet.
                    RunShooting(bulletObject);
                }
            }
            // Clears the damage pose whenever a volley is attempted, even if no band matched. The
            // cooldown below sets nowShoting in its first callback and clears it in its second,
            // with shootChunk passed as the interval.
            anim.SetBool(AnimNameDemage, false);
            //コールダウン
            StartCoroutine(shootingManager.MethodInterval(() => { nowShoting = true; }, () => { nowShoting = false; }, shootChunk));
        }

        /// <summary>
        /// 射撃設定
        /// </summary>
        /// <param name="bulletObject"></param>
        public void RunShooting(GameObject bulletObject)
        {
            // Instantiate already placed the bullet at the monster; the position is set again
            // before reparenting.
            bulletObject.transform.position = this.gameObject.transform.position;
            // SetParent keeps the world transform, which adjusts localScale to the canvas; the
            // next line resets it to 1 so the bullet takes the canvas scale.
            bulletObject.transform.SetParent(bulletCanvas.transform);
            bulletObject.transform.localScale = new Vector3(1, 1, 1);
            // With BulletOffsetY at 0, this leaves the position unchanged.
            bulletObject.transform.position = new Vector3(bulletObject.transform.position.x, bulletObject.transform.position.y + BulletOffsetY, bulletObject.transform.position.z);
            shootingManager.directingManager.PlaySeMonsterShoot();
        }
        /// <summary>
        /// ドロップアイテムをセットする
        /// </summary>
        public void SetDropItem()
        {
            System.Random rnd = new System.Random();
            // Next(0, 100) returns 0 to 99, so a dropRate of 30 drops on the 30 values 0 to 29; a
            // rate of 0 never drops, and 100 or more always drops.
            var braggingNumber = rnd.Next(0, 100);
            //ドロップ抽選
            if (braggingNumber < this.monsterDrops.dropRate)
            {
                GameObject itemObject = Instantiate(stgItem, this.transform.position, Quaternion.identity);
                ShootingItem item = itemObject.GetComponent<ShootingItem>();
                item.SetManager(shootingManager);
                //ドロップ抽選
                int maxRange = this.monsterDrops.rateRebornItem + this.monsterDrops.rateScoreItem;
                // Next(1, maxRange) returns 1 to maxRange - 1, and a roll no larger than
                // rateScoreItem chooses the score item. For example, rateScoreItem 80 and
                // rateRebornItem 20 give rolls 1 to 99, and 80 of them choose the score item.
                var bragging2Number = rnd.Next(1, maxRange);
                //スコアアイテム
                item.SetItemFlag(bragging2Number <= this.monsterDrops.rateScoreItem);
                itemObject.transform.position = this.gameObject.transform.position;
                // The item is parented to the bullet canvas and rescaled the same way as bullets
                // in RunShooting.
                itemObject.transform.SetParent(bulletCanvas.transform);
                itemObject.transform.localScale = new Vector3(1, 1, 1);
                var pos = itemObject.transform.position;
                pos.y += BulletOffsetY;
                itemObject.transform.position = pos;
            }
        }
        /// <summary>
        /// 死亡時の挙動
        /// </summary>
        public IEnumerator SetDeath()
        {
            //サウンド再生
            shootingManager.directingManager.PlaySeKill();
            // Score and the drop roll happen at once, before the fade wait.
            monsterManager.shootingManager.scoreManager.AddScore(killedScore);
            SetDropItem();
            // Turning off the body's simulation stops further collisions while the death animation
            // plays; the caller has already cleared isAlive.
            thisRigidbody.simulated = false;
            // motionAnim is frozen so a boss stays where it died.
            motionAnim.speed = 0;
            anim.SetBool(AnimNameDeath,true);
            // The object stays for FadeTime (1.5 s) to show the death animation before the manager
            // drops it and it is destroyed.
            yield return new WaitForSeconds(FadeTime);
            monsterManager.RemoveMonster(myIndex);
            Destroy(this.gameObject);
        }

        /// <summary>
        /// 被弾時の挙動
        /// </summary>
        public void SetDamage()
        {
            // Starts the damage pose, which SetShooting or EndDamageAnime clears later.
            anim.SetBool(AnimNameDemage, true);
            // isDamaging stays true for DamageChunkTime, which throttles hits.
            StartCoroutine(shootingManager.MethodInterval(() => { isDamaging = true; }, () =>
            {
                // When the hit throttle ends, EndDamageAnime clears the pose after a further 1.0
                // s, unless a volley clears it sooner.
                isDamaging = false;
                StartCoroutine(EndDamageAnime());
            }, DamageChunkTime));
            //ボスならアニメを再設定
            UpdateBossAnim();
        }

        /// <summary>
        /// 座標が存在するときにアニメを受け取って再設定
        /// </summary>
        private void UpdateBossAnim()
        {
            // Only monsters with position moves, the bosses, change motion on damage or on pause
            // release.
            if (positionMoveList.Any())
            {
                //現在のHP割合で動く
                var nowHpPercent = Hp * 100 / MaxHp;
                // Picks the first entry whose band holds the current HP percentage; e.g. Hp 40 of
                // 100 gives 40, which matches runLine 50 with StopLine 20.
                var moveData = positionMoveList.Find(x => x.runLine >= nowHpPercent && x.StopLine < nowHpPercent);
                // Before BossMove has started the motion, nothing is applied, so a boss hit during
                // its approach keeps walking left. With no matching band, the current motion
                // stays.
                if (moveData != null && isMotionInited)
                {
                    SetBossMotion(moveData);
                }
            }
        }
        public IEnumerator EndDamageAnime()
        {
            // FadeTime - 0.5 gives a 1.0 s wait before the damage pose is cleared.
            yield return new WaitForSeconds(FadeTime - 0.5f);
            anim.SetBool(AnimNameDemage, false);
        }

        /// <summary>
        /// 侵入時処理
        /// </summary>
        /// <param name="triggerObject"></param>
        private void OnTriggerEnter2D(Collider2D triggerObject)
        {

            // Dead monsters and those still inside their spawn immunity ignore every contact,
            // including the area line.
            if(!isAlive || spawnCompleteTime > 0)
            {
                return;
            }

            // Player bullets and bombs both deal damage; the touching collider must carry a
            // ShootingBulletBase to supply bulletPower.
            if (triggerObject.CompareTag(ObjectTagBullet) || triggerObject.CompareTag("STGBomb"))
            {
                //ダメージ中は無効化
                if (isDamaging)
                {
                    // Hits within the DamageChunkTime (0.25 s) window after a previous hit are
                    // dropped, not queued.
                    return;
                }

                //とっさの判断でバレットを変数にぶっこむ
                var bullet = triggerObject.GetComponent<ShootingBulletBase>();
                //ダメージの処理
                Hp -= bullet.bulletPower;

                // DeadLineHp is 0, so HP at or below zero kills; e.g. Hp 3 hit with power 5
                // becomes -2 and dies.
                if (Hp <= DeadLineHp)
                {
                    // Counters are updated before the death coroutine, so GetAllMonsterAlive sees
                    // the kill at once; a boss kill also flags the manager.
                    monsterManager.CountUpKillMonster();
                    if (isBoss)
                    {
                        monsterManager.SetIsBossKill(true);
                    }
                    // Cleared before SetDeath starts, so further triggers during the fade are
                    // ignored.
                    isAlive = false;
                    StartCoroutine(SetDeath());
                }
                else
                {
                    //受ダメ時の挙動
                    SetDamage();
                }
            }
            else if (triggerObject.CompareTag(ObjectTagAreaLine))
            {
                // Reaching the area line counts as passed rather than killed; it gives no score or
                // drop, and the object is destroyed at once.
                monsterManager.CountUpRemoveMonster();
                monsterManager.RemoveMonster(myIndex);
                Destroy(this.gameObject);
            }
        }
        /// <summary>
        /// 判定を取り続けている時の処理
        /// </summary>
        /// <param name="triggerObject"></param>
        private void OnTriggerStay2D(Collider2D triggerObject)
        {
            //処理なし
        }
        /// <summary>
        /// 判定から離れた時の処理
        /// </summary>
        /// <param name="triggerObject"></param>
        private void OnTriggerExit2D(Collider2D triggerObject)
        {
            //処理なし
        }
    }
}
