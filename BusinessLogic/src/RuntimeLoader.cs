using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DataModels.Interface;
using Newtonsoft.Json;

namespace BusinessLogic
{
    /// <summary>
    /// Runtime entry point for the decrypted integration DLL.
    /// API contract (frozen — do not change casing, shape or method set):
    ///   static Task&lt;bool&gt; RuntimeLoader.LoadAsync(string apiBaseUrl,
    ///                                       string businessId, string apiToken,
    ///                                       string locationId, string hardwareId)
    /// </summary>
    public static class RuntimeLoader
    {
        /// <summary>Name of the encrypted runtime bundle.</summary>
        public const string CacheFileName = "runtime.cache";

        /// <summary>
        /// Endpoint on the licensing API that returns the per-business
        /// decryption key for the runtime blob.
        /// </summary>
        public const string KeyEndpointPath = "api/GetIntegrationsKey";

        private static volatile bool _loaded;
        private static readonly object _lock = new object();
        private static string _lastError;

        /// <summary>True once the runtime has been decrypted and every adapter in it registered.</summary>
        public static bool IsLoaded { get { return _loaded; } }

        /// <summary>Human-readable reason for the most recent load failure, or null.</summary>
        public static string LastError { get { return _lastError; } }

        private static void SetLastError(string message)
        {
            _lastError = message;
        }

        /// <summary>
        /// Fetches the decryption key from the license API, AES-256-decrypts
        /// <see cref="CacheFileName"/> (located beside the entry assembly)
        /// and registers its adapter types with AdapterRegistry.
        /// Safe to call multiple times — subsequent calls are a no-op once the
        /// runtime has been loaded once successfully.
        /// </summary>
        public static async Task<bool> LoadAsync(string apiBaseUrl, string businessId, string apiToken, string locationId, string hardwareId)
        {
            if (_loaded) return true;

            byte[] aesKey = null;
            byte[] encrypted = null;
            byte[] decrypted = null;
            try
            {
                string encodedKey = await FetchKeyAsync(apiBaseUrl, businessId, apiToken, locationId, hardwareId).ConfigureAwait(false);
                if (string.IsNullOrEmpty(encodedKey))
                {
                    SetLastError("Integrations key endpoint returned no key.");
                    return false;
                }

                aesKey = DecodeKey(encodedKey);
                if (aesKey == null || aesKey.Length == 0)
                {
                    SetLastError("Integrations key could not be decoded.");
                    return false;
                }

                string cachePath = Path.Combine(GetBaseDirectory(), CacheFileName);
                if (!File.Exists(cachePath))
                {
                    SetLastError("Runtime cache file not found: " + cachePath + ".");
                    return false;
                }

                encrypted = File.ReadAllBytes(cachePath);
                decrypted = RuntimeCipher.Decrypt(encrypted, aesKey);

                lock (_lock)
                {
                    if (_loaded) return true;   // lost the race; fine
                    LoadAdaptersFromZip(decrypted);
                    _loaded = true;
                }

                return true;
            }
            catch (Exception ex)
            {
                SetLastError(ex.Message);
                return false;
            }
            finally
            {
                if (aesKey != null) Array.Clear(aesKey, 0, aesKey.Length);
                if (encrypted != null) Array.Clear(encrypted, 0, encrypted.Length);
                if (decrypted != null) Array.Clear(decrypted, 0, decrypted.Length);
            }
        }

        /// <summary>
        /// Walks the assembly entries inside the decrypted addin bundle and
        /// registers each one's adapter types with AdapterRegistry.
        /// </summary>
        private static void LoadAdaptersFromZip(byte[] zipBytes)
        {
            using (MemoryStream inMs = new MemoryStream(zipBytes, false))
            using (ZipArchive archive = new ZipArchive(inMs, ZipArchiveMode.Read, false))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (!entry.FullName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                        continue;

                    byte[] assemblyBytes;
                    using (Stream s = entry.Open())
                    using (MemoryStream body = new MemoryStream())
                    {
                        s.CopyTo(body);
                        assemblyBytes = body.ToArray();
                    }

                    try
                    {
                        Assembly asm = Assembly.Load(assemblyBytes);
                        AdapterRegistry.RegisterFromAssembly(asm);
                    }
                    catch
                    {
                        // One broken assembly shouldn't blow up the whole runtime load.
                    }
                    finally
                    {
                        Array.Clear(assemblyBytes, 0, assemblyBytes.Length);
                    }
                }
            }
        }

        private static byte[] DecodeKey(string encoded)
        {
            // The key arrives encrypted; anything after a '~' is dropped.
            string s = DataModels.StringHelper.DecryptString(encoded);
            if (string.IsNullOrEmpty(s)) return null;
            int tilde = s.IndexOf('~');
            string b64 = tilde > 0 ? s.Substring(0, tilde) : s;
            byte[] raw = Encoding.UTF8.GetBytes(b64);
            s = null;
            b64 = null;
            return raw;
        }

        private static string GetBaseDirectory()
        {
            string location = Assembly.GetEntryAssembly()?.Location
                              ?? Assembly.GetExecutingAssembly().Location;
            return Path.GetDirectoryName(location);
        }

        private static Task<string> FetchKeyAsync(string baseUrl, string businessId, string apiToken, string locationId, string hardwareId)
        {
            // Runs the blocking request on a thread-pool thread.
            return Task.Run(() => RequestKey(baseUrl, businessId, apiToken, locationId, hardwareId));
        }

        private static string RequestKey(string baseUrl, string businessId, string apiToken, string locationId, string hardwareId)
        {
            if (string.IsNullOrEmpty(baseUrl))
                throw new InvalidOperationException("apiBaseUrl is required");
            if (string.IsNullOrEmpty(businessId) || string.IsNullOrEmpty(apiToken))
                throw new InvalidOperationException("businessId and apiToken are required");

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(baseUrl.TrimEnd('/') + "/" + KeyEndpointPath);
            req.Method = "POST";
            req.Accept = "application/json";
            req.ContentType = "application/json";
            req.Timeout = 60000;
            req.ReadWriteTimeout = 60000;
            req.Headers.Add("BusinessId", businessId);
            req.Headers.Add("ApiToken", apiToken);
            if (!string.IsNullOrEmpty(locationId))
                req.Headers.Add("LocationId", locationId);
            if (!string.IsNullOrEmpty(hardwareId))
                req.Headers.Add("HardwareId", hardwareId);

            byte[] payload = Encoding.UTF8.GetBytes("{}");
            req.ContentLength = payload.Length;
            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(payload, 0, payload.Length);
            }

            string body;
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                body = reader.ReadToEnd();

            KeyResponse parsed = JsonConvert.DeserializeObject<KeyResponse>(body);
            return parsed?.Key;
        }

        private sealed class KeyResponse
        {
            [JsonProperty("key")]
            public string Key { get; set; }
        }
    }
}
