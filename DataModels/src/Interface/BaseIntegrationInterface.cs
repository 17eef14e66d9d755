/*
 * Defines the contract every PMS adapter implements: a connection check, capability flags, reads
 * that return lists of CRM models, and write-backs that return a success flag with failure text in
 * an out parameter. Abstract members must be implemented, while the virtual ones default to empty
 * lists or a not-supported result, so an adapter overrides only what its PMS offers. A separate
 * abstract base covers X-ray adapters, which expose a path configuration and three sync
 * operations. AdapterRegistry builds subclasses of both only through a constructor that takes the
 * saved configuration by ref.
 */
using DataModels.CRMModels;
using System;
using System.Collections.Generic;

namespace DataModels.Interface
{

    public abstract class BaseIntegrationInterface
    {

        /// <summary>
        /// Uses the same bool-plus-out-reason pattern as the write-backs below.
        /// </summary>
        public abstract bool IsConnectionOK(out string ErrorReason);
        /// <summary>
        /// These are capability flags; nothing in this base class stops the delta or write-back
        /// methods from being called when a flag is false.
        /// </summary>
        public abstract bool isDeltaSupported();
        public abstract bool isWriteBackSupported();

        public abstract List<CRMPatient> GetContacts();
        public abstract List<CRMPatient> GetContacts(DateTime ModifiedTime);
        /// <summary>
        /// A read bounded by a start and end time, as are transactions and treatment plans; whether
        /// the ends are inclusive is left to each adapter.
        /// </summary>
        public abstract List<CRMAppointment> GetAppointments(DateTime ApptStartTime, DateTime ApptEndTime);
        public abstract List<CRMProvider> GetProviders();
        public abstract List<CRMStaff> GetStaff();
        public abstract List<CRMAccountReceivable> GetARData();
        public abstract List<CRMPaymentType> GetPaymentTypes();
        public abstract List<CRMAdjustmentType> GetAdjustmentTypes();
        public abstract List<CRMPractice> GetLocations();
        public abstract List<CRMTransaction> GetTransactions(DateTime StartTime, DateTime EndTime);
        public abstract List<CRMUser> GetUsers();

        public abstract bool PerformPaymentWriteback(PaymentWritebackModel W, out string ErrorReason);
        public abstract bool PerformAdjustmentWriteback(AdjustmentWriteBackModel W, out string ErrorReason);

        public abstract CRMConfigurationModel GetCRMDataPathConfig();

        public abstract List<CRMProcedureCode> GetProcedureCodes();
        public abstract List<CRMFeeSchedule> GetFeeSchedule();
        public abstract List<CRMInsuranceCompany> GetInsuranceCompany();
        public abstract List<CRMInsuranceClaim> GetInsuranceClaims();
        public abstract List<CRMTreatmentPlan> GetTreatmentPlans( DateTime StartTime, DateTime EndTime);
        /// <summary>
        /// Write-backs that create a PMS record also return its ID in createdEntityID; the update
        /// write-backs return only success and ErrorReason.
        /// </summary>
        public abstract bool PerformNewPatientWriteback(CRMNewPatientWritebackModel W, out string ErrorReason,
            out string createdEntityID);

        public abstract bool PerformNewAppointmentWriteback(CRMNewApointmentWritebackModel W,
            out string ErrorReason, out string createdEntityID);

        public abstract bool PerformUpdatePatientWriteback(CRMUpdatePatientWritebackModel W,
            out string ErrorReason);

        public abstract bool PerformUpdateAppointmentWriteback(
            CRMUpdateAppointmentWritebackModel W,
            out string ErrorReason);

        public abstract List<CRMOperatory> GetOperatory();

        public abstract List<CRMDefinition> GetDefinitions();

        public abstract bool PerformDocumentWriteback(CRMDocumentWritebackModel W, out string ErrorReason, out string createdEntityID);

        public abstract bool PerformNotesWriteback(CRMNotesWritebackModel W,
            out string ErrorReason, out string createdEntityID);

        public abstract bool PerformTreatmentPlanWriteback(CRMTreatmentPlanWritebackModel W,
            out string ErrorReason, out string createdEntityID);

        public abstract bool PerformProcedureWriteback(CRMProcedureWritebackModel W,
            out string ErrorReason,
            out string createdEntityID);

        /// <summary>
        /// Returns the results for the given query text as a System.Data.DataTable.
        /// </summary>
        public abstract System.Data.DataTable GetQueryResult(string query);

        /// <summary>
        /// Posts a Perio Chart header + per-tooth + per-site readings to the PMS.
        /// Each call represents one full perio exam. Default = not supported.
        /// </summary>
        public virtual bool PerformPerioChartWriteback(CRMPerioChartWritebackModel W,
            out string ErrorReason, out string createdEntityID)
        {
            // C# requires both out parameters to be set before returning, so the default fills
            // them even though nothing was written.
            ErrorReason = "Perio Chart writeback is not supported for this PMS.";
            createdEntityID = string.Empty;
            return false;
        }

        public virtual List<CRMNote> GetNotes()
        {
            // The defaults return a new empty list rather than null, so callers can iterate the
            // result without a null check.
            return new List<CRMNote>();
        }

        // Inventory of a patient's documents. The sinceDays window bounds the
        // lookup period. Default returns empty.
        public virtual List<CRMPatientDocument> GetPatientDocumentsForPatient(
            string patientId,
            int sinceDays = -1095)
        {
            // Ignores both arguments, including the sinceDays default, and returns an empty list.
            return new List<CRMPatientDocument>();
        }

        // Returns patient IDs that have at least one document whose PMS-side
        // modification date falls within the given window. Default returns empty.
        public virtual List<string> GetPatientIdsWithModifiedDocuments(int sinceDays)
        {
            return new List<string>();
        }

        // Veterinary patient roster — animals attached to human patients.
        // Default returns empty.
        public virtual List<CRMVeterinaryPatient> GetVeterinaryPatients() => new List<CRMVeterinaryPatient>();

        // Returns the perio charts modified since the given time.
        // Default returns empty.
        public virtual List<CRMPerioChart> GetPerioCharts(DateTime modifiedSince) => new List<CRMPerioChart>();
    }


    /// <summary>
    /// Adapters marked with XrayAdapterAttribute must derive from this class to be registered.
    /// </summary>
    public abstract class BaseXrayIntegrationInterface
    {
        /// <summary>
        /// Returns an XrayIntegrationConfiguration holding a name, a version and a data location.
        /// </summary>
        public abstract XrayIntegrationConfiguration DataPathConfiguration();
        /// <summary>
        /// All three sync operations take the data path as an argument and return nothing, so
        /// failures show up only as exceptions or side effects.
        /// </summary>
        public abstract void SyncNewlyAddedXrayData(string dataPath);
        public abstract void SyncAllHistoricalData(string dataPath);
        public abstract void SyncLimitedHistoricalData(string dataPath);
    }

    public class XrayIntegrationConfiguration
    {
        /// <summary>
        /// Starts all three strings empty, so a new configuration holds no nulls.
        /// </summary>
        public XrayIntegrationConfiguration()
        {
            XrayIntregrationName = "";
            XrayIntegrationVersion = "";
            XrayIntegrationDataLocation = "";
        }

        public string XrayIntregrationName { get; set; }

        public string XrayIntegrationVersion { get; set; }

        public string XrayIntegrationDataLocation { get; set; }
    }

}
