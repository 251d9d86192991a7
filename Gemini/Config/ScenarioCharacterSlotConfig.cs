/*
 * Provides the scenario character slot count, clamped to the range 0 to 5.
 */
namespace Gemini.Config
{
    using UnityEngine;
    /// <summary>
    /// シナリオ再生時にキャラクターの生成枠の個数を扱うクラス
    /// </summary>
    public static class ScenarioCharacterSlotConfig
    {
        private static int characterSlotCapacity = 3;
        public static int GetCapacity()
        {
            // The stored value of 3 is within range and is returned unchanged.
            return Mathf.Clamp(characterSlotCapacity, 0, 5);
        }
    }
}
