namespace BusinessLogic
{
    public static class ApplicationConstants
    {
        // The PMS adapters whose patient documents are synced (registered [CrmAdapter] names).
        public const string OpenDental = "OpenDental";
        public const string Dentrix = "Dentrix";
        public const string BulkPatientDocSyncingProcess = "BulkPatientDocSyncingProcess";
        public const string CompressionType = ".zip";
        public const string CRMAction = "Insert";
    }
}
