/*
 * Holds one treatment plan line for a patient. DataHash is recomputed on each read from all
 * thirteen stored fields and is excluded from JSON and LiteDB.
 */
using System;
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMTreatmentPlan
    {
        public string TreatmentPlanId { get; set; }
        public string PatientId { get; set; }
        public DateTime Plandate { get; set; }
        public string ProviderId { get; set; }
        public double Amount { get; set; }
        public string Practiceid { get; set; }
        public string Note { get; set; }
        public string TransactionCode { get; set; }
        public string Description { get; set; }
        public string ToothNo { get; set; }
        public string EntryDate { get; set; }
        public string ClaimId { get; set; }
        public string Status { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();

        /// <summary>
        /// Plandate and Amount use their default ToString with no format, so the time of day is
        /// part of the hash, unlike CRMTransaction, which keeps only the date. Description comes
        /// before TransactionCode here, the reverse of declaration order.
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.TreatmentPlanId + "~" +
                this.PatientId + "~" +
                this.Plandate.ToString() + "~" +
                this.ProviderId + "~" +
                this.Amount.ToString() + "~" +
                this.Practiceid + "~" +
                this.Note + "~" +
                this.Description + "~" +
                this.TransactionCode + "~" +
                this.ToothNo + "~" +
                this.EntryDate + "~" +
                this.ClaimId + "~" +
                this.Status);
        }
    }
}
