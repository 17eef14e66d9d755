/*
 * A LiteDB record keyed by an ObjectId; by default document sync is off and LastRunAt is
 * DateTime.MinValue, which is earlier than any real run time.
 */
using LiteDB;
using System;

namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class SavedDocumentSyncModel
    {
        public SavedDocumentSyncModel()
        {
            IsDocumentSyncEnabled = false;
            LastRunAt = DateTime.MinValue;
        }

        [BsonId]
        public ObjectId Id { get; set; }
        public bool IsDocumentSyncEnabled { get; set; }
        public DateTime LastRunAt { get; set; }
    }
}
