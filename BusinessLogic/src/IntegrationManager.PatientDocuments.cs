/*
 * Copies patient documents that changed recently in the practice management system to S3 and
 * reports each batch through SQS, working on its own thread. StartSync checks the stored
 * document-sync settings and the configured CRM name. Under stateLock it sets isSyncPending so
 * that only one run starts at a time, records the sync type and launches RunSync. RunSync asks the
 * PMS which patients have changed documents, then calls ProcessPatientDocuments for each one; that
 * method uploads each document not yet marked as uploaded and deletes its temp file.
 * UploadPatientDocumentBatch then packs the patient's uploaded documents into an encrypted ZIP,
 * uploads it and sends its S3 path by SQS, and only after delivery marks them uploaded in the
 * local database. The pending flag is cleared in RunSync's finally block, or in StartSync's catch
 * block when something there throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Threading;
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;
using Newtonsoft.Json;
using Utility;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Starts a document sync run, or returns without starting one. It returns early when no
        /// settings are cached, when sync is disabled, when the CRM name matches neither of the two
        /// ApplicationConstants names, or when a run is already pending.
        /// </summary>
        private void StartSync(SyncType syncType)
        {
            try
            {
                // A freshly loaded model replaces the cached SettingsData copy only when the load
                // returns one. A null load keeps whatever was cached before, so an earlier enabled
                // model can still let the run go ahead. The response text is not inspected.
                var savedDocumentSyncModel = localDb.LoadDocumentSyncSettings(out string response);

                if (savedDocumentSyncModel != null)
                {
                    SettingsData.savedDocumentSyncModel = savedDocumentSyncModel;
                }

                // The message uses a null-conditional because the cached model may still be null
                // at this point.
                if (SettingsData.savedDocumentSyncModel == null || !SettingsData.savedDocumentSyncModel.IsDocumentSyncEnabled)
                {
                    AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty),
                                  savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                                  "BulkPatientDocSyncingProcess", "StartPatientDocumentSync", FileLogger.EventType.INFO,
                                  $"BulkPatientDocSyncingProcess Patient source syncing is disabled. SyncingSourceModel exists: {(SettingsData.savedDocumentSyncModel == null ? "NO" : "YES")}, IsEnabled: {SettingsData.savedDocumentSyncModel?.IsDocumentSyncEnabled}", true,
                                  true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                // A null CRMName becomes empty, so both case-insensitive comparisons fail and the
                // run is skipped.
                var crmName = savedConfiguration.CRMName ?? string.Empty;

                if (!string.Equals(crmName, ApplicationConstants.OpenDental, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(crmName, ApplicationConstants.Dentrix, StringComparison.OrdinalIgnoreCase))
                {
                    AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty),
                                  savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                                  "BulkPatientDocSyncingProcess", "StartPatientDocumentSync", FileLogger.EventType.INFO,
                                  "BulkPatientDocSyncingProcess Document sync skipped. CRM_Name '" + crmName + "' is not configured for document sync.", true,
                                  true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                // The check and the set happen under one lock, so of two concurrent calls only the
                // first sets the flag. The second sees it and returns.
                lock (stateLock)
                {
                    if (isSyncPending)
                    {
                        AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty),
                                      savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                                      "BulkPatientDocSyncingProcess", "StartPatientDocumentSync", FileLogger.EventType.INFO,
                                      "BulkPatientDocSyncingProcess A sync operation is already in progress. Skipping this run.", true,
                                      true, AppLogger.FileLogger.LogCategory.ERROR);
                        return;
                    }

                    isSyncPending = true;
                    // RunSync is a parameterless thread entry, so the sync type is handed over
                    // through this field. RunSync reads it to choose the look-back window.
                    currentSyncType = syncType;
                }

                // Set before the thread starts and cleared in RunSync's finally block.
                activeInstance = this;

                // Each run gets a new dedicated thread. Because IsBackground is false, a running
                // sync keeps the process alive until it finishes.
                Thread docSyncThread = new Thread(RunSync)
                {
                    IsBackground = false,
                    Name = "PatientDocSyncThread"
                };
                docSyncThread.Start();
            }
            catch (Exception ex)
            {
                // Clears the flag so that an exception here does not leave every later call
                // skipped as "already in progress".
                lock (stateLock)
                {
                    isSyncPending = false;
                }

                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty),
                              SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                              "BulkPatientDocSyncingProcess", "StartPatientDocumentSync", FileLogger.EventType.ERROR,
                              ex.Message, true,
                              true, AppLogger.FileLogger.LogCategory.INFO);
            }
        }

        /// <summary>
        /// Main worker method for document sync. Runs on its own thread.
        /// </summary>
        private void RunSync()
        {
            // The IDs are read once and passed to every log, upload and batch call, so the whole
            // run reports under the same business and location.
            string business = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
            string location = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);

            try
            {
                // Returning here still passes through the finally block, which clears
                // isSyncPending.
                if (string.IsNullOrEmpty(business) || string.IsNullOrEmpty(location))
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        "BulkPatientDocSyncingProcess", "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                        $"Skipping document sync — missing BusinessID/LocationID. business='{business}', location='{location}'.",
                        true, true,
                        AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                AppLogger.FileLogger.AppendLog(business, location, ApplicationConstants.BulkPatientDocSyncingProcess,
                                      "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                                      "BulkPatientDocSyncingProcess Starting patient document sync", true,
                                      true, AppLogger.FileLogger.LogCategory.ERROR);

                // These credentials build the per-document uploader below. A null access key or
                // secret key ends the run before the PMS is queried.
                var amazonCreds = localDb.GetSafeConfig();
                if (amazonCreds.accessKeyId == null || amazonCreds.secretKey == null)
                {
                    AppLogger.FileLogger.AppendLog(business, location, ApplicationConstants.BulkPatientDocSyncingProcess,
                                          "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                                          "AmazonConfiguration not found in database - cannot proceed with document sync", true,
                                          true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                // The window is passed as a negative day count. Delta gives -2, and any other type
                // gives -730. The same value goes to both PMS queries, and Math.Abs is used only
                // for logging, for example "730 days" for a non-Delta run.
                int daysBack = currentSyncType == SyncType.Delta ? -2 : -730;
                AppLogger.FileLogger.AppendLog(business, location, ApplicationConstants.BulkPatientDocSyncingProcess,
                                      "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                                      $"BulkPatientDocSyncingProcess Using days back: {Math.Abs(daysBack)} days for {currentSyncType} document sync", true,
                                      true, AppLogger.FileLogger.LogCategory.ERROR);

                List<string> patientIds;
                try
                {
                    // A null result is treated as no patients. An exception ends the run, because
                    // nothing can be processed without the list.
                    patientIds = integrationInterface.GetPatientIdsWithModifiedDocuments(daysBack) ?? new List<string>();
                }
                catch (Exception fetchEx)
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        "BulkPatientDocSyncingProcess", "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                        $"BulkPatientDocSyncingProcess Failed to fetch patient IDs from PMS: {fetchEx.Message}\n{fetchEx.StackTrace}", true,
                        true,
                        AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                // Returning here also skips the LastRunAt update further down, so a run that finds
                // nothing leaves the stored timestamp unchanged.
                if (patientIds.Count == 0)
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                        $"BulkPatientDocSyncingProcess No patients with modified documents found — nothing to sync.", true,
                        true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                    $"BulkPatientDocSyncingProcess Processing {patientIds.Count} patient(s) with modified documents", true,
                    true, AppLogger.FileLogger.LogCategory.ERROR);

                // One uploader is created per run and shared by every patient's document uploads.
                S3LogUploader s3Uploader;
                try
                {
                    s3Uploader = new S3LogUploader(amazonCreds.accessKeyId, amazonCreds.secretKey);
                }
                catch (Exception s3InitEx)
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                        $"BulkPatientDocSyncingProcess Failed to initialize S3 uploader: {s3InitEx.GetType().Name}: {s3InitEx.Message}", true,
                        true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                string mediaFolder;
                try
                {
                    // CreateDirectory does nothing if the folder already exists. A failure here
                    // stops the run before any patient is touched.
                    mediaFolder = GetBaseFilePath();
                    Directory.CreateDirectory(mediaFolder);
                }
                catch (Exception mediaInitEx)
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                        $"BulkPatientDocSyncingProcess Failed to prepare media directory: {mediaInitEx.Message}", true,
                        true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                    $"BulkPatientDocSyncingProcess Mode={currentSyncType} | Patients={patientIds.Count} | WindowDays={Math.Abs(daysBack)}",
                    true, true, AppLogger.FileLogger.LogCategory.ERROR);

                // NoDocs counts empty IDs and patients whose processing reported all three counts
                // as zero.
                int  totalUploaded = 0, totalSkipped = 0, totalFailed = 0, totalNoDocs = 0;
                int  patientsProcessed = 0;

                foreach (string patientId in patientIds)
                {
                    // An empty ID is counted as NoDocs. The continue also skips the
                    // patientsProcessed increment, so the progress count can end below
                    // patientIds.Count.
                    if (string.IsNullOrEmpty(patientId))
                    {
                        totalNoDocs++;
                        continue;
                    }

                    try
                    {
                        // The out counts are only added to the totals when the call returns
                        // normally.
                        ProcessPatientDocuments(patientId, mediaFolder, s3Uploader,
                            business, location, daysBack,
                            out int uploaded, out int skipped, out int failed);

                        totalUploaded += uploaded;
                        totalSkipped += skipped;
                        totalFailed += failed;

                        // A patient with no candidate documents returns all zeros and lands here.
                        // A failed document fetch reports failed = 1, so it is counted as a
                        // failure instead.
                        if (uploaded == 0 && skipped == 0 && failed == 0)
                            totalNoDocs++;
                    }
                    catch (Exception patientEx)
                    {
                        // An exception escaping the per-patient call counts as one failure. Any
                        // counts that patient had gathered are lost, and the loop moves on to the
                        // next patient.
                        totalFailed++;
                        AppLogger.FileLogger.AppendLog(business, location,
                            ApplicationConstants.BulkPatientDocSyncingProcess,
                            "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                            $"BulkPatientDocSyncingProcess Unexpected error processing patient {patientId}: {patientEx.Message}\n{patientEx.StackTrace}",
                            true, true, AppLogger.FileLogger.LogCategory.ERROR);
                    }

                    patientsProcessed++;

                    // Logs progress every tenth processed patient. With 25 non-empty IDs it logs
                    // at 10 and 20, and the summary after the loop covers the rest.
                    if (patientsProcessed % 10 == 0)
                    {
                        AppLogger.FileLogger.AppendLog(business, location,
                            ApplicationConstants.BulkPatientDocSyncingProcess,
                            "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                            $"BulkPatientDocSyncingProcess Progress: {patientsProcessed}/{patientIds.Count} patients | Uploaded={totalUploaded} | Skipped={totalSkipped} | Failed={totalFailed} | NoDocs={totalNoDocs}",
                            true, true, AppLogger.FileLogger.LogCategory.ERROR);
                    }
                }

                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                    $"BulkPatientDocSyncingProcess Document sync completed | Patients: {patientIds.Count} | Uploaded: {totalUploaded} | Skipped: {totalSkipped} | Failed: {totalFailed} | NoDocs: {totalNoDocs}",
                    true, true, AppLogger.FileLogger.LogCategory.ERROR);

                try
                {
                    // LastRunAt is set in local time and saved even when some documents failed. A
                    // save error is only logged, so it does not undo the sync.
                    if (SettingsData.savedDocumentSyncModel != null)
                    {
                        SettingsData.savedDocumentSyncModel.LastRunAt = System.DateTime.Now;
                        localDb.SaveDocumentSyncSettings(SettingsData.savedDocumentSyncModel, out _);
                    }
                }
                catch (Exception saveEx)
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                        $"BulkPatientDocSyncingProcess Failed to save document sync LastRunAt: {saveEx.Message}", true,
                        true, AppLogger.FileLogger.LogCategory.ERROR);
                }

                AppLogger.FileLogger.AppendLog(business, location, ApplicationConstants.BulkPatientDocSyncingProcess,
                                      "ProcessPatientDocumentSync", FileLogger.EventType.INFO,
                                      "BulkPatientDocSyncingProcess Patient document sync process completed", true,
                                      true, AppLogger.FileLogger.LogCategory.ERROR);
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessPatientDocumentSync", FileLogger.EventType.ERROR,
                    $"{ex.GetType().Name}: {ex.Message}", true,
                    true, AppLogger.FileLogger.LogCategory.ERROR);
            }
            finally
            {
                // Always clears the flag, whatever path the run took, so the next StartSync call
                // can start a new run.
                lock (stateLock)
                {
                    isSyncPending = false;
                }
                activeInstance = null;
            }
        }

        /// <summary>
        /// Uploads one patient's new or changed documents to S3 and dispatches the uploaded batch.
        /// Per-document failures are isolated, and a failed document fetch is counted and logged
        /// so the caller can keep going with other patients.
        /// </summary>
        private void ProcessPatientDocuments(string patientId, string mediaFolder,
            S3LogUploader s3Uploader, string business, string location, int daysBack,
            out int uploaded, out int skipped, out int failed)
        {
            // The outs are zeroed first so that the early return for no candidates reports all
            // zeros to the caller.
            uploaded = 0;
            skipped = 0;
            failed = 0;

            List<CRMPatientDocument> candidates;
            try
            {
                candidates = integrationInterface.GetPatientDocumentsForPatient(patientId, daysBack) ?? new List<CRMPatientDocument>();
            }
            catch (Exception fetchEx)
            {
                // A failed document fetch is reported as one failure for the whole patient. No
                // documents are tried.
                failed = 1;
                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessSingleCrmPatientDocuments", FileLogger.EventType.ERROR,
                    $"BulkPatientDocSyncingProcess Failed to fetch documents for patient {patientId}: {fetchEx.Message}\n{fetchEx.StackTrace}",
                    true, true, AppLogger.FileLogger.LogCategory.ERROR);
                return;
            }

            if (candidates.Count == 0)
                return;

            int uploadedBefore = 0;
            int alreadyUploaded = 0;
            int uploadFailed = 0;
            var uploadedThisRun = new List<CRMPatientDocument>();
            // These are declared outside the loop and overwritten by each upload call, so after a
            // failure they hold that document's error.
            string s3Key = null, s3Error = null;

            foreach (var doc in candidates)
            {
                try
                {
                    // The check receives both the PMS document ID and its modified date. A
                    // document that matches is counted as skipped, and it still reaches the
                    // finally block, which deletes its temp file.
                    bool alreadyUploadedForDoc = localDb.IsPatientDocumentUploaded(doc.PMSDocumentId, doc.ModifiedDate);
                    if (alreadyUploadedForDoc)
                    {
                        alreadyUploaded++;
                        continue;
                    }

                    // Uploads the single document file. A false result counts as a failure for
                    // that document, and the loop continues with the next one.
                    if (!s3Uploader.UploadPatientDocument(
                            doc.FilePath, business, location, doc.PatientId, doc.PMSDocumentId, doc.FileName,
                            out s3Key, out s3Error))
                    {
                        uploadFailed++;
                        AppLogger.FileLogger.AppendLog(business, location,
                            ApplicationConstants.BulkPatientDocSyncingProcess,
                            "ProcessSingleCrmPatientDocuments", FileLogger.EventType.ERROR,
                            $"BulkPatientDocSyncingProcess S3 upload failed for document {doc.PMSDocumentId}: {s3Error}",
                            true, true, AppLogger.FileLogger.LogCategory.ERROR);
                        continue;
                    }

                    // The S3 key is stored on the document object so that the batch JSON and the
                    // upload marker written later both carry it.
                    doc.S3Key = s3Key;

                    uploadedThisRun.Add(doc);
                    uploadedBefore++;
                }
                catch (Exception docEx)
                {
                    uploadFailed++;
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessSingleCrmPatientDocuments", FileLogger.EventType.ERROR,
                        $"BulkPatientDocSyncingProcess Error processing document {doc.PMSDocumentId}: {docEx.Message}",
                        true, true, AppLogger.FileLogger.LogCategory.ERROR);
                }
                finally
                {
                    // Runs for skipped, failed and uploaded documents alike, including after
                    // continue. DeleteTempFile only removes files under the media folder.
                    DeleteTempFile(doc.FilePath);
                }
            }

            if (uploadedThisRun.Count > 0)
            {
                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessSingleCrmPatientDocuments", FileLogger.EventType.INFO,
                    $"BulkPatientDocSyncingProcess Patient {patientId}: {uploadedThisRun.Count} document(s) uploaded to S3, sending batch marker to SQS",
                    true, true, AppLogger.FileLogger.LogCategory.ERROR);

                // One batch is sent per patient. The documents are marked uploaded only inside
                // this call and only after SQS delivery, so if a batch step fails they stay
                // unmarked.
                UploadPatientDocumentBatch(uploadedThisRun, business, location);
            }

            // Removes the folder named after the patient under the media folder, but only if it
            // has no files or subfolders left.
            DeleteEmptyDirectory(mediaFolder, patientId);

            // Uploaded counts the individual S3 uploads, even if the later batch step fails.
            uploaded = uploadedBefore;
            skipped = alreadyUploaded;
            failed = uploadFailed;

            // Patients whose documents were all skipped produce no per-patient log line.
            if (uploadedBefore > 0 || uploadFailed > 0)
            {
                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessSingleCrmPatientDocuments", FileLogger.EventType.INFO,
                    $"BulkPatientDocSyncingProcess Patient {patientId}: Uploaded={uploadedBefore} | Skipped={alreadyUploaded} | Failed={uploadFailed}",
                    true, true, AppLogger.FileLogger.LogCategory.ERROR);
            }
        }

        /// <summary>
        /// Packages a batch of uploaded document markers into JSON + encrypted ZIP, uploads it to S3
        /// and sends its S3 location to the SQS queue; once sent, marks the documents uploaded.
        /// </summary>
        private void UploadPatientDocumentBatch(List<CRMPatientDocument> documents, string business, string location)
        {
            // The name is location + "_PatientDocs_" + a millisecond timestamp + the first 8 hex
            // characters of a new GUID + the CompressionType extension. The GUID part keeps two
            // batches created in the same millisecond from colliding.
            string timeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            string guidPart = Guid.NewGuid().ToString("N").Substring(0, 8);
            string fileName = location + "_PatientDocs_" + timeStamp + "_" + guidPart + ApplicationConstants.CompressionType;
            string jsonFilePath = Path.Combine(appDirectory, fileName);
            // The ZIP name swaps the last extension of the JSON name for ".zip". Both files live
            // in appDirectory.
            string zipFilePath = Path.Combine(appDirectory, Path.GetFileNameWithoutExtension(fileName) + ".zip");

            try
            {
                // Write JSON document body.
                if (!JsonFileWriter.WriteToJsonFile(documents, jsonFilePath, out string jsonError))
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentBody", FileLogger.EventType.ERROR,
                        "BulkPatientDocSyncingProcess " + jsonError, true, true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                // Compress and encrypt the JSON into a ZIP.
                using (SecureString zipPassword = BuildSecureCredential(business, location))
                {
                    string plainPassword = SecureStringToPlainText(zipPassword);
                    try
                    {
                        if (!ZipEncryptionHelper.CompressAndEncryptFile(jsonFilePath, zipFilePath, plainPassword, out string zipError))
                        {
                            AppLogger.FileLogger.AppendLog(business, location,
                                ApplicationConstants.BulkPatientDocSyncingProcess,
                                "ProcessPatientDocumentBody", FileLogger.EventType.ERROR,
                                $"BulkPatientDocSyncingProcess {zipError}", true, true, AppLogger.FileLogger.LogCategory.ERROR);
                            return;
                        }
                    }
                    finally
                    {
                        if (plainPassword != null)
                            WipeString(ref plainPassword);
                    }
                }

                // Upload the ZIP to S3.
                S3LogUploader s3Uploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                var uploadedFileName = Path.GetFileName(zipFilePath);

                if (!s3Uploader.UploadDataFileonAmazon(business, location, zipFilePath, out string s3Error))
                {
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentBody", FileLogger.EventType.ERROR,
                        $"BulkPatientDocSyncingProcess {s3Error}", true, true, AppLogger.FileLogger.LogCategory.ERROR);
                    return;
                }

                // The SQS message carries this business/location/file name path so the receiver
                // can find the ZIP.
                string fileLocationNameOnS3 = business + "/" + location + "/" + uploadedFileName;

                // Describes the ZIP, not each document. RecordCount is the number of documents in
                // the batch, and the ZIP is flagged as compressed and encrypted.
                var crmUploadedInfo = new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = business,
                    LocationID = location,
                    Action = ApplicationConstants.CRMAction,
                    HardwareID = string.Empty,
                    FileName = fileLocationNameOnS3,
                    ObjectString = string.Empty,
                    TableName = "CRMPatientDocuments",
                    IsBulk = true,
                    RecordCount = documents.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                // The markers are written only when the SQS send reports success. The markError
                // and saveResponse values are not checked.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(business,
                        AmazonSQSHandler.SQSObjectType.FileLocationOnS3, new List<object> { crmUploadedInfo }))
                {
                    foreach (var doc in documents)
                    {
                        // The marker records the PMS modified date, so a later change to the
                        // document's date is a distinct case for the uploaded check.
                        var uploadMarker = new UploadedPatientDocument
                        {
                            PMSDocumentId = doc.PMSDocumentId,
                            PatientId = doc.PatientId,
                            S3Key = doc.S3Key,
                            ModifiedDateFromPMS = doc.ModifiedDate,
                            UploadedAt = DateTime.UtcNow
                        };
                        localDb.MarkPatientDocumentUploaded(uploadMarker, out string markError);
                    }

                    // After marking, the same batch is also saved locally under the
                    // CRMPatientDocuments table name.
                    localDb.BulkLocalDataSync(documents, ApplicationConstants.CRMAction,
                        "CRMPatientDocuments", out string saveResponse);

                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentBody", FileLogger.EventType.INFO,
                        $"BulkPatientDocSyncingProcess Documents batch processed successfully. Doc Count: {documents.Count} | S3Key: {uploadedFileName}", true,
                        true, AppLogger.FileLogger.LogCategory.ERROR);
                }
                else
                {
                    // On non-delivery nothing is marked. The finally block still deletes the local
                    // JSON and ZIP.
                    AppLogger.FileLogger.AppendLog(business, location,
                        ApplicationConstants.BulkPatientDocSyncingProcess,
                        "ProcessPatientDocumentBody", FileLogger.EventType.ERROR,
                        $"BulkPatientDocSyncingProcess AWS SQS not delivered. Count: {documents.Count}", true,
                        true, AppLogger.FileLogger.LogCategory.ERROR);
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(business, location,
                    ApplicationConstants.BulkPatientDocSyncingProcess,
                    "ProcessPatientDocumentBody", FileLogger.EventType.ERROR,
                    $"BulkPatientDocSyncingProcess ProcessPatientDocumentBody error: {ex.Message}", true,
                    true, AppLogger.FileLogger.LogCategory.ERROR);
            }
            finally
            {
                // Both temp files are deleted on every path, including the early returns. Delete
                // errors are swallowed so that cleanup cannot throw out of this method.
                try
                {
                    if (File.Exists(jsonFilePath))
                        File.Delete(jsonFilePath);
                }
                catch { }

                try
                {
                    if (File.Exists(zipFilePath))
                        File.Delete(zipFilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Deletes only files whose path starts with the media folder path, compared without regard
        /// to case, so document paths outside that folder are left alone. An empty path is ignored.
        /// </summary>
        private static void DeleteTempFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            try
            {
                string mediaFolder = GetBaseFilePath();
                if (!filePath.StartsWith(mediaFolder, StringComparison.OrdinalIgnoreCase))
                    return;

                if (File.Exists(filePath))
                {
                    // Resetting the attributes first lets read-only files be deleted.
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }
            }
            catch
            {
                // Best-effort cleanup
            }
        }

        /// <summary>
        /// Directory.Delete without recursion runs only after both file and subfolder counts are
        /// zero. Any error, such as the folder filling up in between, is swallowed.
        /// </summary>
        private static void DeleteEmptyDirectory(string parentPath, string folderName)
        {
            try
            {
                string target = Path.Combine(parentPath, folderName);
                if (Directory.Exists(target) &&
                    Directory.GetFiles(target).Length == 0 &&
                    Directory.GetDirectories(target).Length == 0)
                {
                    Directory.Delete(target);
                }
            }
            catch
            {
                // Best-effort cleanup
            }
        }
    }
}
