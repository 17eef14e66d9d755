namespace BusinessLogic
{
    public static class Constants
    {
        public const string FunctionalityUser = "User";
        public const string FunctionalityStaff = "Staff";
        public const string FunctionalityNotes = "Notes";
        public const string FunctionalityContact = "Contact";

        public const string CrmDataAction_Delete = "Delete";
        public const string CrmDataAction_Update = "Update";
        public const string CrmDataAction_Insert = "Insert";

        public const string kLogTypeMigrate = "Migrate";
        public const string kLogTypeMigrateBulk = "MigrateBulk";
        public const string kLogTypeDataSync = "DataSync";

        public const string kLogMethodObtainProcedureCodes = "ObtainProcedureCodes";
        public const string kLogMethodObtainFeeSchedule = "ObtainFeeSchedule";
        public const string kLogMethodSyncProcedureCodesDirectly = "SyncProcedureCodesDirectly";
        public const string kLogObtainFeeScheduleFromMeldelinAndAddToCRM = "ObtainFeeScheduleAndAddToCRM";

        // Sync actions: LightDBManager acts only on "Delete", "Update" and "Insert"
        public const string kLogMethodDeletePCToMeldelin = "Delete";
        public const string kLogMethodUpdatePCToMeldelin = "Update";
        public const string kLogMethodInsertPCToMeldelin = "Insert";

        // Table name read by LightDBManager
        public const string kLogTableNameProcedureCode = "CRMProcedureCode";

        public const string k_forward_slash = "/";

        public const string kLogStartingMethodObtainPCfromMeldelin = "Starting to obtain procedure codes";
        public const string kLogCompletedMethodObtainPCfromMeldelin = "Completed obtaining procedure codes";
        public const string kLogStartingMethodObtainFSfromMeldelin = "Starting to obtain fee schedules";
        public const string kLogCompletedMethodObtainFSfromMeldelin = "Completed obtaining fee schedules";

        public const string MsgCRMNoRecordFound = "No records found";
        public const string kExceptionOperationCanceled = "Operation was cancelled";
        public const string kLogBulkDataSync = "Bulk sync of {0}: {1} records";
        public const string kLogDirectAPISync = "Direct sync of {0}: {1} records";
        public const string kEncryptedAndCompressedFilebulkuploaded = "Writing {0} records to {1} for an encrypted, compressed bulk upload";
        public const string kLogUploadFailedAmazonSQS = "Upload to Amazon SQS failed";
        public const string kLogUploadFailedCRMAPI = "Failed to upload {0} records";
        public const string kLogSyncedLocalDatabaseWithRowsInMs = "Synced local database with {0} rows in {1} ms";
        public const string MsgLocalDatabseBulkSyncFailed = "Local database bulk sync failed: ";
        public const string kLogExceptionErrorSyncingBatch = "Error syncing batch: ";
        public const string kLogExceptionBulkSyncFailed = "Bulk sync failed: ";
        public const string kLogFeeScheduleDidntMatchStartingCRM = "Fee schedule differs from the local copy - Total: {0}, New: {1}, Updated: {2}, Deleted: {3}. Starting sync";
        public const string kMsgNoChangesDetectedInFeeSchedule = "No changes detected in fee schedule";
        public const string kLogNoDataFoundFromFeeSchedule = "No fee schedule data found";

        public const string Appointments = "CRMAppointment";
        public const string Transactions = "CRMTransaction";
        public const string LOCALDBSYNC = "LocalDBSync";
        public const string OutputData = "OutputData";
        public const string TransferDataCloud = "TransferDataCloud";
        public const string FileUploadSeparator = "/";
        public const string ExtensionZIP = ".zip";
        public const string CSVBulkTransaction = "{0}_{1}_{2}_{3}of{4}_{5}.csv";
        public const string SyncCompleted = "Transaction sync completed";
        public const string CancelError = "Transaction sync was cancelled";
        public const string DBFailedTransactions = "Failed to read local transactions: ";
        public const string DeleteTransaction = "Delete";
        public const string VoidTransaction = "Delete";
        public const string CreateTransaction = "Update";
    }

    internal static class DateTimeFormat
    {
        public const string YYYY_MM_DD_T_HH_MM_SS = "yyyy-MM-ddTHH:mm:ss";
    }
}
