/*
 * Builds paths and download URLs for character voice files. An asset path is the unit id plus the
 * voice id name from VoiceTypeEx. A URL is the CDN root, a fixed sound folder and that path in
 * lower case, optionally tagged with the master revision.
 */
using System;
using Gemini.Voice;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.Define;

namespace Gemini.Config
{
    public class VoiceConfig
    {
        /// <summary>
        /// Starts at 100; it is a plain public static field, so it can be changed at runtime.
        /// </summary>
        public static int AudioClipCacheCapacity = 100;

        /// <summary>
        /// ボイスのAssetBundleの名前を返す。
        /// 例） 0101/2I3vRX（charactervoice以下）
        /// </summary>
        /// <param name="unitId">キャラクターのID</param>
        /// <param name="voiceType">EnumのSignatureVoice / NormalVoice をセットする</param>
        /// <returns></returns>
        public static string GetAssetPath(string unitId, VoiceType voiceType)
        {
            // For unit 0101 and a voice id name of Abc, this gives 0101/Abc.mp3; unitId.ToString()
            // on a string returns the same text.
            return unitId + "/" + VoiceTypeEx.GetVoiceIdName(voiceType, unitId.ToString()) + ".mp3";
        }

        /// <summary>
        /// ボイスアセットバンドルのURLを返す。
        /// withQueryParameter が true の場合は v= パラメータを付与する。
        /// </summary>
        /// <param name="unitId"></param>
        /// <param name="voiceType"></param>
        /// <param name="withQueryParameter"></param>
        /// <returns></returns>
        public static string GetVoiceAssetUrl(string unitId, VoiceType voiceType,
            bool withQueryParameter = false)
        {
            return VoiceConfig.GetVoiceAssetUrl(VoiceConfig.GetAssetPath(unitId, voiceType), withQueryParameter);
        }

        /// <summary>
        /// A call with only an asset path resolves to this overload. Only assetPath is lower-cased,
        /// so 0101/Abc.mp3 becomes .../charactervoice/0101/abc.mp3 while the CDN root keeps its
        /// case.
        /// </summary>
        public static string GetVoiceAssetUrl(string assetPath, bool withQueryParameter = false)
        {
            string url = AssetBundleConfig.GetCdnRoot() + "/public/sound_assets/Raw/charactervoice/" + assetPath.ToLower();

            if (withQueryParameter)
            {
                // The current master revision is appended as v=, so each new revision gives a
                // different URL.
                url = url + "?v=" + GeServerAgent.Model.Config.MasterConfig.CurrentMasterRevision;
            }

            return url;
        }


    }
}
