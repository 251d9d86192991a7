/*
 * Supplies the shooting stage with data. Map entries and monster settings come from the serialized
 * ShootingLoadData, and player characters come from the ShootingService singleton, with built-in
 * presets when the service has nothing. The manager's config provides the default roster.
 * GetCharaData writes into the single charaData field and returns it, so any value a branch does
 * not set carries over from the previous call; GetMonsterSpec instead builds a new ShootingMonster
 * each time. Monster spawn entries become scene objects by loading each entry's values into the
 * monsterDate template and cloning it.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    ///     シューティングのデータ取得担当
    /// </summary>
    public class ShootingDataAccesser : MonoBehaviour
    {
        /// <summary>
        /// Parent transform for the spawn-data objects created in GetStageMonsterDate.
        /// </summary>
        [SerializeField] private GameObject dateObjectParent;
        [SerializeField] private ShootingChara charaData = new ShootingChara();
        [SerializeField] public ShootingMonster monsterSpec = new ShootingMonster();
        /// <summary>
        /// Template for spawn-data clones; SetData overwrites it before every clone, so after
        /// GetStageMonsterDate runs it holds the last entry's values.
        /// </summary>
        public ShootingMonsterData monsterDate = new ShootingMonsterData();

        [SerializeField] public ShootingLoadData loadData;

        [SerializeField] public ShootingManager _manager;

        /// <summary>
        /// Returns the map entry whose stageId matches, or the first list entry when none does; for
        /// example, stage 99 with no entry yields mapDataList[0]. An empty list makes the fallback
        /// index throw.
        /// </summary>
        public ShootingMapData GetMapInfo(long stageId)
        {
            var info = loadData.mapDataList.Find(x => x.stageId == stageId);
            if (info == null)
            {
                info = loadData.mapDataList[0];
            }

            return info;
        }

        //自キャラデータ取得 
        public List<int> GetShootingCharaList()
        {
            // Always yields exactly three IDs: the service's units when it returns three,
            // otherwise the config defaults. Any other count, such as two units, falls back to all
            // three defaults; the two sources are never mixed.
            var charaIdList = new List<int>();
            var emulateCharaIdList = ShootingService.Instance.GetShootingUnits();
            if (emulateCharaIdList.Count == 3)
            {
                foreach (var unit in emulateCharaIdList)
                {
                    charaIdList.Add((int)unit.shootingUnitId);
                }
            }
            else
            {
                // The default IDs come from the ShootingConfig held by the manager.
                charaIdList.Add(_manager.config.defalutCharas.FirstCharaId);
                charaIdList.Add(_manager.config.defalutCharas.SecondCharaId);
                charaIdList.Add(_manager.config.defalutCharas.ThirdCharaId);
            }

            return charaIdList;
        }

        /// <summary>
        /// Looks the ID up in ShootingService. A hit copies the unit's values, and a miss uses one
        /// of the presets for IDs 0 to 6. A miss with any other ID leaves charaData untouched, so
        /// the caller gets whatever the previous call stored.
        /// </summary>
        public ShootingChara GetCharaData(long charaId)
        {
            var chara = ShootingService.Instance.GetShootingUnit(charaId);
            if (chara == null)
            {
                // Each preset assigns rangePoint twice, and the later assignment of 1 is the value
                // that remains, so every preset ends with rangePoint 1. The presets also leave
                // deadXRange and deadYRange at their previous values.
                if (charaId == 0)
                {
                    charaData.Hp = 1;
                    charaData.unitId = 5001010300;
                    charaData.powerPoint = 1;
                    charaData.speedPoint = 4;
                    charaData.rangePoint = 0.75f;
                    charaData.buttleType = BulletType.normal;
                    charaData.rangePoint = 1;
                    charaData.shootCoolTime = 0.1f;
                    charaData.isPenetrating = true;
                    charaData.bombChargeTime = 5;
                    charaData.bombPowerPoint = 15;
                    charaData.homingTime = 0f;
                    charaData.bombStock = 1;
                    charaData.infinityBomb = false;
                }
                else if (charaId == 1)
                {
                    charaData.Hp = 1;
                    charaData.unitId = 4001010100;
                    charaData.powerPoint = 1;
                    charaData.speedPoint = 4;
                    charaData.rangePoint = 0.75f;
                    charaData.buttleType = BulletType.normal;
                    charaData.rangePoint = 1;
                    charaData.shootCoolTime = 0.25f;
                    charaData.isPenetrating = true;
                    charaData.bombChargeTime = 1.5f;
                    charaData.bombPowerPoint = 15;
                    charaData.homingTime = 1f;
                    charaData.bombStock = 1;
                    charaData.infinityBomb = false;
                }
                else if (charaId == 2)
                {
                    charaData.Hp = 1;
                    charaData.unitId = 2002020500;
                    charaData.powerPoint = 1;
                    charaData.speedPoint = 4;
                    charaData.rangePoint = 1f;
                    charaData.buttleType = BulletType.normal;
                    charaData.rangePoint = 1;
                    charaData.shootCoolTime = 0.1f;
                    charaData.isPenetrating = false;
                    charaData.bombChargeTime = 0.5f;
                    charaData.bombPowerPoint = 10;
                    charaData.homingTime = 0f;
                    charaData.bombStock = 1;
                    charaData.infinityBomb = false;
                }
                else if (charaId == 3)
                {
                    charaData.Hp = 1;
                    charaData.unitId = 3006060300;
                    charaData.powerPoint = 1;
                    charaData.speedPoint = 4;
                    charaData.rangePoint = 3.25f;
                    charaData.buttleType = BulletType.normal;
                    charaData.rangePoint = 1;
                    charaData.shootCoolTime = 0.1f;
                    charaData.isPenetrating = false;
                    charaData.bombChargeTime = 0.5f;
                    charaData.bombPowerPoint = 5;
                    charaData.homingTime = 0f;
                    charaData.bombStock = 1;
                    charaData.infinityBomb = false;
                }
                else if (charaId == 4)
                {
                    charaData.Hp = 1;
                    charaData.unitId = 4006060100;
                    charaData.powerPoint = 1;
                    charaData.speedPoint = 6;
                    charaData.rangePoint = 1f;
                    charaData.buttleType = BulletType.normal;
                    charaData.rangePoint = 1;
                    charaData.shootCoolTime = 1f;
                    charaData.isPenetrating = false;
                    charaData.bombChargeTime = 3;
                    charaData.bombPowerPoint = 10;
                    charaData.homingTime = 0f;
                    charaData.bombStock = 1;
                    charaData.infinityBomb = false;
                }
                else if (charaId == 5)
                {
                    charaData.Hp = 1;
                    charaData.unitId = 4005053900;
                    charaData.powerPoint = 1;
                    charaData.speedPoint = 4;
                    charaData.rangePoint = 0.75f;
                    charaData.buttleType = BulletType.normal;
                    charaData.rangePoint = 1;
                    charaData.shootCoolTime = 0.5f;
                    charaData.isPenetrating = true;
                    charaData.bombChargeTime = 5;
                    charaData.bombPowerPoint = 15;
                    charaData.homingTime = 0f;
                    charaData.bombStock = 1;
                    charaData.infinityBomb = true;
                }
                else if (charaId == 6)
                {
                    charaData.Hp = 1;
                    charaData.unitId = 4002023400;
                    charaData.powerPoint = 1;
                    charaData.speedPoint = 4;
                    charaData.rangePoint = 1f;
                    charaData.buttleType = BulletType.normal;
                    charaData.rangePoint = 1;
                    charaData.shootCoolTime = 0.5f;
                    charaData.isPenetrating = false;
                    charaData.bombChargeTime = 1.5f;
                    charaData.bombPowerPoint = 5;
                    charaData.homingTime = 0f;
                    charaData.bombStock = 1;
                    charaData.infinityBomb = false;
                }
            }
            else
            {
                // Hp and powerPoint are narrowed to int, while range and bullet type are fixed to
                // 1 and normal instead of being read from the unit.
                charaData.Hp = (int)chara.hitPoint;
                charaData.unitId = chara.unitId;
                charaData.powerPoint = (int)chara.powerPoint;
                charaData.speedPoint = chara.speedPoint;
                charaData.rangePoint = 1;
                charaData.buttleType = BulletType.normal;
                charaData.shootCoolTime = chara.shootCoolTime;
                charaData.isPenetrating = chara.isPenetrating;
                charaData.bombChargeTime = chara.bombChargeTime;
                charaData.bombPowerPoint = chara.bombPowerPoint;
                charaData.homingTime = chara.homingTime;
                charaData.bombStock = chara.bombStock;
                charaData.infinityBomb = chara.isInfinityBomb;
                charaData.deadXRange = chara.deadXRange;
                charaData.deadYRange = chara.deadYRange;
            }

            return charaData;
        }

        /// <summary>
        /// Collects spawn entries from every map entry with this stageId, so several entries for
        /// one stage are merged, and returns one spawn-data object per monster in spawn order. When
        /// nothing matches, it returns an empty list.
        /// </summary>
        public List<ShootingMonsterData> GetStageMonsterDate(long stageId)
        {
            var monsterList = new List<ShootingMonsterData>();
            var stgMonsterList = new List<ShootingMapData.STGMonster>();
            for (int i = 0; i < loadData.mapDataList.Count; i++)
            {
                if (loadData.mapDataList[i].stageId == stageId)
                {
                    stgMonsterList.AddRange(loadData.mapDataList[i].GetStageMonster());
                }
            }

            // The comparison uses spawn times truncated to whole numbers, so 1.2 and 1.8 compare
            // equal; List.Sort is not stable, so the relative order of such entries is not
            // guaranteed.
            stgMonsterList.Sort((x, y) => (int)x.spawnTime - (int)y.spawnTime);

            for (int i = 0; i < stgMonsterList.Count; i++)
            {
                // SetData loads the shared template first, so the clone made next captures this
                // entry's values.
                monsterDate.SetData(stgMonsterList[i].monsterId, stgMonsterList[i].spawnTime,
                    stgMonsterList[i].positionY,
                    stgMonsterList[i].isBoss);
                // The first clone is placed at this object's position and parented under
                // dateObjectParent; the list then receives a second clone made from it, which is
                // created without that parent.
                var monster = MonoBehaviour.Instantiate(monsterDate, transform.position, Quaternion.identity);
                monster.transform.SetParent(dateObjectParent.gameObject.transform);
                monsterList.Add(MonoBehaviour.Instantiate(monster));
            }

            return monsterList;
        }


        /// <summary>
        /// Builds a new ShootingMonster from the monsterSettingList entry with the given ID and
        /// stores it in monsterSpec; the lookup expects that entry to exist.
        /// </summary>
        public ShootingMonster GetMonsterSpec(long monsterId)
        {
            monsterSpec = new ShootingMonster();

            var sprite = loadData.monsterSettingList.Find(x => x.monsterId == monsterId);

            monsterSpec.stgMonsterId = sprite.monsterId;
            monsterSpec.monsterType = sprite.monsterType;
            // Only Basic monsters are marked as sprites; every other type gets false.
            monsterSpec.isSprite = sprite.monsterType == STGMonsterType.Basic;
            monsterSpec.Hp = sprite.hitPoint;
            monsterSpec.powerPoint = sprite.powerPoint;
            monsterSpec.speedPoint = sprite.speedPoint;
            monsterSpec.deadXRange = sprite.deadXRange;
            monsterSpec.deadYRange = sprite.deadYRange;
            monsterSpec.deadXOffset = sprite.deadXOffset;
            monsterSpec.deadYOffset = sprite.deadYOffset;
            monsterSpec.isUsePrefabCollider = sprite.isUsePrefabCollider;

            monsterSpec.shootChunk = sprite.shootChunk;
            monsterSpec.buttleDirection = sprite.bulletDirection;
            monsterSpec.isPenetrating = sprite.isPenetrating;
            monsterSpec.homingTime = sprite.homingTime;
            monsterSpec.killedScore = sprite.killedScore;

            monsterSpec.moveList = sprite.moveList;
            monsterSpec.positionMoveList = sprite.positionMoveList;
            monsterSpec.monsterType = sprite.monsterType;
            monsterSpec.resourceId = sprite.monsterResourcePath;
            monsterSpec.resourceSize = sprite.resourceSize;

            monsterSpec.monsterDrops = sprite.monsterDrops;

            return monsterSpec;
        }
    }
}
