using DataModels.CRMModels;
using System.Collections.Generic;
using System.Linq;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        private const string programname = "TreatmentPlan";
        private const string syncWindowEntity = "TreatmentPlan";
        private const string table_TreatmentPlan = "CRMTreatmentPlan";

        private static class GlobalCls
        {
            public const string const_BulkUploadUncomitted = "Delete";
            public const string const_BulkUploadUpdate = "Update";
            public const string const_BulkUploadInserts = "Insert";
            public const string const_zero = "0";
        }

        private sealed class PlanBatch
        {
            public List<CRMTreatmentPlan> TreatmentPlans;

            // A local plan that the PMS no longer lists in this window
            internal bool IsNotListed(CRMTreatmentPlan local)
            {
                return !TreatmentPlans.Any(p => p.TreatmentPlanId == local.TreatmentPlanId);
            }
        }

        private sealed class PlanFilter
        {
            public Dictionary<string, string> ExistingHashes;

            internal bool IsNew(CRMTreatmentPlan plan)
            {
                return !ExistingHashes.ContainsKey(plan.TreatmentPlanId);
            }

            internal bool IsChanged(CRMTreatmentPlan plan)
            {
                string hash;
                return ExistingHashes.TryGetValue(plan.TreatmentPlanId, out hash) && hash != plan.DataHash;
            }
        }

        private sealed partial class PatientFilter
        {
            public List<CRMVeterinaryPatient> VeterinaryPatients;
        }

        private sealed class PatientMatchContext
        {
            public CRMVeterinaryPatient VeterinaryPatient;

            internal bool MatchesVeterinaryPatient(CRMVeterinaryPatient candidate)
            {
                return candidate.PatientId == VeterinaryPatient.PatientId;
            }
        }

        // Transaction numbers of one PMS entry differ only in a suffix after '-'
        private static string ExtractBaseTransactionNumber(string transactionId)
        {
            string id = transactionId ?? string.Empty;
            int dash = id.IndexOf('-');
            return dash > 0 ? id.Substring(0, dash) : id;
        }

        private static bool NeedsVoiding(string transactionId, List<CRMTransaction> localTransactions)
        {
            return localTransactions != null && localTransactions.Any(t => t.sTransactionID == transactionId);
        }

        private static bool IsTransactionMissing(string transactionId, List<CRMTransaction> latestTransactions)
        {
            return !latestTransactions.Any(t => t.sTransactionID == transactionId);
        }
    }
}
