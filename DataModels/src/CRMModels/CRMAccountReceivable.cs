/*
 * Holds one guarantor's receivable totals in age buckets, plus derived ID, hash and
 * serialized-string properties that JsonIgnore and BsonIgnore keep out of Newtonsoft JSON and
 * LiteDB documents.
 */
namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMAccountReceivable
    {
        // PMS guarantor row identifier.
        public string CRMGuarantorId { get; set; }
        public string PracticeID { get; set; }
        public double AmountLess30 { get; set; }
        public double AmountBetween30To60 { get; set; }
        public double AmountBetween60To90 { get; set; }
        public double AmountAbove90 { get; set; }
        public double TotalARAmount { get; set; }
        public string TodaysDate { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string OriginalID => CRMGuarantorId;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ObjectString => StringHelper.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public int Length => 1;

        public string GetRowHash()
        {
            // TodaysDate is not hashed, so rows that differ only in that field hash alike;
            // double.ToString follows the current culture.
            string data = CRMGuarantorId + "~" + PracticeID + "~" + AmountLess30.ToString() + "~" + AmountBetween30To60.ToString() +
                    "~" + AmountBetween60To90.ToString() + "~" + AmountAbove90.ToString() + "~" + TotalARAmount.ToString();

            RowHashGenerator rowHashGenerator = new RowHashGenerator();
            return rowHashGenerator.GetRowHash(data);
        }
    }
}
