/*
 * Defines an adjustment type record, hashed over all three of its stored fields, and the flat
 * model an adapter receives when asked to post an adjustment.
 */
namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMAdjustmentType
    {
        public string AdjustmentTypeID { get; set; }
        public string AdjustmentTypeName { get; set; }
        public string PracticeID { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string OriginalID => AdjustmentTypeID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ObjectString => StringHelper.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public int Length => 1;

        public string GetRowHash()
        {
            // A null field adds an empty segment, so null and an empty string produce the same
            // hash.
            string data = AdjustmentTypeID + "~" + AdjustmentTypeName + "~" + PracticeID;

            RowHashGenerator rowHashGenerator = new RowHashGenerator();
            return rowHashGenerator.GetRowHash(data);
        }
    }

    // PMS-agnostic write-back target.
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class AdjustmentWriteBackModel
    {
        /// <summary>
        /// Passed to PerformAdjustmentWriteback, which returns success as a bool and any failure
        /// text through ErrorReason; Amount is a double.
        /// </summary>
        public string CRMLocationID { get; set; }
        public string CRMContactID { get; set; }
        public string AdjustmentDate { get; set; }
        public string AdjustmentTypeID { get; set; }
        public string ProviderID { get; set; }
        public double Amount { get; set; }
        public string AdjustmentNote { get; set; }
        public string UserID { get; set; }
        public string OriginalReferenceID { get; set; }
    }
}
