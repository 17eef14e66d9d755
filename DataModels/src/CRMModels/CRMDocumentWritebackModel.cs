/*
 * Two document payload shapes; CRMDocumentWritebackModel is the type that PerformDocumentWriteback
 * accepts.
 */
namespace DataModels.CRMModels
{
    // Payload carried by a document write-back cloud command.
    public class CRMDocumentWritebackModel
    {
        public string PatientId { get; set; }
        public string DocumentURL { get; set; }
        public string SourceFilePath { get; set; }
        public string LocationId { get; set; }
        public string BusinessId { get; set; }
        public string formId { get; set; }
        public string status { get; set; }
        public string formName { get; set; }
    }

    /// <summary>
    /// Has the same fields as CRMDocumentWritebackModel except SourceFilePath, so a local file path
    /// cannot travel in this shape.
    /// </summary>
    public class UploadFormCommand
    {
        public string DocumentURL { get; set; }
        public string LocationId { get; set; }
        public string BusinessId { get; set; }
        public string formId { get; set; }
        public string status { get; set; }
        public string formName { get; set; }
        public string PatientId { get; set; }
    }
}
