/*
 * One fee line per procedure code; code aliases ProcedureCode and is kept out of JSON and LiteDB
 * output.
 */
namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMFeeSchedule
    {
        public string ProcedureCode { get; set; }
        public string FeeName { get; set; }
        public string Amount { get; set; }

        public string PracticeId { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string code => ProcedureCode;

        public string GetRowHash()
        {
            // Amount is already text, so its hash segment is exactly what was received, with no
            // number formatting.
            string data = ProcedureCode + "~" + FeeName + 
                "~" + Amount + "~" + PracticeId;

            RowHashGenerator rowHashGenerator = new RowHashGenerator();
            return rowHashGenerator.GetRowHash(data);
        }
    }
}
