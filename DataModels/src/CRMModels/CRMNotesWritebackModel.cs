/*
 * Input for PerformNotesWriteback; it carries both NoteType text and NoteTypeId, and DateCreated
 * may be null.
 */
using System;

namespace DataModels.CRMModels
{
    public class CRMNotesWritebackModel
    {
        public string CRMPracticeId { get; set; }
        public string PatientId { get; set; }
        public string AppointmentId { get; set; }
        public string NoteText { get; set; }
        public string NoteType { get; set; }
        public string NoteTypeId { get; set; }
        public DateTime? DateCreated { get; set; }
        public string ProviderId { get; set; }
    }
}
