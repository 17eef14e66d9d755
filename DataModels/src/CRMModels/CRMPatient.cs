/*
 * Carries one patient record from a CRM and identifies it two ways. CRMID passes through the CRM's
 * own id, while LocalPatientID is a hash of a '~'-joined snapshot of most fields, so it changes
 * whenever any hashed field changes. Both computed members are left out of JSON and LiteDB.
 */
using System;
using System.Collections.Generic;

namespace DataModels.CRMModels
{
    public class CRMPatient
    {
        public string CRMPatientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string HomePhone { get; set; }
        public string Email { get; set; }
        public DateTime? Bdate { get; set; }
        public string PracticeId { get; set; }
        public string PatientStatus { get; set; }
        public string Cell { get; set; }
        public string WorkPhone { get; set; }
        public string PrimaryProviderId { get; set; }
        public string SecondaryProviderId { get; set; }
        public string GuarantorId { get; set; }
        public string PrimaryInsuracneId { get; set; }
        public string PrimaryInsuracneName { get; set; }
        public string SecondaryInsuracneId { get; set; }
        public string SecondaryInsuracneName { get; set; }
        public string preferred_communication_method { get; set; }
        public DateTime? First_Visit_Date { get; set; }
        public string Note { get; set; }
        public string Gender { get; set; }
        public string AdditionalInfo { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string CRMID => CRMPatientId;
        /// <summary>
        /// Because this id is the row hash, it does not stay the same across edits: correcting a
        /// phone number gives a different LocalPatientID for the same CRMPatientId.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string LocalPatientID => GetRowHash();
        /// <summary>
        /// The joined string has 22 segments in a fixed order that differs from declaration order,
        /// and reordering or adding a segment changes every hash produced. Country, PracticeId,
        /// both insurance names, Note and AdditionalInfo are left out, so edits to them alone leave
        /// the hash unchanged.
        /// </summary>
        public string GetRowHash()
        {
            RowHashGenerator rowHashGenerator = new RowHashGenerator();
            // Most string fields go through ToStringOrDefault(string.Empty) and Trim, so
            // surrounding spaces do not alter the hash. PatientStatus, PrimaryInsuracneId and
            // Gender are appended as they are. An unset Bdate adds an empty segment, and a set one
            // adds only its day as yyyy-MM-dd. First_Visit_Date uses default DateTime formatting,
            // and an unset one yields an empty segment.
            return rowHashGenerator.GetRowHash(
                this.CRMPatientId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.FirstName.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.LastName.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Address1.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Address2.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.City.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.State.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Zip.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.HomePhone.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Email.ToStringOrDefault(string.Empty).Trim() + "~" +
                (this.Bdate.HasValue ? this.Bdate.GetValueOrDefault().ToString("yyyy-MM-dd") : null) + "~" +
                this.WorkPhone.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Cell.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.PatientStatus + "~" +
                this.PrimaryProviderId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.SecondaryProviderId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.PrimaryInsuracneId + "~" +
                this.SecondaryInsuracneId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.GuarantorId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.preferred_communication_method.ToStringOrDefault(string.Empty).Trim() + "~" +
                (this.First_Visit_Date.ToString() + "~" + this.Gender));
        }
    }
}
