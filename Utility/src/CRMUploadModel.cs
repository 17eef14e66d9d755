/*
 * Wraps one record or batch for upload with identifying IDs, table name, action, payload, and
 * flags for bulk, compression and encryption; RecordCount defaults to 1.
 */
using System;
using System.Reflection;
using DataModels;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMUploadModel
    {
        public string HardwareID { get; set; }
        public string UploadID { get; set; }
        public string BusinessID { get; set; }
        public string LocationID { get; set; }
        public string TableName { get; set; }
        public int RecordCount { get; set; } = 1;
        public string Action { get; set; }
        public string ObjectString { get; set; }
        public string FileName { get; set; }
        public bool IsBulk { get; set; }
        public bool IsCompressed { get; set; }
        public bool IsEncrypted { get; set; }

        // Envelope filled from the record itself: its type names the table, its JSON travels encrypted.
        [Newtonsoft.Json.JsonIgnore]
        public object DataObject
        {
            // Assigning a record sets TableName to its runtime type name, so a CRMPatient gives
            // "CRMPatient", and replaces ObjectString with the record's encrypted JSON. Assigning
            // null throws at GetType.
            set
            {
                TableName = value.GetType().Name;
                ObjectString = StringHelper.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Type is a JSON-ignored alias of Action, so serialized output carries the value only
        /// once, under Action.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Type { get => Action; set => Action = value; }
    }
}
