using UnityEngine;

namespace Gemini.Config
{
    /// <summary>
    /// シーンの名称を扱うクラス
    /// ビルド対象に含まれているシーンのシーン名のみ記載してください
    /// </summary>
    public static class SceneNameConfig
    {
        ///<summary>メインシーン</summary>
        public const string MainScene = "MainScene";

        #region For Script Editor
        //エディターではビルド対象外シーンをロードしたいため、要注意

        /// <summary>
        /// シナリオエディター
        /// </summary>
        public static string ScenarioEditor = "ScenarioEditor";
        #endregion
    }
}
