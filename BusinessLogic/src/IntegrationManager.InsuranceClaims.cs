/*
 * Synchronises insurance claims read from the CRM with the claims already recorded in the local
 * database, and pushes each difference to the server as an upload message. SyncInsuranceClaims
 * sorts the CRM claims into new, changed and orphaned sets, then passes each set to UploadChanges
 * with its action. UploadChanges sends sets of up to 1000 claims through DirectUpload, which puts
 * encrypted JSON inline in SQS messages of 50 records each. Larger sets go through BulkUpload and
 * UploadBatchFile, which write an encrypted zip to S3 and queue only its path. All paths share the
 * instance's savedBusiness, sqsHandler, localDb and cancellationToken, and each updates the local
 * store only after the queue accepts the message.
 */
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Utility;
using System.Security;
using System.Threading;
using System.IO;
using System.Diagnostics;
using static AppLogger.FileLogger;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Splits insurance company records into groups of 50 and queues them in a single SQS call,
        /// using the same scheme as the claims overload of DirectUpload below but tagged with the
        /// insurance company table name. Exceptions are logged here and not rethrown, so a caller
        /// cannot tell a failed upload from a successful one.
        /// </summary>
        private void DirectUpload(List<CRMInsuranceCompany> mTargetData, string action, string businessId)
        {
            string error = null;
            try
            {
                List<CRMUploadModel> uploadModels = new List<CRMUploadModel>();
                // Each group becomes one CRMUploadModel whose ObjectString holds the encrypted
                // JSON of that group. For example, 120 records give three models holding 50, 50
                // and 20 records.
                const int BATCH_SIZE = 50;
                int processedCount = 0;
                while (processedCount < mTargetData.Count) 
                {
                    var batch = mTargetData.Skip(processedCount).Take(BATCH_SIZE).ToList();
                    CRMUploadModel cRMUploadModel = new CRMUploadModel()
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = businessId,
                        LocationID = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                        Action = action,
                        HardwareID = string.Empty,
                        ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(batch)),
                        TableName = Settings.insuranceCompanyTBLName,
                        IsBulk = true,
                        RecordCount = batch.Count
                    };
                    uploadModels.Add(cRMUploadModel);
                    // This advances by the full group size, not by batch.Count, so the loop ends
                    // once the count reaches or passes the total (150 ≥ 120 in the example above).
                    // An empty list produces no models.
                    processedCount += BATCH_SIZE;
                }
               
                // The whole set of models goes to the queue in one call. The local records are
                // touched only if that call returns true, so a rejected send leaves the local
                // store as it was.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessId, AmazonSQSHandler.SQSObjectType.CRM, uploadModels.Cast<object>().ToList()))
                {
                    foreach (var cRMUploadModel in uploadModels)
                    {
                        // LocalDataSync runs once for each queued model. Its error is logged as a
                        // warning and does not stop the remaining models or change the overall
                        // success message.
                        localDb.LocalDataSync(cRMUploadModel, out error);
                        if (!string.IsNullOrEmpty(error))
                        {
                            FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, "SyraroIntegrationManager", "SendDataToServerParallel", FileLogger.EventType.Warning, error, true, true, FileLogger.LogCategory.cruial);
                        }
                    }
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, "SyraroIntegrationManager", action, FileLogger.EventType.Information, $"Successfully queued {mTargetData.Count} records for insurance company sync in {uploadModels.Count} batches", true, true, FileLogger.LogCategory.cruial);
                  
                }
                else
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, "SyraroIntegrationManager", action, FileLogger.EventType.Error, $"Failed to queue {mTargetData.Count} records for insurance company sync", true, true, FileLogger.LogCategory.cruial);
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, "SyraroIntegrationManager", action, FileLogger.EventType.Error, ex.Message, true, true, FileLogger.LogCategory.cruial);
            }
        }

        /// <summary>
        /// Compares the CRM claim list with the locally stored claims and sends three kinds of
        /// change: deletes, then updates, then inserts. A cancellation is logged and rethrown to
        /// the caller. Any other exception is logged and swallowed, and the closing "completed"
        /// entry is then still written.
        /// </summary>
        private void SyncInsuranceClaims()
        {
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "Starting insurance claims optimized bulk sync",true,true,LogCategory.cruial);

            try
            {
                // Add cancellation token for graceful shutdown
                cancellationToken.ThrowIfCancellationRequested();
                // The business id comes from savedBusiness and falls back to the SettingsData
                // business when that value is empty.
                string businessId = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }
                string userId = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);
                // Claims are fetched from the CRM integration and from the local database. A local
                // read error is reported through claimsError, not thrown.
                var crmClaims = integrationInterface.GetInsuranceClaims();
                List<CRMInsuranceClaim> localClaims = localDb.GetClaims(out string claimsError);

                // Syncing goes ahead only when the CRM returned at least one claim and the local
                // read reported no error. Otherwise the else branch logs and nothing is sent, so
                // an empty CRM result never turns every local claim into a delete.
                if (crmClaims != null && crmClaims.Count > 0 && string.IsNullOrEmpty(claimsError))
                {
                    // Maps each local ServerID to its XrefCode. ToDictionary throws on a duplicate
                    // ServerID, and the general catch below then ends the whole sync. A CRM claim
                    // whose ServerID has no key in this map is treated as new.
                    var localXrefs = localClaims.ToDictionary(x => x.ServerID, x => x.XrefCode);

                    // Simplified sync logic - only ServerID vs Srl cases
                    var newClaimsQueue = crmClaims
                        .Where(x => !localXrefs.ContainsKey(ObjectExtensions.ToStringOrDefault(x.ServerID ,"")))
                        .ToList();

                    // A CRM claim whose ServerID is already stored locally, but whose XrefCode
                    // differs from the stored one, is sent as an UPDATE. Claims with matching
                    // codes are left out.
                    var existingClaimsMissingSRL = crmClaims
                        .Where(x => localXrefs.TryGetValue(ObjectExtensions.ToStringOrDefault(x.ServerID,""), out string xref) && 
                                    (xref != x.XrefCode))
                        .ToList();

                    // A local claim counts as orphaned when no CRM claim has a non-empty ServerID
                    // equal to the local one. A local ServerID that is missing is compared as "NA"
                    // instead. These claims are sent as DELETE.
                    var orphanedLocalClaims = localClaims
                        .Where(localClaim => !crmClaims.Any(crmClaim => 
                            !string.IsNullOrEmpty(crmClaim.ServerID) && 
                            crmClaim.ServerID == localClaim.ServerID.ToStringOrDefault("NA")))
                        .ToList();


                    // For example, 3 new, 2 changed and 1 orphaned claim give 6 operations. With
                    // 0, nothing is uploaded and only the "in sync" line is logged.
                    int totalOperations = newClaimsQueue.Count + existingClaimsMissingSRL.Count + orphanedLocalClaims.Count;
                    if (totalOperations > 0)
                    {
                        FileLogger.AppendLog(businessId, userId, CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information,
                            $"Sync analysis completed: {totalOperations} claims to sync [{newClaimsQueue.Count} new, {existingClaimsMissingSRL.Count} existing missing SRL and orphaned {orphanedLocalClaims.Count}]"
                            , true, true, FileLogger.LogCategory.cruial);

                        // The phases run one after another. UploadChanges rethrows what it
                        // catches, so a cancellation or error in an earlier phase skips the later
                        // phases.
                        UploadChanges(orphanedLocalClaims, DELETE, businessId);
                        UploadChanges(existingClaimsMissingSRL, UPDATE, businessId);
                        UploadChanges(newClaimsQueue, INSERT, businessId);

                        FileLogger.AppendLog(businessId, userId, CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, $"Insurance claims sync completed - processed {totalOperations} claims across 3 phases", true, true, FileLogger.LogCategory.cruial);
                    }
                    else
                    {
                        FileLogger.AppendLog(businessId, userId, CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "No insurance claims to sync - all data is in sync", true, true, FileLogger.LogCategory.cruial);
                    }
                }
                else
                {
                    FileLogger.AppendLog(businessId, userId, CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "No local insurance claims found to sync", true, true, FileLogger.LogCategory.misc);
                }
            }
            catch (OperationCanceledException)
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, "Insurance claims sync was cancelled during shutdown", true, true, LogCategory.cruial);
                // Rethrowing passes the cancellation on to the caller, so the final "completed"
                // log below is not written in this case.
                throw;
            }
            catch (Exception ex)
            {
                // Other failures, such as a duplicate key in the ServerID map, are logged only.
                // The method then returns normally after writing the closing log line.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message, true, true, FileLogger.LogCategory.cruial);
            }
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), CRMLOGIDENTITY, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "Insurance claims optimized bulk sync completed", true, true, LogCategory.cruial);
        }

        /// <summary>
        /// Processes insurance claims with categorized processing (batching logic)
        /// </summary>
        /// <param name="claims">List of claims to process</param>
        /// <param name="category">Sync action, also used for logging</param>
        /// <param name="businessId">Business ID</param>
        private void UploadChanges(List<CRMInsuranceClaim> claims, string category, string businessId)
        {
            // Null or empty sets return at once, so the uploaders never receive an empty list from
            // this path.
            if (claims == null || claims.Count == 0)
                return;

            try
            {
                // Add cancellation check
                cancellationToken.ThrowIfCancellationRequested();

                // The 1000-record threshold chooses the transport. Exactly 1000 claims go to
                // DirectUpload as 20 inline messages of 50 records, while 1001 claims go to
                // BulkUpload as a single S3 batch file.
                if (claims.Count > 1000)
                {
                    // Large dataset - use batching
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category, FileLogger.EventType.Information, $"Large {category} dataset detected: {claims.Count} records. Using batching.", true, true, LogCategory.cruial);
                    BulkUpload(claims, category, businessId);
                }
                else
                {
                    // Small dataset - use regular chunked processing
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category, FileLogger.EventType.Information, $"Processing {category} with {claims.Count} records using chunked approach", true, true, LogCategory.cruial);
                    DirectUpload(claims, category, businessId);
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category, FileLogger.EventType.Error, $"{category} insurance claims: {ex.Message}", true, true, FileLogger.LogCategory.cruial);
                // Rethrowing lets SyncInsuranceClaims stop the remaining phases. Both uploaders
                // catch their own exceptions, so what mostly reaches this point is the
                // cancellation check above.
                throw;
            }
        }

        /// <summary>
        /// Processes large insurance claims datasets by splitting into fixed-size batches with compression support
        /// </summary>
        /// <param name="allClaims">All insurance claims to process</param>
        /// <param name="category">Sync action, also used for logging</param>
        /// <param name="businessId">Business ID</param>
        private void BulkUpload(List<CRMInsuranceClaim> allClaims, string category, string businessId)
        {
            try
            {
                string locationId = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);
                // Each batch file holds at most 10000 claims, which is separate from the
                // 1000-record threshold that UploadChanges uses to pick this method.
                int batchSize = 10000;

                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category,
                    FileLogger.EventType.Information, $"Processing {allClaims.Count} claims for insurance"
                    , true, true, FileLogger.LogCategory.cruial);

                if (allClaims.Count > batchSize)
                {

                    // For example, 25000 claims give ceil(2.5) = 3 batches of 10000, 10000 and
                    // 5000 records.
                    int totalBatches = (int)Math.Ceiling((double)allClaims.Count / batchSize);

                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category,
                        FileLogger.EventType.Information, $"Large dataset detected: {allClaims.Count} records. Splitting into {totalBatches} batches of {batchSize} records each.", true, true, FileLogger.LogCategory.cruial);

                    int successfulBatches = 0;
                    int failedBatches = 0;
                    var failedBatchDetails = new List<string>();

                    for (int i = 0; i < allClaims.Count; i += batchSize)
                    {
                        // Batch numbers start at 1, so i = 20000 with 10000 per batch gives batch
                        // 3 of 3.
                        int currentBatch = (i / batchSize) + 1;
                        var batchData = allClaims.Skip(i).Take(batchSize).ToList();


                        try
                        {
                            // A failed batch is counted and noted, and the loop carries on with
                            // the next batch. No batch is retried, and the outcome appears only in
                            // the summary log.
                            bool batchSuccess = UploadBatchFile(batchData, category, businessId, locationId, currentBatch, totalBatches);
                            if (batchSuccess)
                            {
                                successfulBatches++;
            
                            }
                            else
                            {
                                failedBatches++;
                                failedBatchDetails.Add($"Batch {currentBatch}");
                            }
                        }
                        catch (Exception batchEx)
                        {
                            failedBatches++;
                            failedBatchDetails.Add($"Batch {currentBatch}");
                            FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {currentBatch}",
                                FileLogger.EventType.Error, $"Batch {currentBatch}/{totalBatches} insurance failed: {batchEx.Message}", true, true, FileLogger.LogCategory.cruial);
                        }

                        // Minimal delay between batches for maximum speed
                        if (currentBatch < totalBatches)
                        {
                            // The pause is skipped after the last batch, so n batches add (n − 1)
                            // × 100 ms to the run.
                            Thread.Sleep(100); // 100ms delay between batches for maximum speed
                        }
                    }

                    string summary = $"Large insurance dataset processed. Total: {allClaims.Count}, Batches: {totalBatches}, Successful: {successfulBatches}, Failed: {failedBatches}";

                    if (failedBatchDetails.Count > 0)
                    {
                        summary += $". Failed batches: {string.Join(",", failedBatchDetails)}";
                    }

                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category,
                        failedBatches > 0 ? FileLogger.EventType.Warning : FileLogger.EventType.Information, summary, true, true, FileLogger.LogCategory.cruial);
                }
                else
                {
                    // Small dataset - no batching needed
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category,
                        FileLogger.EventType.Information, $"Dataset has {allClaims.Count} records (<= batch size). Processing as single batch.", true, true, FileLogger.LogCategory.cruial);
                    // The result of the single batch is not checked here, so its failure shows
                    // only in the log lines that UploadBatchFile writes.
                    UploadBatchFile(allClaims, category, businessId, locationId, 1, 1);
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, category,
                    FileLogger.EventType.Error, $"Error processing Insurance batches: {ex.Message}", true, true, FileLogger.LogCategory.cruial);
            }
        }

        /// <summary>
        /// Processes a single insurance claims batch with comprehensive debugging
        /// </summary>
        /// <param name="batchData">Batch data to process</param>
        /// <param name="category">Sync action, also used for logging</param>
        /// <param name="businessId">Business ID</param>
        /// <param name="locationId">Location ID</param>
        /// <param name="batchNumber">Current batch number</param>
        /// <param name="totalBatches">Total number of batches</param>
        /// <returns>True if batch was processed successfully</returns>
        private bool UploadBatchFile(List<CRMInsuranceClaim> batchData, string category, string businessId, string locationId, int batchNumber, int totalBatches)
        {
            // Uploads one batch through the following steps: write JSON, compress and encrypt it
            // to a zip, upload the zip to S3, queue an SQS message carrying the S3 path, then
            // update the local table. The method returns false as soon as any of the first four
            // steps fails, and the finally block deletes both local files on every exit.
            string batchFilePath = null;

            // Generate unique batch ID with timestamp for better tracking
            string batchUniqueId = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The timestamp uses local time to the second. The eight hex characters taken from a
            // new GUID keep the names of batches created in the same second distinct.
            string batchTimestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");

            // Create more descriptive file names with timestamp and batch identifier
            string batchFileName = totalBatches > 1 ?
                $"{locationId}_{category}_{batchTimestamp}_batch_{batchNumber}_of_{totalBatches}_{batchUniqueId}.json" :
                $"{locationId}_{category}_{batchTimestamp}_{batchUniqueId}.json";

            // The JSON and zip files sit in appDirectory and share one base name, differing only
            // in their extension.
            batchFilePath = Path.Combine(appDirectory, batchFileName);

            // Create progressive zip file name with timestamp and batch ID
            string zipFileName = Path.GetFileNameWithoutExtension(batchFileName) + ".zip";

            string zipFilePath = Path.Combine(appDirectory, zipFileName);

            try
            {
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                    FileLogger.EventType.Information, $"[Batch {batchNumber}/{totalBatches}] Starting to process batch with {batchData.Count} records. File: {batchFileName}",
                    true, true, FileLogger.LogCategory.cruial);

                // 1. Serialize the batch data to JSON file
                bool fileCreated = JsonFileWriter.WriteToJsonFile(batchData, batchFilePath, out string fileError);
                if (!fileCreated)
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                        FileLogger.EventType.Error, $"[Batch {batchNumber}] Failed to create JSON file: {fileError}", true, true, FileLogger.LogCategory.cruial);
                    return false;
                }

                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                    FileLogger.EventType.Information, $"[Batch {batchNumber}] JSON file created: {fileError}", true, true, FileLogger.LogCategory.cruial);

                // 2. Compress and encrypt the JSON file using ZipEncryptionHelper with location-based password
                bool encryptionSuccess = false;
                string encryptionError = null;
                // The key is built per business and location and is disposed when this block ends.
                // The plain-text copy needed by the zip helper is wiped in the finally block, even
                // if compression throws.
                using (SecureString accessKey = BuildSecureCredential(businessId, locationId))
                {
                    string accessKeyPlain = SecureStringToPlainText(accessKey);
                    try
                    {
                        encryptionSuccess = ZipEncryptionHelper.CompressAndEncryptFile(batchFilePath, zipFilePath, accessKeyPlain, out encryptionError);
                    }
                    finally
                    {
                        if (accessKeyPlain != null)
                        {
                            WipeString(ref accessKeyPlain);
                        }
                    }
                }

                if (!encryptionSuccess)
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                        FileLogger.EventType.Error, $"[Batch {batchNumber}] Failed to create encrypted zip file: {encryptionError}", true, true, FileLogger.LogCategory.cruial);
                    return false;
                }

                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                    FileLogger.EventType.Information, $"[Batch {batchNumber}] Encrypted zip file created: {encryptionError}", true, true, FileLogger.LogCategory.cruial);

                // 3. Upload encrypted zip file to S3 - folder structure: businessId/locationId/filename.zip
                S3LogUploader objS3LogUploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                // The S3 upload uses the business and location ids, and the message below points
                // at the zip by the same ids plus the zip file name.
                bool uploadSuccess = objS3LogUploader.UploadDataFileonAmazon(businessId, locationId, zipFilePath, out string uploadError);
                if (!uploadSuccess)
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                        FileLogger.EventType.Error, $"[Batch {batchNumber}] S3 upload failed: {uploadError}", true, true, FileLogger.LogCategory.cruial);
                    return false;
                }

                // 4. Send SQS message with S3 path (no object data)
                // Format: businessId/locationId/filename.zip for proper S3 path lookup
                string s3FilePath = $"{businessId}/{locationId}/{zipFileName}";
                // Unlike DirectUpload, ObjectString is left empty and FileName carries the S3
                // path. IsCompressed and IsEncrypted tell the receiver how to unpack the file.
                var crmUploadModel = new CRMUploadModel()
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = businessId,
                    LocationID = locationId,
                    Action = category,
                    HardwareID = string.Empty,
                    FileName = s3FilePath, // Use S3 file path instead of file name
                    ObjectString = string.Empty, // No object string when using S3
                    TableName = Settings.insuranceClaimTBLName,
                    IsBulk = true,
                    RecordCount = batchData.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                // The local table is updated only after the queue has accepted the message, so any
                // earlier failure leaves the local records as they were.
                bool sqsSuccess = sqsHandler.SendDataToServerUsingSQSMultipleObject(businessId, AmazonSQSHandler.SQSObjectType.CRM, new List<object> { crmUploadModel});
                if (!sqsSuccess)
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                        FileLogger.EventType.Error, $"[Batch {batchNumber}] Failed to send SQS message with S3 path", true, true, FileLogger.LogCategory.cruial);
                    return false;
                }

                Stopwatch tswatch = Stopwatch.StartNew();
                string error;
                // The whole batch is written to the local claims table in one call under the sync
                // action, and the call is timed for the log.
                bool success=localDb.BulkLocalDataSync(batchData, category, Settings.insuranceClaimTBLName, out error);
                tswatch.Stop();
                if (success)
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                        FileLogger.EventType.Information, $"[Batch {batchNumber}/{totalBatches}] Completed processing batch with {batchData.Count} records. Sync ({tswatch.ElapsedMilliseconds}ms).",
                        true, true, FileLogger.LogCategory.cruial);
                    return true;
                }
                else
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                        FileLogger.EventType.Warning, $"[Batch {batchNumber}] Completed processing batch. Sync failed: ({error}).",
                        true, true, FileLogger.LogCategory.cruial);
                    // A failed local update is logged as a warning but still returns true, so
                    // BulkUpload counts the batch as successful once it has been queued.
                    return true;
                }   

            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, $"ProcessInsuranceClaimBatch {batchNumber}",
                    FileLogger.EventType.Error, $"[Batch {batchNumber}] Exception in insurance batch: {ex.Message}",
                    true, true, FileLogger.LogCategory.cruial);
                // Any exception makes the batch count as failed. The caller's own catch is then
                // not reached, because the exception is handled here.
                return false;
            }
            finally
            {
                // Clean up both batch files
                try
                {
                    // The files are deleted whatever the outcome, including after an early return.
                    // Errors during deletion are swallowed so they cannot replace the method's
                    // result.
                    if (File.Exists(batchFilePath))
                    {
                        File.Delete(batchFilePath);
                    }
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Sends a claim set of up to 1000 records as inline, encrypted JSON in SQS messages of 50
        /// records each, all in one queue call, and then records each message locally. Exceptions
        /// are logged and not rethrown, so UploadChanges treats the call as finished.
        /// </summary>
        private void DirectUpload(List<CRMInsuranceClaim> claims, string action, string businessId)
        {
            string error = null;
            try
            {
                List<CRMUploadModel> uploadModels = new List<CRMUploadModel>();
                const int BATCH_SIZE = 50;
                int processedCount = 0;
                // For example, 1000 claims produce exactly 20 models. The loop stops once
                // processedCount reaches 1000, because it always grows by 50.
                while (processedCount < claims.Count)
                {
                    var batch = claims.Skip(processedCount).Take(BATCH_SIZE).ToList();
                    CRMUploadModel cRMUploadModel = new CRMUploadModel()
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = businessId,
                        LocationID = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                        Action = action,
                        HardwareID = string.Empty,
                        ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(batch)),
                        TableName = Settings.insuranceClaimTBLName,
                        IsBulk = true,
                        RecordCount = batch.Count
                    };
                    uploadModels.Add(cRMUploadModel);
                    processedCount += BATCH_SIZE;
                }

                // The local store is synced only if the single queue call returns true. On false,
                // nothing is written locally and only an error is logged.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessId, AmazonSQSHandler.SQSObjectType.CRM, uploadModels.Cast<object>().ToList()))
                {
                    foreach (var cRMUploadModel in uploadModels)
                    {
                        // Each model is recorded locally one at a time. A reported error is logged
                        // as a warning and the loop moves on to the next model.
                        localDb.LocalDataSync(cRMUploadModel, out error);
                        if (!string.IsNullOrEmpty(error))
                        {
                            FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, "SendDataToServerParallel", FileLogger.EventType.Warning, error, true, true, FileLogger.LogCategory.cruial);
                        }
                    }
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, action, FileLogger.EventType.Information, $"Successfully queued {claims.Count} records for insurance claim sync in {uploadModels.Count} batches", true, true, FileLogger.LogCategory.cruial);
                }
                else
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, action, FileLogger.EventType.Error, $"Failed to queue {claims.Count} records for insurance claim sync", true, true, FileLogger.LogCategory.cruial);
                }
            }
            catch (Exception ex)
            {
                // The exception message is logged under the action name and dropped, so later
                // phases in SyncInsuranceClaims still run.
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID, CRMLOGIDENTITY, action, FileLogger.EventType.Error, ex.Message, true, true, FileLogger.LogCategory.cruial);
            }
        }
    }
}
