/*
 * Holds one provider record with contact, status and identifier fields. ID mirrors ProviderID,
 * DataHash rehashes the record on each read, and IsModify starts true. None of these three members
 * is written to JSON or LiteDB.
 */
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMProvider
    {
        public string ProviderID { get; set; }
        public string ProviderFirstName { get; set; }
        public string ProviderLastName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Specialty { get; set; }
        public string PracticeID { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// It is kept as text, so it is hashed exactly as received, with no date formatting
        /// applied.
        /// </summary>
        public string BirthDate { get; set; }
        public string national_provider_identifier { get; set; }
        public string SSN { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ID => ProviderID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public bool IsModify { get; set; } = true;

        /// <summary>
        /// All sixteen fields join with '~' in declaration order, SSN and the provider identifier
        /// included, so DataHash changes when any of them changes. A null field adds an empty
        /// segment; for example, no Address2 leaves "~~" between Address1 and City.
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.ProviderID + "~" +
                this.ProviderFirstName + "~" +
                this.ProviderLastName + "~" +
                this.Address1 + "~" +
                this.Address2 + "~" +
                this.City + "~" +
                this.State + "~" +
                this.Zip + "~" +
                this.Email + "~" +
                this.Phone + "~" +
                this.Specialty + "~" +
                this.PracticeID + "~" +
                this.Status + "~" +
                this.BirthDate + "~" +
                this.national_provider_identifier + "~" +
                this.SSN);
        }
    }
}
