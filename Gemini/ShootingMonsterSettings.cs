/*
 * Defines a monster's tuning data as a ScriptableObject asset, which designers create from the
 * editor's asset menu. It holds identity, resource path and size, hit points, attack, speed,
 * collision box, fire interval, kill score and drop settings. Two serialized lists attach
 * behaviours: STGMonsterMove entries describe bullets and STGMonsterPositionMove entries describe
 * movement. Each entry carries its own run and stop HP-percentage thresholds. STGMonsterDrpo
 * groups the drop chance with per-item priorities.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini {
    
    /// <summary>
    /// Adds the menu path under Assets &gt; Create so each monster is its own asset file.
    /// </summary>
    [CreateAssetMenu(menuName = "GeminiSTG/ShootingMonsterSettings")]
    public class ShootingMonsterSettings : ScriptableObject {
       
        [Header("モンスターについてメモ")]
        [SerializeField]
        public string monsterMemo;
        
        [Header("モンスターID")]
        [SerializeField]
        public long monsterId;

        [Header("モンスタータイプ")]
        [SerializeField]
        public STGMonsterType monsterType;

        [Header("resourceID")]
        [SerializeField]
        public string monsterResourcePath = "";

        [Header("リソースサイズ")]
        [SerializeField,Range(1,1000)]
        public float resourceSize = 1;

        [Header("HP")]
        [SerializeField,Range(1,10000)]
        public long hitPoint = 1;
        
        [Header("攻撃力")]
        [SerializeField,Range(1,10000)]
        public int powerPoint = 1;

        /// <summary>
        /// This field has no SerializeField, but it is public, so Unity still serializes it.
        /// </summary>
        [Header("移動速度")] 
        [Range(0.001f,1)] 
        public float speedPoint = 0.075f;
        
        [Header("貫通弾を使うか")]
        [SerializeField]
        public bool isPenetrating;
        
        /// <summary>
        /// The header gives this value in seconds; the slider allows 0 to 1.
        /// </summary>
        [Header("ホーミング時間(秒)")]
        [Range(0,1),SerializeField]
        public float homingTime;
        
        [Header("弾の進行方向")]
        [SerializeField]
        public BulletDirection bulletDirection = BulletDirection.None;
       
        [Header("辺り判定の横の大きさ")] 
        [SerializeField,Range(0,500)]
        public float deadXRange = 55;
        
        [Header("当たり判定の縦の大きさ")]   
        [SerializeField,Range(0,500)]
        public float deadYRange = 55;
        
        [Header("タイプに応じた自動当り判定を使うか")]
        [SerializeField]
        public bool isUsePrefabCollider;
        
        [Header("当たり判定の横の移動値")]   
        [SerializeField]
        public float deadXOffset;
        
        [Header("当たり判定の縦の移動値")]   
        [SerializeField]
        public float deadYOffset;
        
        [Header("攻撃間隔")]   
        [SerializeField,Range(0,500)]
        public float shootChunk = 1;
       
        [Header("倒した時のスコア")]
        [SerializeField]
        public long killedScore = 100;
        
        [Header("アイテムドロップ設定")]
        [SerializeField]
        public STGMonsterDrpo monsterDrops = new STGMonsterDrpo();
        
        [Header("行動パターン")]
        [SerializeField]
        public List<STGMonsterMove> moveList = new List<STGMonsterMove>();
        
        [Header("移動パターン")]
        [SerializeField]
        public List<STGMonsterPositionMove> positionMoveList = new List<STGMonsterPositionMove>();

        /// <summary>
        /// Returns the asset itself, not a copy, so edits through the result affect every user of
        /// this asset.
        /// </summary>
        public ShootingMonsterSettings GetMonsterSettings() {
            return this;
        }
    }

    [System.Serializable]
    public class STGMonsterMove {
        [Header("弾の種類")]
        public BulletType type;
        
        /// <summary>
        /// The run and stop lines are HP percentages from 0 to 100; both default to 1.
        /// </summary>
        [Header("行動が実行されるHP割合")]
        [Range(0,100)]
        public float runLine = 1;
        
        [Header("行動が中止されるHP割合")]
        [Range(0,100)]
        public float StopLine = 1;
        
        [Header("弾の発射方向")]
        public BulletDirection direction = BulletDirection.None;
        
        /// <summary>
        /// The header gives the lifetime in frames rather than seconds; the default is 150.
        /// </summary>
        [Header("弾の生存フレーム時間")]
        [Range(0,1000)]
        public float SaveTime = 150;
        
        [Header("弾の速度")]
        [Range(0,1000)]
        public float bulletSpeed = 0.35f;
    }
    
    [System.Serializable]
    public class STGMonsterPositionMove {
        [Header("移動タイプ")]
        [SerializeField]
        public STGMoveFlag moveFlagType;
        
        [Header("行動が実行されるHP割合")]
        [Range(0,100)]
        public float runLine = 1;
        
        [Header("行動が中止されるHP割合")]
        [Range(0,100)]
        public float StopLine = 1;
        
        [Header("速度倍率")]
        [Range(0,10)]
        public float moveSpeed = 1;
    }

    [System.Serializable]
    public class STGMonsterDrpo {
        
        /// <summary>
        /// The drop chance is a percentage; the two item priorities below each default to 50.
        /// </summary>
        [Header("アイテムドロップ確率")]
        [Range(0,100)]
        public int dropRate;
        
        [Header("スコアアイテムのドロップ優先度")]
        [Range(0,100)]
        public int rateScoreItem = 50;
       
        [Header("復活時間短縮アイテムのドロップ優先度")]
        [Range(0,100)]
        public int rateRebornItem = 50;
    }
}
