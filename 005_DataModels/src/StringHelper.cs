using System;
using System.Security.Cryptography;
using System.Text;
using DataModels.LocalDB;

namespace DataModels
{
    public static class StringHelper
    {
        public static string EncryptString(string text)
        {
            byte[] messageBytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            using (var tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes("SECRET_KEY_PLACEHOLDER"));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                using (var transform = tdes.CreateEncryptor())
                {
                    return Convert.ToBase64String(transform.TransformFinalBlock(messageBytes, 0, messageBytes.Length));
                }
            }
        }

        public static string DecryptString(string text)
        {
            byte[] bytes = LightDBManager.DecryptBytes(text);
            return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
        }
    }
}
