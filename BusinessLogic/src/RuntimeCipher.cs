using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BusinessLogic
{
    /// <summary>
    /// AES-256-CBC encrypt/decrypt helpers that mirror ZipEncryptionHelper.
    /// On-disk format: 16-byte IV prefix followed by ciphertext PKCS#7-padded to a 16-byte boundary.
    /// Key: UTF-8 bytes of the passphrase, truncated / zero-padded to 32 bytes (AES-256).
    /// This must stay byte-compatible with ZipEncryptionHelper — changing either
    /// side breaks decryption.
    /// </summary>
    public static class RuntimeCipher
    {
        /// <summary>
        /// Decrypt a blob that was produced by Encrypt() (or by
        /// ZipEncryptionHelper.CompressAndEncryptFile) using its original passphrase.
        /// </summary>
        public static byte[] Decrypt(byte[] encrypted, string keyPassphrase)
        {
            if (string.IsNullOrEmpty(keyPassphrase))
                throw new ArgumentException("passphrase required", "keyPassphrase");

            byte[] keyBytes = Encoding.UTF8.GetBytes(keyPassphrase);
            try   { return Decrypt(encrypted, keyBytes); }
            finally
            {
                // best-effort scrub of the temporary key buffer
                Array.Clear(keyBytes, 0, keyBytes.Length);
            }
        }

        /// <summary>
        /// Decrypt a blob with caller-supplied key bytes, truncated / zero-padded
        /// to 32 bytes. Used with the key returned by the integrations key endpoint.
        /// </summary>
        public static byte[] Decrypt(byte[] encrypted, byte[] keyBytes)
        {
            if (encrypted == null)
                throw new ArgumentNullException("encrypted");
            if (encrypted.Length < 16)
                throw new CryptographicException("ciphertext too short");
            if (keyBytes == null || keyBytes.Length == 0)
                throw new ArgumentException("key required", "keyBytes");

            using (Aes aes = Aes.Create())
            {
                aes.KeySize   = 256;
                aes.BlockSize = 128;
                aes.Mode      = CipherMode.CBC;
                aes.Padding   = PaddingMode.PKCS7;

                byte[] key = DeriveKey(keyBytes);
                aes.Key = key;

                try
                {
                    using (MemoryStream inputStream = new MemoryStream(encrypted))
                    {
                        byte[] iv = new byte[16];
                        if (inputStream.Read(iv, 0, 16) != 16)
                            throw new CryptographicException("failed to read IV");
                        aes.IV = iv;

                        using (CryptoStream cryptoStream = new CryptoStream(inputStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        using (MemoryStream output = new MemoryStream())
                        {
                            cryptoStream.CopyTo(output);
                            return output.ToArray();
                        }
                    }
                }
                finally
                {
                    Array.Clear(key, 0, key.Length);
                }
            }
        }

        /// <summary>
        /// Encrypt plaintext with AES-256-CBC. Output = 16-byte IV + ciphertext.
        /// </summary>
        public static byte[] Encrypt(byte[] plaintext, string keyPassphrase)
        {
            if (plaintext == null)
                throw new ArgumentNullException("plaintext");
            if (string.IsNullOrEmpty(keyPassphrase))
                throw new ArgumentException("passphrase required", "keyPassphrase");

            using (Aes aes = Aes.Create())
            {
                aes.KeySize   = 256;
                aes.BlockSize = 128;
                aes.Mode      = CipherMode.CBC;
                aes.Padding   = PaddingMode.PKCS7;
                aes.Key       = DeriveKey(keyPassphrase);
                aes.GenerateIV();

                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plaintext, 0, plaintext.Length);
                        crypto.FlushFinalBlock();
                    }
                    return output.ToArray();
                }
            }
        }

        private static byte[] DeriveKey(string passphrase)
        {
            byte[] key = new byte[32];
            byte[] raw = Encoding.UTF8.GetBytes(passphrase);
            try
            {
                Array.Copy(raw, key, Math.Min(raw.Length, 32));
            }
            finally
            {
                Array.Clear(raw, 0, raw.Length);
            }
            return key;
        }

        private static byte[] DeriveKey(byte[] raw)
        {
            byte[] key = new byte[32];
            Array.Copy(raw, key, Math.Min(raw.Length, 32));
            return key;
        }
    }
}
