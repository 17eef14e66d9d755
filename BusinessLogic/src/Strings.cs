namespace BusinessLogic
{
    public static class Strings
    {
        public const string recordProcessingStart = "RecordProcessingStart";
        public const string recordProcessingEnd = "RecordProcessingEnd";
        public const string recordProcessingDoneSend = "RecordProcessingDoneSend";
        public const string messagebusWrite = "MessageBusWrite";
        public const string messageFileProcessing = "FileProcessing";
        public const string suffixARGetRequest = "ARGetRequest";

        public const string prefixProcessDefinitions = "Processing definitions started";
        public const string prefixProcessDefinitionsEnd = "Processing definitions completed";
        public const string suffixNoCRMDefinitions = "No definitions found in CRM";
        public const string prefixProcessAdjTypes = "Processing adjustment types started";
        public const string prefixProcessAdjustmentTypeEnd = "Processing adjustment types completed";
        public const string prefixProcessTransactions = "ProcessTransactions";
        public const string suffixNoCRMTransactions = "No transactions found in CRM";
        public const string prefixProcessArEntries = "Processing AR entries started";
        public const string prefixProcessTransactionsEnd = "Processing transactions completed";
        public const string suffixARGetRequestInitiate = "AR data request initiated";
        public const string suffixARGetRequestReceived = "{0} AR entries to sync: {1} to insert, {2} to delete";
        public const string suffixARDataProcessing = "{0} AR entries processed";
        public const string suffixARTransactionsSummary = "AR data is identical, nothing to sync";
        public const string suffixARExternalZeroCount = "No AR entries received from CRM";
        public const string suffixFailedToUpdateDataBridge = "Failed to update data bridge: ";
        public const string operationCancelled = "Operation cancelled";

        public const string messageLargeDataCompression = "{0}: {1} records, using ZIP compression";
        public const string messageStandardProcessing = "{0}: {1} records, using encrypted JSON batches";
        public const string messageStandardProcessingCompleted = "Sent {0} records in {1} messages";
        public const string messageFailedSendJSON = "Failed to send {0} records as JSON batches";
        public const string messageMessagingException = " messaging exception: ";
        public const string messageCreatingDataFile = "Creating data file with {0} records: {1}";
        public const string messageDataFileWriteFailed = "Failed to write data file: ";
        public const string messageDataFileWritten = "Data file written ";
        public const string messageCompressionFailed = "Compression failed: ";
        public const string messageCompressionCompleted = "Compression completed ";
        public const string messageZipProcessingCompleted = "ZIP processing completed for {0} records, local sync took {1} ms";
        public const string messageLocalSyncFailed = "Local sync failed: ";
        public const string messageZipCompressionFailed = "ZIP compression processing failed: ";
        public const string s3UploadFailed = "S3 upload failed: ";
        public const string sqsSendFailed = "Failed to send message to SQS";

        // Values the upload and the local copy depend on
        public const string actionDelete = "Delete";
        public const string actionUpdate = "Update";
        public const string actionInsert = "Insert";
        public const string tableDefinitions = "CRMDefinitions";
        public const string tableAdjustmentType = "CRMAdjustmentType";
        public const string tableAR = "CRMAccountReceivable";
        public const string dummyRecord = "dummy";
        public const string empty = "";
        public const string filenameDateFormat = "yyyyMMdd_HHmmss";
        public const string guidFormat = "N";
        public const string filenameSeparator = "_";
        public const string jsonExtension = ".json";
        public const string zipExtension = ".zip";
        public const string pathSeparator = "/";
    }
}
