/*
 * Holds one definition row for a practice. On each read it also derives values that neither JSON
 * nor LiteDB persist: a '~'-joined row hash of the four stored fields, and an encrypted JSON copy
 * of the object.
 */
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
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string OriginalID => DefinitionID;
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string DataHash => GetRowHash();
        /// <summary>
        /// The serialized copy skips every JsonIgnore member, including this one, so it holds only
        /// the four stored fields and never recurses into itself.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string ObjectString => StringHelper.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public int Length => 1;
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(this.DefinitionID + "~" + this.DefinitionType + "~" +
                                                     this.DefinitionName + "~" + this.PracticeID);
        }
    }
}
