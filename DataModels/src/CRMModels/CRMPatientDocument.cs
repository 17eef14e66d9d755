using System;
using Newtonsoft.Json;

namespace DataModels.CRMModels
{
    /// <summary>
    /// Inventory entry for one PMS-stored patient document.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMPatientDocument
    {
        public CRMPatientDocument()
        {
            PMSDocumentId = "";
            PatientId = "";
            FileName = "";
            FilePath = "";
            DocumentType = "";
            MimeType = "";
            Description = "";
            PracticeId = "";
            S3Key = "";
        }

        /// <summary>PMS key for the document.</summary>
        public string PMSDocumentId { get; set; }

        public string PatientId { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Resolved filesystem path. [JsonIgnore] — never sent over the wire.
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; set; }

        public string DocumentType { get; set; }
        public string MimeType { get; set; }
        public long FileSize { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Description { get; set; }
        public string PracticeId { get; set; }

        public string S3Key { get; set; }
    }

    /// <summary>
    /// Local-cache record of a PMS document that has been uploaded.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class UploadedPatientDocument
    {
        [LiteDB.BsonId]
        public string PMSDocumentId { get; set; }
        public string PatientId { get; set; }
        public string S3Key { get; set; }

        /// <summary>
        /// PMS-side modification date at last successful upload.
        /// </summary>
        public DateTime ModifiedDateFromPMS { get; set; }

        public DateTime UploadedAt { get; set; }
    }
}
