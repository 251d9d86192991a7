using System;
using System.Security.Cryptography;
using System.Text;

namespace GeServerAgent.Security
{
    /// <summary>
    /// The library's cipher for data kept on disk: AES-128-CBC, the 16-byte IV ahead of the
    /// cipher text, the key derived from the library's passphrase.
    /// </summary>
    public static class DataCipher
    {
        const string Passphrase = "GeServerAgent.DataCipher";

        static byte[] Key
        {
            get
            {
                using (var sha = SHA256.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Passphrase));
                    var key = new byte[16];
                    Array.Copy(hash, key, key.Length);
                    return key;
                }
            }
        }

        /// <summary>Returns null when the data is too short or does not decrypt.</summary>
        public static byte[] Decrypt(byte[] data)
        {
            if (data == null || data.Length < 32 || data.Length % 16 != 0)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                try
                {
                    return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv);
                }
                catch (CryptographicException)
                {
                    return null;
                }
            }
        }
    }
}
