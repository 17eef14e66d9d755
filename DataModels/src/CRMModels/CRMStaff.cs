/*
 * Holds one staff member. CRMID passes through StaffID, while LocalStaffID is the row hash of all
 * eight stored fields, so the local id changes whenever any of them does. Neither derived id is
 * written to JSON or LiteDB.
 */
using System;
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMStaff
    {
        public string StaffID { get; set; }
        public string Type { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleI { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string PracticeID { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string CRMID => StaffID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string LocalStaffID => GetRowHash();

        /// <summary>
        /// The eight segments follow declaration order: StaffID "S1", Type "H", FirstName "N" and
        /// the rest null give "S1~H~N~~~~~".
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.StaffID + "~" +
                this.Type + "~" +
                this.FirstName + "~" +
                this.LastName + "~" +
                this.MiddleI + "~" +
                this.Title + "~" +
                this.Status + "~" +
                this.PracticeID);
        }
    }
}
