/*
 * Pushes appointment and transaction changes to the server over Amazon SQS and S3, then mirrors
 * them into the local database. SyncTransactions walks a date range in six-month windows. In each
 * window it compares what integrationInterface returns with what localDb holds, and splits the
 * differences into deletes, voids and creates for UploadChanges. Sets of up to 1000 go through
 * DirectUpload as encrypted JSON messages of 50 records, the same path
 * ProcessAppointmentPageWithSave uses for appointments. Larger sets go through BulkUpload, which
 * hands chunks of up to 10000 to UploadBatchFile: file, compress and encrypt, S3, then an SQS
 * notice. In every path the local database is synced only after the server send reports success.
 */
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using Utility;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        #region Methods

        /// <summary>
        /// Sends appointments to the server in batches and syncs them into the local database
        /// </summary>
        private void ProcessAppointmentPageWithSave(List<CRMAppointment> appointments, string action, string businessID)
        {
            // A null or empty list returns at once, with no log entry and no message sent.
            if (appointments == null || appointments.Count == 0)
                return;

            // Shared by every LocalDataSync call in the loop below; each call sets it again
            // through its out parameter, so the check after a call sees only that call's result.
            string syncError = null;
            try
            {
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.Appointments, Constants.TransferDataCloud, FileLogger.EventType.Information,
                    $"Total appointments to transfer: {appointments.Count}", isUploadtoSQS: true, LogInLogFiles: true);

                List<CRMUploadModel> uploadModels = new List<CRMUploadModel>();

                // Batches are cut by position: 120 appointments give Skip(0), Skip(50) and
                // Skip(100), so the batches hold 50, 50 and 20 records, and three upload models
                // are built.
                int bulkBatchSize = 50;
                int i = 0;

                while (i < appointments.Count)
                {
                    List<CRMAppointment> batchAppointments = appointments.Skip(i).Take(bulkBatchSize).ToList();

                    // Each batch is serialized to JSON and then encrypted into ObjectString.
                    // RecordCount carries the batch size, and every model gets its own UploadID.
                    // The LocationID comes from savedBusiness rather than SettingsData.
                    CRMUploadModel uploadModel = new CRMUploadModel()
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = businessID,
                        LocationID = savedBusiness.location.LocationID.ToStringOrDefault(),
                        Action = action,
                        HardwareID = string.Empty,
                        ObjectString = DataModels.StringHelper.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(batchAppointments)),
                        TableName = Constants.Appointments,
                        IsBulk = true,
                        RecordCount = batchAppointments.Count
                    };
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.Appointments, Constants.OutputData, FileLogger.EventType.Information,
                        $"IsBulk: {uploadModel.IsBulk}, RecordCount: {uploadModel.RecordCount}, TableName: {uploadModel.TableName}, ObjectString length before encryption: {uploadModel.ObjectString?.Length ?? 0}", isUploadtoSQS: true, LogInLogFiles: true);
                    // Decrypt the payload again to verify it
                    string objectStringBeforeEncode = DataModels.StringHelper.DecryptString(uploadModel.ObjectString);
                    // The decrypted text is used only for its length in the next log entry. Any
                    // exception from the encrypt, serialize or decrypt steps lands in the outer
                    // catch before SendDataToServerUsingSQSMultipleObject runs, so no batch of
                    // this call is sent.
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.Appointments, Constants.OutputData, FileLogger.EventType.Information,
                        $"Before DB sync - ObjectString again decrypted: Length={objectStringBeforeEncode.Length}", isUploadtoSQS: true, LogInLogFiles: true);
                    // Models are collected first, so all batches go out in one SQS call below
                    // rather than one call per batch.
                    uploadModels.Add(uploadModel);
                    i += bulkBatchSize;
                }

                // Send all batches to SQS
                bool isSuccess = sqsHandler.SendDataToServerUsingSQSMultipleObject(
                    businessID,
                    AmazonSQSHandler.SQSObjectType.CRMUploadData,
                    uploadModels.Cast<object>().ToList());

                // The send reports one result for the whole list. On failure none of the batches
                // is synced locally, and only an error entry is written.
                if (isSuccess)
                {
                    foreach (CRMUploadModel uploadModel in uploadModels)
                    {
                        // Each model is synced on its own. A sync error is logged as a warning and
                        // the loop goes on to the next model, so one bad batch does not stop the
                        // rest.
                        localDb.LocalDataSync(uploadModel, out syncError);
                        if (!string.IsNullOrEmpty(syncError))
                        {
                            FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                                Constants.Appointments, Constants.LOCALDBSYNC,
                                FileLogger.EventType.Warning, syncError, isUploadtoSQS: true, LogInLogFiles: true);
                        }
                    }

                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Appointments, action, FileLogger.EventType.Information,
                        $"Successfully transferred {appointments.Count} appointments in {uploadModels.Count} messages",
                        isUploadtoSQS: true, LogInLogFiles: true);
                }
                else
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Appointments, action, FileLogger.EventType.Error,
                        $"Failed to transfer {appointments.Count} appointments",
                        isUploadtoSQS: true, LogInLogFiles: true);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller gets no signal that the
                // transfer failed.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                    Constants.Appointments, action, FileLogger.EventType.Error,
                    ex.Message, isUploadtoSQS: true, LogInLogFiles: true);
            }
        }

        /// <summary>
        /// Syncs transactions window by window between a start and end date that depend on isDelta.
        /// Cancellation is checked on entry and before every window. An OperationCanceledException
        /// is rethrown; any other exception is logged, stops the remaining windows and is not
        /// rethrown. The completion entry at the end is written whenever the method returns
        /// normally.
        /// </summary>
        private void SyncTransactions(bool isDelta)
        {
            cancellationToken.ThrowIfCancellationRequested();

            FileLogger.AppendLog(
                SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(),
                SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(),
                Constants.Transactions, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information,
                "IsFullSync: " + isDelta.ToString(), isUploadtoSQS: true, LogInLogFiles: true);

            try
            {
                // Falls back to the business saved in SettingsData when savedBusiness gives an
                // empty ID.
                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault();
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault();
                }

                string userID = savedBusiness.user.UserID.ToStringOrDefault();

                DateTime defaultStart;
                DateTime startDate;

                // When isDelta is false, the default start is 1 January five years back: if the
                // current year is Y, the start is 1 January of Y-5. When isDelta is true, it is
                // today minus TransactionDeltaMonths, cut to midnight.
                if (!isDelta)
                {
                    DateTime yearsBack = DateTime.Now.AddYears(-5);
                    defaultStart = new DateTime(yearsBack.Year, 1, 1);
                }
                else
                {
                    defaultStart = DateTime.Now.AddMonths(-SyncWindowSettings.Defaults.TransactionDeltaMonths).Date;
                }

                // ResolveSyncStartDate receives the saved SyncWindows under the "Transaction" key
                // together with the computed default; its return value, not defaultStart, is the
                // start the loop uses.
                startDate = ResolveSyncStartDate(savedConfiguration.SyncWindows, "Transaction", isDelta, defaultStart);
                DateTime endDate;
                // Sets the width of each window the loop below queries, so no single fetch covers
                // more than six months.
                const int syncWindowMonths = 6; // 6 Month  window

                if (isDelta)
                {
                    // The delta end reaches TransactionDeltaFutureMonths ahead of today;
                    // ResolveFutureSyncDate may replace it using the saved windows.
                    DateTime defaultEnd = DateTime.Now.AddMonths(SyncWindowSettings.Defaults.TransactionDeltaFutureMonths).Date;
                    endDate = ResolveFutureSyncDate(savedConfiguration.SyncWindows, "Transaction", true, defaultEnd);

                    FileLogger.AppendLog(businessID, userID, Constants.Transactions, Constants.LOCALDBSYNC, FileLogger.EventType.Information,
                        $"Full Sync range: {startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}", isUploadtoSQS: true, LogInLogFiles: true);
                }
                else
                {
                    // The non-delta end uses TransactionFullFutureMonths ahead of today, passed
                    // through the same resolver with false.
                    DateTime defaultEnd = DateTime.Now.AddMonths(SyncWindowSettings.Defaults.TransactionFullFutureMonths).Date;
                    endDate = ResolveFutureSyncDate(savedConfiguration.SyncWindows, "Transaction", false, defaultEnd);

                    FileLogger.AppendLog(businessID, userID, Constants.Transactions, Constants.LOCALDBSYNC, FileLogger.EventType.Information,
                        $"Regular Sync range: {startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}", isUploadtoSQS: true, LogInLogFiles: true);
                }

                int totalWindows = 0;
                string queryError = null;

                // The bound is inclusive, so a range whose start equals its end still runs one
                // window, and one that starts after its end runs none.
                while (startDate <= endDate)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // A window starting on 1 January ends on 30 June: AddMonths(6) gives 1 July,
                    // and AddDays(-1) steps back a day. The next start is then 1 July, so windows
                    // touch with no gap and no overlap.
                    DateTime sWindowEndDate = startDate.AddMonths(syncWindowMonths).AddDays(-1).Date;

                    // Clamps the last window so no query runs past the resolved end date.
                    if (sWindowEndDate > endDate)
                        sWindowEndDate = endDate;

                    // Counts only the windows entered, for the summary entry written after the
                    // loop.
                    totalWindows++;

                    // Get latest transactions
                    List<CRMTransaction> transactionData = integrationInterface.GetTransactions(startDate, sWindowEndDate);

                    // Get old transactions
                    List<CRMTransaction> localTransactions = localDb.GetTransactions(startDate, sWindowEndDate, out queryError);
                    // A local query error is logged here and also makes the check below skip the
                    // whole window, so nothing is uploaded for it.
                    if (!string.IsNullOrEmpty(queryError))
                    {
                        FileLogger.AppendLog(businessID, userID, Constants.Transactions, Constants.LOCALDBSYNC, FileLogger.EventType.Warning, Constants.DBFailedTransactions + queryError, isUploadtoSQS: true, LogInLogFiles: true);
                    }

                    // Changes are computed only when the remote fetch gave a list and the local
                    // query succeeded. An empty remote list still passes, so every local "o_l" row
                    // that IsTransactionMissing reports can end up in the delete set.
                    if (transactionData != null && string.IsNullOrEmpty(queryError))
                    {
                        // Build lookup dictionary for o_l transactions
                        var oldTransactionLookup = localTransactions?.Where(t => t.RData == "o_l")
                        .GroupBy(t => ExtractBaseTransactionNumber(t.sTransactionID))
                        .ToDictionary(g => g.Key, g => g.First().sTransactionID) ?? new Dictionary<string, string>();

                        // Filter and prepare transactions
                        var storedHashes = new HashSet<string>(localTransactions?.Select(o => o.GetRowHash()) ?? Enumerable.Empty<string>());
                        // A fetched row counts as new or changed when it is not void, its
                        // sTransactionNumber is not "0", and no local row has the same GetRowHash
                        // value. An unchanged row matches a stored hash and is left out; any field
                        // change that alters the hash puts it back in.
                        var newOrUpdated = transactionData
                            .Where(t => t.Status != "void" && t.sTransactionNumber != "0" && !storedHashes.Contains(t.GetRowHash()))
                            .ToList();

                        // Void rows are picked only when NeedsVoiding, checked against the local
                        // rows, returns true for their sTransactionID.
                        var voided = transactionData
                            .Where(t => t.Status == "void" && NeedsVoiding(t.sTransactionID, localTransactions))
                            .ToList();

                        // Only local rows whose RData is "o_l" can be deleted, and then only when
                        // IsTransactionMissing finds no match in the fetched list. A null local
                        // list gives an empty delete set.
                        var toBeDeleted = localTransactions?
                        .Where(t => t.RData == "o_l" && IsTransactionMissing(t.sTransactionID, transactionData))
                        .ToList() ?? new List<CRMTransaction>();

                        FileLogger.AppendLog(businessID, userID, Constants.Transactions,
                        Constants.LOCALDBSYNC, FileLogger.EventType.Information,
                        $"Window {startDate:yyyy-MM-dd} to {sWindowEndDate: yyyy-MM-dd} - " +
                        $"LatestFetch: {transactionData.Count}, " +
                        $"OldTransactions: {localTransactions?.Count ?? 0}" +
                        $", New: {newOrUpdated.Count}, Void: {voided.Count}, Delete: {toBeDeleted.Count}", isUploadtoSQS: true, LogInLogFiles: true);

                        // Within a window, deletes are uploaded and synced first, then voids, then
                        // creates. An exception rethrown by UploadChanges leaves the later calls
                        // and all later windows undone.
                        UploadChanges(toBeDeleted, Constants.DeleteTransaction, businessID);
                        UploadChanges(voided, Constants.VoidTransaction, businessID);
                        UploadChanges(newOrUpdated, Constants.CreateTransaction, businessID);
                    }
                    else
                    {
                        // This entry is also written when the local query failed, not only when
                        // the remote fetch returned null. After either branch, startDate moves to
                        // the day after the window end.
                        FileLogger.AppendLog(businessID, userID, Constants.Transactions, Constants.LOCALDBSYNC, FileLogger.EventType.Warning,
                            $"No data returned for window {startDate:yyyy-MM-dd} to {sWindowEndDate:yyyy-MM-dd}", isUploadtoSQS: true, LogInLogFiles: true);
                    }

                    // Move to NEXT WINDOW (consecutive, no gaps, no overlaps)
                    startDate = sWindowEndDate.AddDays(1).Date;
                }

                FileLogger.AppendLog(businessID, userID, Constants.Transactions, Constants.LOCALDBSYNC, FileLogger.EventType.Information, $"Total windows processed: {totalWindows}", isUploadtoSQS: true, LogInLogFiles: true);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged as a warning and rethrown, so the caller sees it and the
                // completion entry below is not written.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(),
                    SettingsData.crmBirdgeUser.UserID,
                    Constants.Transactions, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning,
                    Constants.CancelError, isUploadtoSQS: true, LogInLogFiles: true);
                throw;
            }
            catch (Exception ex)
            {
                // Any other error, including one rethrown by UploadChanges, ends the remaining
                // windows. The method then returns normally, after the completion entry below.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(),
                    SettingsData.crmBirdgeUser.UserID,
                    Constants.Transactions, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error,
                    ex.Message, isUploadtoSQS: true, LogInLogFiles: true);
            }

            // Reached after a full run or after a logged non-cancellation error, so a completion
            // entry alone does not mean every window was processed.
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(),
                SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(),
                Constants.Transactions, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information,
                Constants.SyncCompleted, isUploadtoSQS: true, LogInLogFiles: true);
        }

        /// <summary>
        /// Routes one change set by size: more than 1000 records go to BulkUpload, anything from 1
        /// to 1000 goes to DirectUpload. A null or empty list sends nothing.
        /// </summary>
        private void UploadChanges(List<CRMTransaction> transactionsToSend, string action, string businessID)
        {
            if (transactionsToSend == null || transactionsToSend.Count == 0)
                return;

            try
            {
                // Checked once per call, before any routing, so a cancel requested mid-window
                // stops at the next change set.
                cancellationToken.ThrowIfCancellationRequested();

                // The test is strict: exactly 1000 records still take the 50-record SQS path, and
                // 1001 switch to the file path.
                if (transactionsToSend.Count > 1000)
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Transactions, action, FileLogger.EventType.Information,
                        $"Total transactions countis {transactionsToSend.Count} so performing in smaller batches for {action}",
                        isUploadtoSQS: true, LogInLogFiles: true);
                    BulkUpload(transactionsToSend, action, businessID);
                }
                else
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Transactions, action, FileLogger.EventType.Information,
                        $"Transferring {transactionsToSend.Count} {action} transactions to AWS SQS",
                        isUploadtoSQS: true, LogInLogFiles: true);
                    DirectUpload(transactionsToSend, action, businessID);
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                    Constants.Transactions, action, FileLogger.EventType.Error,
                    $"{action} error: {ex.Message}", isUploadtoSQS: true, LogInLogFiles: true);
                // Errors are logged with the action name and rethrown, so SyncTransactions stops
                // the remaining windows. Both upload methods catch their own exceptions, so in
                // practice this mostly carries the cancellation thrown above.
                throw;
            }
        }

        /// <summary>
        /// Splits a large change set into chunks of at most crmBulkBatchSize records and uploads
        /// each chunk as its own file. Chunk failures are counted and summarized, not thrown, and
        /// any other exception is logged and swallowed.
        /// </summary>
        private void BulkUpload(List<CRMTransaction> transactionsToSend, string action, string businessID)
        {
            try
            {
                string locationID = savedBusiness.location.LocationID.ToStringOrDefault();
                // Within this method, any set of 10000 or fewer goes out as one file;
                // UploadChanges only calls here above 1000 records.
                int crmBulkBatchSize = 10000;

                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.Transactions, action, FileLogger.EventType.Information,
                    $"Starting processing with {transactionsToSend.Count} transactions", isUploadtoSQS: true, LogInLogFiles: true);

                // If data is large, split into chunks
                if (transactionsToSend.Count > crmBulkBatchSize)
                {
                    // For 25000 records, 25000 / 10000 = 2.5, which rounds up to 3 chunks.
                    int totalChunks = (int)Math.Ceiling((double)transactionsToSend.Count / crmBulkBatchSize);
                    
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.Transactions, action, FileLogger.EventType.Information,
                        $"Total transactions {transactionsToSend.Count} split into {totalChunks} chunks of {crmBulkBatchSize} records each", isUploadtoSQS: true, LogInLogFiles: true);

                    // Track for summary
                    int successBatches = 0;
                    int failedBatches = 0;
                    List<string> failedBatchNumbers = new List<string>();

                    int i = 0;
                    while (i < transactionsToSend.Count)
                    {
                        // Derives the chunk number from the offset: 0, 10000 and 20000 give chunks
                        // 1, 2 and 3. It is passed to UploadBatchFile for the file name and logs.
                        int chunkNumber = (i / crmBulkBatchSize) + 1;
                        List<CRMTransaction> chunkTransactions = transactionsToSend
                            .Skip(i)
                            .Take(crmBulkBatchSize)
                            .ToList();

                        try
                        {
                            // A false return and a thrown exception are both counted as a failed
                            // chunk, and the loop goes on to the next chunk either way.
                            bool batchSuccess = UploadBatchFile(chunkTransactions, action, businessID, locationID, chunkNumber, totalChunks);
                            if (batchSuccess)
                            {
                                successBatches++;
                            }
                            else
                            {
                                failedBatches++;
                                failedBatchNumbers.Add($"Batch {chunkNumber}");
                            }
                        }
                        catch (Exception batchEx)
                        {
                            failedBatches++;
                            failedBatchNumbers.Add($"Batch {chunkNumber}");
                            FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                                Constants.Transactions, $"Batch {chunkNumber}", FileLogger.EventType.Error,
                                $"Batch {chunkNumber}/{totalChunks}: Failed with error: {batchEx.Message}", isUploadtoSQS: true, LogInLogFiles: true);
                        }
                        
                        // Small delay between batches to avoid AWS throttling
                        if (chunkNumber < totalChunks)
                        {
                            // The 100 ms pause runs only between chunks, never after the last one,
                            // so 3 chunks add two pauses.
                            System.Threading.Thread.Sleep(100);
                        }
                        
                        i += crmBulkBatchSize;
                    }
                    
                    // Final summary
                    string summaryMessage = $"Summary: {transactionsToSend.Count} total, {totalChunks} chunks, {successBatches} success, {failedBatches} failed";
                    // Failed chunk numbers are listed only when at least one failed, for example
                    // ", Failed: Batch 2".
                    if (failedBatchNumbers.Count > 0)
                    {
                        summaryMessage += $", Failed: {string.Join(", ", failedBatchNumbers)}";
                    }
                    
                    // The summary is logged as a warning if any chunk failed and as information
                    // otherwise.
                    AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Transactions, action, failedBatches > 0 ? FileLogger.EventType.Warning : FileLogger.EventType.Information,
                        summaryMessage, isUploadtoSQS: true, LogInLogFiles: true);
                }
                else
                {
                    // The single-chunk path ignores UploadBatchFile's result, so a failure here
                    // shows up only in that method's own log entries, not in a summary.
                    AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Transactions, action, FileLogger.EventType.Information,
                        $"Total transactions is {transactionsToSend.Count}, no splitting needed, sending directly", isUploadtoSQS: true, LogInLogFiles: true);
                    
                    // Send all transactions as a single chunk when no splitting needed
                    UploadBatchFile(transactionsToSend, action, businessID, locationID, 1, 1);
                }
               
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-chunk handling. They are logged only, so
                // UploadChanges does not rethrow them.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                    Constants.Transactions, action, FileLogger.EventType.Error,
                    $"Error transferring transactions: {ex.Message}", isUploadtoSQS: true, LogInLogFiles: true);
            }
        }

        // Exports one chunk to a file, uploads it compressed and encrypted to AWS and syncs the local database
        private bool UploadBatchFile(List<CRMTransaction> chunkTransactions, string action, string businessID, string locationID, int chunkNumber, int totalChunks)
        {
            // Create unique filename for each chunk with batch numbering and unique ID
            string chunkID = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The timestamp has only second resolution, so two chunks made in the same second are
            // kept apart by the random 8-character chunkID.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

            // With more than one chunk, the name comes from the CSVBulkTransaction format with
            // chunk number and total. A single chunk gets location, action, timestamp and chunkID
            // joined by underscores.
            string fileName = totalChunks > 1
                ? string.Format(Constants.CSVBulkTransaction, locationID, action, timestamp, chunkNumber, totalChunks, chunkID)
                : locationID + "_" + action + "_" + timestamp + "_" + chunkID + ".csv";

            // Both working files sit in appDirectory. The compressed file keeps the base name and
            // swaps the extension for ExtensionZIP.
            string serverChunkedPath = System.IO.Path.Combine(appDirectory, fileName);
            string compressedFilePath = System.IO.Path.Combine(appDirectory, System.IO.Path.GetFileNameWithoutExtension(fileName) + Constants.ExtensionZIP);

            try
            {
                AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Information,
                    $"Batch {chunkNumber}/{totalChunks}: {chunkTransactions.Count} records, File: {fileName}", isUploadtoSQS: true, LogInLogFiles: true);

                // Write CSV file
                if (!Utility.JsonFileWriter.WriteToJsonFile(chunkTransactions, serverChunkedPath, out string writeError))
                {
                    // Stops before compression, returning false. The finally block below still
                    // deletes whatever was written.
                    AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Error,
                        $"Batch {chunkNumber}: CSV write failed: {writeError}", isUploadtoSQS: true, LogInLogFiles: true);
                    return false;
                }

                AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Information,
                    $"Batch {chunkNumber}: CSV exported successfully: {writeError}", isUploadtoSQS: true, LogInLogFiles: true);

                // Compress and encrypt file
                bool isCompressed = false;
                string processError;
                // The key is derived from businessID and locationID and held in a SecureString
                // disposed by the using block. The plain copy exists only for the
                // CompressAndEncryptFile call.
                using (SecureString encryptionKey = BuildSecureCredential(businessID, locationID))
                {
                    string plainKey = SecureStringToPlainText(encryptionKey);
                    try
                    {
                        isCompressed = ZipEncryptionHelper.CompressAndEncryptFile(serverChunkedPath, compressedFilePath, plainKey, out processError);
                    }
                    finally
                    {
                        // The finally clause runs even if compression throws, so the plain key is
                        // always passed to WipeString by ref after use.
                        if (plainKey != null)
                        {
                            WipeString(ref plainKey);
                        }
                    }
                }

                // processError is assigned only by the out parameter above, so it holds the
                // helper's message on this path.
                if (!isCompressed)
                {
                    AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Error,
                        $"Batch {chunkNumber}: Compression/encryption failed: {processError}", isUploadtoSQS: true, LogInLogFiles: true);
                    return false;
                }

                AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Information,
                    $"Batch {chunkNumber}: File compressed and encrypted successfully: {processError}", isUploadtoSQS: true, LogInLogFiles: true);

                // AWS Upload
                S3LogUploader s3Uploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                // Only the file name is kept; below it is prefixed with businessID and locationID,
                // joined by FileUploadSeparator, to form the name sent in the SQS message.
                string fileNameOnly = System.IO.Path.GetFileName(compressedFilePath);

                // Upload compressed file
                if (!s3Uploader.UploadDataFileonAmazon(businessID, locationID, compressedFilePath, out string s3UploadError))
                {
                    // An S3 failure returns before any SQS notice, so the server is told of no
                    // file that was not uploaded.
                    AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Error,
                        $"Batch {chunkNumber}: AWS S3 upload failed: {s3UploadError}", isUploadtoSQS: true, LogInLogFiles: true);
                    return false;
                }

                // Construct the complete file name for AWS
                string compressedFileName = businessID + Constants.FileUploadSeparator + locationID + Constants.FileUploadSeparator + fileNameOnly;

                // Create upload model for AWS
                CRMUploadModel csvTransaction = new CRMUploadModel()
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = businessID,
                    LocationID = locationID,
                    Action = action,
                    HardwareID = string.Empty,
                    FileName = compressedFileName,
                    ObjectString = string.Empty,
                    TableName = Constants.Transactions,
                    IsBulk = true,
                    RecordCount = chunkTransactions.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                // Send notification to SQS
                if (!sqsHandler.SendDataToServerUsingSQSMultipleObject(
                    businessID,
                    AmazonSQSHandler.SQSObjectType.CRMUploadData,
                    new List<object> { csvTransaction }))
                {
                    // The file is on S3 at this point, but the local database is left unsynced and
                    // the chunk counts as failed.
                    AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Error,
                        $"Batch {chunkNumber}: Failed to send SQS notification", isUploadtoSQS: true, LogInLogFiles: true);
                    return false;
                }

                // DB Sync immediately
                var dbSyncStopwatch = System.Diagnostics.Stopwatch.StartNew();

                // The local sync receives the raw chunk and the action directly, unlike
                // DirectUpload, which syncs each encrypted upload model.
                bool dbSyncSuccess = localDb.BulkLocalDataSync<CRMTransaction>(
                    chunkTransactions,
                    action,
                    Constants.Transactions,
                    out string dbSyncError);

                // The stopwatch covers only the local database sync, and its time is logged on
                // success.
                dbSyncStopwatch.Stop();
                
                if (dbSyncSuccess)
                {
                    AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Information,
                        $"Batch {chunkNumber}/{totalChunks}: Local DB updated successfully. RecordCount={chunkTransactions.Count}, ElapsedMs={dbSyncStopwatch.ElapsedMilliseconds}", isUploadtoSQS: true, LogInLogFiles: true);
                    return true;
                }

                // Once S3 and SQS have succeeded, a local sync failure is only a warning. The
                // method still returns true, so BulkUpload counts the chunk as successful.
                AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Warning,
                    $"Batch {chunkNumber}: Local DB update FAILED. TransmissionCompleted=True, LocalDBUpdated=False, error={dbSyncError}", isUploadtoSQS: true, LogInLogFiles: true);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above returns false, which BulkUpload counts as a
                // failed chunk.
                AppLogger.FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.LOCALDBSYNC, $"Batch {chunkNumber}", FileLogger.EventType.Error,
                    $"Batch {chunkNumber}: AWS upload error: {ex.Message}", isUploadtoSQS: true, LogInLogFiles: true);
                return false;
            }
            finally
            {
                try
                {
                    // Both the exported file and the compressed file are removed on every path,
                    // success or failure. Errors while deleting are ignored so they cannot replace
                    // the method's return value.
                    if (System.IO.File.Exists(serverChunkedPath)) System.IO.File.Delete(serverChunkedPath);
                    if (System.IO.File.Exists(compressedFilePath)) System.IO.File.Delete(compressedFilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Sends transactions to the server in batches and syncs them into the local database
        /// </summary>
        private void DirectUpload(List<CRMTransaction> transactionsToSend, string action, string businessID)
        {
            // Shared across the sync loop; each LocalDataSync call sets it again through its out
            // parameter before it is checked.
            string syncError = null;
            try
            {
                List<CRMUploadModel> tempCrmTransactionList = new List<CRMUploadModel>();

                // Same batching as for appointments: 1000 transactions give 20 messages of 50, and
                // 75 give two, of 50 and 25.
                int bulkBatchSize = 50;
                int i = 0;

                while (i < transactionsToSend.Count)
                {
                    List<CRMTransaction> batchTransactions = transactionsToSend.Skip(i).Take(bulkBatchSize).ToList();

                    // Each batch is serialized to JSON and encrypted into ObjectString.
                    // RecordCount carries the batch size and every model gets its own UploadID.
                    // Unlike UploadBatchFile, no file name or compression flags are set.
                    CRMUploadModel crmTransaction = new CRMUploadModel()
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = businessID,
                        LocationID = savedBusiness.location.LocationID.ToStringOrDefault(),
                        Action = action,
                        HardwareID = string.Empty,
                        ObjectString = DataModels.StringHelper.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(batchTransactions)),
                        TableName = Constants.Transactions,
                        IsBulk = true,
                        RecordCount = batchTransactions.Count
                    };
                    tempCrmTransactionList.Add(crmTransaction);
                    i += bulkBatchSize;
                }

                // All messages go out in one call, and its single result decides whether any local
                // sync happens.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(
                    businessID,
                    AmazonSQSHandler.SQSObjectType.CRMUploadData,
                    tempCrmTransactionList.Cast<object>().ToList()))
                {
                    foreach (CRMUploadModel crmTransaction in tempCrmTransactionList)
                    {
                        // The encrypted upload model, not the raw transactions, is passed to the
                        // local sync, once per batch. A failure is logged as a warning and the
                        // loop continues.
                        localDb.LocalDataSync(crmTransaction, out syncError);
                        if (!string.IsNullOrEmpty(syncError))
                        {
                            FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                                Constants.Transactions, Constants.LOCALDBSYNC,
                                FileLogger.EventType.Warning, syncError, isUploadtoSQS: true, LogInLogFiles: true);
                        }
                    }

                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Transactions, action, FileLogger.EventType.Information,
                        $"Successfully transferred {transactionsToSend.Count} transactions in {tempCrmTransactionList.Count} messages",
                        isUploadtoSQS: true, LogInLogFiles: true);
                }
                else
                {
                    // When the send fails, nothing is synced locally and only this error entry is
                    // written.
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        Constants.Transactions, action, FileLogger.EventType.Error,
                        $"Failed to transfer {transactionsToSend.Count} transactions",
                        isUploadtoSQS: true, LogInLogFiles: true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so UploadChanges sees a normal return and
                // does not rethrow.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                    Constants.Transactions, action, FileLogger.EventType.Error,
                    ex.Message, isUploadtoSQS: true, LogInLogFiles: true);
            }
        }
        #endregion
    }
}
