/*
 * Pushes insurance company changes to a remote server and then mirrors them into the local
 * database, with a parallel batch-upload routine for fee schedule records. SyncInsuranceCompanies
 * fetches the current insurance list through integrationInterface, diffs it against localDb by ID
 * and DataHash, and hands the delete, update and insert lists in that order to UploadChanges.
 * UploadChanges sends lists over 1000 records to BulkUpload, which cuts them into chunks of up to
 * 10,000 and runs each through UploadBatchFile: JSON file, encrypted zip, Amazon S3 upload, SQS
 * metadata message, then local bulk sync. Smaller lists go to DirectUpload, which packs 50-record
 * encrypted JSON strings into one SQS send and syncs each batch locally only after that send
 * succeeds. The methods share the instance's cancellationToken, savedBusiness, sqsHandler, localDb
 * and appDirectory.
 */
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security;
using System.Threading;
using Utility;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using static AppLogger.FileLogger;
using System.Data;

namespace BusinessLogic
{
    /// <summary>
    /// IntegrationManager handles CRM synchronization for fee schedules and insurance data.
    /// Key Business Rules:
    /// 1. Data is sent to server, then synced locally ONLY if server operations succeed
    /// 2. A failed batch does not stop the remaining batches
    /// </summary>
    public partial class IntegrationManager
    {
        #region Enhanced Batch Processing Methods

