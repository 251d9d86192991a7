/*
 * Maps a sound-effect path to its asset bundle name and asset name, and holds the set of bundle
 * names marked as permanent.
 */
using System;
using UnityEngine;

namespace Gemini.Config
{
    using System.Collections.Generic;

    /// <summary>
    /// 効果音設定値を扱うクラス
    /// </summary>
    public abstract class SEConfig
    {
        /// <summary>
        /// 常に保持するリソースのアセットバンドル名
        /// </summary>
        public static HashSet<string> PermanentResourceAssetBundleNames = new HashSet<string> { "se/system.ab" };

        /// <summary>
        /// 効果音用のアセットバンドル名を取得する
        /// </summary>
        /// <param name="assetPath">アセットバンドルにするアセットのパス。Web側のファイルの場所で指定すると良い</param>
        /// <returns>アセットバンドル名</returns>
        public static string GetAssetBundleName(string assetPath)
        {
            // The path is lowercased, so GetAssetBundleName("System") gives "se/system.ab", which
            // is already an entry in PermanentResourceAssetBundleNames.
            return $"se/{assetPath.ToLower()}.ab";
        }

        /// <summary>
        /// 効果音用のアセット名を取得する
        /// </summary>
        /// <param name="assetPath">効果音のパス</param>
        /// <returns>アセット名</returns>
        public static string GetAssetName(string assetPath)
        {
            // The asset name is lowercased too, unlike JingleConfig.GetAssetName, and no extension
            // is added.
            return $"assets/audio/se/{assetPath.ToLower()}";
        }
    }
}
