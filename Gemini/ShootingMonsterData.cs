using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// シューティングモンスターの出現データクラス
    /// </summary>
    public class ShootingMonsterData : MonoBehaviour
    {
        /// <summary>
        /// モンスターID
        /// </summary>
        public long monsterId;
        /// <summary>
        /// 出現時間
        /// </summary>
        public float spawnTime;
        /// <summary>
        /// 出現場所Y
        /// </summary>
        public float spanwPositonY;
        /// <summary>
        /// ボスフラグ
        /// </summary>
        public bool isBoss;
        /// <summary>
        /// 情報セット
        /// </summary>
        /// <param name="input">インプット</param>
        /// <returns></returns>
        public ShootingMonsterData SetData(ShootingMonsterData input)
        {
            // Copies the spawn fields from another entry and returns this object so the call can
            // be chained.
            this.monsterId = input.monsterId;
            this.spawnTime = input.spawnTime;
            this.spanwPositonY = input.spanwPositonY;
            this.isBoss = input.isBoss;
            return this;
        }
        /// <summary>
        /// 情報セット
        /// </summary>
        /// <param name="inputMonsterId"></param>
        /// <param name="inputSpawnTime"></param>
        /// <param name="inputSpawnPositionY"></param>
        /// <returns></returns>
        public ShootingMonsterData SetData(long inputMonsterId, float inputSpawnTime, float inputSpawnPositionY,bool inputIsBoss = false)
        {
            // isBoss defaults to false, so regular spawn entries do not need to pass it.
            this.monsterId = inputMonsterId;
            this.spawnTime = inputSpawnTime;
            this.spanwPositonY = inputSpawnPositionY;
            this.isBoss = inputIsBoss;
            return this;
        }
    }
}
