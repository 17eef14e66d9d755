using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DataModels
{
    /// <summary>
    /// Secure password handling utilities.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Convert SecureString to an IDisposable that zeroes the plain text on dispose.
        /// </summary>
        public static SecureProtector.UnsecureStringDisposable ToUnsecureStringDisposable(this SecureString ss)
        {
            return new SecureProtector.UnsecureStringDisposable(ss);
        }
    }

    /// <summary>
    /// Secure string conversion with memory protection.
    /// </summary>
    public class SecureProtector
    {
        /// <summary>
        /// Convert plain string to SecureString.
        /// </summary>
        public static SecureString ToSecureString(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            var secureString = new SecureString();
            foreach (char c in plainText)
            {
                secureString.AppendChar(c);
            }
            secureString.MakeReadOnly();

            return secureString;
        }

        /// <summary>
        /// Convert SecureString to plain string.
        /// Caller should zero the result when done!
        /// </summary>
        public static string ToPlainString(SecureString secureString)
        {
            if (secureString == null)
            {
                throw new ArgumentNullException(nameof(secureString));
            }

            IntPtr bstr = IntPtr.Zero;
            try
            {
                bstr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(bstr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(bstr);
            }
        }

        /// <summary>
        /// Disposable wrapper that zeros plain text on dispose.
        /// </summary>
        public sealed class UnsecureStringDisposable : IDisposable
        {
            public string Value { get; }

            public UnsecureStringDisposable(SecureString ss)
            {
                Value = ToPlainString(ss);
            }

            public unsafe void Dispose()
            {
                if (Value != null)
                {
                    fixed (char* ptr = Value)
                    {
                        for (int i = 0; i < Value.Length; i++)
                        {
                            ptr[i] = '\0';
                        }
                    }
                }
            }
        }
    }
}
