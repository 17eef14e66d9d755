/*
 * Input for PerformNewAppointmentWriteback, which reports failure text and the created entity's ID
 * through out parameters; hour and minute are separate integers next to AppointmentDate.
 */
using System;

namespace DataModels.CRMModels
{
    public class CRMNewApointmentWritebackModel
    {
        public string CRMPracticeId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public string ProviderId { get; set; }
        public string PatientId { get; set; }
        public string OperatoryId { get; set; }
        public int AppointmentLength { get; set; }
        public int TimeHour { get; set; }
        public int TimeMin { get; set; }
        public string AppointmentReason { get; set; }
        public string AppointmentType { get; set; }
    }
}
