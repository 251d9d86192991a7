/*
 * Runs a stage's monster schedule. Init loads the stage's spawn entries, sorts them by spawn time
 * and builds one hidden template per distinct monster id, then records the canvas corners that
 * monsters use for their range test. Update clones the template for the next due entry and places
 * it, while monsters report back through the kill, pass and boss-kill counters and RemoveMonster.
 * Those counters decide GetAllMonsterAlive, and monsterList is also used to forward pause and
 * release and to find the nearest targetable monster.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gemini;
using Gemini.Config;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// シューティングモンスターを管理するスクリプト
    /// </summary>
    public class ShootingMonsterManager : MonoBehaviour
    {
        /// <summary>
        /// シューティングマネージャー
        /// </summary>
        [SerializeField] public ShootingManager shootingManager;
        /// <summary>
        /// モンスターの該当インデックス
        /// </summary>
        public int monsterIndex = 0;

        /// <summary>
        /// モンスター総数
        /// </summary>
        public int totalMonsterCount = 0;
        /// <summary>
        /// 討伐数
        /// </summary>
        public int killMonsterCount = 0;
        /// <summary>
        /// 削除数
        /// </summary>
        public int deletedMonsterCount = 0;

        /// <summary>
        /// モンスター表示範囲キャンバス
        /// </summary>
        [SerializeField] public RectTransform monsterCanvas;
        
        /// <summary>
        /// モンスターキャンバス
        /// </summary>
        [SerializeField] public GameObject monsterSpawnCanvas;
        /// <summary>
        /// モンスタークローンの親オブジェクト
        /// </summary>
        [SerializeField] public GameObject monsterClonePerent;
        /// <summary>
        /// HPゲージオブジェクト
        /// </summary>
        [SerializeField] public GameObject hpGaugeObject;
        /// <summary>
        /// HPゲージ
        /// </summary>
        [SerializeField] public Image hpGauge;

        /// <summary>
        /// ボス討伐
        /// </summary>
        public bool isBossKill;

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public IEnumerator Init(System.Action callback = null)
        {
            // Monsters are built first, then the callback runs, and only then are the corners
            // read, so range tests fail until this point.
            yield return StartCoroutine(InitMonsters());
            callback?.Invoke();
            // GetWorldCorners fills the array as bottom-left, top-left, top-right, bottom-right,
            // the order ShootingMonster.IsInRange relies on.
            monsterCanvas.GetWorldCorners(CanvasCorners);
            yield return null;
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public void Update()
        {
            //シューティングを始めて居なければ処理なし
            if (!shootingManager.isInited || !shootingManager.isStart || shootingManager.isPause)
            {
                return;
            }

            //指数がモンスター解析より小さくかつ、モンスの出現時間が現在->　による加算時間より小さくなったらスポーンさせる
            if (monsterIndex < monsterDataList.Count &&
                monsterDataList[monsterIndex].spawnTime <= shootingManager.GetTotalFrameToSecond())
            {
                // At most one monster spawns per frame, so entries due at the same time come out
                // on successive frames. The clone copies the template found by monster id,
                // including its zero scale, which is reset below.
                var monster = Instantiate(monsterBaseList.Find(x => x.stgMonsterId == monsterDataList[monsterIndex].monsterId));
                // Spawn starts the clone's hit-immunity countdown; templates are never spawned, so
                // they stay still.
                monster.Spawn();
                monsterList.Add(monster);
                monster.transform.SetParent(monsterSpawnCanvas.transform);
                monster.transform.localScale = new Vector3(1, 1, 1);
                // x is always 0 in the spawn canvas; only y comes from the spawn entry.
                monster.transform.localPosition = new Vector3(0, monsterDataList[monsterIndex].spanwPositonY, 0);
                hpGaugeObject.gameObject.SetActive(false);
                hpGauge.gameObject.SetActive(false);

                // The index only moves forward, so each spawn entry is used once.
                monsterIndex++;

                shootingManager.isCheckOk = true;
            }
        }

        /// <summary>
        /// モンスター生成初期化
        /// </summary>
        /// <returns>IEnumerator</returns>
        private IEnumerator InitMonsters()
        {
            // The list is cleared and then replaced by the data accessor's list for the stage.
            monsterDataList.Clear();
            monsterDataList = shootingManager.dataAccesser.GetStageMonsterDate(shootingManager.stageId);
            foreach (var monsterData in monsterDataList)
            {
                // Spawn entries are components on game objects, and they are moved under the clone
                // parent.
                monsterData.gameObject.transform.parent = monsterClonePerent.transform;
            }

            // Sorting by spawn time lets Update check only the entry at monsterIndex.
            monsterDataList = monsterDataList.OrderBy(r => r.spawnTime).ToList();

            //モンスター総数をカウント
            totalMonsterCount = this.monsterDataList.Count;

            var index = 0;
            // One template is built for each distinct monster id, and later entries with the same
            // id reuse it. So isBoss comes from the first entry for that id, and index counts
            // templates, not spawn entries.
            for (var count = 0; count < monsterDataList.Count; count++)
            {
                if (!monsterBaseList.Any(x => x.stgMonsterId == monsterDataList[count].monsterId))
                {
                    ShootingMonster spec = shootingManager.dataAccesser.GetMonsterSpec(monsterDataList[count].monsterId);
                    // The prefab is chosen from monsterCloneBaseList by the spec's monster type
                    // and then filled with the spec's data.
                    ShootingMonster seedData = Instantiate(monsterCloneBaseList.Find(x => x.monsterType == spec.monsterType), this.transform.position, Quaternion.identity);
                    seedData.SetEnemyData(spec, index, monsterDataList[count].isBoss);
                    StartCoroutine(seedData.SetEnemyGraph());
                    seedData.transform.parent = monsterClonePerent.transform;
                    // Scale 0 keeps the template invisible under the clone parent.
                    seedData.transform.localScale = new Vector3(0,0,0);
                    seedData.transform.position = monsterClonePerent.gameObject.transform.position;
                    monsterBaseList.Add(seedData);
                    index++;
                }
            }
            yield return null;
        }

        /// <summary>
        /// 停止処理
        /// </summary>
        public void SetPause()
        {
            // Null entries, monsters already destroyed but not yet filtered out, are skipped.
            foreach (var monster in monsterList)
            {
                if (monster != null)
                {
                    monster.SetPause();
                }
            }
        }

        /// <summary>
        /// 解除
        /// </summary>
        public void UnLockPause()
        {
            foreach (var monster in monsterList)
            {
                if (monster != null)
                {
                    monster.UnLockPause();
                }
            }
        }

        /// <summary>
        /// モンスターを消す
        /// </summary>
        /// <param name="index">モンスター番号</param>
        public void RemoveMonster(int index)
        {
            //破棄済みのモンスターを配列から除く
            monsterList = monsterList.FindAll(x => x != null);
        }

        /// <summary>
        /// (ゲーム終了用)モンスター生存状態を返す
        /// </summary>
        /// <returns></returns>
        public bool GetAllMonsterAlive()
        {
            // A boss kill ends the stage whatever the counts say.
            if (isBossKill)
            {
                return false;
            }
            //抜けられたら又は、討伐されたら終わり
            if (this.deletedMonsterCount + this.killMonsterCount >= this.totalMonsterCount)
            {
                // E.g. a total of 10 with 6 killed and 4 passed gives 10 >= 10, so this returns
                // false.
                return false;
            }
            return true;
        }
        /// <summary>
        /// スルーしたカウントをすすめる
        /// </summary>
        public void CountUpRemoveMonster()
        {
            this.deletedMonsterCount++;
        }
        /// <summary>
        /// 討伐したカウントをすすめる
        /// </summary>
        public void CountUpKillMonster()
        {
            killMonsterCount++;
        }
        /// <summary>
        /// ボスが死んでしまった時の終了
        /// </summary>
        /// <param name="flag"></param>
        public void SetIsBossKill(bool flag)
        {
            this.isBossKill = flag;
        }

        /// <summary>
        /// 一番近い敵を探して返す
        /// </summary>
        /// <param name="targetPos"></param>
        /// <returns></returns>
        public ShootingMonster GetNearMonster(Transform targetPos)
        {
            if(targetPos == null)
            {
                return null;
            }
            // Candidates are non-null, alive monsters that have entered the canvas; the nearest by
            // world distance wins, and null is returned when none qualify.
            return this.monsterList.Where(m => m != null && m.IsAlive && m.InRange).OrderBy(m =>
                        Vector3.Distance(m.transform.position, targetPos.position)).FirstOrDefault();
        }

        /// <summary>
        /// HPゲージを挿入する
        /// </summary>
        /// <param name="amount"></param>
        public void SetHpGauge(float amount)
        {
        }
        /// <summary>
        /// キャラクターデータ配列
        /// </summary>
        public List<ShootingMonster> monsterList = new List<ShootingMonster>();
        /// <summary>
        /// モンスターのベースリスト
        /// </summary>
        public List<ShootingMonster> monsterBaseList = new List<ShootingMonster>();
        /// <summary>
        /// モンスターのクローン元リスト
        /// </summary>
        public List<ShootingMonster> monsterCloneBaseList = new List<ShootingMonster>();

        /// <summary>
        /// モンスターデータ
        /// </summary>
        public List<ShootingMonsterData> monsterDataList = new List<ShootingMonsterData>();

        /// <summary>
        /// Filled by Init with the four world-space corners of monsterCanvas.
        /// </summary>
        public Vector3[] CanvasCorners { get; } = new Vector3[4];
    }
}
