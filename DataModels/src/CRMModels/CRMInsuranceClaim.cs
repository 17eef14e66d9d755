/*
 * Insurance claim row whose two date setters pass their input through ToSafeDateString; ServerID
 * and XrefCode come from the ID and the row hash.
 */
namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMInsuranceClaim
    {
        public string InsuranceClaimId { get; set; }
        public string PatientId { get; set; }
        public string ProviderId { get; set; }

        private string _sentDate;
        public string SentDate
        {
            get => _sentDate;
            // The backing field stores ToSafeDateString's result, so reading SentDate returns that
            // result and not the text that was assigned.
            set => _sentDate = value.ToSafeDateString();
        }

        private string _claimDate;
        public string ClaimDate
        {
            get => _claimDate;
            set => _claimDate = value.ToSafeDateString();
        }

        public string TotalAmount { get; set; }
        public string TotalPaidAmount { get; set; }
        public string Status { get; set; }
        public string InsuranceCompanyId { get; set; }

        // Claim kind — PMS-specific value text.
        public string ClaimType { get; set; }
        public string PracticeId { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ServerID => InsuranceClaimId;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string XrefCode => GetRowHash();

        public string GetRowHash()
        {
            // ClaimDate is not hashed, so editing only ClaimDate leaves XrefCode unchanged; a null
            // field becomes an empty segment in the interpolation.
            string data =
                $"{InsuranceClaimId}~{PatientId}~{ProviderId}~{SentDate}~{TotalAmount}~{TotalPaidAmount}~{Status}~{InsuranceCompanyId}~{ClaimType}~{PracticeId}";
            return new RowHashGenerator().GetRowHash(data);
        }
    }
}
