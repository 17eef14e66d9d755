/*
 * Holds one payment type row. ID mirrors PaymentTypeID, and DataHash is rehashed from the three
 * stored fields on every read, so editing any of them changes it.
 */
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMPaymentType
    {
        public string PaymentTypeID { get; set; }
        public string PaymentTypeName { get; set; }
        public string PracticeID { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ID => PaymentTypeID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();
        /// <summary>
        /// It is not persisted to JSON or LiteDB, so each rebuilt instance starts with the value
        /// true.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public bool IsModify { get; set; } = true;

        /// <summary>
        /// Fields join in declaration order, so PaymentTypeID "4", name "Cash" and practice "P1"
        /// give "4~Cash~P1".
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.PaymentTypeID + "~" +
                this.PaymentTypeName + "~" +
                this.PracticeID);
        }
    }
}
