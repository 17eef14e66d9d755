/*
 * Holds a practice's identity and address. ID mirrors CRMPracticeID, DataHash rehashes the fields
 * on each read, and IsModify starts true; all three are kept out of JSON and LiteDB.
 */
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMPractice
    {
        public string CRMPracticeID { get; set; }
        public string PracticeName { get; set; }
        public string PracticeAddress1 { get; set; }
        public string PracticeAddress2 { get; set; }
        public string PracticeCity { get; set; }
        public string PracticeState { get; set; }
        public string PracticeZip { get; set; }
        public string PracticeCountry { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ID => CRMPracticeID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public bool IsModify { get; set; } = true;
        /// <summary>
        /// Seven segments join with '~' in declaration order. PracticeCountry is not among them, so
        /// a country change alone leaves DataHash the same. A null PracticeAddress2 leaves two
        /// adjacent tildes between the address lines.
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.CRMPracticeID + "~" +
                this.PracticeName + "~" +
                this.PracticeAddress1 + "~" +
                this.PracticeAddress2 + "~" +
                this.PracticeCity + "~" +
                this.PracticeState + "~" +
                this.PracticeZip);
        }
    }
}
