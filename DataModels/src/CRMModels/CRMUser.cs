/*
 * Holds one CRM user. CRMID mirrors UserID, and LocalUserID is the hash of UserID, UserName and
 * PracticeID joined by '~', so renaming a user changes its local id.
 */
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class CRMUser
    {
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string PracticeID { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string CRMID => UserID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string LocalUserID => GetRowHash();
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(UserID + "~" + UserName + "~" + PracticeID);
        }
    }
}
