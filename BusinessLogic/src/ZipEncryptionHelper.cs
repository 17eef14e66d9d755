using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using AppLogger;

namespace BusinessLogic
{
    /// <summary>
    /// Provides ZIP compression with optional encryption.
    ///
    /// Encryption backend is AES-256 in CBC mode via System.Security.Cryptography.Aes.
    /// Output layout: 16-byte IV prefix followed by PKCS#7 padded ciphertext. The runtime
    /// loader in RuntimeCipher.cs must stay byte-compatible
    /// with this format — if either side is changed, decryption will fail until the other
    /// is updated too.
    /// </summary>
    public static class ZipEncryptionHelper
    {
        /// <summary>
        /// Zips a file and optionally encrypts it using AES-256-CBC.
        /// Output layout: [16-byte IV][ciphertext] when encryptionKey is provided,
        /// otherwise the raw ZIP bytes.
        /// </summary>
        /// <param name="sourceFilePath">Path to the source file</param>
        /// <param name="zipFilePath">Path where the zip file will be created</param>
        /// <param name="encryptionKey">Encryption key passphrase (optional - leave empty for no encryption)</param>
        /// <param name="errorMessage">Error message if operation fails</param>
        /// <returns>True if successful, false otherwise</returns>
        public static bool CompressAndEncryptFile(string sourceFilePath, string zipFilePath, string encryptionKey, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // Validate source file exists
                if (!File.Exists(sourceFilePath))
                {
                    errorMessage = $"Source file not found: {sourceFilePath}";
                    return false;
                }

                // Delete existing zip if it exists
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }

                // Read source file
                byte[] sourceBytes = File.ReadAllBytes(sourceFilePath);

                // Encrypt if key is provided
                byte[] dataToCompress = string.IsNullOrEmpty(encryptionKey)
                    ? sourceBytes
                    : EncryptBytes(sourceBytes, encryptionKey);

                // Create zip file with the data
                using (FileStream zipFileStream = new FileStream(zipFilePath, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
                {
                    string sourceFileName = Path.GetFileName(sourceFilePath);
                    ZipArchiveEntry entry = archive.CreateEntry(sourceFileName, CompressionLevel.Optimal);

                    using (Stream entryStream = entry.Open())
                    {
                        entryStream.Write(dataToCompress, 0, dataToCompress.Length);
                    }
                }

                // Provide size comparison details
                FileInfo originalInfo = new FileInfo(sourceFilePath);
                FileInfo zipInfo = new FileInfo(zipFilePath);
                long sizeSavings = originalInfo.Length - zipInfo.Length;
                double compressionRatio = (sizeSavings * 100.0) / originalInfo.Length;

                errorMessage = $"Original: {originalInfo.Length} bytes, ZIP: {zipInfo.Length} bytes. " +
                              $"Savings: {sizeSavings} bytes ({compressionRatio:F2}%)";

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Error during compression/encryption: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Encrypts byte array using AES-256-CBC.
        /// Output layout: [16-byte IV prefix][PKCS#7 padded ciphertext].
        /// Key derivation: passphrase UTF-8 bytes, truncated/zero-padded to 32 bytes (AES-256).
        /// MUST stay byte-compatible with RuntimeCipher.cs.
        /// </summary>
        private static byte[] EncryptBytes(byte[] data, string encryptionKey)
        {
            using (Aes aes = Aes.Create())
            {
                aes.KeySize   = 256;                    // AES-256: 32-byte key
                aes.BlockSize = 128;                    // AES block size
                aes.Mode      = CipherMode.CBC;         // fresh random IV per call, patterns can't leak
                aes.Padding   = PaddingMode.PKCS7;      // standard PKCS#7 padding

                // Derive a 32-byte key from the caller-provided passphrase.
                byte[] key = new byte[32];
                byte[] keyBytes = Encoding.UTF8.GetBytes(encryptionKey);
                Array.Copy(keyBytes, key, Math.Min(keyBytes.Length, key.Length));
                aes.Key = key;

                aes.GenerateIV();   // 16-byte random IV; never reuse across calls

                using (MemoryStream outputStream = new MemoryStream())
                {
                    // Prepend IV so decryption can read it back.
                    outputStream.Write(aes.IV, 0, aes.IV.Length);

                    using (CryptoStream cryptoStream = new CryptoStream(outputStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        cryptoStream.FlushFinalBlock();
                    }

                    return outputStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Decrypts byte array using AES-256-CBC. Input layout must match EncryptBytes:
        /// [16-byte IV prefix][PKCS#7 padded ciphertext].
        /// </summary>
        public static byte[] DecryptBytes(byte[] encryptedData, string encryptionKey)
        {
            using (Aes aes = Aes.Create())
            {
                aes.KeySize   = 256;
                aes.BlockSize = 128;
                aes.Mode      = CipherMode.CBC;
                aes.Padding   = PaddingMode.PKCS7;

                byte[] key = new byte[32];
                byte[] keyBytes = Encoding.UTF8.GetBytes(encryptionKey);
                Array.Copy(keyBytes, key, Math.Min(keyBytes.Length, key.Length));
                aes.Key = key;

                using (MemoryStream inputStream = new MemoryStream(encryptedData))
                {
                    // First 16 bytes are the IV from EncryptBytes.
                    byte[] iv = new byte[16];
                    inputStream.Read(iv, 0, iv.Length);
                    aes.IV = iv;

                    using (CryptoStream cryptoStream = new CryptoStream(inputStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (MemoryStream outputStream = new MemoryStream())
                    {
                        cryptoStream.CopyTo(outputStream);
                        return outputStream.ToArray();
                    }
                }
            }
        }
    }
}
