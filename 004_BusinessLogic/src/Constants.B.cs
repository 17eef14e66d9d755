namespace BusinessLogic
{
    public static partial class Constants
    {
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
    }
}
