/*
 * Keeps the CRM in step with the integration's procedure codes and fee schedules by comparing the
 * integration's current list with the local database copy. SyncProcedureCodes and SyncFeeSchedules
 * each split the rows into new, changed and no-longer-listed groups by code and row hash. They
 * then pass each group to an UploadChanges overload, in delete, update, insert order.
 * UploadChanges sends lists of more than 1000 rows to a BulkUpload path and smaller lists to a
 * DirectUpload path. For procedure codes, the bulk path writes one encrypted file to S3 and queues
 * one SQS message, while the direct path packs encrypted JSON batches of 50 into SQS messages;
 * each path then updates the local database with the same rows. All paths share the cancellation
 * token, the saved business and the static settings data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;
using Utility;
using Newtonsoft.Json;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Lists the procedure codes of the integration, compares them with the local copy
        /// and sends the differences to the CRM.
        /// Uses batch processing for large datasets.
        /// </summary>
        private void SyncProcedureCodes()
        {
            // This check sits before the try, so a cancellation already requested at this point
            // reaches the caller without the cancellation log entry below.
            this.cancellationToken.ThrowIfCancellationRequested();

            // The start and end markers are keyed by the settings location and user IDs, not by
            // the business and user IDs resolved inside the try.
            AppLogger.FileLogger.AppendLog(
                DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                DataModels.SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty),
                Constants.kLogTypeMigrate,
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                AppLogger.FileLogger.EventType.Debug_Verbose,
                Constants.kLogStartingMethodObtainPCfromMeldelin,
                LogInLogFiles: true);

            try
            {
                // Get business ID and user ID with fallback pattern
                string businessId = this.savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                // An empty saved business ID is replaced by the settings business ID, and that
                // value tags every log entry and upload below. If both are empty, businessId stays
                // empty.
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = DataModels.SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                // The user ID has no fallback and is used only in this method's log entries.
                string userId = this.savedBusiness.user.UserID.ToStringOrDefault(string.Empty);

                // This repeats the start marker, this time under the resolved business and user
                // IDs.
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    userId,
                    Constants.kLogTypeMigrate,
                    Constants.kLogMethodObtainProcedureCodes,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    Constants.kLogStartingMethodObtainPCfromMeldelin,
                    LogInLogFiles: true);

                //Fetch procedure code data from the integration
                var crmCodes = this.integrationInterface.GetProcedureCodes();

                //Fetch procedure code data from the local database
                string outMessage;
                // outMessage is the local read's status text. Any non-empty value is treated as a
                // failed read and skips the whole comparison.
                var objectsFromMeldelin = this.localDb.GetProcedureCodes(out outMessage);

                // Nothing is uploaded unless the integration returned at least one code and the
                // local read succeeded, so a null or empty integration list never turns every
                // local code into a deletion. Inside this branch, ToDictionary throws on a
                // duplicate or null local code. The general catch logs that exception before any
                // upload has started.
                if (crmCodes != null && crmCodes.Count > 0 && string.IsNullOrEmpty(outMessage))
                {
                    // Use dictionary for faster lookup
                    var meldelinDict = objectsFromMeldelin.ToDictionary(p => p.code, p => p.GetRowHash());

                    //Filter new procedure codes
                    var newCodes = crmCodes.Where(p => p.code != null && !meldelinDict.ContainsKey(p.code)).ToList();

                    //Filter updated procedure codes
                    var updatedCodes = crmCodes.Where(p => p.code != null && meldelinDict.TryGetValue(p.code, out string hash) && hash != p.GetRowHash()).ToList();

                    //Filter deleted procedure codes (no longer listed)
                    var deletedCodes = objectsFromMeldelin.Where(p => !crmCodes.Any(n => n.code == p.code)).ToList();

                    // Worked example: the integration has A (hash h1), B (hash h2x) and D, and the
                    // local copy has A (h1), B (h2) and C. That gives new = D, updated = B,
                    // deleted = C and total 3. Integration rows with a null code fall into neither
                    // the new nor the updated group.
                    int totalChanges = newCodes.Count + updatedCodes.Count + deletedCodes.Count;

                    // The last figure in this message is deletedCodes.Count.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        userId,
                        Constants.kLogTypeMigrate,
                        Constants.kLogMethodObtainProcedureCodes,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        $"Total: {totalChanges}, New: {newCodes.Count}, Updated: {updatedCodes.Count}, Modified: {deletedCodes.Count}",
                        LogInLogFiles: true);

                    // When all three groups are empty, nothing is sent and the local copy is left
                    // as it is.
                    if (totalChanges > 0)
                    {
                        // Sync order: Deletes first, then Updates, then Inserts
                        UploadChanges(deletedCodes, Constants.kLogMethodDeletePCToMeldelin, businessId);
                        // Each call finishes its send and its local database sync before the next
                        // call starts. BulkUpload and DirectUpload log and absorb their own
                        // failures, so a failed delete group still lets updates and inserts run. A
                        // cancellation raised at the start of UploadChanges is rethrown and ends
                        // the sequence.
                        UploadChanges(updatedCodes, Constants.kLogMethodUpdatePCToMeldelin, businessId);
                        UploadChanges(newCodes, Constants.kLogMethodInsertPCToMeldelin, businessId);

                        AppLogger.FileLogger.AppendLog(
                            businessId,
                            userId,
                            Constants.kLogTypeMigrate,
                            Constants.kLogMethodObtainProcedureCodes,
                            AppLogger.FileLogger.EventType.Debug_Verbose,
                            $"Completed syncing {totalChanges} procedure code changes",
                            LogInLogFiles: true);
                    }
                    else
                    {
                        AppLogger.FileLogger.AppendLog(
                            businessId,
                            userId,
                            Constants.kLogTypeMigrate,
                            Constants.kLogMethodObtainProcedureCodes,
                            AppLogger.FileLogger.EventType.Debug_Verbose,
                            "No changes detected in procedure codes",
                            LogInLogFiles: true);
                    }
                }
                else
                {
                    // This branch is reached when the integration returned nothing or the local
                    // read reported a message. No group is computed or uploaded.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        userId,
                        Constants.kLogTypeMigrate,
                        Constants.kLogMethodObtainProcedureCodes,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        Constants.MsgCRMNoRecordFound,
                        LogInLogFiles: true);
                }
                // The completion marker is written on every path that finishes the try without an
                // exception, including the no-data branch.
                AppLogger.FileLogger.AppendLog(
                    DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                    DataModels.SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty),
                    Constants.kLogTypeMigrate,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    Constants.kLogCompletedMethodObtainPCfromMeldelin,
                    LogInLogFiles: true);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged at error level and rethrown, so the caller stops. The
                // general catch below absorbs every other exception instead.
                AppLogger.FileLogger.AppendLog(
                    DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrate,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    AppLogger.FileLogger.EventType.Error,
                    Constants.kExceptionOperationCanceled,
                    LogInLogFiles: true);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and swallowed, for example a failed integration or
                // local read, or a duplicate local code. The caller sees a normal return, and the
                // completion marker is not written on this path.
                AppLogger.FileLogger.AppendLog(
                    DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrate,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    AppLogger.FileLogger.EventType.ERROR,
                    ex.Message,
                    LogInLogFiles: true);
            }
        }

        /// <summary>
        /// Syncs a list of procedure codes using either a bulk file upload or direct SQS messages based on list size.
        /// </summary>
        /// <param name="codes">List of procedure codes to sync</param>
        /// <param name="operation">Operation type (Insert, Update, Delete)</param>
        /// <param name="businessId">Business ID</param>
        private void UploadChanges(List<CRMProcedureCode> codes, string operation, string businessId)
        {
            // Null or empty lists return before the cancellation check, so an empty group never
            // throws on cancellation.
            if (codes == null || codes.Count == 0)
                return;

            try
            {
                // A cancellation raised here is caught below, logged as a sync error and rethrown
                // to SyncProcedureCodes, which rethrows it again.
                this.cancellationToken.ThrowIfCancellationRequested();

                // Use bulk sync for large datasets (>1000 records)
                if (codes.Count > 1000)
                {
                    // The threshold is strict: exactly 1000 rows take the direct SQS path, and
                    // 1001 rows take the file upload path.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrate,
                        operation,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        string.Format(Constants.kLogBulkDataSync, operation, codes.Count),
                        LogInLogFiles: true);
                    
                    // BulkUpload and DirectUpload return nothing, so this method cannot tell
                    // whether the upload worked. It only sees exceptions that they let through.
                    BulkUpload(codes, operation, businessId);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrate,
                        operation,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        string.Format(Constants.kLogDirectAPISync, operation, codes.Count),
                        LogInLogFiles: true);
                    
                    DirectUpload(codes, operation, businessId);
                }
            }
            catch (Exception ex)
            {
                // Every exception that reaches this point is logged under the operation name and
                // rethrown, so the Sync method decides whether to continue.
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrate,
                    operation,
                    AppLogger.FileLogger.EventType.ERROR,
                    operation + " sync error: " + ex.Message,
                    LogInLogFiles: true);
                throw;
            }
        }

        /// <summary>
        /// Syncs procedure codes by compressing, encrypting, and uploading to S3, then sending SQS message.
        /// Used for large datasets (>1000 records).
        /// </summary>
        private void BulkUpload(
            List<CRMProcedureCode> codes,
            string operation,
            string businessId)
        {
            // The paths start empty so that, if the method fails before the names are built, the
            // File.Exists checks in the finally block return false and nothing is deleted.
            string tempJsonFilePath = string.Empty;
            string encryptedFilePath = string.Empty;
            try
            {
                // 1. Serialize each code to a single JSON file
                string locationId = this.savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);
                // The first 8 characters of a default-format Guid string are hex digits before the
                // first hyphen. This suffix keeps two batches written in the same second from
                // sharing a file name.
                string batchGuid = Guid.NewGuid().ToString().Substring(0, 8);
                // This is local time to the second, so names take the form
                // {locationId}_{operation}_{yyyyMMddHHmmss}_{8 hex}.json.
                string dateTimeStr = DateTime.Now.ToString("yyyyMMddHHmmss");
                string jsonFileName = $"{locationId}_{operation}_{dateTimeStr}_{batchGuid}.json";
                tempJsonFilePath = Path.Combine(this.appDirectory, jsonFileName);
                // The encrypted output uses the JSON file's base name with the .enc extension in
                // the same app directory. The finally block deletes both files.
                encryptedFilePath = Path.Combine(this.appDirectory, Path.GetFileNameWithoutExtension(jsonFileName) + ".enc");

                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrateBulk,
                    operation,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    string.Format(Constants.kEncryptedAndCompressedFilebulkuploaded, codes.Count, jsonFileName),
                    LogInLogFiles: true);

                // 2. Write all codes as a single JSON array
                if (!JsonFileWriter.WriteToJsonFile(codes, tempJsonFilePath, out string writeError))
                {
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrateBulk,
                        operation,
                        AppLogger.FileLogger.EventType.ERROR,
                        "Failed to write JSON file: " + writeError,
                        LogInLogFiles: true);
                    // This return skips compression, upload, the SQS message and the local sync.
                    // The local copy is left unchanged, and the finally block still removes any
                    // partial JSON file.
                    return;
                }
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrateBulk,
                    operation,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    "JSON file written: " + writeError,
                    LogInLogFiles: true);

                // 3. Compress and encrypt
                bool success = false;
                string error;
                // The key for this business and location is created per call and disposed when the
                // block ends. Its plain-text form exists only around the CompressAndEncryptFile
                // call.
                using (var secureQpEncKey = BuildSecureCredential(businessId, locationId))
                {
                    // plainKey starts as null so the finally block only calls WipeString on a key
                    // that was actually produced. If the conversion or the encryption throws, the
                    // wipe still runs before the outer catch logs the error.
                    string plainKey = null;
                    try
                    {
                        plainKey = SecureStringToPlainText(secureQpEncKey);
                        success = ZipEncryptionHelper.CompressAndEncryptFile(tempJsonFilePath, encryptedFilePath, plainKey, out error);
                    }
                    finally
                    {
                        if (plainKey != null)
                        {
                            WipeString(ref plainKey);
                            plainKey = null;
                        }
                    }
                }

                // success stays false when CompressAndEncryptFile returns false. Its error text is
                // then logged and nothing is uploaded.
                if (!success)
                {
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrateBulk,
                        operation,
                        AppLogger.FileLogger.EventType.ERROR,
                        "File compression/encryption failed: " + error,
                        LogInLogFiles: true);
                    return;
                }
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrateBulk,
                    operation,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    "Compression/encryption completed: " + error,
                    LogInLogFiles: true);

                // 4. Upload to S3
                var s3Uploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                // The upload receives the full local path. The bare file name is kept separately
                // to build the object key recorded in the message.
                string uploadfilename = Path.GetFileName(encryptedFilePath);
                // When the upload reports failure, the method returns before any SQS message is
                // built, so no message points at that file.
                if (!s3Uploader.UploadDataFileonAmazon(businessId, locationId, encryptedFilePath, out string s3Error))
                {
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrateBulk,
                        operation,
                        AppLogger.FileLogger.EventType.ERROR,
                        "S3 upload failed: " + s3Error,
                        LogInLogFiles: true);
                    return;
                }
                // The key is businessId, locationId and the file name joined by
                // Constants.k_forward_slash, the same parts given to UploadDataFileonAmazon. The
                // single message below refers to the data through FileName only. ObjectString is
                // left empty, RecordCount is the full list size, and the compressed and encrypted
                // flags are set.
                string s3Key = businessId + Constants.k_forward_slash + locationId + Constants.k_forward_slash + uploadfilename;

                // 5. Create single SQS message
                CRMUploadModel uploadInfo = new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = businessId,
                    LocationID = locationId,
                    Action = operation,
                    HardwareID = string.Empty,
                    FileName = s3Key,
                    ObjectString = string.Empty, // Not needed, file is in S3
                    TableName = Constants.kLogTableNameProcedureCode,
                    IsBulk = true,
                    RecordCount = codes.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                // Create SQS Data for Bulk Upload
                if (!this.sqsHandler.SendDataToServerUsingSQSMultipleObject(
                    businessId,
                    AmazonSQSHandler.SQSObjectType.SQSTypeCRMBulkSync,
                    new List<object> { uploadInfo }))
                {
                    // A failed send returns before the local database sync, so the local copy does
                    // not take in rows whose message was not queued.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrateBulk,
                        operation,
                        AppLogger.FileLogger.EventType.ERROR,
                        Constants.kLogUploadFailedAmazonSQS,
                        LogInLogFiles: true);
                    return;
                }

                // Sync local database
                var syncStopwatch = Stopwatch.StartNew();
                // The local sync runs only after the SQS send returned true, and it covers the
                // whole list in one call. The stopwatch times only this call.
                bool localSyncSuccess = this.localDb.BulkLocalDataSync(codes, operation, Constants.kLogTableNameProcedureCode, out string localSyncMessage);
                syncStopwatch.Stop();

                // The local sync result is only logged. The message is already queued, and the
                // method returns normally either way.
                if (localSyncSuccess)
                {
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrateBulk,
                        operation,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        string.Format(Constants.kLogSyncedLocalDatabaseWithRowsInMs, codes.Count, syncStopwatch.ElapsedMilliseconds),
                        LogInLogFiles: true);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrateBulk,
                        operation,
                        AppLogger.FileLogger.EventType.Error,
                        Constants.MsgLocalDatabseBulkSyncFailed + localSyncMessage,
                        LogInLogFiles: true);
                }
                return;
            }
            catch (Exception ex)
            {
                // Any exception from naming, writing, encryption, upload or message building is
                // logged and absorbed, so UploadChanges and the Sync method see a normal return.
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrateBulk,
                    operation,
                    AppLogger.FileLogger.EventType.ERROR,
                    Constants.kLogExceptionErrorSyncingBatch + ex.Message,
                    LogInLogFiles: true);
                return;
            }
            finally
            {
                // Clean up temp files
                try
                {
                    // This runs after every return path above, including the early ones. Deletion
                    // errors are discarded, so they cannot replace the outcome that was already
                    // logged.
                    if (File.Exists(tempJsonFilePath)) File.Delete(tempJsonFilePath);
                    if (File.Exists(encryptedFilePath)) File.Delete(encryptedFilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Syncs procedure codes directly through SQS messages for small datasets (<=1000 records).
        /// </summary>
        private void DirectUpload(List<CRMProcedureCode> codes, string operation, string businessId)
        {
            try
            {
                var uploadInfoList = new List<CRMUploadModel>();
                // Worked example: 120 codes give loop offsets 0, 50 and 100, which produce three
                // messages holding 50, 50 and 20 records.
                const int batchSize = 50; // SDS Send batches of 50
                
                // Create Messages using batchSize and Send to amazon sqs in batches
                for (var i = 0; i < codes.Count; i += batchSize)
                {
                    // Skip and Take scan from the start of the list for each batch. With at most
                    // 1000 rows arriving from UploadChanges, that is at most 20 batches and 20
                    // messages.
                    var batch = codes.Skip(i).Take(batchSize).ToList();

                    // Each batch becomes one message. Its ObjectString is the batch serialized to
                    // JSON and passed through StringHelper.EncryptString. LocationID is read from
                    // the saved business for each batch, and IsBulk is set to true on this path as
                    // well.
                    var uploadInfo = new CRMUploadModel
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = businessId,
                        LocationID = this.savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                        Action = operation,
                        HardwareID = string.Empty,
                        ObjectString = DataModels.StringHelper.EncryptString(JsonConvert.SerializeObject(batch)),
                        TableName = Constants.kLogTableNameProcedureCode,
                        IsBulk = true,
                        RecordCount = batch.Count
                    };
                    uploadInfoList.Add(uploadInfo);
                }

                // All messages are handed over in one call. The local database is synced only when
                // that call returns true, and the sync uses the full list rather than going batch
                // by batch.
                if (this.sqsHandler.SendDataToServerUsingSQSMultipleObject(businessId, AmazonSQSHandler.SQSObjectType.SQSTypeCRMBulkSync, uploadInfoList.Cast<object>().ToList()))
                {
                    var syncStopwatch = Stopwatch.StartNew();

                    //sync local database with all records
                    bool localSyncSuccess = this.localDb.BulkLocalDataSync<CRMProcedureCode>(codes, operation, Constants.kLogTableNameProcedureCode, out string localSyncMessage);
                    syncStopwatch.Stop();

                    // A local sync failure is logged under the direct-sync method name rather than
                    // the operation. The messages already queued are not withdrawn.
                    if (localSyncSuccess)
                    {
                        AppLogger.FileLogger.AppendLog(
                            businessId,
                            DataModels.SettingsData.crmBirdgeUser.UserID,
                            Constants.kLogTypeMigrateBulk,
                            operation,
                            AppLogger.FileLogger.EventType.Debug_Verbose,
                            $"Synced {codes.Count} records in {uploadInfoList.Count} messages, local database updated in {syncStopwatch.ElapsedMilliseconds} ms",
                            LogInLogFiles: true);
                    }
                    else
                    {
                        AppLogger.FileLogger.AppendLog(
                            businessId,
                            DataModels.SettingsData.crmBirdgeUser.UserID,
                            Constants.kLogTypeMigrateBulk,
                            Constants.kLogMethodSyncProcedureCodesDirectly,
                            AppLogger.FileLogger.EventType.ERROR,
                            Constants.MsgLocalDatabseBulkSyncFailed + localSyncMessage,
                            LogInLogFiles: true);
                    }
                }
                else
                {
                    // When the send fails, no local sync happens, and the log entry reports the
                    // full record count.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrateBulk,
                        operation,
                        AppLogger.FileLogger.EventType.ERROR,
                        string.Format(Constants.kLogUploadFailedCRMAPI, codes.Count),
                        LogInLogFiles: true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and absorbed, and nothing is rethrown to UploadChanges.
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrateBulk,
                    operation,
                    AppLogger.FileLogger.EventType.ERROR,
                    ex.Message,
                    LogInLogFiles: true);
            }
        }

        /// <summary>
        /// Lists the fee schedules of the integration, compares them with the local copy
        /// and sends the differences to the CRM.
        /// Uses batch processing for large datasets.
        /// </summary>
        private void SyncFeeSchedules()
        {
            // This start marker is written before the try, so it appears even when the
            // cancellation check below throws.
            AppLogger.FileLogger.AppendLog(
                    DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                    DataModels.SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty),
                    Constants.kLogTypeMigrate,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    Constants.kLogStartingMethodObtainFSfromMeldelin,
                    LogInLogFiles: true);
            try
            {
                // Unlike SyncProcedureCodes, this check sits inside the try, so a cancellation
                // here is logged by the catch below before being rethrown.
                this.cancellationToken.ThrowIfCancellationRequested();

                // Get business ID and user ID with fallback pattern
                string businessId = this.savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                // This is the same fallback as the procedure-code path: an empty saved business ID
                // is replaced by the settings business ID.
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = DataModels.SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                // The user ID has no fallback and only tags this method's log entries.
                string userId = this.savedBusiness.user.UserID.ToStringOrDefault(string.Empty);

                //Fetch fee schedule data from the integration
                var crmFeeSchedules = this.integrationInterface.GetFeeSchedule();

                //Fetch fee schedule data from the local database
                string outMessage;
                // A non-empty outMessage from the local read skips the comparison and every
                // upload.
                var objectsFromMeldelin = this.localDb.GetFeeSchedule(out outMessage);

                // The same rules as for procedure codes apply. With no integration rows or a
                // failed local read, there are no deletes, updates or inserts. Rows match by code
                // and count as updated when their GetRowHash values differ. A duplicate or null
                // local code makes ToDictionary throw, and the general catch absorbs that.
                if (crmFeeSchedules != null && crmFeeSchedules.Count > 0 && string.IsNullOrEmpty(outMessage))
                {
                    // Use dictionary for faster lookup
                    var meldelinDict = objectsFromMeldelin.ToDictionary(f => f.code, f => f.GetRowHash());

                    //Filter new Fee Schedule
                    var newCodes = crmFeeSchedules.Where(f => f.code != null && !meldelinDict.ContainsKey(f.code)).ToList();

                    //Filter Updated Fee Schedule
                    var updatedCodes = crmFeeSchedules.Where(f => f.code != null && meldelinDict.TryGetValue(f.code, out string hash) && hash != f.GetRowHash()).ToList();

                    //Filter deleted Fee Schedule (no longer listed)
                    var deletedCodes = objectsFromMeldelin.Where(f => !crmFeeSchedules.Any(n => n.code == f.code)).ToList();

                    // Worked example: 3 new, 0 changed and 2 no longer listed give totalChanges =
                    // 5. Unlike the procedure-code path, the counts are logged only when the total
                    // is non-zero.
                    int totalChanges = newCodes.Count + updatedCodes.Count + deletedCodes.Count;

                    if (totalChanges > 0)
                    {
                        AppLogger.FileLogger.AppendLog(
                            businessId,
                            userId,
                            Constants.kLogTypeMigrate,
                            Constants.kLogMethodObtainFeeSchedule,
                            AppLogger.FileLogger.EventType.Debug_Verbose,
                            string.Format(Constants.kLogFeeScheduleDidntMatchStartingCRM, totalChanges, newCodes.Count, updatedCodes.Count, deletedCodes.Count),
                            LogInLogFiles: true);

                        // Sync order: Deletes first, then Updates, then Inserts
                        UploadChanges(deletedCodes, Constants.kLogMethodDeletePCToMeldelin, businessId);
                        // The list element type selects the UploadChanges overload. The delete,
                        // update, insert order and the operation constants passed are the same
                        // ones the procedure-code path uses.
                        UploadChanges(updatedCodes, Constants.kLogMethodUpdatePCToMeldelin, businessId);
                        UploadChanges(newCodes, Constants.kLogMethodInsertPCToMeldelin, businessId);

                        AppLogger.FileLogger.AppendLog(
                            businessId,
                            userId,
                            Constants.kLogTypeMigrate,
                            Constants.kLogMethodObtainFeeSchedule,
                            AppLogger.FileLogger.EventType.Debug_Verbose,
                            $"Completed syncing {totalChanges} fee schedule changes",
                            LogInLogFiles: true);
                    }
                    else
                    {
                        AppLogger.FileLogger.AppendLog(
                            businessId,
                            userId,
                            Constants.kLogTypeMigrate,
                            Constants.kLogMethodObtainFeeSchedule,
                            AppLogger.FileLogger.EventType.Debug_Verbose,
                            Constants.kMsgNoChangesDetectedInFeeSchedule,
                            LogInLogFiles: true);
                    }
                }
                else
                {
                    // No integration rows or a failed local read is logged at error level here,
                    // where the procedure-code path logs it as verbose.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        userId,
                        Constants.kLogNoDataFoundFromFeeSchedule,
                        Constants.kLogMethodObtainFeeSchedule,
                        AppLogger.FileLogger.EventType.ERROR,
                        Constants.kLogNoDataFoundFromFeeSchedule,
                        LogInLogFiles: true);
                }
            }
            catch (OperationCanceledException)
            {
                // The cancellation is logged and rethrown, so the completion marker after the try
                // is skipped on this path.
                AppLogger.FileLogger.AppendLog(
                    DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrate,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    AppLogger.FileLogger.EventType.Error,
                    Constants.kExceptionOperationCanceled,
                    LogInLogFiles: true);
                throw;
            }
            catch (Exception ex)
            {
                // Other failures are absorbed, and the completion marker below still runs after
                // them.
                AppLogger.FileLogger.AppendLog(
                    DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogObtainFeeScheduleFromMeldelinAndAddToCRM,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    AppLogger.FileLogger.EventType.ERROR,
                    ex.Message,
                    LogInLogFiles: true);
            }
            // This marker is written after a normal run or an absorbed exception, but not after a
            // cancellation.
            AppLogger.FileLogger.AppendLog(
                    DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                    DataModels.SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty),
                    Constants.kLogTypeMigrate,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    Constants.kLogCompletedMethodObtainFSfromMeldelin,
                    LogInLogFiles: true);
        }

        /// <summary>
        /// Syncs a list of fee schedules using either batched bulk processing or direct SQS messages based on list size.
        /// </summary>
        /// <param name="feeSchedules">List of fee schedules to sync</param>
        /// <param name="operation">Operation type (Insert, Update, Delete)</param>
        /// <param name="businessId">Business ID</param>
        private void UploadChanges(List<CRMFeeSchedule> feeSchedules, string operation, string businessId)
        {
            // Null or empty lists return before the cancellation check.
            if (feeSchedules == null || feeSchedules.Count == 0)
                return;

            try
            {
                // A cancellation here is logged as a sync error and rethrown to SyncFeeSchedules,
                // whose cancellation catch rethrows it once more.
                this.cancellationToken.ThrowIfCancellationRequested();

                // Use bulk sync for large datasets (>1000 records)
                if (feeSchedules.Count > 1000)
                {
                    // The threshold is the same strict one: 1000 rows take DirectUpload, and 1001
                    // or more take BulkUpload.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrate,
                        operation,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        string.Format(Constants.kLogBulkDataSync, operation, feeSchedules.Count),
                        LogInLogFiles: true);
                    
                    // The BulkUpload overload shown below does not rethrow its own exceptions, so
                    // a failed bulk upload still returns normally here.
                    BulkUpload(feeSchedules, operation, businessId);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeMigrate,
                        operation,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        string.Format(Constants.kLogDirectAPISync, operation, feeSchedules.Count),
                        LogInLogFiles: true);
                    
                    DirectUpload(feeSchedules, operation, businessId);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the operation name and rethrown, so the catches in
                // SyncFeeSchedules decide the outcome.
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeMigrate,
                    operation,
                    AppLogger.FileLogger.EventType.ERROR,
                    operation + " sync error: " + ex.Message,
                    LogInLogFiles: true);
                throw;
            }
        }

        /// <summary>
        /// Syncs fee schedules in batches for large datasets.
        /// </summary>
        private void BulkUpload(
            List<CRMFeeSchedule> feeSchedules,
            string operation,
            string businessId)
        {
            try
            {
                // Define batch size (10000 records per batch)
                const int batchSize = 10000;

                // LocationID is read once and passed to every batch upload.
                string locationId = this.savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeDataSync,
                    operation,
                    AppLogger.FileLogger.EventType.Debug_Verbose,
                    $"Bulk sync processing {feeSchedules.Count} records",
                    LogInLogFiles: true);

                // Check if we need to batch
                if (feeSchedules.Count > batchSize)
                {
                    // Process in batches
                    int totalBatches = (int)Math.Ceiling((double)feeSchedules.Count / batchSize);
                    // Worked example: 25000 rows give 25000 / 10000 = 2.5, rounded up to 3 batches
                    // of 10000, 10000 and 5000. A count of exactly 10000 takes the single-batch
                    // branch instead.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeDataSync,
                        operation,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        $"Processing {feeSchedules.Count} records in {totalBatches} batches of {batchSize}",
                        LogInLogFiles: true);

                    // The counters and the names of failed batches feed only the summary log. A
                    // failed batch does not stop the batches after it.
                    int successCount = 0;
                    int failureCount = 0;
                    var failedBatches = new List<string>();

                    // Process each batch
                    for (int i = 0; i < feeSchedules.Count; i += batchSize)
                    {
                        // currentBatch is 1-based: offsets 0, 10000 and 20000 give batches 1, 2
                        // and 3.
                        int currentBatch = (i / batchSize) + 1;
                        var batch = feeSchedules.Skip(i).Take(batchSize).ToList();

                        try
                        {
                            // A false return and an exception are both counted as a failure of
                            // that batch.
                            if (UploadBatchFile(batch, operation, businessId, locationId, currentBatch, totalBatches))
                            {
                                successCount++;
                            }
                            else
                            {
                                failureCount++;
                                failedBatches.Add($"Batch {currentBatch}");
                            }
                        }
                        catch (Exception eachEx)
                        {
                            // Catching exceptions per batch lets the loop go on to the next batch
                            // after one throws.
                            failureCount++;
                            failedBatches.Add($"Batch {currentBatch}");
                            AppLogger.FileLogger.AppendLog(
                                businessId,
                                DataModels.SettingsData.crmBirdgeUser.UserID,
                                Constants.kLogTypeDataSync,
                                $"FeeScheduleBatch_{currentBatch}",
                                AppLogger.FileLogger.EventType.ERROR,
                                $"Batch {currentBatch}/{totalBatches} exception: {eachEx.Message}",
                                LogInLogFiles: true);
                        }

                        // Small delay between batches to avoid overwhelming the system
                        if (currentBatch < totalBatches)
                        {
                            // The 100 ms pause is skipped after the last batch, so 3 batches add
                            // 200 ms in total.
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    // Final summary
                    string summary = $"Bulk Fee Schedule Sync Summary - Total Records: {feeSchedules.Count}, " +
                                   $"Total Batches: {totalBatches}, Successful: {successCount}, Failed: {failureCount}";
                    // The list of failed batch names is appended only when it is non-empty, for
                    // example ", Failed Batches: Batch 2".
                    if (failedBatches.Count > 0)
                    {
                        summary += $", Failed Batches: {string.Join(", ", failedBatches)}";
                    }

                    // The summary is logged at error level when any batch failed, and at verbose
                    // level otherwise.
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeDataSync,
                        operation,
                        failureCount > 0 ? AppLogger.FileLogger.EventType.Error : AppLogger.FileLogger.EventType.Debug_Verbose,
                        summary,
                        LogInLogFiles: true);
                }
                else
                {
                    // Single batch processing
                    AppLogger.FileLogger.AppendLog(
                        businessId,
                        DataModels.SettingsData.crmBirdgeUser.UserID,
                        Constants.kLogTypeDataSync,
                        operation,
                        AppLogger.FileLogger.EventType.Debug_Verbose,
                        $"Processing {feeSchedules.Count} records as single bulk upload",
                        LogInLogFiles: true);
                    
                    // Lists of 1001 to 10000 rows go through UploadBatchFile as batch 1 of 1, and
                    // its return value is not checked here.
                    UploadBatchFile(feeSchedules, operation, businessId, locationId, 1, 1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions that escape the batching logic are logged and absorbed, so
                // UploadChanges returns normally.
                AppLogger.FileLogger.AppendLog(
                    businessId,
                    DataModels.SettingsData.crmBirdgeUser.UserID,
                    Constants.kLogTypeDataSync,
                    operation,
                    AppLogger.FileLogger.EventType.ERROR,
                    Constants.kLogExceptionBulkSyncFailed + ex.Message,
                    LogInLogFiles: true);
            }
        }
    }
}
