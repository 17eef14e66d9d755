namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        // Fee schedule and insurance company sync (IntegrationManager.FeeSchedulesAndInsuranceCompanies.cs)
        private const string MODULE_NAME = "FeeScheduleAndInsurance";
        private const string TABLE_NAME = "CRMInsurancecompany";
        private const string DELETE = "Delete";
        private const string UPDATE = "Update";
        private const string INSERT = "Insert";
        private const string GUID_FORMAT = "N";
        private const string DATE_TIME_FORMAT = "yyyyMMddHHmmss";
        private const string BATCH_UPLOAD_STARTED = "ProcessBatch {0}";
        private const string UPLOAD_METADATA_FAILED = "Failed to send the upload metadata of batch {0}";
        private const string LOCAL_SYNC_FAILED_MULTIPLE = "Local database sync failed for batch {0}: {1}";
        private const string GET_INSURANCE_FROM_SERVER = "GetInsuranceFromServer";
        private const string GET_INSURANCE_FROM_DATABASE = "GetInsuranceFromDatabase";
        private const string FOUND_INSURANCE_CHANGE = "Found {0} insurance changes - Insert: {1}, Update: {2}, Delete: {3}";
        private const string NEW_INSURANCE_SEND_DATABASE = "Sent {0} insurance changes";
        private const string LOCAL_INSURANCE_NO_CHANGE = "No insurance changes found";
        private const string INSURANCE_NO_AVAILABLE = "No insurance data available";
        private const string GET_INSURANCE_FROM_DATABASE_CANCELLED = "Insurance company sync was cancelled";
        private const string GET_INSURANCE_FROM_DATABASE_COMPLETED = "Insurance company sync completed";
        private const string LARGE_INSURANCE_START = "Starting large insurance upload for {0} with {1} records";
        private const string LARGE_INSERT_DATA_FAILED = " insurance upload failed: ";
        private const string BATCH_FAILED = "Batch {0} failed";
        private const string EXCEPTION_BATCH = "Batch {0}/{1} exception: {2}";
        private const string BATCH_PROCESSING_COLLECTION_SUMMARY = "Insurance collection batch processing summary:";

        // Insurance claim sync (IntegrationManager.InsuranceClaims.cs)
        private const string CRMLOGIDENTITY = "InsuranceClaims";
    }
}
