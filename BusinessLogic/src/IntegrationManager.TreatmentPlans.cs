/*
 * Synchronizes CRM treatment plans to the backend and to a local database. SyncTreatmentPlans
 * walks a date range in fixed-size windows, compares each window's CRM plans with the local plans,
 * and sorts them into new, changed and local-only (uncommitted) dictionaries keyed by
 * TreatmentPlanId. UploadChanges then sends each category, uncommitted first: up to 1000 records
 * go through DirectUpload as encrypted JSON inside SQS messages, and larger sets go through
 * BulkUpload. BulkUpload splits records into files of at most 10000, and UploadBatchFile writes,
 * encrypts, uploads and announces each file, then applies it locally. The methods share the
 * class's cancellationToken, localDb, sqsHandler and savedBusiness state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Security;
using Newtonsoft.Json;
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using Utility;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Runs one full or delta sync pass. With isDelta false the default start is January 1 of
        /// the year five years back, scanned in 6-month windows. With isDelta true the default
        /// start is TreatmentPlanDeltaMonths ago, scanned in 2-month windows. Cancellation is
        /// rethrown, so the final "Completed" log is skipped. Any other exception is logged and
        /// swallowed, and the completion log still runs, so callers cannot tell a failed pass from
        /// a successful one.
        /// </summary>
        private void SyncTreatmentPlans(bool isDelta)
        {
            // Check for cancellation at the start
            cancellationToken.ThrowIfCancellationRequested();

            FileLogger.AppendLog(DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(), DataModels.SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(),
                programname, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information,
                "Starting CRM Treatment Plan synchronization in BACKGROUND", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

            // Declared outside the loop and overwritten by each window's local query through its
            // out parameter, so it always holds the error of the most recent window only.
            string databaseError = null;
            try
            {
                // Falls back to the settings business when the saved business yields an empty id.
                // userId is used only for log entries.
                var businessId = savedBusiness.business.BusinessID.ToStringOrDefault();
                if (string.IsNullOrEmpty(businessId))
                    businessId = DataModels.SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault();

                var userId = savedBusiness.user.UserID.ToStringOrDefault();

                // Determine sync range - from years back to current or future date for active treatments
                DateTime startDate;
                if (!isDelta)
                {
                    startDate = new DateTime(DateTime.Now.AddYears(-5).Year, 1, 1);
                }
                else
                {
                    startDate = DateTime.Now.AddMonths(-SyncWindowSettings.Defaults.TreatmentPlanDeltaMonths).Date;
                }
                // The computed default start and the configured sync windows both go to
                // ResolveSyncStartDate, whose result decides where the window loop begins.
                var syncStartDate = ResolveSyncStartDate(savedConfiguration.SyncWindows, syncWindowEntity, isDelta, startDate);
                DateTime syncEndDate;
                int windowMonths;
                if (isDelta)
                {
                    // Delta windows are two months wide. The end date is resolved from the
                    // configured windows with a default TreatmentPlanDeltaFutureMonths ahead, so
                    // plans dated in the future are covered too.
                    syncEndDate = ResolveFutureSyncDate(savedConfiguration.SyncWindows, syncWindowEntity, true, DateTime.Now.AddMonths(SyncWindowSettings.Defaults.TreatmentPlanDeltaFutureMonths).Date);
                    windowMonths = 2;
                    FileLogger.AppendLog(businessId, userId,
                                            programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                            $"Starting Date,End Date is {syncStartDate},{syncEndDate}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                }
                else
                {
                    // Full sync uses 6-month windows to cover the longer range in fewer round
                    // trips to the CRM and the database.
                    syncEndDate = ResolveFutureSyncDate(savedConfiguration.SyncWindows, syncWindowEntity, false, DateTime.Now.AddMonths(SyncWindowSettings.Defaults.TreatmentPlanFullFutureMonths).Date);
                    windowMonths = 6;
                    FileLogger.AppendLog(businessId, userId,
                                            programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                            $"Starting Date,End Date is {syncStartDate},{syncEndDate}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                }
                // Use dictionaries with TreatmentPlanId as key to guarantee uniqueness
                var newPlans = new Dictionary<string, CRMTreatmentPlan>(); // New records
                // A plan already in newPlans is never added here. Within each dictionary the first
                // window that reports an id wins, so a plan seen in two overlapping results is
                // uploaded once.
                var updatedPlans = new Dictionary<string, CRMTreatmentPlan>(); // Updated records
                var uncommittedPlans = new Dictionary<string, CRMTreatmentPlan>(); // Uncommitted records

                int totalDateRanges = 0;
                // The bounds are inclusive. If the resolved start is after the end, no window runs
                // and the pass ends with nothing to sync.
                while (syncStartDate <= syncEndDate)
                {
                    var batch = new PlanBatch();

                    // Check for cancellation in the loop
                    cancellationToken.ThrowIfCancellationRequested();

                    // The window end is the day before the same day windowMonths later. For
                    // example, with 6 months, a window starting on the 1st of month M ends on the
                    // last day of month M+5. The end is clamped to syncEndDate so the last window
                    // never overshoots.
                    var windowEndDate = syncStartDate.AddMonths(windowMonths).AddDays(-1).Date;
                    if (windowEndDate > syncEndDate)
                    {
                        windowEndDate = syncEndDate;
                    }

                    totalDateRanges++;

                    // Get data from all sources
                    batch.TreatmentPlans = integrationInterface.GetTreatmentPlans(syncStartDate, windowEndDate);
                    // The local query must use the same window bounds as the CRM query. Otherwise
                    // local plans outside the CRM window would look missing from the CRM and be
                    // classed as uncommitted.
                    var localPlans = localDb.GetTreatmentPlans(syncStartDate, windowEndDate, out databaseError);

                    FileLogger.AppendLog(businessId, userId,
                                           programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                           $"Database returned {localPlans?.Count ?? 0} treatment plans", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                    if (!string.IsNullOrEmpty(databaseError))
                    {
                        FileLogger.AppendLog(businessId, userId,
                                           programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Warning,
                                           $"Database error: {databaseError}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    }

                    // A window is compared only when the CRM returned a list and the local query
                    // reported no error. Otherwise the whole window is skipped and logged as a
                    // failed fetch, and its plans are not uploaded in this pass.
                    if (batch.TreatmentPlans != null && string.IsNullOrEmpty(databaseError))
                    {
                        // ExistingHashes maps each local TreatmentPlanId to its stored DataHash.
                        // The IsNew and IsChanged predicates of PlanFilter consult this map.
                        // ToDictionary throws on a duplicate or null TreatmentPlanId among local
                        // rows, which ends the whole pass through the outer catch.
                        var filter = new PlanFilter();

                        // Create lookup for existing records (local database)
                        filter.ExistingHashes = localPlans?.ToDictionary(x => x.TreatmentPlanId, x => x.DataHash) ?? new Dictionary<string, string>();

                        // Categorize records against the local lookup
                        var added = batch.TreatmentPlans.Where(filter.IsNew).ToList();
                        // Both predicates run over the same CRM list, so whether one record could
                        // fall into both added and changed is up to PlanFilter. The new-first
                        // dedupe below keeps such a record out of updatedPlans.
                        var changed = batch.TreatmentPlans.Where(filter.IsChanged).ToList();
                        // Uncommitted means the reverse direction: local plans for which the
                        // batch's IsNotListed predicate holds against the CRM list of this window.
                        var uncommitted = localPlans?.Where(batch.IsNotListed).ToList() ?? new List<CRMTreatmentPlan>();

                        // Process each list and add to appropriate dictionary
                        foreach (var record in added)
                        {
                            // Only the first occurrence of an id is kept. Later windows returning
                            // the same id do not replace it.
                            if (!newPlans.ContainsKey(record.TreatmentPlanId))
                            {
                                newPlans[record.TreatmentPlanId] = record;
                            }
                        }

                        foreach (var record in changed)
                        {
                            // New takes precedence over changed, so an id inserted from one window
                            // is not also sent as an update from another.
                            if (!newPlans.ContainsKey(record.TreatmentPlanId) && !updatedPlans.ContainsKey(record.TreatmentPlanId))
                            {
                                updatedPlans[record.TreatmentPlanId] = record;
                            }
                        }

                        foreach (var record in uncommitted)
                        {
                            // An id already queued as new is not also sent as uncommitted.
                            if (!newPlans.ContainsKey(record.TreatmentPlanId) && !uncommittedPlans.ContainsKey(record.TreatmentPlanId))
                            {
                                uncommittedPlans[record.TreatmentPlanId] = record;
                            }
                        }

                        // The counts logged here are per-window list sizes before deduplication,
                        // so they can add up to more than the unique totals logged after the loop.
                        FileLogger.AppendLog(businessId, userId,
                                           programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                           $"Date range {syncStartDate:yyyy-MM-dd} to {windowEndDate:yyyy-MM-dd}: " +
                                           $"Crm Site={batch.TreatmentPlans.Count}, DB={localPlans?.Count ?? 0}" +
                                           $", New={added.Count}, Updated={changed.Count}, Uncommitted={uncommitted.Count}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    }
                    else
                    {
                        FileLogger.AppendLog(businessId, userId,
                                           programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Warning,
                                           $"Failed to fetch data for date range {syncStartDate:yyyy-MM-dd} to {windowEndDate:yyyy-MM-dd}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    }

                    // The next window starts the day after this one ended, so windows neither
                    // overlap nor leave gaps.
                    syncStartDate = windowEndDate.AddDays(1).Date;
                }

                FileLogger.AppendLog(businessId, userId,
                                   programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                   $"Completed processing {totalDateRanges} date ranges", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                // Process all categorized records - now guaranteed unique per TreatmentPlanId
                var totalRecords = newPlans.Count + updatedPlans.Count + uncommittedPlans.Count;

                // Uploads start only after every window has been scanned, so a cancellation or
                // exception during the scan sends nothing.
                if (totalRecords > 0)
                {
                    FileLogger.AppendLog(businessId, userId,
                                       programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                       $" Total unique records to sync: {totalRecords}, New={newPlans.Count}, Updated={updatedPlans.Count}, Uncommitted={uncommittedPlans.Count}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                    // Process uncommitted records first, then updates, then new records
                    UploadChanges(uncommittedPlans.Values.ToList(), GlobalCls.const_BulkUploadUncomitted, businessId);
                    UploadChanges(updatedPlans.Values.ToList(), GlobalCls.const_BulkUploadUpdate, businessId);
                    UploadChanges(newPlans.Values.ToList(), GlobalCls.const_BulkUploadInserts, businessId);

                    FileLogger.AppendLog(businessId, userId,
                                       programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                       $"Successfully synced {totalRecords} Treatment Plans without duplicates", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                }
                else
                {
                    FileLogger.AppendLog(businessId, userId,
                                       programname, "SyncCRMTreatmentPlan", FileLogger.EventType.Information,
                                       "Local database is up to date - no records to sync", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                }
            }
            catch (OperationCanceledException)
            {
                // Properly handle cancellation
                FileLogger.AppendLog(DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(), DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning,
                    "CRM Treatment Plan synchronization was canceled", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                // Rethrowing also skips the "Completed" log after the try block, because that log
                // sits outside the catch.
                throw; // Re-throw to let caller handle it
            }
            catch (Exception ex)
            {
                // Only the message is logged. The exception is not rethrown, so the method returns
                // normally after an error.
                FileLogger.AppendLog(DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(), DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Exception,
                    ex.Message, true, isUploadtoSQS: true, FileLogger.LogCategory.General);
            }

            FileLogger.AppendLog(DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(), DataModels.SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(),
                programname, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information,
                "Completed CRM Treatment Plan synchronization", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
        }

        /// <summary>
        /// Sends one category of records, identified by uploadType. Does nothing for a null or
        /// empty list. More than 1000 records go to BulkUpload, which uses files. Exactly 1000 or
        /// fewer go to DirectUpload, which embeds them in SQS messages. Errors, including
        /// cancellation, are logged with the upload type and rethrown to SyncTreatmentPlans.
        /// </summary>
        private void UploadChanges(List<CRMTreatmentPlan> records, string uploadType, string businessId)
        {
            if (records == null || records.Count == 0) return;

            try
            {
                // Check for cancellation
                cancellationToken.ThrowIfCancellationRequested();

                if (records.Count > 1000)
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, uploadType, FileLogger.EventType.Information,
                        $"Splitting {records.Count} {uploadType} records into chunks", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                    BulkUpload(records, uploadType, businessId);
                }
                else
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, uploadType, FileLogger.EventType.Information,
                        $"Processing {records.Count} {uploadType} records directly", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                    DirectUpload(records, uploadType, businessId);
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, uploadType, FileLogger.EventType.Exception,
                    $"Error processing {uploadType} records: {ex.Message}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                throw;
            }
        }

        /// <summary>
        /// Uploads records as one or more encrypted files. Above 10000 records the list is split
        /// into chunks of 10000, and each chunk's failure is counted and logged without stopping
        /// the others. Because of this the multi-chunk path returns normally even when some chunks
        /// failed, leaving only a warning summary. The single-file path throws
        /// InvalidOperationException when its one file fails.
        /// </summary>
        private void BulkUpload(List<CRMTreatmentPlan> records, string uploadType, string businessId)
        {
            try
            {
                string locationId = savedBusiness.location.LocationID.ToStringOrDefault();
                int maxRecordsPerFile = 10000; // Safe limit (~5-8 MB per file)
                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, uploadType, FileLogger.EventType.Information,
                    $"Starting chunked file upload for {records.Count} records", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                if (records.Count > maxRecordsPerFile)
                {
                    // Example: 25000 records give Ceiling(25000 / 10000) = 3 chunks of 10000,
                    // 10000 and 5000. The same value is passed as totalChunks so file names read
                    // "Chunk1of3" and so on.
                    int estimatedChunks = (int)Math.Ceiling((double)records.Count / maxRecordsPerFile);
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, uploadType, FileLogger.EventType.Information,
                        $"Splitting {records.Count} records into {estimatedChunks} chunks of max {maxRecordsPerFile} records each", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                    int successfulChunks = 0;
                    int failedChunks = 0;
                    List<string> failedChunkNums = new List<string>();

                    // Process each chunk
                    for (int i = 0; i < records.Count; i += maxRecordsPerFile)
                    {
                        // i steps by maxRecordsPerFile, so i / maxRecordsPerFile is the zero-based
                        // chunk index. Adding one makes it one-based to match the "ChunkNofM" file
                        // names.
                        int chunkNumber = (i / maxRecordsPerFile) + 1;
                        var chunk = records.Skip(i).Take(maxRecordsPerFile).ToList();

                        try
                        {
                            // The false return covers failed JSON writing, encryption, S3 upload
                            // or SQS send. The catch covers exceptions that escape
                            // UploadBatchFile's own handler.
                            if (UploadBatchFile(chunk, uploadType, businessId, locationId, chunkNumber, estimatedChunks))
                            {
                                successfulChunks++;
                            }
                            else
                            {
                                failedChunks++;
                                failedChunkNums.Add($"{chunkNumber}");
                            }
                        }
                        catch (Exception chunkEx)
                        {
                            failedChunks++;
                            failedChunkNums.Add($"{chunkNumber}");
                            FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                                programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Exception,
                                $"Exception processing chunk {chunkNumber} of {estimatedChunks}: {chunkEx.Message}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                        }

                        // Small delay between chunks
                        if (chunkNumber < estimatedChunks)
                        {
                            // The pause is skipped after the last chunk, so n chunks add (n - 1) ×
                            // 100 ms.
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    string summary = $"Metric: Records={records.Count}, Chunks={estimatedChunks}, Successful={successfulChunks}, Failed={failedChunks}";
                    if (failedChunkNums.Count > 0)
                    {
                        summary += $", Failed Chunks: {string.Join(", ", failedChunkNums)}";
                    }

                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, uploadType, failedChunks > 0 ? FileLogger.EventType.Warning : FileLogger.EventType.Information,
                        summary, true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                }
                else
                {
                    // Single file upload for smaller datasets
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, uploadType, FileLogger.EventType.Information,
                        $"Processing {records.Count} records as single file (within {maxRecordsPerFile} limit)", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                    // A false return is turned into an exception here, so UploadChanges and
                    // SyncTreatmentPlans see the failure and stop later uploads.
                    if (!UploadBatchFile(records, uploadType, businessId, locationId, 1, 1))
                        throw new InvalidOperationException($"Failed to upload {records.Count} {uploadType} records");
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, uploadType, FileLogger.EventType.Exception,
                    $"Error in SaveUploadDataAndUploadFile: {ex.Message}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                throw;
            }
        }

        /// <summary>
        /// Pushes one file's worth of records through five steps: write JSON, compress and encrypt,
        /// upload to S3, send an SQS notice, and apply the records to the local database. Any
        /// failure before the local sync returns false without running later steps. The local sync
        /// runs only after the server has been notified. Both temporary files are deleted in the
        /// finally block whatever the outcome.
        /// </summary>
        private bool UploadBatchFile(List<CRMTreatmentPlan> records, string uploadType, string businessId, string locationId, int chunkNumber, int totalChunks)
        {
            bool success = false;

            // Generate metadata
            string uniqueId = System.Guid.NewGuid().ToString("N").Substring(0, 8);
            // The timestamp has one-second resolution. The 8 hex characters taken from a GUID keep
            // names distinct when several chunks are written in the same second.
            string timestamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string jsonFileName;

            if (totalChunks > 1)
            {
                // Example name: "{locationId}_{uploadType}_{timestamp}_Chunk2of3_{uniqueId}.json".
                // The zip file gets the same stem with ".zip".
                jsonFileName = $"{locationId}_{uploadType}_{timestamp}_Chunk{chunkNumber}of{totalChunks}_{uniqueId}.json";
            }
            else
            {
                jsonFileName = $"{locationId}_{uploadType}_{timestamp}_{uniqueId}.json";
            }

            string jsonFilePath = Path.Combine(appDirectory, jsonFileName);
            // Both files live in appDirectory and are removed in the finally block below.
            string zipFilePath = Path.Combine(appDirectory, Path.GetFileNameWithoutExtension(jsonFileName) + ".zip");

            try
            {
                // Step 1: Write data to JSON file
                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Information,
                    $"Creating JSON file for chunk {chunkNumber}/{totalChunks} with {records.Count} records: {jsonFileName}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                if (!JsonFileWriter.WriteToJsonFile(records, jsonFilePath, out string jsonerror))
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Exception,
                        $"Failed to write JSON file for chunk {chunkNumber}: {jsonerror}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    return false;
                }

                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Information,
                    $"Successfully created JSON file for chunk {chunkNumber}: {jsonerror}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                // Step 2: Compress and encrypt the JSON file
                var zipCompleted = false;
                string zipError;
                // The zip password comes from businessId and locationId, so anyone reading the
                // file needs the same pair. The plain-text copy exists only for the compression
                // call.
                using (SecureString credential = BuildSecureCredential(businessId, locationId))
                {
                    string password = this.SecureStringToPlainText(credential);
                    try
                    {
                        zipCompleted = ZipEncryptionHelper.CompressAndEncryptFile(jsonFilePath, zipFilePath, password, out zipError);
                    }
                    finally
                    {
                        // Wiping runs in finally, so the plain-text password is cleared even when
                        // compression throws.
                        if (password != null)
                        {
                            this.WipeString(ref password);
                        }
                    }
                }

                if (!zipCompleted)
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Exception,
                        $"Failed to create ZIP file for chunk {chunkNumber}: {zipError}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    return false;
                }

                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Information,
                    $"Successfully created encrypted ZIP file for chunk {chunkNumber}: {zipError}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                // Step 3: Upload ZIP file to S3
                var s3Handler = new S3LogUploader(awsAccessKey, awsSecretKey);
                var fileName = Path.GetFileName(zipFilePath);

                if (!s3Handler.UploadDataFileonAmazon(businessId, locationId, zipFilePath, out string s3error))
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Exception,
                        $"Failed to upload ZIP file to S3 for chunk {chunkNumber}: {s3error}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    return false;
                }

                // Step 4: Send SQS notification with ZIP filename
                // Build complete S3 path including subfolder
                string subFolderFilePath = businessId + "/" + locationId + "/" + fileName;
                var uploadResult = new CRMUploadModel()
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = businessId,
                    LocationID = locationId,
                    Action = uploadType,
                    HardwareID = string.Empty,
                    FileName = subFolderFilePath,
                    ObjectString = string.Empty,
                    TableName = table_TreatmentPlan,
                    IsBulk = true,
                    RecordCount = records.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                var messages = new List<object>() { uploadResult };
                // The send happens after the S3 upload succeeds, so the message never points at a
                // file that failed to upload.
                if (!sqsHandler.SendDataToServerUsingSQSMultipleObject(businessId, AmazonSQSHandler.SQSObjectType.SyncFile, messages))
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Exception,
                        $"Failed to send SQS message for chunk {chunkNumber}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    return false;
                }

                // Step 5: Process local database sync
                var stopwatch = Stopwatch.StartNew();
                // Local sync runs only after the server was notified, so local hashes change only
                // for data already sent.
                bool synced = localDb.BulkLocalDataSync(records, uploadType, table_TreatmentPlan, out string bulkError);
                stopwatch.Stop();
                if (synced)
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Information,
                        $"Successfully synced chunk {chunkNumber}/{totalChunks} ({records.Count} records) in {stopwatch.ElapsedMilliseconds}ms", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    success = true;
                }
                else
                {
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                        programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Warning,
                        $"File upload successful but local database sync failed for chunk {chunkNumber}: {bulkError}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                    success = true;
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, $"Chunk_{chunkNumber}", FileLogger.EventType.Exception,
                    $"Exception processing chunk {chunkNumber}: {ex.Message}", true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                success = false;
            }
            finally
            {
                // Clean up local files
                try
                {
                    // Existence checks are needed because an early return can leave only the JSON,
                    // or neither file, on disk. Delete errors are swallowed so cleanup never
                    // changes the returned result.
                    if (File.Exists(jsonFilePath))
                    {
                        File.Delete(jsonFilePath);
                    }
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                }
                catch
                {
                }
            }

            return success;
        }

        /// <summary>
        /// Sends up to 1000 records inline. Each group of 50 is serialized to JSON, encrypted with
        /// StringHelper and wrapped in a CRMUploadModel. All messages go out in one SQS call. Only
        /// when that call succeeds is each message applied to the local database, one by one. A
        /// failed send throws InvalidOperationException, which is logged and rethrown.
        /// </summary>
        private void DirectUpload(List<CRMTreatmentPlan> records, string uploadType, string businessId)
        {
            string error = null;
            try
            {
                var sqsMessages = new List<CRMUploadModel>();

                // Group into chunks for SQS messages
                int recordsPerMessage = 50;

                // Example: 120 records give three messages holding 50, 50 and 20 records, each
                // with its own UploadID and RecordCount.
                for (int i = 0; i < records.Count; i += recordsPerMessage)
                {
                    var chunk = records.Skip(i).Take(recordsPerMessage).ToList();

                    var uploadModel = new CRMUploadModel()
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = businessId,
                        LocationID = savedBusiness.location.LocationID.ToStringOrDefault(),
                        Action = uploadType,
                        HardwareID = string.Empty,
                        ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(chunk)),
                        TableName = table_TreatmentPlan,
                        IsBulk = true,
                        RecordCount = chunk.Count
                    };

                    sqsMessages.Add(uploadModel);
                }

                // Send messages in chunks to SQS
                var messages = sqsMessages.Cast<object>().ToList();
                var sqsResult = sqsHandler.SendDataToServerUsingSQSMultipleObject(businessId, AmazonSQSHandler.SQSObjectType.SyncFile, messages);

                if (sqsResult)
                {
                    foreach (var uploadModel in sqsMessages)
                    {
                        // Each call overwrites error, so the warning below reflects only this
                        // message's local sync. Local failures are logged but do not stop the loop
                        // or fail the upload.
                        localDb.LocalDataSync(uploadModel, out error);

                        if (!string.IsNullOrEmpty(error))
                        {
                            FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                                programname, "FileUpload", FileLogger.EventType.Warning,
                                error, true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                        }

                    }
                    FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                       programname, uploadType, FileLogger.EventType.Information,
                       $"Successfully uploaded {records.Count} records in {sqsMessages.Count} chunks", true, isUploadtoSQS: true, FileLogger.LogCategory.General);

                }
                else
                {
                    // Nothing is written locally on this path, so local data stays unchanged when
                    // the server did not accept the messages.
                    throw new InvalidOperationException($"Failed to upload {records.Count} records to SQS service");
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, DataModels.SettingsData.crmBirdgeUser.UserID,
                    programname, uploadType, FileLogger.EventType.Exception,
                    ex.Message, true, isUploadtoSQS: true, FileLogger.LogCategory.General);
                throw;
            }
        }

        private static string GetBaseFilePath()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string folderPath = Path.Combine(baseDirectory, GlobalCls.const_zero);
            return folderPath;
        }
    }
}
