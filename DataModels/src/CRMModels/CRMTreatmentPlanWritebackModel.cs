/*
 * Carries one planned procedure to write back into a CRM. The date and amount are nullable so they
 * can be left unset, and the teeth are given as a start and end span.
 */
using System;

namespace DataModels.CRMModels
{
    public class CRMTreatmentPlanWritebackModel
    {
        public string CRMPracticeId { get; set; }
        public string PatientId { get; set; }
        public DateTime? TreatmentPlanDate { get; set; }
        public string ProviderId { get; set; }
        public decimal? Amount { get; set; }
        public string ToothNumberStart { get; set; }
        public string ToothNumberEnd { get; set; }
        public string Surface { get; set; }
        public string ProcedureCode { get; set; }
    }
}
