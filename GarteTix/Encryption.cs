using System;
using System.Security.Cryptography;
using System.Text;

namespace GarteTix
{
    /// <summary>
    /// Symmetric encryption of the short "code.machine" strings the program keeps in Owner and key
    /// (projects and models). The text is encrypted with AES under the given key (16, 24 or 32
    /// bytes); the first 16 bytes of iv are the initialisation vector. The result is base64 text.
    /// Decrypting text that is not base64 or was not encrypted with the same key throws
    /// (FormatException or CryptographicException); the callers catch that.
    /// </summary>
    public static class Encryption
    {
        public static string SimpleEncrypt(string plainText, byte[] key, byte[] iv, Encoding encoding = null)
        {
            byte[] data = (encoding ?? Encoding.UTF8).GetBytes(plainText);
            using (Aes aes = Create(key, iv, CipherMode.CBC))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// mode 0 (as most callers pass) means CBC, the mode SimpleEncrypt writes.
        /// </summary>
        public static string SimpleDecrypt(string cipherText, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Create(key, iv, mode == 0 ? CipherMode.CBC : mode))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes Create(byte[] key, byte[] iv, CipherMode mode)
        {
            Aes aes = Aes.Create();
            aes.Mode = mode;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            byte[] vector = new byte[aes.BlockSize / 8];
            Array.Copy(iv, vector, vector.Length);
            aes.IV = vector;
            return aes;
        }
    }
}
