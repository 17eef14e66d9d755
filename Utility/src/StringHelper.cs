using System;
using System.Security.Cryptography;
using System.Text;

namespace DataModels
{
    public static class StringHelper
    {
        // TripleDES (ECB, PKCS7) under the MD5 of the shared key, Base64: the family LightDBManager.DecryptBytes reads.
        private static byte[] Transform(byte[] data, bool encrypt)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            using (var tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes("SECRET_KEY_PLACEHOLDER"));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                using (var transform = encrypt ? tdes.CreateEncryptor() : tdes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        public static string EncryptString(string text)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(text ?? string.Empty), true));
        }

        public static string DecryptString(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? string.Empty : Encoding.UTF8.GetString(Transform(Convert.FromBase64String(text), false));
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
