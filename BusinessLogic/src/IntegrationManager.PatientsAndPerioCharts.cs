/*
 * Sends practice records from the integration platform to the server through Amazon SQS, then
 * mirrors them into the local database, which is written only after the queue send succeeds.
 * UploadBatchFile writes a batch to JSON, compresses and encrypts it, uploads it to S3 and queues
 * one message naming the object. The InBatches methods instead cut a list into chunks of 50 and
 * carry each chunk's encrypted JSON inside its message. SyncVeterinaryPatients diffs platform rows
 * against local rows to send deletes, updates and inserts. SyncPerioCharts fetches charts from a
 * start date that ResolveSyncStartDate derives from the sync window settings.
 */
using AppLogger;
using DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Utility;
using DataModels.CRMModels;
using DataModels.Interface;
using System.Diagnostics;
using System.Reflection;

using System.IO;

using System.Security;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        #region Private methods

        /// <summary>
        /// Pushes one batch of patients as a file. It returns false at the first failing step (JSON
        /// write, compress and encrypt, S3 upload, queue message) and true once the message is
        /// queued. A later failure of the local database sync does not change that result; it is
        /// only logged as a warning. Any exception is logged and yields false. Whatever the
        /// outcome, the finally block tries to delete both temporary files from appDirectory.
        /// </summary>
        private bool UploadBatchFile(List<CRMPatient> records, string action, string loggedInBusinessID, string locationId, int batchNumber, int totalBatches)
        {
            Stopwatch sw = null;

            // The "N" format gives 32 hex digits without hyphens. The timestamp only resolves to
            // seconds, so these first 8 digits keep names distinct when two batches start in the
            // same second.
            string uniqueId = Guid.NewGuid().ToString("N").Substring(0, 8);
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // Multi-batch runs get a batch marker. For example, locationId "L1", action "Insert",
            // batch 2 of 3 gives "L1_Insert_<timestamp>_batch2of3_<id>.json". A single batch drops
            // the marker and keeps the rest of the pattern.
            string fileName = totalBatches > 1
                ? string.Format("{0}_{1}_{2}_batch{3}of{4}_{5}.json", locationId, action, timestamp, batchNumber, totalBatches, uniqueId)
                : locationId + "_" + action + "_" + timestamp + "_" + uniqueId + ".json";
            string sourceJsonFilePath = Path.Combine(appDirectory, fileName);
            // The compressed file shares the JSON file's base name with a .dat extension, so the
            // two temporaries sit side by side in appDirectory and the finally block can find both
            // by path.
            string zipFilePath = Path.Combine(appDirectory, Path.GetFileNameWithoutExtension(fileName) + ".dat");

            try
            {
                // Log start of the basic import
                FileLogger.AppendLog(
loggedInBusinessID,
                    SettingsData.crmBirdgeUser.UserID,
                    "PatientImport",
                    $"BulkImport_{batchNumber}",
                    FileLogger.EventType.regular,
                    $"Starting import for batch {batchNumber}/{totalBatches} with {records.Count} records to file {fileName}",
                    true,
                    true,
                    FileLogger.LogCategory.Information
                );

                // Step 1: Write records to JSON file
                if (!JsonFileWriter.WriteToJsonFile<CRMPatient>(records, sourceJsonFilePath, out string writeError))
                {
                    // A write failure returns here, before any compression, upload or queue
                    // message, so nothing reaches S3 or the server for this batch.
                    FileLogger.AppendLog(
loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID,
                        "PatientImport",
                        $"BulkImport_{batchNumber}",
                        FileLogger.EventType.Error,
                        $"Failed to write JSON file for batch {batchNumber}: {writeError}",
                        true,
                        true,
                        FileLogger.LogCategory.Information
                    );
                    return false;
                }


                FileLogger.AppendLog(
               loggedInBusinessID,
                                                  SettingsData.crmBirdgeUser.UserID,
                                                     "PatientImport",
                                                       $"BulkImport_{batchNumber}",
                                                     FileLogger.EventType.regular,
                       $"Created JSON file for batch {batchNumber}: {writeError}",
                       true,
                       true,
                       FileLogger.LogCategory.Information
                   );

                // Step 2: Compress and encrypt the file
                bool successfulZipFile = false;
                string zipError;
                // The key is built from the business and location IDs. The using block disposes it
                // as soon as its plain-text copy has been taken and used.
                var encryptionKey = BuildSecureCredential(loggedInBusinessID, locationId);
                using (encryptionKey)
                {
                    // The plain-text copy exists only for the CompressAndEncryptFile call. The
                    // finally below passes it to WipeString even when compression throws.
                    string encryptionKeyString = SecureStringToPlainText(encryptionKey);
                    try
                    {
                        successfulZipFile = ZipEncryptionHelper.CompressAndEncryptFile(sourceJsonFilePath, zipFilePath, encryptionKeyString, out zipError);
                    }
                    finally
                    {
                        if (encryptionKeyString != null)
                        {
                            WipeString(ref encryptionKeyString);
                        }
                    }
                }

                // A false result stops the batch before the S3 upload. An exception from the
                // compression call skips this check and goes to the outer catch instead.
                if (!successfulZipFile)
                {
                    FileLogger.AppendLog(
                              loggedInBusinessID,
                                                 SettingsData.crmBirdgeUser.UserID,
                                                    "PatientImport",
                                                      $"BulkImport_{batchNumber}",
                                                    FileLogger.EventType.Error,
                        $"Failed to compress and encrypt batch {batchNumber}: {zipError}",
                        true,
                        true,
                        FileLogger.LogCategory.Information
                    );
                    return false;
                }

                FileLogger.AppendLog(
                      loggedInBusinessID,
                                         SettingsData.crmBirdgeUser.UserID,
                                            "PatientImport",
                                              $"BulkImport_{batchNumber}",
                                            FileLogger.EventType.regular,
                    $"Created compressed and encrypted file for batch {batchNumber}: {zipError}",
                    true,
                    true,
                    FileLogger.LogCategory.Information
                );


                // Step 3: Upload the file to S3
                var s3Uploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                // Only the file-name part of the .dat path is kept; it becomes the last segment of
                // the S3 path queued below.
                string uploadFileName = Path.GetFileName(zipFilePath);
                string keyOnS3Bucket;

                // On failure, the out value keyOnS3Bucket is written into the error entry, and the
                // method returns before any queue message is sent.
                if (!s3Uploader.UploadDataFileonAmazon(loggedInBusinessID, locationId, zipFilePath, out keyOnS3Bucket))
                {
                    FileLogger.AppendLog(
loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID,
                        "PatientImport",
                        $"BulkImport_{batchNumber}",
                        FileLogger.EventType.Error,
                        $"Failed to upload batch {batchNumber} to S3: {keyOnS3Bucket}",
                        true,
                        true,
                        FileLogger.LogCategory.Information
                    );
                    return false;
                }

                // The queued FileName is built here as business/location/file rather than taken
                // from keyOnS3Bucket. The message below leaves ObjectString empty and flags the
                // content as compressed and encrypted. The InBatches methods differ: they carry
                // the encrypted data inline.
                string s3fileName = loggedInBusinessID + "/" + locationId + "/" + uploadFileName;

                // Step 4: Trigger the lambda to process the file on S3
                var crmUploadModel = new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = loggedInBusinessID,
                    LocationID = locationId,
                    Action = action,
                    HardwareID = string.Empty,
                    FileName = s3fileName,
                    ObjectString = string.Empty,
                    TableName = "CRMPatient",
                    IsBulk = true,
                    RecordCount = records.Count,
                    IsCompressed = true,
                    IsEncrypted = true

                };

                // Execute bulk upload
                bool lambdaResult = sqsHandler.SendDataToServerUsingSQSMultipleObject(loggedInBusinessID, AmazonSQSHandler.SQSObjectType.Integration, new List<object> { crmUploadModel });

                // A failed send returns false before the local write, so this batch is not written
                // to the local database.
                if (!lambdaResult)
                {
                    FileLogger.AppendLog(
loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID,
                        "PatientImport",
                        $"BulkImport_{batchNumber}",
                        FileLogger.EventType.Error,
                        $"Failed trigger lambda on S3 for batch {batchNumber}",
                        true,
                        true,
                        FileLogger.LogCategory.Information
                    );
                    return false;
                }

                // Step 5: Insert to local DB with timing
                sw = Stopwatch.StartNew();
                string error;
                // The stopwatch brackets only BulkLocalDataSync. The logged milliseconds therefore
                // cover the local write alone, not the file, S3 or queue steps.
                var success = localDb.BulkLocalDataSync<CRMPatient>(records, action, "CRMPatient", out error);
                sw.Stop();

                // A local failure is logged as a warning and leaves the return value true, because
                // the batch has already been queued to the server.
                if (success)
                {
                    FileLogger.AppendLog(
loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID,
                        "PatientImport",
                        $"BulkImport_{batchNumber}",
                        FileLogger.EventType.regular,
                        $"[TIMING] Batch {batchNumber}/{totalBatches} - Local DB sync: {sw.ElapsedMilliseconds}ms for {records.Count} records",
                        true,
                        true,
                        FileLogger.LogCategory.Information
                    );
                }
                else
                {
                    FileLogger.AppendLog(
loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID,
                        "PatientImport",
                        $"BulkImport_{batchNumber}",
                        FileLogger.EventType.Warning,
                        $"Failed to populate local data for batch {batchNumber}: {error}",
                        true,
                        true,
                        FileLogger.LogCategory.Information
                    );
                }

                // True means the batch reached the queue. It carries no information about whether
                // the local sync succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception lands here and returns false, including ones from logging or the
                // key helpers. The finally block still runs the file cleanup afterwards.
                FileLogger.AppendLog(
loggedInBusinessID,
                    SettingsData.crmBirdgeUser.UserID,
                    "PatientImport",
                    $"BulkImport_{batchNumber}",
                    FileLogger.EventType.Error,
                    $"Exception during batch {batchNumber}: {ex.Message}",
                    true,
                    true,
                    FileLogger.LogCategory.Information
                );
                return false;
            }
            finally
            {
                // Clean up temporary files
                try
                {
                    // Each deletion has its own try, so a failure removing the JSON file does not
                    // stop removal of the .dat file. Swallowing the errors keeps a cleanup
                    // exception from replacing the method's result.
                    if (File.Exists(sourceJsonFilePath))
                    {
                        File.Delete(sourceJsonFilePath);
                    }
                }
                catch { /* Ignore cleanup errors */ }

                try
                {
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                }
                catch { /* Ignore cleanup errors */ }
            }
        }

        /// <summary>
        /// Sends patients inline. The list is cut into chunks of 50, each chunk's JSON is encrypted
        /// into one CRMUploadModel, and all models go to SQS in a single call. Each model is
        /// applied to the local database only if that call succeeds. Errors are logged and not
        /// rethrown, so the method returns normally either way.
        /// </summary>
        private void ProcessPatientsInBatches(List<CRMPatient> patients, string operationType, string loggedInBusinessID)
        {
            string errorMessage = null;
            try
            {
                // Models are collected first and sent together, so no local write happens until
                // every chunk has been serialized and encrypted.
                var uploadModels = new List<CRMUploadModel>();

                // Take patients in batches to avoid overloading SQS with large messages
                int batchSize = 50;
                int skip = 0;

                // For 120 patients, skip takes the values 0, 50 and 100, producing chunks of 50,
                // 50 and 20 and three messages. An empty list skips the loop, and an empty model
                // list is then sent.
                while (skip < patients.Count)
                {
                    // ToList materializes the chunk, so RecordCount and the serialized JSON
                    // describe the same rows.
                    var batchPatients = patients.Skip(skip).Take(batchSize).ToList();

                    var uploadModel = new CRMUploadModel
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = loggedInBusinessID,
                        LocationID = ObjectExtensions.ToStringOrDefault(savedBusiness.location.LocationID, string.Empty),
                        Action = operationType,
                        HardwareID = string.Empty,
                        ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(batchPatients)),
                        TableName = "CRMPatient",
                        IsBulk = true,
                        RecordCount = batchPatients.Count
                    };

                    uploadModels.Add(uploadModel);
                    skip += batchSize;
                }

                // All chunks go in one call, so success or failure applies to the whole set rather
                // than to each chunk.
                bool success = sqsHandler.SendDataToServerUsingSQSMultipleObject(
                    loggedInBusinessID,
                    AmazonSQSHandler.SQSObjectType.Integration,
                    uploadModels.Cast<object>().ToList());

                // On failure nothing is written locally, so the local table stays unchanged for
                // every chunk of this call.
                if (success)
                {
                    foreach (var model in uploadModels)
                    {
                        // errorMessage is an out parameter, so each call assigns it afresh and the
                        // check never sees a previous model's error. A local failure is logged,
                        // and the loop moves on to the next model.
                        localDb.LocalDataSync(model, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            FileLogger.AppendLog(
                                loggedInBusinessID,
                                SettingsData.crmBirdgeUser.UserID, "Patient",
                                "LocalDataSync",
                                FileLogger.EventType.Warning,
                                errorMessage,
                                true, true, FileLogger.LogCategory.Information);
                        }
                    }
                    // The summary reports every patient and message, even when some local syncs
                    // logged warnings above.
                    FileLogger.AppendLog(
                        loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID, "Patient",
                        operationType,
                        FileLogger.EventType.regular,
                        $"Successfully sent {patients.Count} patients to SQS ({uploadModels.Count} messages)",
                        true, true, FileLogger.LogCategory.Information);
                }
                else
                {
                    FileLogger.AppendLog(
                        loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID, "Patient",
                        operationType,
                        FileLogger.EventType.Error,
                        $"Failed to send {patients.Count} patients to SQS",
                        true, true, FileLogger.LogCategory.Information);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the SQS send, serialization or the local sync are logged with
                // operationType and not rethrown.
                FileLogger.AppendLog(
                    loggedInBusinessID,
                    SettingsData.crmBirdgeUser.UserID, "Patient",
                    operationType,
                    FileLogger.EventType.Error,
                    ex.Message,
                    true, true, FileLogger.LogCategory.Information);
            }
        }

        #endregion


        #region Methods


        /// <summary>
        /// Brings the local veterinary patient table in line with the platform by matching rows on
        /// PatientCode. Platform rows with no local match are inserts. Matches whose GetRowHash
        /// differs are updates. Local rows absent from the platform are deletes. Cancellation is
        /// rethrown to the caller; any other exception is logged and ends the sync.
        /// </summary>
        private void SyncVeterinaryPatients()
        {
            // Check if cancellation is requested
            cancellationToken.ThrowIfCancellationRequested();

            // The cancellation check above sits outside the try. A cancellation requested before
            // this point therefore propagates without the cancellation warning logged below.
            FileLogger.AppendLog(
              ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
               ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeUser.UserID, string.Empty), "veterinarypatient", MethodBase.GetCurrentMethod().Name,
              FileLogger.EventType.regular,
               $"Integration called for veterinary patient sync operation",
              true, true, FileLogger.LogCategory.Information);

            try
            {
                // When the saved business has no ID, this falls back to the sysaRio settings
                // business ID. The user ID below has no such fallback.
                string veterinaryPatientBusinessId = ObjectExtensions.ToStringOrDefault(savedBusiness.business.BusinessID, string.Empty);
                if (string.IsNullOrEmpty(veterinaryPatientBusinessId))
                {
                    veterinaryPatientBusinessId = ObjectExtensions.ToStringOrDefault(SettingsData.sysaRioBusiness.BusinessID, string.Empty);
                }
                string veterinaryPatientUserId = ObjectExtensions.ToStringOrDefault(savedBusiness.user.UserID, string.Empty);

                // Get all veterinary patients from CRM
                var veterinaryPatients = integrationInterface.GetVeterinaryPatients();

                // Determine which patients exist locally vs new patients to insert
                var localVeterinaryPatients = localDb.GetVeterinaryPatients(out string veterinaryError);

                // The diff runs only when the platform returned rows and the local read reported
                // no error. An empty platform list therefore never produces deletes of local rows.
                if (veterinaryPatients != null && veterinaryPatients.Count > 0 && string.IsNullOrEmpty(veterinaryError))
                {
                    // Create a dictionary of local patients for faster lookup
                    var localPatientDict = localVeterinaryPatients.ToDictionary(p => p.PatientCode, p => p.GetRowHash());

                    // Separate patients into new, existing and no longer listed ones
                    var veterinaryNewPatients = veterinaryPatients.Where(p => !localPatientDict.ContainsKey(p.PatientCode)).ToList();
                    // The dictionary keys come from local rows, so a duplicate PatientCode there
                    // makes ToDictionary throw, and the sync ends in the general catch. A platform
                    // row counts as updated only when its code exists locally and the stored hash
                    // differs; equal hashes are skipped.
                    var veterinaryUpdatedPatients = veterinaryPatients.Where(p => localPatientDict.ContainsKey(p.PatientCode) && localPatientDict[p.PatientCode] != p.GetRowHash()).ToList();
                    // Deletes are local rows whose PatientCode appears nowhere in the platform
                    // list; the Any scan runs once for each local row.
                    var veterinaryDeletedPatients = localVeterinaryPatients.Where(p => !veterinaryPatients.Any(r => r.PatientCode == p.PatientCode)).ToList();



                    // Now log with full counts
                    int totalVeterinaryPatients = veterinaryNewPatients.Count + veterinaryUpdatedPatients.Count + veterinaryDeletedPatients.Count;
                    // The total is the number of changes to send, not the number of rows fetched
                    // from the platform.
                    FileLogger.AppendLog(
                                     veterinaryPatientBusinessId,
                                     veterinaryPatientUserId, "veterinarypatient",
                                     "veterinarypatient",
                                     FileLogger.EventType.regular,
                        $"Retrieved {totalVeterinaryPatients} patients from platform (new: {veterinaryNewPatients.Count}, updated: {veterinaryUpdatedPatients.Count}, deleted: {veterinaryDeletedPatients.Count})",
                        true, true, FileLogger.LogCategory.Information);

                    // Zero changes, for example when every platform row matches a local hash, logs
                    // a message and sends nothing.
                    if (totalVeterinaryPatients > 0)
                    {
                        // Now process the batches
                        ProcessVeterinaryPatients(veterinaryDeletedPatients, SyncQueries.Delete, veterinaryPatientBusinessId);
                        // Deletes have been sent by this point. ProcessVeterinaryPatients
                        // rethrows, so a cancellation there skips these update and insert calls.
                        ProcessVeterinaryPatients(veterinaryUpdatedPatients, SyncQueries.Update, veterinaryPatientBusinessId);
                        ProcessVeterinaryPatients(veterinaryNewPatients, SyncQueries.Insert, veterinaryPatientBusinessId);

                        FileLogger.AppendLog(
                                            veterinaryPatientBusinessId,
                                            veterinaryPatientUserId, "veterinarypatient",
                                            "veterinarypatient",
                                            FileLogger.EventType.regular,
                            $"Completed processing veterinary patients - {totalVeterinaryPatients}",
                            true, true, FileLogger.LogCategory.Information);
                    }
                    else
                    {
                        FileLogger.AppendLog(
                                         veterinaryPatientBusinessId,
                                         veterinaryPatientUserId, "veterinarypatient",
                                         "veterinarypatient",
                                         FileLogger.EventType.regular,
                            $"No veterinary patients to sync",
                            true, true, FileLogger.LogCategory.Information);
                    }
                }
                else
                {
                    // Reached both when the platform returned nothing and when the local read set
                    // veterinaryError; both cases log the same message.
                    FileLogger.AppendLog(
                                            veterinaryPatientBusinessId,
                                            veterinaryPatientUserId, "veterinarypatient",
                                            "veterinarypatient",
                                            FileLogger.EventType.regular,
                        $"No veterinary patients retrieved from platform",
                        true, true, FileLogger.LogCategory.Information);
                }

                // Logged after either branch, including the case where nothing was retrieved.
                FileLogger.AppendLog(
     ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
      ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeUser.UserID, string.Empty), "veterinarypatient", MethodBase.GetCurrentMethod().Name,
     FileLogger.EventType.regular,
      $"veterinary patient sync operation completed successfully",
     true, true, FileLogger.LogCategory.Information);
            }
            catch (OperationCanceledException)
            {
                // Reached when a cancellation check inside ProcessVeterinaryPatients throws. The
                // warning is logged, and the exception is then passed on.
                FileLogger.AppendLog(
                 ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
                 SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                 MethodBase.GetCurrentMethod().Name,
                 FileLogger.EventType.Warning,
                 $"veterinary patient sync cancelled by user request",
                 true, true, FileLogger.LogCategory.Information);
                throw; // Re-throw to let the cancellation propagate to caller
            }
            catch (Exception ex)
            {
                // Any other failure is logged here, and the method returns normally.
                FileLogger.AppendLog(
                                 ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
                                 SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                                 MethodBase.GetCurrentMethod().Name,
                                 FileLogger.EventType.Error,
                    ex.Message, true, true, FileLogger.LogCategory.Information);
            }
        }

        /// <summary>
        /// Logs one change set and hands it to the batch method. A null or empty list returns
        /// immediately without logging. Every exception, cancellation included, is logged as a
        /// failed operation and rethrown. The batch method logs and swallows its own errors, so
        /// what reaches this catch is mostly the cancellation check or a logging failure.
        /// </summary>
        private void ProcessVeterinaryPatients(List<CRMVeterinaryPatient> patients, string operationType, string loggedInBusinessID)
        {
            if (patients == null || patients.Count == 0) return;

            try
            {
                // Check cancellation token before processing
                cancellationToken.ThrowIfCancellationRequested();

                FileLogger.AppendLog(
                    loggedInBusinessID,
                    SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                    operationType,
                    FileLogger.EventType.regular,
                    $"Processing {operationType} operation with {patients.Count} patients",
                    true, true, FileLogger.LogCategory.Information);


                ProcessVeterinaryPatientsInBatches(patients, operationType, loggedInBusinessID);
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(
                    loggedInBusinessID,
                    SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                    operationType,
                    FileLogger.EventType.Error,
                    operationType + " operation failed: " + ex.Message,
                    true, true, FileLogger.LogCategory.Information);
                throw;
            }
        }

        /// <summary>
        /// Same flow as ProcessPatientsInBatches, with table name CRMVeterinaryPatient: chunks of
        /// 50, encrypted JSON per message, one SQS call for all, then a local sync per model only
        /// after a successful send. This method does not check the cancellation token itself.
        /// </summary>
        private void ProcessVeterinaryPatientsInBatches(List<CRMVeterinaryPatient> patients, string operationType, string loggedInBusinessID)
        {
            string errorMessage = null;
            try
            {
                // Create CRM upload models
                var uploadModels = new List<CRMUploadModel>();

                // Take patients in batches to avoid overloading SQS with large messages
                int batchSize = 50; // Process 50 patients at a time for SQS
                int skip = 0;

                // 75 patients give skip values of 0 and 50, that is, chunks of 50 and 25 in two
                // messages. The caller already excludes null and empty lists.
                while (skip < patients.Count)
                {
                    var batchPatients = patients.Skip(skip).Take(batchSize).ToList();

                    // Create an upload model for this batch
                    var uploadModel = new CRMUploadModel
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = loggedInBusinessID,
                        LocationID = ObjectExtensions.ToStringOrDefault(savedBusiness.location.LocationID, string.Empty),
                        Action = operationType,
                        HardwareID = string.Empty,
                        ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(batchPatients)),
                        TableName = "CRMVeterinaryPatient",
                        IsBulk = true,
                        RecordCount = batchPatients.Count
                    };

                    uploadModels.Add(uploadModel);
                    skip += batchSize;
                }

                // Send all batches to SQS
                bool success = sqsHandler.SendDataToServerUsingSQSMultipleObject(
                    loggedInBusinessID,
                    AmazonSQSHandler.SQSObjectType.Integration,
                    uploadModels.Cast<object>().ToList());

                if (success)
                {
                    foreach (var model in uploadModels)
                    {
                        // The out parameter is reassigned for each model, so each warning belongs
                        // to the model just synced.
                        localDb.LocalDataSync(model, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            FileLogger.AppendLog(
                                loggedInBusinessID,
                                SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                                "LocalDataSync",
                                FileLogger.EventType.Warning,
                                errorMessage,
                                true, true, FileLogger.LogCategory.Information);
                        }
                    }
                    FileLogger.AppendLog(
                        loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                        operationType,
                        FileLogger.EventType.regular,
                        $"Successfully sent {patients.Count} patients to SQS ({uploadModels.Count} messages)",
                        true, true, FileLogger.LogCategory.Information);
                }
                else
                {
                    FileLogger.AppendLog(
                        loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                        operationType,
                        FileLogger.EventType.Error,
                        $"Failed to send {patients.Count} patients to SQS",
                        true, true, FileLogger.LogCategory.Information);
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so the rethrow in ProcessVeterinaryPatients
                // never sees SQS or local sync failures from this method.
                FileLogger.AppendLog(
                    loggedInBusinessID,
                    SettingsData.crmBirdgeUser.UserID, "veterinarypatient",
                    operationType,
                    FileLogger.EventType.Error,
                    ex.Message,
                    true, true, FileLogger.LogCategory.Information);
            }
        }

        /// <summary>
        /// Calculates a start date for an append-only incremental sync based on an integrated policy.
        /// If policy is not enabled or returns 0 months, falls back to the provided default start.
        /// </summary>
        private static DateTime ResolveSyncStartDate(SyncWindowSettings policy, string entity, bool isDelta, DateTime defaultStart)
        {
            try
            {
                // A null policy keeps the caller's default.
                if (policy == null) return defaultStart;
                int? months = null;
                // Entity names match case-insensitively, so "PerioChart" becomes "periochart". A
                // null entity becomes empty and matches no case.
                string key = (entity ?? string.Empty).ToLowerInvariant();
                switch (key)
                {
                    case "appointment":
                        months = isDelta ? policy.AppointmentDeltaMonths : policy.AppointmentFullMonths;
                        break;
                    case "transaction":
                        months = isDelta ? policy.TransactionDeltaMonths : policy.TransactionFullMonths;
                        break;
                    case "treatmentplan":
                        months = isDelta ? policy.TreatmentPlanDeltaMonths : policy.TreatmentPlanFullMonths;
                        break;
                    case "note":
                        months = isDelta ? policy.NoteDeltaMonths : policy.NoteFullMonths;
                        break;
                    case "periochart":
                        months = isDelta ? policy.PerioChartDeltaMonths : policy.PerioChartFullMonths;
                        break;
                }

                // An entity outside the switch leaves months null and returns defaultStart.
                if (!months.HasValue) return defaultStart;
                // Worked values: 6 gives midnight six months before today, and 300 is clamped to
                // 240. A value of -3 is raised to 0, which returns today's date rather than
                // defaultStart.
                int m = Math.Max(0, Math.Min(240, months.Value)); // safety clamp 0-240 months
                return m > 0 ? DateTime.Now.AddMonths(-m).Date : DateTime.Today; // 0 => today only
            }
            catch
            {
                // Any exception, for example while reading the policy, falls back to defaultStart.
                return defaultStart;
            }
        }

        /// <summary>
        /// Works like ResolveSyncStartDate but looks forward: the month count is clamped to 0–240
        /// and added to today. For example, 3 gives midnight three months ahead, and 0 gives today.
        /// Only appointment, transaction and treatment plan have future settings. Note, perio chart
        /// and any other entity return defaultEnd, as do a null policy and any exception.
        /// </summary>
        private static DateTime ResolveFutureSyncDate(SyncWindowSettings policy, string entity, bool isDelta, DateTime defaultEnd)
        {
            try
            {
                if (policy == null) return defaultEnd;
                int? months = null;
                string key = (entity ?? string.Empty).ToLowerInvariant();
                switch (key)
                {
                    case "appointment":
                        months = isDelta ? policy.AppointmentDeltaFutureMonths : policy.AppointmentFullFutureMonths;
                        break;
                    case "transaction":
                        months = isDelta ? policy.TransactionDeltaFutureMonths : policy.TransactionFullFutureMonths;
                        break;
                    case "treatmentplan":
                        months = isDelta ? policy.TreatmentPlanDeltaFutureMonths : policy.TreatmentPlanFullFutureMonths;
                        break;
                }

                if (!months.HasValue) return defaultEnd;
                int m = Math.Max(0, Math.Min(240, months.Value)); // safety clamp 0-240 months
                return m > 0 ? DateTime.Now.AddMonths(m).Date : DateTime.Today; // 0 => today only
            }
            catch
            {
                return defaultEnd;
            }
        }

        #endregion



        /// <summary>
        /// Fetches perio charts from the platform for a resolved start date and sends every fetched
        /// chart with the Insert action through ProcessPerioChartsInBatches. No local diff takes
        /// place. Cancellation is rethrown; other exceptions are logged.
        /// </summary>
        private void SyncPerioCharts(bool isDelta)
        {
            FileLogger.AppendLog(
                ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
                ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeUser.UserID, string.Empty),
                "PerioChart",
                MethodBase.GetCurrentMethod().Name,
                FileLogger.EventType.regular,
                "Starting PerioChart sync operation" + (isDelta ? " (Delta)" : " (Full)") + " with platform",
                true, true, FileLogger.LogCategory.Information);

            try
            {
                // This uses the same business ID fallback as SyncVeterinaryPatients. businessId
                // also becomes each message's BusinessID and the SQS call's business argument;
                // userId is used only for logging.
                string businessId = ObjectExtensions.ToStringOrDefault(savedBusiness.business.BusinessID, string.Empty);
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = ObjectExtensions.ToStringOrDefault(SettingsData.sysaRioBusiness.BusinessID, string.Empty);
                }
                string userId = ObjectExtensions.ToStringOrDefault(savedBusiness.user.UserID, string.Empty);

                // Determine date range based on delta or full sync. Optional policy override via SyncWindows.
                DateTime defStart = isDelta ? DateTime.Today : DateTime.Now.AddMonths(-1);
                // A delta sync defaults to midnight today, and a full sync to exactly one month
                // before now, keeping the current time of day. A PerioChart setting in SyncWindows
                // overrides either default, because "PerioChart" resolves to the periochart case.
                DateTime syncStartDate = ResolveSyncStartDate(savedConfiguration.SyncWindows, "PerioChart", isDelta, defStart);

                List<CRMPerioChart> perioCharts = integrationInterface.GetPerioCharts(syncStartDate);

                // A null or empty result returns early after a log entry, so no empty SQS call is
                // made.
                if (perioCharts == null || perioCharts.Count == 0)
                {
                    FileLogger.AppendLog(
                        businessId,
                        userId,
                        "PerioChart",
                        "PerioChart",
                        FileLogger.EventType.regular,
                        "No perio charts found to sync",
                        true, true, FileLogger.LogCategory.Information);
                    return;
                }

                FileLogger.AppendLog(
                    businessId,
                    userId,
                    "PerioChart",
                    "PerioChart",
                    FileLogger.EventType.regular,
                    $"Processing {perioCharts.Count} perio charts in batches",
                    true, true, FileLogger.LogCategory.Information);

                // Every chart is sent as an insert, whether or not it already exists locally.
                ProcessPerioChartsInBatches(perioCharts, SyncQueries.Insert, businessId);

                FileLogger.AppendLog(
                    ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
                    ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeUser.UserID, string.Empty),
                    "PerioChart",
                    MethodBase.GetCurrentMethod().Name,
                    FileLogger.EventType.regular,
                    "PerioChart sync operation completed successfully",
                    true, true, FileLogger.LogCategory.Information);
            }
            catch (OperationCanceledException)
            {
                // This method and its batch helper contain no cancellation check of their own, so
                // this catch only sees cancellation raised by the code they call.
                FileLogger.AppendLog(
                    ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
                    SettingsData.crmBirdgeUser.UserID,
                    "PerioChart",
                    MethodBase.GetCurrentMethod().Name,
                    FileLogger.EventType.Warning,
                    "PerioChart sync cancelled by user request",
                    true, true, FileLogger.LogCategory.Information);
                throw;
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(
                    ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeLocation.LocationID, string.Empty),
                    SettingsData.crmBirdgeUser.UserID,
                    "PerioChart",
                    MethodBase.GetCurrentMethod().Name,
                    FileLogger.EventType.Error,
                    ex.Message,
                    true, true, FileLogger.LogCategory.Information);
            }
        }

        /// <summary>
        /// Same chunk-of-50 flow, with table name CRMPerioChart. For example, 130 charts give
        /// chunks of 50, 50 and 30: three encrypted messages sent in one SQS call. Each model is
        /// then applied locally only if the send succeeded. Failures are logged and swallowed.
        /// </summary>
        private void ProcessPerioChartsInBatches(List<CRMPerioChart> perioCharts, string operationType, string loggedInBusinessID)
        {
            string errorMessage = null;
            try
            {
                var uploadModels = new List<CRMUploadModel>();
                int batchSize = 50;
                int skip = 0;

                while (skip < perioCharts.Count)
                {
                    var batch = perioCharts.Skip(skip).Take(batchSize).ToList();

                    var uploadModel = new CRMUploadModel
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = loggedInBusinessID,
                        LocationID = ObjectExtensions.ToStringOrDefault(savedBusiness.location.LocationID, string.Empty),
                        Action = operationType,
                        HardwareID = string.Empty,
                        ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(batch)),
                        TableName = "CRMPerioChart",
                        IsBulk = true,
                        RecordCount = batch.Count
                    };

                    uploadModels.Add(uploadModel);
                    skip += batchSize;
                }

                bool success = sqsHandler.SendDataToServerUsingSQSMultipleObject(
                    loggedInBusinessID,
                    AmazonSQSHandler.SQSObjectType.Integration,
                    uploadModels.Cast<object>().ToList());

                if (success)
                {
                    foreach (var model in uploadModels)
                    {
                        // A local sync warning neither stops the loop nor changes the success
                        // summary below.
                        localDb.LocalDataSync(model, out errorMessage);
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            FileLogger.AppendLog(
                                loggedInBusinessID,
                                SettingsData.crmBirdgeUser.UserID,
                                "PerioChart",
                                "LocalDataSync",
                                FileLogger.EventType.Warning,
                                errorMessage,
                                true, true, FileLogger.LogCategory.Information);
                        }
                    }

                    FileLogger.AppendLog(
                        loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID,
                        "PerioChart",
                        operationType,
                        FileLogger.EventType.regular,
                        $"Successfully sent {perioCharts.Count} perio charts to sync queue in {uploadModels.Count} batches",
                        true, true, FileLogger.LogCategory.Information);
                }
                else
                {
                    FileLogger.AppendLog(
                        loggedInBusinessID,
                        SettingsData.crmBirdgeUser.UserID,
                        "PerioChart",
                        operationType,
                        FileLogger.EventType.Error,
                        $"Failed to send {perioCharts.Count} perio charts to sync queue",
                        true, true, FileLogger.LogCategory.Information);
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so SyncPerioCharts still goes on to log its
                // completion message.
                FileLogger.AppendLog(
                    loggedInBusinessID,
                    SettingsData.crmBirdgeUser.UserID,
                    "PerioChart",
                    operationType,
                    FileLogger.EventType.Error,
                    ex.Message,
                    true, true, FileLogger.LogCategory.Information);
            }
        }
    }
}
