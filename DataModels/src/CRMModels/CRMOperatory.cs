/*
 * Holds one operatory row whose DataHash is recomputed on every read by hashing OperatoryID,
 * operatoryName and PracticeID joined by '~'.
 */
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMOperatory
    {
        public string OperatoryID { get; set; }
        public string operatoryName { get; set; }
        public string PracticeID { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ID => OperatoryID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();
        /// <summary>
        /// JsonIgnore keeps this out of deserialization, so an object read back from JSON starts
        /// with the initializer's true again.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public bool IsModify { get; set; } = true;
        /// <summary>
        /// A null field joins as empty text, so ID "7", a null name and practice "P1" hash the
        /// string "7~~P1".
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.OperatoryID + "~" +
                this.operatoryName + "~" +
                this.PracticeID);
        }
    }
}
