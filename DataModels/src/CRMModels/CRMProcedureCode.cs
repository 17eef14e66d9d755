/*
 * Holds one procedure code entry for a practice; code mirrors ProcedureCode and is excluded from
 * JSON and LiteDB.
 */
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMProcedureCode
    {
        public string ProcedureCode { get; set; }
        public string ProcedureCodeId { get; set; }
        public string Abbrevation { get; set; }
        public string ProcedureCategory { get; set; }
        public string Description { get; set; }
        public string PracticeId { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string code => ProcedureCode;

        /// <summary>
        /// ProcedureCodeId is appended last even though it is declared second. The segment order is
        /// code, abbreviation, category, description, practice, then id; keep it, or every hash
        /// changes.
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.ProcedureCode + "~" +
                this.Abbrevation + "~" +
                this.ProcedureCategory + "~" +
                this.Description + "~" +
                this.PracticeId + "~" +
                this.ProcedureCodeId);
        }
    }
}
