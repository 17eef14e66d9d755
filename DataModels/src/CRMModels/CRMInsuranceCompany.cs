/*
 * Insurance carrier row that exposes its ID and content hash through read-only properties kept out
 * of JSON and LiteDB.
 */
namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMInsuranceCompany
    {
        public string InsuranceCompanyId { get; set; }
        public string CarrierName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string GroupPlanName { get; set; }

        public string payorId { get; set; }
        public string IndividualBenefit { get; set; }
        public string PracticeId { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ID => InsuranceCompanyId;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();

        public string GetRowHash()
        {
            // GroupPlanName is not hashed, so changing only that field leaves DataHash unchanged;
            // fields join with '~' in a fixed order, and that order must stay the same for hashes
            // to match earlier ones.
            string data =
                $"{InsuranceCompanyId}~{CarrierName}~{Address1}~{Address2}" +
                $"~{City}~{State}~{Zip}~{Phone}~{payorId}~{IndividualBenefit}~{PracticeId}";
            return new RowHashGenerator().GetRowHash(data);
        }
    }
}
