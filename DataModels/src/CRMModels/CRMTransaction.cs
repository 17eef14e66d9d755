/*
 * Holds one ledger transaction for a patient, plus read-only aliases that are not serialized:
 * sTransactionID and sTransactionNumber both return TransactionId, Status returns SubType, and
 * RData returns a fixed string. GetRowHash fingerprints the fourteen stored fields.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMTransaction
    {
        public string TransactionId { get; set; }
        public string PatientId { get; set; }
        public DateTime TransactionDate { get; set; }
        public string ProviderId { get; set; }
        public double Amount { get; set; }
        public string Practiceid { get; set; }
        public string Note { get; set; }
        public string Type { get; set; }
        public string TransactionCode { get; set; }
        public string Description { get; set; }
        public string ToothNo { get; set; }
        public string EntryDate { get; set; }
        public string ClaimId { get; set; }
        public string SubType { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string sTransactionID => TransactionId;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string sTransactionNumber => TransactionId;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string Status => SubType;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string RData => "o_l";

        /// <summary>
        /// TransactionDate contributes only its day, so a change in time of day does not alter the
        /// hash. Amount uses the invariant culture, so 12.5 always becomes "12.5" whatever the
        /// machine's decimal separator is. Type is joined after Description even though it is
        /// declared before it.
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.TransactionId + "~" +
                this.PatientId + "~" +
                this.TransactionDate.ToString("yyyy-MM-dd") + "~" +
                this.ProviderId + "~" +
                this.Amount.ToString(CultureInfo.InvariantCulture) + "~" +
                this.Practiceid + "~" +
                this.Note + "~" +
                this.Description + "~" +
                this.Type + "~" +
                this.TransactionCode + "~" +
                this.ToothNo + "~" +
                this.EntryDate + "~" +
                this.ClaimId + "~" +
                this.SubType);
        }
    }
}
