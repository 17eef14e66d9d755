/*
 * Carries one appointment change to write back into a CRM, identified by practice and appointment
 * id. Every non-string field, including the length and the hour and minute fields, is nullable, so
 * each can be left unset.
 */
using System;

namespace DataModels.CRMModels
{
    public class CRMUpdateAppointmentWritebackModel
    {
        public string CRMPracticeId { get; set; }
        public string AppointmentId { get; set; }
        public DateTime? AppointmentDate { get; set; }
        public string ProviderId { get; set; }
        public string PatientId { get; set; }
        public string OperatoryId { get; set; }
        public int? AppointmentLength { get; set; }

        // Time split as hour/minute components.
        public int? TimeHour { get; set; }
        public int? TimeMin { get; set; }

        public string AppointmentReason { get; set; }
        public string AppointmentType { get; set; }
        public string AppointmentStatus { get; set; }
    }
}
