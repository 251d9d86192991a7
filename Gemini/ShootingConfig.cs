/*
 * A ScriptableObject asset, created from the GeminiSTG/ShootingConfig menu, that holds
 * inspector-tuned settings for the shooting stage: sound effect paths, voice types, scoring and
 * timing values, result texts, and three default character IDs. ShootingDataAccesser reads
 * defalutCharas through the manager's config as its fallback roster.
 */
using GeServerAgent.Model.Entity.Define;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// シューティングで使用する音声・キャラクター・ステータスのデータ
    /// </summary>
    [CreateAssetMenu(menuName = "GeminiSTG/ShootingConfig")]
    public class ShootingConfig : ScriptableObject
    {
        /// <summary>
        /// Used only when ShootingService does not return exactly three units; its three IDs then
        /// become the roster in that order.
        /// </summary>
        [Header("シューティングで使用するキャラクター")] 
        public DefaultSTGCharas defalutCharas;

        [Header("自機攻撃SE")] 
        public string shootSePath = "se_659";

        [Header("自機ボム準備SE")] 
        public string bombChargeSePath = "se_548";

        [Header("自機ボム発動SE")] 
        public string bombSePath = "se_595";
        
        [Header("敵機共通攻撃SE")] 
        public string monsterShootSePath = "se_659";
        
        [Header("敵機撃破SE")] 
        public string monsterKillSePath = "se_902";
        
        [Header("スコアアイテム獲得SE")] 
        public string scoreItemSePath = "se_503";
        
        [Header("復活時間短縮アイテム獲得SE")] 
        public string rebornItemSePath = "se_532";
        
        /// <summary>
        /// Unlike the other sound entries, this default carries a file extension.
        /// </summary>
        [Header("ステージクリアのジングル")] 
        public string clearJingle = "se_801.mp3";

        [Header("キャラ撃破時の無敵フレーム時間(秒)")]
        public float invincibleTime = 1f;

        [Header("スコアアイテムで加算されるスコア")]
        public long ScoreItemValue = 500;

        /// <summary>
        /// With the defaults the no-death bonus starts at 10000 and, by the headers, loses 1000 per
        /// death, so ten deaths bring it to zero; the calculation itself is done outside this
        /// asset.
        /// </summary>
        [Header("死ななかったボーナスの最高得点")]
        public long ScoreNoDeadFull = 10000;

        [Header("死んだ時にボーナスから減算される得点")]
        public long ScoreNoDeadPoint = 1000;

        [Header("復活時間短縮アイテムで短縮される復活時間(秒)")]
        public float RebornTime = 30;

        [Header("復活時間短縮アイテムで短縮される復活時間")]
        public float RebornItemValue = 5;

        [Header("アイテムの移動速度")] 
        public float ItemSpeed = -0.5f;
        
        [Header("ボムの当たり判定有効時間")] 
        public float bombAreaActiveTime = 1.0f;

        [Header("通常攻撃中に低下する移動速度割合")] 
        public float shootingLateSpeed = 0.5f;

        [Header("弾のパーティクルのサイズ")] 
        public float bulletParticleSize = 40;

        [Header("ボム準備のボイスタイプ")] 
        public VoiceType VoiceTypeBombReserv = VoiceType.Stg5;

        [Header("ボムのボイスタイプ")] 
        public VoiceType VoiceTypeBomb = VoiceType.Stg11;

        [Header("ダメージのボイスタイプ")] 
        public VoiceType VoiceTypeDamage = VoiceType.Stg18;

        [Header("ステージ開始のボイスタイプ")] 
        public VoiceType VoiceTypeStart = VoiceType.Stg2;

        [Header("ステージクリアのボイスタイプ")] 
        public VoiceType VoiceTypeWin = VoiceType.Stg21;

        [Header("ステージ失敗のボイスタイプ")] 
        public VoiceType VoiceTypeLose = VoiceType.Stg22;

        [Header("キャラ交代のボイスタイプ")] 
        public VoiceType VoiceTypeChange = VoiceType.Stg3;

        [Header("背景のスクロール速度")] 
        public float backGroundScrollSpeed = 0.5f;

        /// <summary>
        /// The default contains the same tag as ResultTagStageId, so with a stage ID of 3 the text
        /// reads "STAGE3 CLEAR！" once the tag is replaced; change the two values together.
        /// </summary>
        [Header("ステージクリア時のテキスト")]
        public string StageClearText = "STAGE<StageId> CLEAR！";

        [Header("StageClearTextの文字列からステージIDに変換されるタグ")]
        public string ResultTagStageId = "<StageId>";

        [Header("全ステージクリア時のテキスト")]
        public string StageAllClearText = "<Difficulty> CLEAR！";

        /// <summary>
        /// Its default equals the placeholder in StageAllClearText, which is the string it has to
        /// match for the difficulty to be inserted.
        /// </summary>
        [Header("StageClearTextの文字列からステージIDに変換されるタグ")]
        public string ResultTagDifficulty = "<Difficulty>";

        [Header("開始処理の待ち時間")]
        public float delayStartDirection = 1f;
        
        [Header("モンスター出現からの無敵時間")]
        public float MonsterSpawnCompleteTime = 0.5f;

        /// <summary>
        /// Marked Serializable so the three IDs can be edited inside the asset's inspector.
        /// </summary>
        [System.Serializable]
        public class DefaultSTGCharas
        {
            /// <summary>
            /// Read by GetShootingCharaList in first, second, third order.
            /// </summary>
            public int FirstCharaId;
            public int SecondCharaId;
            public int ThirdCharaId;
        }
    }
}
