using System.Data.HashFunction.MurmurHash;
using System.Data.HashFunction;

namespace DataModels
{
    /// <summary>
    /// Row hash generator for detecting data changes.
    /// Used for sync operations to skip unchanged rows.
    /// </summary>
    public class RowHashGenerator
    {
        /// <summary>
        /// Generate MurmurHash3 for a string (Base64 encoded).
        /// Fast hash for change detection (not for security!).
        /// </summary>
        public string GetRowHash(string str)
        {
            var hashFunction = MurmurHash3Factory.Instance.Create();
            return hashFunction.ComputeHash(str, 50).AsBase64String();
        }
    }
}
