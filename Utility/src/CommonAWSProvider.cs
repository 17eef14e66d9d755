/*
 * Supplies AWS credentials from two SecureString values and turns them into plain strings only
 * when credentials are requested. GetCredentials copies each SecureString into unmanaged memory,
 * reads it as a managed string, trims it and drops non-printable characters. A finally block then
 * zeroes and frees the unmanaged copies, whether or not reading succeeded.
 */
using Amazon.Runtime;
using System;
using System.Linq;
using System.Security;

namespace Utility
{ 
    public class CommonAWSProvider : AWSCredentials
    {
        private readonly SecureString _accessKey;
        private readonly SecureString _secretKey;

        public CommonAWSProvider(SecureString accessKey, SecureString secretKey)
        {
            // Null keys are rejected at construction, so GetCredentials can assume both are set.
            _accessKey = accessKey ?? throw new ArgumentNullException(nameof(accessKey));
            _secretKey = secretKey ?? throw new ArgumentNullException(nameof(secretKey));
        }

        public override ImmutableCredentials GetCredentials()
        {
            // The pointers start at zero so the finally block frees only buffers that were
            // actually allocated, even if the second allocation throws.
            IntPtr accessKeyPtr = IntPtr.Zero;
            IntPtr secretKeyPtr = IntPtr.Zero;

            try
            {
                // Convert SecureString to plain text securely
                accessKeyPtr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(_accessKey);
                secretKeyPtr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(_secretKey);

                string accessKey = System.Runtime.InteropServices.Marshal.PtrToStringUni(accessKeyPtr)?.Trim();
                string secretKey = System.Runtime.InteropServices.Marshal.PtrToStringUni(secretKeyPtr)?.Trim();
                // Sanitize keys (remove any invisible chars like \n, \r, \t)
                accessKey = SanitizeAwsKey(accessKey);
                secretKey = SanitizeAwsKey(secretKey);

                // Return ImmutableCredentials object with the plain text keys
                return new ImmutableCredentials(accessKey, secretKey, null);
            }
            finally
            {
                // Zero out the unmanaged string memory
                if (accessKeyPtr != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(accessKeyPtr);
                }

                if (secretKeyPtr != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(secretKeyPtr);
                }
            }
        }
        /// <summary>
        /// Keeps characters from 32 (space) to 126 (~), the printable ASCII range, so non-ASCII
        /// letters are dropped as well. Null input comes back as string.Empty.
        /// </summary>
        private static string SanitizeAwsKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            // keep only printable ASCII chars
            return new string(key.Where(c => c >= 32 && c <= 126).ToArray());
        }
    }
}
