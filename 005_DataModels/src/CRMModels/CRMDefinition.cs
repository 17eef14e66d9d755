using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMDefinition
    {
        public string DefinitionID { get; set; }
        public string DefinitionType { get; set; }
        public string DefinitionName { get; set; }
        public string PracticeID { get; set; }
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(this.DefinitionID + "~" + this.DefinitionType + "~" +
                                                     this.DefinitionName + "~" + this.PracticeID);
        }
    }
}
