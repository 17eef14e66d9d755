/*
 * Carries one procedure to write back into a CRM. Its date and amount are nullable so a caller can
 * leave them unset, and the teeth are given as a start and end tooth number.
 */
using System;

namespace DataModels.CRMModels
{
    public class CRMProcedureWritebackModel
    {
        public string CRMPracticeId { get; set; }
        public string PatientId { get; set; }
        public DateTime? ProcedureDate { get; set; }
        public string ProviderId { get; set; }
        public decimal? Amount { get; set; }
        public string ToothNumberStart { get; set; }
        public string ToothNumberEnd { get; set; }
        public string Surface { get; set; }
        public string ProcedureCode { get; set; }
    }
}
