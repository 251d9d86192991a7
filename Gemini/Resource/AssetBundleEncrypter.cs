/*
 * Decrypts the bytes of an encrypted asset bundle by passing them straight to the library's
 * GeCrypt.Decrypt, with no state of its own.
 */
using GeServerAgent.Utility;

namespace Gemini.Resource
{
    /// <summary>
    /// 暗号付きアセットバンドル（e_assets）の中身を復号する。暗号はライブラリのもの（GeCrypt）。
    /// </summary>
    public class AssetBundleEncrypter
    {
        /// <summary>
        /// 復号したバイト列。暗号の形式でない場合は null
        /// </summary>
        public byte[] Decrypt(byte[] encrypted)
        {
            return GeCrypt.Decrypt(encrypted);
        }
    }
}
