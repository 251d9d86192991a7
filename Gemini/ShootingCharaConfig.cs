/*
 * A ScriptableObject asset, created from the GeminiSTG menu, that lists the shooting, bomb-charge
 * and bomb-trigger sound-effect paths for each character id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
    [CreateAssetMenu(menuName = "GeminiSTG/ShootingCharaConfig")]
    public class ShootingCharaConfig : ScriptableObject
    {
        [Serializable]
        public class STGCharaConfig {
            [Header("対象キャラクターのID")]
            public long charaId;

            [Header("自機攻撃SE")]
            public string shootSePath = "se_659";

            [Header("自機ボム準備SE")]
            public string bombChargeSePath = "se_548";

            [Header("自機ボム発動SE")]
            public string bombSePath = "se_595";
        }

        [SerializeField]
        public List<STGCharaConfig> charaConfigList = new List<STGCharaConfig>();
    }
}
