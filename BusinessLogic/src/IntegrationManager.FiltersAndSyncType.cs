using DataModels.CRMModels;
using System.Collections.Generic;
using System.Linq;

namespace BusinessLogic
{
    /// <summary>
    /// Manages EHR API integration for data synchronization
    /// </summary>
    public partial class IntegrationManager
    {
        private sealed partial class PatientFilter
        {
            internal bool IsNotListed(CRMVeterinaryPatient patient)
            {
                PatientMatchContext matcher = new PatientMatchContext();
                matcher.VeterinaryPatient = patient;
                return !VeterinaryPatients.Any(matcher.MatchesVeterinaryPatient);
            }
        }

        private sealed class FeeScheduleFilter
        {
            public Dictionary<string, string> rowHashes;

            internal bool IsNewProcedure(CRMFeeSchedule feeSchedule)
            {
                return !rowHashes.ContainsKey(feeSchedule.ProcedureCode);
            }

            internal bool IsChangedFee(CRMFeeSchedule feeSchedule)
            {
                string rowHash;
                return rowHashes.TryGetValue(feeSchedule.ProcedureCode, out rowHash) && rowHash != feeSchedule.GetRowHash();
            }
        }

        private sealed class InsuranceClaimMatcher
        {
            public CRMInsuranceClaim claim;

            internal bool MatchesClaimId(CRMInsuranceClaim candidate)
            {
                return candidate.InsuranceClaimId == claim.InsuranceClaimId;
            }
        }

        private sealed class TransactionMatcher
        {
            public CRMTransaction transaction;

            internal bool MatchesTransactionId(CRMTransaction candidate)
            {
                return candidate.TransactionId == transaction.TransactionId;
            }
        }

        /// <summary>
        /// Sync type enumeration
        /// </summary>
        public enum SyncType
        {
            /// <summary>
            /// Full synchronization of all records
            /// </summary>
            Full,
            /// <summary>
            /// Delta synchronization of changed records only
            /// </summary>
            Delta
        }
    }
}
