using GeServerAgent.Security;

namespace GeServerAgent.Utility
{
    /// <summary>
    /// Decrypts data the game keeps encrypted on disk (voice files), with the library's cipher.
    /// </summary>
    public static class GeCrypt
    {
        /// <summary>Returns null when the data is not in the library's encrypted form.</summary>
        public static byte[] Decrypt(byte[] data)
        {
            return DataCipher.Decrypt(data);
        }
    }
}