        /// <summary>
        /// Processes a batch of fee schedule records for server upload and local sync
        /// </summary>
        /// <param name="records">Fee schedule records to process</param>
        /// <param name="FILE_ACTION_NAME">Action name for the upload (e.g., "InsertBulkPayors")</param>
        /// <param name="businessID">Business ID for logging and identification</param>
        /// <param name="locationID">Location ID for file organization</param>
        /// <param name="batchNumber">Current batch number for file naming</param>
        /// <param name="totalBatches">Total number of batches for context</param>
        /// <returns>True if the server upload succeeds</returns>
        private bool UploadBatchFile(List<CRMFeeSchedule> records, string FILE_ACTION_NAME, string businessID, string locationID, int batchNumber, int totalBatches)
        {
            // Both paths are set before the try, so the finally block can remove whichever of the
            // two files exists, whichever step returns or throws.
            string jsonFilePath = null;
            string zipFilePath = null;

            // Create batch-specific file names
            string guid = Guid.NewGuid().ToString(GUID_FORMAT).Substring(0, 8);
            // Local time formatted with DATE_TIME_FORMAT; together with the eight-character GUID
            // prefix above, it makes name clashes unlikely when batches run within the same
            // second.
            string timestamp = DateTime.Now.ToString(DATE_TIME_FORMAT);

            // For location "L1", action "X" and batch 2 of 3 this gives
            // "L1_X_{timestamp}_Batch2of3_{guid}_.json"; a single-batch run drops the "BatchNofM"
            // part.
            string jsonFileName = totalBatches > 1
                ? $"{locationID}_{FILE_ACTION_NAME}_{timestamp}_Batch{batchNumber}of{totalBatches}_{guid}_.json"
                : $"{locationID}_{FILE_ACTION_NAME}_{timestamp}_{guid}_.json";

            jsonFilePath = Path.Combine(appDirectory, jsonFileName);
            // The zip keeps the JSON file's base name in the same appDirectory, e.g.
            // "L1_X_{timestamp}_Batch2of3_{guid}_.zip", and this name later becomes the last
            // segment of the SQS FileName.
            zipFilePath = Path.Combine(appDirectory, $"{Path.GetFileNameWithoutExtension(jsonFileName)}.zip");

            // Every failing step logs and returns false right away, so nothing later in the chain
            // runs for this batch, and the finally block still deletes the work files.
            try
            {
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                    $"Processing batch {batchNumber}/{totalBatches} with {records.Count} records, File: {jsonFileName}", true);

                // Step 1: Serialize records to JSON
                if (!JsonFileWriter.WriteToJsonFile(records, jsonFilePath, out string serializeErrorMessage))
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        $"JSON serialization failed for batch {batchNumber}: {serializeErrorMessage}", true);
                    // A serialization failure stops the batch before any key is built or anything
                    // leaves the machine.
                    return false;
                }

                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                    $"Batch {batchNumber} JSON file created: {serializeErrorMessage}", true);

                // Step 2: Create zip file with encryption
                bool compressionSuccess = false;
                string compressionErrorMessage = null;
                // The zip key is derived from the business and location IDs, so each location's
                // files are encrypted with its own credential.
                SecureString encryptionKeySecure = BuildSecureCredential(businessID, locationID);
                try
                {
                    string decryptedKey = SecureStringToPlainText(encryptionKeySecure);
                    // The inner try wipes the plain-text key copy even if compression throws, and
                    // the outer finally disposes the SecureString afterwards, in that order.
                    try
                    {
                        compressionSuccess = ZipEncryptionHelper.CompressAndEncryptFile(jsonFilePath, zipFilePath, decryptedKey, out compressionErrorMessage);
                    }
                    finally
                    {
                        if (decryptedKey != null) WipeString(ref decryptedKey); // Zero it out
                    }
                }
                finally
                {
                    if (encryptionKeySecure != null) encryptionKeySecure.Dispose();
                }

                // Reached only when the helper returns false; an exception from compression skips
                // this check and goes to the outer catch instead.
                if (!compressionSuccess)
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        $"Zip/encryption failed for batch {batchNumber}: {compressionErrorMessage}", true);
                    return false;
                }

                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                    $"Batch {batchNumber} zip file created: {compressionErrorMessage}", true);

                // Step 3: Upload zip file to Amazon S3
                S3LogUploader logUploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                string zipFileNameForUpload = Path.GetFileName(zipFilePath);
                // On failure the out value is written into the error log entry, and no SQS message
                // is sent, so the server is never told about a file that was not stored.
                if (!logUploader.UploadDataFileonAmazon(businessID, locationID, zipFilePath, out string currentS3Url))
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        $"S3 upload failed for batch {batchNumber}: {currentS3Url}", true);
                    return false;
                }

                // Step 4: Send metadata to AWS SQS
                string sqsFileName = businessID + "/" + locationID + "/" + zipFileNameForUpload;
                // The message carries no record data (ObjectString is empty); it points at the
                // uploaded zip through FileName, flags it as compressed and encrypted, and reports
                // the batch size as RecordCount.
                var uploadModel = new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = businessID,
                    LocationID = locationID,
                    Action = FILE_ACTION_NAME,
                    HardwareID = string.Empty,
                    FileName = sqsFileName,
                    ObjectString = string.Empty,
                    TableName = "CRMFeeSchedule",
                    IsBulk = true,
                    RecordCount = records.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                // A single-item list is sent, one message per batch; this fee schedule path uses
                // the same BulkInsuranceCompany queue object type as the insurance path.
                if (!sqsHandler.SendDataToServerUsingSQSMultipleObject(businessID, AmazonSQSHandler.SQSObjectType.BulkInsuranceCompany, new List<object> { uploadModel }))
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        string.Format(UPLOAD_METADATA_FAILED, batchNumber), true);
                    return false;
                }

                // Step 5: Sync with local database
                Stopwatch bulkSyncStopwatch = Stopwatch.StartNew();
                // Local sync runs only after both the S3 upload and the SQS message have
                // succeeded, keeping the rule that local data follows server success; the
                // stopwatch times only this call.
                bool IsProcessSuccess = localDb.BulkLocalDataSync<CRMFeeSchedule>(records, FILE_ACTION_NAME, "CRMFeeSchedule", out string bulkSyncErrorMessage);
                bulkSyncStopwatch.Stop();

                if (IsProcessSuccess)
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                        $"Bulk sync completed for batch {batchNumber}/{totalBatches} ({records.Count} records) in : {bulkSyncStopwatch.ElapsedMilliseconds} ms", true);
                    // A true result here means the server side and the local copy both took the
                    // batch.
                    return true;
                }
                else
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Warning,
                        string.Format(LOCAL_SYNC_FAILED_MULTIPLE, batchNumber, bulkSyncErrorMessage), true);
                    // Local failure still returns true, so BulkUpload counts the batch as
                    // successful and the gap shows up only as this warning in the log.
                    return true; // Server upload was successful; local sync is secondary
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from any step, including key building and the uploader
                // constructor, and reports the batch as failed.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                    $"Error processing batch {batchNumber}: {ex.Message}", true);
                return false;
            }
            finally
            {
                // Cleanup files for this batch
                try
                {
                    // Runs on every exit, including the early returns; File.Exists guards cover
                    // steps that never created a file, and the empty catch keeps a delete error
                    // from changing the result.
                    if (File.Exists(jsonFilePath)) File.Delete(jsonFilePath);
                    if (File.Exists(zipFilePath)) File.Delete(zipFilePath);
                }
                catch
                {
                    // Ignore cleanup errors
                }
            }
        }

        /// <summary>
        /// Sends the fee schedule data to the server in batches of 50 records
        /// </summary>
        /// <param name="feeScheduleList">List of fee schedules to send</param>
        private void DirectUpload(List<CRMFeeSchedule> feeScheduleList, string FILE_ACTION_NAME, string businessID)
        {
            // Receives each LocalDataSync error message; a non-empty value is logged as a warning
            // and the loop moves on to the next batch.
            string errorMessage = string.Empty;
            try
            {
                // Prepared list of records to upload, one upload model per batch
                List<CRMUploadModel> objectCollections = new List<CRMUploadModel>();
                // Slices by index, e.g. 120 records give batches at i = 0, 50 and 100 holding 50,
                // 50 and 20 records, so three upload models.
                int batchSize = 50;
                for (int i = 0; i < feeScheduleList.Count; i += batchSize)
                {
                    List<CRMFeeSchedule> currentBatch = feeScheduleList.Skip(i).Take(batchSize).ToList();
                    // Each batch is serialized with JsonConvert and encrypted by
                    // StringHelper.EncryptString into ObjectString, so the data travels inside the
                    // message rather than as an S3 file; no compression or encryption flags are
                    // set here.
                    var feeScheduleData = new CRMUploadModel
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = businessID,
                        LocationID = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                        Action = FILE_ACTION_NAME,
                        HardwareID = string.Empty,
                        ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(currentBatch)),
                        TableName = "CRMFeeSchedule",
                        IsBulk = true,
                        RecordCount = currentBatch.Count
                    };

                    objectCollections.Add(feeScheduleData);
                }

                // All batch models go in one call; only when that call reports success is anything
                // written locally, so a failed send leaves the local database untouched.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessID, AmazonSQSHandler.SQSObjectType.BulkInsuranceCompany, objectCollections.Cast<object>().ToList()))
                {
                    foreach (CRMUploadModel crmFeeScheduleModel in objectCollections)
                    {
                        // The upload model itself, not the raw records, is handed to the local
                        // sync, once per batch in the order built above.
                        localDb.LocalDataSync(crmFeeScheduleModel, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, GET_INSURANCE_FROM_SERVER, EventType.Warning,
                                errorMessage, true);
                        }
                    }
                    // Logged after the loop even when some batches raised local sync warnings,
                    // since those are reported separately above.
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Information,
                        $"Successfully sent {feeScheduleList.Count} Fee Schedule in {objectCollections.Count} batches to server and synced locally", true);
                }
                else
                {
                    // Only the record count is logged on a failed send; none of the batches are
                    // retried.
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Error,
                        $"Failed to send Fee Schedule to server {feeScheduleList.Count} records", true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed here, so UploadChanges does not see them and
                // the following delete, update or insert phases still run.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Error, ex.Message, true);
            }
        }

        /// <summary>
        /// Reconciles the fetched insurance list with the local table and pushes the differences
        /// through UploadChanges; a cancellation is logged and rethrown to the caller, while any
        /// other error is logged and the method still writes its completion entry.
        /// </summary>
        private void SyncInsuranceCompanies()
        {
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), MODULE_NAME, MethodBase.GetCurrentMethod().Name, EventType.Information,
                "Insurance company sync started", true);
            try
            {
                // Check for cancellation before starting heavy operations
                cancellationToken.ThrowIfCancellationRequested();

                // Falls back to SettingsData.sysaRioBusiness when the saved business has no ID, so
                // logging and uploads still carry a business value.
                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                string userID = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);

                // The fetched list is the source of truth for the diff below; the local list
                // supplies the current IDs and hashes.
                List<CRMInsuranceCompany> insuranceData = integrationInterface.GetInsuranceCompany();
                List<CRMInsuranceCompany> localInsuranceList = localDb.GetInsurance(out string selectResponse);
                // The diff runs only when the fetched list has entries and the local select
                // reported no error; an empty or null fetch goes to the error branch, so it never
                // empties the local table.
                if (insuranceData != null && insuranceData.Count > 0 && string.IsNullOrEmpty(selectResponse))
                {
                    // Maps local ID to DataHash; duplicate local IDs make ToDictionary throw
                    // ArgumentException, which the general catch logs, ending this sync pass with
                    // no changes sent.
                    Dictionary<string, string> existingInsuranceList = localInsuranceList.ToDictionary(x => x.ID, x => x.DataHash);

                    // Inserts are fetched records whose ID is not stored locally.
                    var insertList = insuranceData
                        .Where(item => !existingInsuranceList.ContainsKey(item.ID))
                        .ToList();

                    // Updates are IDs present on both sides whose hashes differ; e.g. fetched B
                    // with hash "h2" against local B with "hX" lands here, while matching hashes
                    // are skipped.
                    var updateList = insuranceData
                        .Where(item => existingInsuranceList.TryGetValue(item.ID, out string existingName) && existingName != item.DataHash)
                        .ToList();

                    // Deletes are local records whose ID is missing from the fetched list; the
                    // nested Any compares each local record with every fetched one.
                    var deleteList = localInsuranceList
                        .Where(dbItem => !insuranceData.Any(item => item.ID.Equals(dbItem.ID)))
                        .ToList();

                    // Example: fetched A, B, D against local A, B (changed hash), C gives 1 insert
                    // (D), 1 update (B), 1 delete (C), so totalCount is 3.
                    int totalCount = insertList.Count + updateList.Count + deleteList.Count;
                    if (totalCount > 0)
                    {
                        // After this log the phases run delete, then update, then insert; a
                        // rethrow from UploadChanges skips every later phase and lands in the
                        // catches below.
                        FileLogger.AppendLog(businessID, userID, MODULE_NAME, GET_INSURANCE_FROM_DATABASE, EventType.Information,
                            string.Format(FOUND_INSURANCE_CHANGE, totalCount, insertList.Count, updateList.Count, deleteList.Count), true);

                        // 1. First delete the inactive records
                        UploadChanges(deleteList, DELETE, businessID);

                        // 2. Then process updates
                        UploadChanges(updateList, UPDATE, businessID);

                        // 3. Finally process inserts
                        UploadChanges(insertList, INSERT, businessID);
                        // totalCount is the number of changes found, not confirmed as sent;
                        // failures inside each upload route are logged where they happen.
                        FileLogger.AppendLog(businessID, userID, MODULE_NAME, GET_INSURANCE_FROM_DATABASE, EventType.Information, string.Format(NEW_INSURANCE_SEND_DATABASE, totalCount), true);
                    }
                    else
                    {
                        FileLogger.AppendLog(businessID, userID, MODULE_NAME, GET_INSURANCE_FROM_DATABASE, EventType.Information, LOCAL_INSURANCE_NO_CHANGE, true);
                    }
                }
                else
                {
                    // Covers both an empty fetch and a failed local select, with
                    // GET_INSURANCE_FROM_SERVER passed in the module position.
                    FileLogger.AppendLog(businessID, userID, GET_INSURANCE_FROM_SERVER, GET_INSURANCE_FROM_DATABASE, EventType.Error, INSURANCE_NO_AVAILABLE, true);
                }
            }
            catch (OperationCanceledException)
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, MODULE_NAME, MethodBase.GetCurrentMethod().Name, EventType.Warning,
                    GET_INSURANCE_FROM_DATABASE_CANCELLED, true);
                // Rethrowing hands the cancellation to the caller and also skips the completion
                // log at the end of the method.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged without rethrowing, so the completion entry below
                // is still written.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, GET_INSURANCE_FROM_SERVER, MethodBase.GetCurrentMethod().Name, EventType.Error, ex.Message, true);
            }
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), MODULE_NAME, MethodBase.GetCurrentMethod().Name, EventType.Information, GET_INSURANCE_FROM_DATABASE_COMPLETED, true);
        }

        /// <summary>
        /// Processes a list of Insurance records, sending them to server and syncing locally in batches if needed, optimized for large datasets.
        /// </summary>
        /// <param name="insurenseList"></param>
        /// <param name="FILE_ACTION_NAME"></param>
        /// <param name="businessID"></param>
        private void UploadChanges(List<CRMInsuranceCompany> insurenseList, string FILE_ACTION_NAME, string businessID)
        {
            // A phase with nothing to send returns at once, with no log entry and no cancellation
            // check.
            if (insurenseList == null || insurenseList.Count == 0)
                return;

            // The cancellation check inside this try runs once per phase, so a cancel between the
            // delete and insert phases stops the later ones.
            try
            {
                // Check for cancellation before processing
                cancellationToken.ThrowIfCancellationRequested();

                // Lists over 1000 take the file-based BulkUpload route; 1000 records go through
                // DirectUpload as 20 messages of 50, while 1001 records become one zip file.
                if (insurenseList.Count > 1000)
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Information,
                        string.Format(LARGE_INSURANCE_START, FILE_ACTION_NAME, insurenseList.Count), true);
                    BulkUpload(insurenseList, FILE_ACTION_NAME, businessID);
                }
                else
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Information,
                        $"Starting auto batch insurance collection upload for {FILE_ACTION_NAME} with {insurenseList.Count} records", true);
                    DirectUpload(insurenseList, FILE_ACTION_NAME, businessID);
                }
            }
            catch (Exception ex)
            {
                // The log text is the action name followed by LARGE_INSERT_DATA_FAILED and the
                // exception message.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Error, FILE_ACTION_NAME + LARGE_INSERT_DATA_FAILED + ex.Message, true);
                // Propagates to SyncInsuranceCompanies, where a cancellation is rethrown again and
                // any other exception is logged, ending the remaining phases.
                throw; // Re-throw to ensure proper error propagation
            }
        }

        /// <summary>
        /// Processes large Insurance collections by splitting them into batches
        /// </summary>
        /// <param name="insuranceList">List of insurance records to process</param>
        /// <param name="FILE_ACTION_NAME">Action name for logging</param>
        /// <param name="businessID">Business ID for identification</param>
        private void BulkUpload(List<CRMInsuranceCompany> insuranceList, string FILE_ACTION_NAME, string businessID)
        {
            try
            {
                // Used in batch file names and passed to the S3 upload and the SQS message for
                // every batch.
                string locationID = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);

                // Example: 25,000 records give Math.Ceiling(25000 / 10000.0) = 3 batches of
                // 10,000, 10,000 and 5,000.
                const int batchSize = 10000;
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Information,
                    $"Starting insurance collection processing: {insuranceList.Count} records", true);

                // Lists of 10,000 or fewer skip the loop and go out as batch 1 of 1, so their file
                // name has no batch suffix.
                if (insuranceList.Count > batchSize)
                {
                    int totalBatches = (int)Math.Ceiling((double)insuranceList.Count / batchSize);
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Information,
                        $"Splitting {insuranceList.Count} records into {totalBatches} batches of max {batchSize} records each", true);

                    int successfulBatches = 0;
                    int failedBatches = 0;
                    List<string> batchResults = new List<string>();

                    // Process batches
                    for (int i = 0; i < insuranceList.Count; i += batchSize)
                    {
                        // Derived from the slice start, e.g. i = 20000 gives batch 3.
                        int currentBatchNumber = (i / batchSize) + 1;
                        List<CRMInsuranceCompany> currentBatch = insuranceList.Skip(i).Take(batchSize).ToList();

                        try
                        {
                            // Resolves to the CRMInsuranceCompany overload further down; the fee
                            // schedule overload takes a different list type.
                            if (UploadBatchFile(currentBatch, FILE_ACTION_NAME, businessID, locationID, currentBatchNumber, totalBatches))
                            {
                                successfulBatches++;
                            }
                            else
                            {
                                failedBatches++;
                                // Collects one line per failed batch for the summary written after
                                // the loop.
                                batchResults.Add(string.Format(BATCH_FAILED, currentBatchNumber));
                            }
                        }
                        catch (Exception batchEx)
                        {
                            // Catching per batch keeps one failed batch from stopping the rest,
                            // matching the class rule.
                            failedBatches++;
                            batchResults.Add(string.Format(BATCH_FAILED, currentBatchNumber));
                            FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, currentBatchNumber), EventType.Error,
                                string.Format(EXCEPTION_BATCH, currentBatchNumber, totalBatches, batchEx.Message), true);
                        }

                        // Add small delay between batches to prevent overwhelming the system
                        if (currentBatchNumber < totalBatches)
                        {
                            // The check above skips the pause after the final batch, so 3 batches
                            // add two pauses.
                            Thread.Sleep(100); // 100ms delay between batches
                        }
                    }

                    // Summary logging
                    string summary = $"{BATCH_PROCESSING_COLLECTION_SUMMARY}\n" +
                                     $"Total Records: {insuranceList.Count}\n" +
                                     $"Total Batches: {totalBatches}\n" +
                                     $"Successful Batches: {successfulBatches}\n" +
                                     $"Failed Batches: {failedBatches}\n";

                    // The failed-batch details are appended only when at least one batch failed.
                    if (batchResults.Count > 0)
                    {
                        summary += $"Failed Batch Details:\n{string.Join("\n", batchResults)}";
                    }

                    // The summary is logged as a warning when any batch failed, otherwise as
                    // information.
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, failedBatches > 0 ? EventType.Warning : EventType.Information,
                        summary, true);
                }
                else
                {
                    // Process as a single batch for smaller collections
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Information,
                        $"Processing {insuranceList.Count} records as single batch", true);

                    // Failures of this single batch are reported by UploadBatchFile's own log
                    // entries, since no summary is written on this path.
                    UploadBatchFile(insuranceList, FILE_ACTION_NAME, businessID, locationID, 1, 1);
                }
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-batch handling, such as a failure reading the
                // location ID, so they do not reach UploadChanges.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, FILE_ACTION_NAME, EventType.Error,
                    $"Error processing Insurance collection: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Processes a batch of Insurance records for server upload and local sync
        /// </summary>
        /// <param name="records">Insurance Company records to process</param>
        /// <param name="FILE_ACTION_NAME">Action name for the upload</param>
        /// <param name="businessID">Business ID for logging</param>
        /// <param name="locationID">Location ID for file organization</param>
        /// <param name="batchNumber">Current batch number</param>
        /// <param name="totalBatches">Total number of batches</param>
        /// <returns>True if the server upload succeeds</returns>
        private bool UploadBatchFile(List<CRMInsuranceCompany> records, string FILE_ACTION_NAME, string businessID, string locationID, int batchNumber, int totalBatches)
        {
            // Same five-step flow as the fee schedule overload, differing only in record type and
            // the TABLE_NAME constant used for the message and the local sync.
            string jsonFilePath = null;
            string zipFilePath = null;

            // Create batch-specific file names
            string guid = Guid.NewGuid().ToString(GUID_FORMAT).Substring(0, 8);
            // Combined with the GUID prefix, separates the files of consecutive batches written
            // into the shared appDirectory.
            string timestamp = DateTime.Now.ToString(DATE_TIME_FORMAT);

            // In a 25,000-record run the third file is named
            // "{location}_{action}_{timestamp}_Batch3of3_{guid}_.json".
            string jsonFileName = totalBatches > 1
                ? $"{locationID}_{FILE_ACTION_NAME}_{timestamp}_Batch{batchNumber}of{totalBatches}_{guid}_.json"
                : $"{locationID}_{FILE_ACTION_NAME}_{timestamp}_{guid}_.json";

            jsonFilePath = Path.Combine(appDirectory, jsonFileName);
            zipFilePath = Path.Combine(appDirectory, $"{Path.GetFileNameWithoutExtension(jsonFileName)}.zip");

            // Any false return or exception stops this batch only; BulkUpload then moves on to the
            // next one.
            try
            {
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                    $"Processing batch {batchNumber}/{totalBatches} with {records.Count} records, File: {jsonFileName}", true);

                // Step 1: Serialize records to JSON
                if (!JsonFileWriter.WriteToJsonFile(records, jsonFilePath, out string serializeErrorMessage))
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        $"JSON serialization failed for batch {batchNumber}: {serializeErrorMessage}", true);
                    // A failed write means no zip and no upload for this batch, and it counts as
                    // failed.
                    return false;
                }

                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                    $"Batch {batchNumber} JSON file created: {serializeErrorMessage}", true);

                // Step 2: Create zip file with encryption
                bool compressionSuccess = false;
                string compressionErrorMessage = null;
                // The per-business, per-location key is created for each batch and released at the
                // end of this step.
                SecureString encryptionKeySecure = BuildSecureCredential(businessID, locationID);
                try
                {
                    string decryptedKey = SecureStringToPlainText(encryptionKeySecure);
                    // Wipes the plain-text key in the inner finally before the SecureString is
                    // disposed in the outer one, even when compression throws.
                    try
                    {
                        compressionSuccess = ZipEncryptionHelper.CompressAndEncryptFile(jsonFilePath, zipFilePath, decryptedKey, out compressionErrorMessage);
                    }
                    finally
                    {
                        if (decryptedKey != null) WipeString(ref decryptedKey); // Zero it out
                    }
                }
                finally
                {
                    if (encryptionKeySecure != null) encryptionKeySecure.Dispose();
                }

                // Only a false return from the helper reaches this check; a thrown exception goes
                // to the catch below.
                if (!compressionSuccess)
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        $"Zip/encryption failed for batch {batchNumber}: {compressionErrorMessage}", true);
                    return false;
                }

                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                    $"Batch {batchNumber} zip file created: {compressionErrorMessage}", true);

                // Step 3: Upload zip file to Amazon S3
                S3LogUploader logUploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                string zipFileNameForUpload = Path.GetFileName(zipFilePath);
                // The batch stops here on upload failure, so no SQS message ever points at a
                // missing file.
                if (!logUploader.UploadDataFileonAmazon(businessID, locationID, zipFilePath, out string currentS3Url))
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        $"S3 upload failed for batch {batchNumber}: {currentS3Url}", true);
                    return false;
                }

                // Step 4: Send metadata to AWS SQS
                string sqsFileName = businessID + "/" + locationID + "/" + zipFileNameForUpload;
                // Only metadata is queued: the object key path in FileName, the record count, and
                // the compressed and encrypted flags; ObjectString stays empty.
                var uploadModel = new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = businessID,
                    LocationID = locationID,
                    Action = FILE_ACTION_NAME,
                    HardwareID = string.Empty,
                    FileName = sqsFileName,
                    ObjectString = string.Empty,
                    TableName = TABLE_NAME,
                    IsBulk = true,
                    RecordCount = records.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                // Sent as a one-element list, one message per batch.
                if (!sqsHandler.SendDataToServerUsingSQSMultipleObject(businessID, AmazonSQSHandler.SQSObjectType.BulkInsuranceCompany, new List<object> { uploadModel }))
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                        string.Format(UPLOAD_METADATA_FAILED, batchNumber), true);
                    return false;
                }

                // Step 5: Sync with local database
                Stopwatch bulkSyncStopwatch = Stopwatch.StartNew();
                // Runs only after the S3 upload and the SQS message both succeeded, so the local
                // table never gets a batch the server was not told about.
                bool IsProcessSuccess = localDb.BulkLocalDataSync<CRMInsuranceCompany>(records, FILE_ACTION_NAME, TABLE_NAME, out string bulkSyncErrorMessage);
                bulkSyncStopwatch.Stop();

                if (IsProcessSuccess)
                {
                    // The elapsed time logged covers only the local bulk sync, not the upload
                    // steps.
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Information,
                        $"Bulk sync completed for batch {batchNumber}/{totalBatches} ({records.Count} records) in : {bulkSyncStopwatch.ElapsedMilliseconds} ms", true);
                    return true;
                }
                else
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Warning,
                        string.Format(LOCAL_SYNC_FAILED_MULTIPLE, batchNumber, bulkSyncErrorMessage), true);
                    // The batch still counts as successful in BulkUpload's totals even though the
                    // local table did not take it.
                    return true; // Server upload was successful; local sync is secondary
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception marks this batch as failed, and cleanup still runs.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, MODULE_NAME, string.Format(BATCH_UPLOAD_STARTED, batchNumber), EventType.Error,
                    $"Error processing batch {batchNumber}: {ex.Message}", true);
                return false;
            }
            finally
            {
                // Cleanup files for this batch
                try
                {
                    // Runs on every exit path; missing files are skipped and delete errors are
                    // ignored so cleanup never changes the returned result.
                    if (File.Exists(jsonFilePath)) File.Delete(jsonFilePath);
                    if (File.Exists(zipFilePath)) File.Delete(zipFilePath);
                }
                catch
                {
                    // Ignore cleanup errors
                }
            }
        }

        #endregion
    }
}
