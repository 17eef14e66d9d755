/*
 * Keeps three kinds of master data (definitions, adjustment types and receivable entries) in step
 * between the integration source and the local database, and pushes each difference to the server
 * over SQS. Each Sync method resolves the business ID, then fetches the external and local lists.
 * It then splits them by OriginalID into delete, update and insert sets and hands each set to a
 * matching ProcessDataSegment method. Those methods send first and only update the local database
 * after the SQS send reports success. Receivables above 1000 records go as one compressed,
 * encrypted file uploaded to S3 and referenced by a single queue message. Smaller sets go as
 * encrypted JSON batches of 50.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Utility;
using DataModels.CRMModels;
using DataModels;
using AppLogger;
using System.Security;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Mirrors the external definitions list into the server and local database, acting only on
        /// differences found by OriginalID and DataHash.
        /// </summary>
        private void SyncDefinitions()
        {

            // The start and end entries bracket the run in the log, using the bridge location and
            // user rather than the resolved business.
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.recordProcessingStart, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, Strings.prefixProcessDefinitions);

            try
            {
                // The check sits inside the try, but the catch filter lets
                // OperationCanceledException escape, so a cancelled run skips the end log below.
                cancellationToken.ThrowIfCancellationRequested();

                // When the saved business has no ID, the ID from the settings business is used
                // instead; every upload model in this run carries the result.
                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                string userID = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);
                //Fetch list from integration source
                var externalDefinitions = this.integrationInterface.GetDefinitions();

                //Fetch list from db
                var localDefinitions = localDb.GetDefinitions(out string errMsg);
                //Compare & perfform action 
                if (externalDefinitions != null && externalDefinitions.Count > 0 && string.IsNullOrEmpty(errMsg))
                {
                    // The local list is keyed by OriginalID, so two local rows sharing an
                    // OriginalID make ToDictionary throw; the catch below then logs it and no
                    // segment is processed.
                    var localDict = localDefinitions.ToDictionary(e => e.OriginalID, d => d.DataHash);
                    // For example, with local {A:h1, B:h2} and external {A:h1, B:h3, C:h4}, C is
                    // inserted, B is updated because its hash changed, A is left alone and nothing
                    // is deleted.
                    var toInsert = externalDefinitions.Where(e => !localDict.ContainsKey(e.OriginalID)).ToList();
                    var toUpdate = externalDefinitions.Where(e => localDict.ContainsKey(e.OriginalID) && localDict[e.OriginalID] != e.DataHash).ToList();
                    // A local row is deleted only when no external row has its OriginalID; this
                    // scans the external list once per local row.
                    var toDelete = localDefinitions.Where(l => !externalDefinitions.Any(e => l.OriginalID == e.OriginalID)).ToList();
                    // Deletes go first, then updates, then inserts. Each call has its own
                    // try/catch, so a failure in one set is logged and the later sets still run.
                    ProcessDataSegment(toDelete, Strings.actionDelete,businessID);
                    ProcessDataSegment(toUpdate, Strings.actionUpdate,businessID);
                    ProcessDataSegment(toInsert, Strings.actionInsert,businessID);

                }
                else
                {
                    // A null or empty external list, or a local read error, changes nothing, so
                    // local rows are never deleted just because the source returned nothing.
                    FileLogger.AppendLog(businessID, userID, Strings.recordProcessingEnd, Strings.prefixProcessDefinitions, FileLogger.EventType.Error, Strings.suffixNoCRMDefinitions);
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Any error other than cancellation is logged here and swallowed, so the caller
                // continues with its next step.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingEnd, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }

            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.recordProcessingStart, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, Strings.prefixProcessDefinitionsEnd);
        }

        /// <summary>
        /// Turns each definition into its own non-bulk upload model and sends the whole list in one
        /// SQS call. Each model is applied to the local database only if that call returns true.
        /// </summary>
        private void ProcessDataSegment(List<CRMDefinition> dataSegment, string _action,string _businessID)
        {
            // Return if there's nothing to do
            if (dataSegment == null || dataSegment.Count == 0)
            {
                // A null or empty set does nothing: no send, no local change and no log entry.
                return;
            }

            // Prepare Payload Data to send Over SQS Queue
            List<CRMUploadModel> uploadModel;
            string _errormessage = null;
            try
            {
                // There is one model per record, and ObjectString and RecordCount are copied
                // straight from the definition. The location is the dummy-record constant because
                // definitions are not tied to a location.
                uploadModel = dataSegment.Select(segment => new CRMUploadModel
                {
                    UploadID = "ArGaurd",
                    BusinessID = _businessID,
                    LocationID = Strings.dummyRecord,
                    Action = _action,
                    HardwareID = Strings.empty,
                    ObjectString = segment.ObjectString,
                    TableName = Strings.tableDefinitions,
                    IsBulk = false,
                    RecordCount = segment.Length
                }).ToList();
                // All models go in a single call, so the send either succeeds or fails for the
                // whole segment. On failure the local database is left unchanged and the same
                // differences show up again on the next run.
                if (this.sqsHandler.SendDataToServerUsingSQSMultipleObject(_businessID, AmazonSQSHandler.SQSObjectType.SQSObjectType_MasterData, uploadModel.Cast<object>().ToList()))
                {
                    //process Local data
                    foreach (CRMUploadModel model in uploadModel)
                    {
                        // Each model is synced locally on its own, and the out message is
                        // overwritten per model, so a failure is logged as a warning for that
                        // model only and the loop goes on.
                        localDb.LocalDataSync(model, out _errormessage);
                        if (!string.IsNullOrEmpty(_errormessage))
                        {
                            FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.messagebusWrite, _action, FileLogger.EventType.Warning, _errormessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the DataBridge category and not rethrown, so
                // SyncDefinitions still moves on to the next action set.
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.messagebusWrite, _action, FileLogger.EventType.Error, Strings.suffixFailedToUpdateDataBridge + ex.Message, true, isUploadtoSQS: false, FileLogger.LogCategory.DataBridge);
            }
        }
        /// <summary>
        /// Works the same way as SyncDefinitions for adjustment types: the lists are compared by
        /// OriginalID and DataHash, and deletes, updates and inserts are sent in that order.
        /// </summary>
        private void SyncAdjustmentTypes()
        {




            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.recordProcessingStart, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, Strings.prefixProcessAdjTypes);

            try
            {

                // Cancellation raised here passes through the filtered catch below, so the
                // end-of-run log entry is skipped.
                cancellationToken.ThrowIfCancellationRequested();
                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }
                
                string userID = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);

                //Fetch list from integration source
                var externalTypes = this.integrationInterface.GetAdjustmentTypes();

                //Fetch list from db
                var localTypes = localDb.GetAdjustmentTypes(out string errMsg);
                //Compare & perfform action 
                if (externalTypes != null && externalTypes.Count > 0 && string.IsNullOrEmpty(errMsg))
                {
                    // A duplicate OriginalID among local adjustment types makes ToDictionary
                    // throw, and the catch logs it before any segment is sent.
                    var localDict = localTypes.ToDictionary(e => e.OriginalID, d => d.DataHash);
                    var toInsert = externalTypes.Where(e => !localDict.ContainsKey(e.OriginalID)).ToList();
                    var toUpdate = externalTypes.Where(e => localDict.ContainsKey(e.OriginalID) && localDict[e.OriginalID] != e.DataHash).ToList();
                    var toDelete = localTypes.Where(l => !externalTypes.Any(e => l.OriginalID == e.OriginalID)).ToList();
                    // Each action set is sent and synced independently, so an error while deleting
                    // does not stop the updates or the inserts.
                    this.ProcessDataSegmentForAdjTypes(toDelete, Strings.actionDelete,businessID);
                    this.ProcessDataSegmentForAdjTypes(toUpdate, Strings.actionUpdate,businessID);
                    this.ProcessDataSegmentForAdjTypes(toInsert, Strings.actionInsert,businessID);

                }
                else
                {
                    // An empty or null external list, or a local read error, leaves the local
                    // table unchanged.
                    FileLogger.AppendLog(businessID, userID, Strings.recordProcessingEnd, Strings.prefixProcessTransactions, FileLogger.EventType.Error, Strings.suffixNoCRMTransactions);
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingEnd, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }

            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.recordProcessingStart, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, Strings.prefixProcessAdjustmentTypeEnd);
        }
        /// <summary>
        /// Builds one non-bulk model per adjustment type, sends them all in one SQS call and, on
        /// success, applies each one to the local database.
        /// </summary>
        private void ProcessDataSegmentForAdjTypes(List<CRMAdjustmentType> dataSegment, string _Action,string _businessID)
        {
            // Return if there's nothing to do
            if (dataSegment == null || dataSegment.Count == 0)
            {
                return;
            }

            // Prepare Payload Data to send Over SQS Queue
            List<CRMUploadModel> uploadModel;
            string _errormessage = null;
            try
            {
                // The models match the definitions path apart from the table name, so the server
                // tells the two record kinds apart by TableName.
                uploadModel = dataSegment.Select(segment => new CRMUploadModel
                {
                    UploadID = "ArGaurd",
                    BusinessID = _businessID,
                    LocationID = Strings.dummyRecord,
                    Action = _Action,
                    HardwareID = Strings.empty,
                    ObjectString = segment.ObjectString,
                    TableName = Strings.tableAdjustmentType,
                    IsBulk = false,
                    RecordCount = segment.Length
                }).ToList();
                if (this.sqsHandler.SendDataToServerUsingSQSMultipleObject(_businessID,
                        AmazonSQSHandler.SQSObjectType.SQSObjectType_MasterData, uploadModel.Cast<object>().ToList()))
                {
                    //process Local data
                    foreach (CRMUploadModel model in uploadModel)
                    {
                        // The out message from each local sync is overwritten on every pass and is
                        // not checked here, so only exceptions reach the log.
                        localDb.LocalDataSync(model, out _errormessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller keeps going with its
                // remaining action sets.
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.messagebusWrite, _Action, FileLogger.EventType.Error, ex.Message, true, isUploadtoSQS: false, FileLogger.LogCategory.DataBridge);
            }
        }
        /// <summary>
        /// Syncs receivable entries by inserting new ones and deleting missing ones. Unlike the
        /// other two syncs it builds no update set, so an entry whose hash changed but whose
        /// OriginalID still exists is left as it is.
        /// </summary>
        private void SyncReceivables()
        {
            // Cancellation is checked before the start log, so a run cancelled this early writes
            // no log entries at all.
            cancellationToken.ThrowIfCancellationRequested();


            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.recordProcessingStart, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, Strings.prefixProcessArEntries);

            try
            {

                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                string userID = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);
                FileLogger.AppendLog(businessID,userID,Strings.recordProcessingStart,Strings.suffixARGetRequest,FileLogger.EventType.Information, Strings.suffixARGetRequestInitiate);

                //Fetch list from integration source
                var externalEntries = this.integrationInterface.GetARData();


                //Fetch list from db
                var localEntries = localDb.GetAccountReceivables(out string errMsg);
                //Compare & perfform action 
                if (externalEntries != null && externalEntries.Count > 0 && string.IsNullOrEmpty(errMsg))
                {

                    // Local entries are keyed by OriginalID; a duplicate key throws and ends up in
                    // the general catch below.
                    var localDict = localEntries.ToDictionary(e => e.OriginalID, d => d.DataHash);
                    var toInsert = externalEntries.Where(e => !localDict.ContainsKey(e.OriginalID)).ToList();
                    // For example, with local IDs {1,2,3} and external IDs {2,3,4}, the code
                    // inserts 4 and deletes 1, giving a total of 2.
                    var toDelete = localEntries.Where(l => !externalEntries.Any(e => l.OriginalID == e.OriginalID)).ToList();
                    // The total is used both for the summary log and to decide whether any
                    // processing is needed.
                    var totalcount = toInsert.Count + toDelete.Count;

                    FileLogger.AppendLog(businessID, userID, Strings.recordProcessingStart, Strings.suffixARGetRequest, FileLogger.EventType.Information, string.Format(Strings.suffixARGetRequestReceived, totalcount,toInsert.Count,toDelete.Count));
                    if (totalcount > 0)
                    {
                        // Deletes are sent before inserts. Unlike the other processors,
                        // ProcessDataSegmentForAREntries rethrows, so a failed delete skips the
                        // inserts and lands in the catch below.
                        this.ProcessDataSegmentForAREntries(toDelete, Strings.actionDelete,businessID);
                        this.ProcessDataSegmentForAREntries(toInsert, Strings.actionInsert,businessID);
                        FileLogger.AppendLog(businessID, userID, Strings.recordProcessingStart, Strings.suffixARGetRequest, FileLogger.EventType.Information, string.Format(Strings.suffixARDataProcessing, totalcount));
                    }
                    else //Identical Data found
                    {
                        // A total of zero means both sides hold the same set of IDs, so only a
                        // summary entry is written.
                        FileLogger.AppendLog(businessID, userID, Strings.recordProcessingStart, Strings.suffixARGetRequest, FileLogger.EventType.Information, Strings.suffixARTransactionsSummary);
                    }
                }
                else
                {
                    // An empty or null external list, or a local read error, deletes nothing
                    // locally and only logs the zero count.
                    FileLogger.AppendLog(businessID, userID, Strings.recordProcessingStart, Strings.suffixARGetRequest, FileLogger.EventType.Information, Strings.suffixARExternalZeroCount);
                }
                // This end entry is written only when no exception occurred, because it sits
                // inside the try.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Strings.recordProcessingStart, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, Strings.prefixProcessTransactionsEnd);

            }
            catch (OperationCanceledException)
            {
                // Cancellation, including a cancellation rethrown by the segment processor, is
                // logged as a warning and passed up to the caller.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingStart, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, Strings.operationCancelled);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including one rethrown from a segment, is logged here and not
                // passed on.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingEnd, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
        }
        /// <summary>
        /// Picks the transport by size: more than 1000 entries go through the compressed file path,
        /// and 1000 or fewer go as JSON batches.
        /// </summary>
        private void ProcessDataSegmentForAREntries(List<CRMAccountReceivable> dataSegment, string _Action, string _businessID)
        {
            // Return if there's nothing to do
            if (dataSegment == null || dataSegment.Count == 0)
            {
                // An empty set returns before the cancellation check and without logging.
                return;
            }
            try
            {
                // This is checked once per action set, so a cancellation between the delete and
                // insert calls stops the inserts.
                cancellationToken.ThrowIfCancellationRequested();

                // Check if dataset is large enough to warrant ZIP compression
                if (dataSegment.Count > 1000)
                {
                    // Use ZIP compression for large datasets
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingStart, _Action, FileLogger.EventType.Information, string.Format(Strings.messageLargeDataCompression, _Action, dataSegment.Count));
                    // A set of exactly 1000 takes the JSON path; 1001 or more comes here.
                    ProcessARWithZipCompression(dataSegment, _Action, _businessID);
                }
                else
                {
                    // Use encrypted JSON batches for smaller datasets
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingStart, _Action, FileLogger.EventType.Information, string.Format(Strings.messageStandardProcessing, _Action, dataSegment.Count));
                    // With the 50-record batch size, the largest set on this path, 1000 records,
                    // becomes 20 messages.
                    ProcessARWithStandardJSON(dataSegment, _Action, _businessID);
                }
            }
            catch (Exception ex)
            {
                // Both helpers catch their own exceptions, so this mainly catches the cancellation
                // check and log failures. It logs them and rethrows so SyncReceivables can tell
                // cancellation apart.
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingStart, _Action, FileLogger.EventType.Error, _Action + Strings.messageMessagingException + ex.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Process AR entries using ZIP compression with encryption for large datasets
        /// </summary>
        private void ProcessARWithZipCompression(List<CRMAccountReceivable> dataSegment, string _Action, string _businessID)
        {
            // These start empty so the finally block can run safely even when the failure happens
            // before the paths are set.
            string tempDataFile = string.Empty;
            string tempZipFile = string.Empty;

            // The steps run in a fixed order: write the file, compress and encrypt, upload to S3,
            // send the queue message, then sync locally. A failure at any step logs and returns,
            // so the local database changes only after the server has been told.
            try
            {
                // Create temporary data file
                string LocationID = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);
                // The timestamp and the first 8 characters of a new GUID make the file name unique
                // across runs and actions at the same location.
                string timestamp = DateTime.Now.ToString(Strings.filenameDateFormat);
                string guid = Guid.NewGuid().ToString(Strings.guidFormat).Substring(0, 8);
                string dataFileName = LocationID + Strings.filenameSeparator + _Action + Strings.filenameSeparator + timestamp + Strings.filenameSeparator + guid + Strings.jsonExtension;
                // Both temporary files live in the application directory and share the same base
                // name, differing only in extension.
                tempDataFile = Path.Combine(appDirectory, dataFileName);
                tempZipFile = Path.Combine(appDirectory, Path.GetFileNameWithoutExtension(dataFileName) + Strings.zipExtension);

                // Write data to temporary file
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Information, string.Format(Strings.messageCreatingDataFile, dataSegment.Count, dataFileName));
                // The records are written to disk as JSON before compression; if the write fails,
                // the method stops before creating any key or making any network call.
                if (!JsonFileWriter.WriteToJsonFile(dataSegment, tempDataFile, out string writeError))
                {
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Error, Strings.messageDataFileWriteFailed + writeError);
                    return;
                }
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Information, Strings.messageDataFileWritten + writeError);

                // Compress and encrypt
                bool compressionSuccess = false;
                string compressError;
                // The archive key is built from the business and location IDs, so the receiving
                // side can rebuild it from the same values.
                SecureString key = BuildSecureCredential(_businessID, LocationID);
                try
                {
                    // The plain-text password exists only inside this inner try, and its finally
                    // wipes it whether compression succeeds or throws.
                    string password = null;
                    try
                    {
                        password = SecureStringToPlainText(key);
                        compressionSuccess = ZipEncryptionHelper.CompressAndEncryptFile(tempDataFile, tempZipFile, password, out compressError);
                    }
                    finally
                    {
                        if (password != null)
                        {
                            WipeString(ref password);
                            password = null;
                        }
                    }
                }
                finally
                {
                    // The secure credential is disposed after the plain-text copy has been wiped,
                    // even if conversion or compression throws.
                    if (key != null)
                        key.Dispose();
                }
                // When compression fails, nothing has been uploaded or sent yet, so returning
                // leaves both the server and the local database unchanged.
                if (!compressionSuccess)
                {
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Error, Strings.messageCompressionFailed + compressError);
                    return;
                }
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Information, Strings.messageCompressionCompleted + compressError);

                //add file in S3 bucket first
                S3LogUploader s3Uploader = new S3LogUploader(this.awsAccessKey, this.awsSecretKey);
                // The S3 object name is the zip file name; it is combined below with the business
                // and location IDs to form the path the queue message refers to.
                string s3Key = Path.GetFileName(tempZipFile);
                // The file must be in S3 before the queue message is sent, so that the server can
                // fetch it when the message is handled.
                if (!s3Uploader.UploadDataFileonAmazon(_businessID, LocationID, tempZipFile, out string uploadmessage))
                {
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Error, Strings.s3UploadFailed + uploadmessage);
                    return;
                }


                // For example, business B1, location L1 and file name F.zip give the path B1, then
                // L1, then F.zip, joined by the path separator constant.
                string folderFileName = _businessID + Strings.pathSeparator + LocationID + Strings.pathSeparator + s3Key;
                //create upload model
                var uploadModel = new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = _businessID,
                    LocationID = LocationID,
                    Action = _Action,
                    HardwareID = string.Empty,
                    FileName = folderFileName,
                    ObjectString = string.Empty,
                    TableName = Strings.tableAR,
                    IsBulk = true,
                    RecordCount = dataSegment.Count,
                    IsCompressed =true,
                    IsEncrypted =true,
                };


                // A single message stands for the whole set, flagged as bulk, compressed and
                // encrypted, with the record count set to the full segment size.
                if (!this.sqsHandler.SendDataToServerUsingSQSMultipleObject(_businessID,
                        AmazonSQSHandler.SQSObjectType.SQSObjectType_MasterData, new List<object> { uploadModel }))
                {
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Error, Strings.sqsSendFailed);
                    // If the send fails, the file stays in S3 but the local database is not
                    // updated, so the same differences are found again on the next run.
                    return;
                }

                // Update local database
                Stopwatch dbProcessingWatch = Stopwatch.StartNew();
                // The whole segment is applied locally in one bulk call, and the stopwatch times
                // only this database step.
                bool syncSuccess = localDb.BulkLocalDataSync(dataSegment, _Action, Strings.tableAR, out string syncError);
                dbProcessingWatch.Stop();

                if (syncSuccess)
                {
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Information, string.Format(Strings.messageZipProcessingCompleted, dataSegment.Count, dbProcessingWatch.ElapsedMilliseconds));
                }
                else
                {
                    // A local sync failure is only a warning, because the server has already
                    // accepted the message.
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Warning, Strings.messageLocalSyncFailed + syncError);
                }
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed here, so the caller's rethrow path never
                // sees them; the finally block still runs.
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.messageFileProcessing, _Action, FileLogger.EventType.Error, Strings.messageZipCompressionFailed + ex.Message);
                return;
            }
            finally
            {
                // Clean up temporary files
                try
                {
                    // The temporary files are deleted on every exit path, including early returns.
                    // Errors while deleting are ignored so that they never hide the outcome logged
                    // above.
                    if (File.Exists(tempDataFile))
                        File.Delete(tempDataFile);
                    if (File.Exists(tempZipFile))
                        File.Delete(tempZipFile);
                }
                catch { /* ignore cleanup errors */ }
            }
        }

        /// <summary>
        /// Process AR entries as encrypted JSON batches for smaller datasets
        /// </summary>
        private void ProcessARWithStandardJSON(List<CRMAccountReceivable> dataSegment, string _Action, string _businessID)
        {
            // One out message variable is reused for every model's local sync and is overwritten
            // on each pass.
            string _errormessage = null;
            try
            {
                // Prepare upload models with 50 records per model
                var uploadModels = new List<CRMUploadModel>();
                // For example, 120 records give i = 0, 50 and 100, which yields batches of 50, 50
                // and 20 and three upload models.
                var batchSize = 50;

                for (int i = 0; i < dataSegment.Count; i += batchSize)
                {
                    // Skip and Take clamp at the end of the list, so the last batch simply holds
                    // whatever records remain.
                    var batch = dataSegment.Skip(i).Take(batchSize).ToList();

                    // Each batch is serialized with Newtonsoft.Json and encrypted into
                    // ObjectString, and RecordCount holds that batch's own size rather than the
                    // segment total.
                    var uploadModel = new CRMUploadModel
                    {
                        UploadID = Guid.NewGuid().ToString(),
                        BusinessID = _businessID,
                        LocationID = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty),
                        Action = _Action,
                        HardwareID = string.Empty,
                        ObjectString = DataModels.StringHelper.EncryptString(Newtonsoft.Json.JsonConvert.SerializeObject(batch)),
                        TableName = Strings.tableAR,
                        IsBulk = true,
                        RecordCount = batch.Count
                    };

                    // All models are collected first so that the whole segment goes to SQS in one
                    // call.
                    uploadModels.Add(uploadModel);

                }

                // Send to SQS queue
                if (this.sqsHandler.SendDataToServerUsingSQSMultipleObject(_businessID,
                        AmazonSQSHandler.SQSObjectType.SQSObjectType_MasterData, uploadModels.Cast<object>().ToList()))
                {
                    //process Local data
                    foreach (CRMUploadModel model in uploadModels)
                    {
                        // Each batch is synced locally on its own, so a failure is logged as a
                        // warning for that batch and the remaining batches are still applied.
                        localDb.LocalDataSync(model, out _errormessage);
                        if (!string.IsNullOrEmpty(_errormessage))
                        {
                            FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingDoneSend, Strings.messageStandardProcessing, FileLogger.EventType.Warning, _errormessage);

                        }
                    }
                    // The completion entry reports both the record count and the number of
                    // messages sent, for example 120 records in 3 messages.
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingDoneSend, _Action, FileLogger.EventType.Information, string.Format(Strings.messageStandardProcessingCompleted, dataSegment.Count, uploadModels.Count));

                }
                else
                {
                    // When the send fails, no batch is applied locally, which leaves the
                    // differences in place for the next run.
                    FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingDoneSend, _Action, FileLogger.EventType.Error, string.Format(Strings.messageFailedSendJSON, dataSegment.Count));

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller treats this segment as handled
                // and continues.
                FileLogger.AppendLog(_businessID, SettingsData.crmBirdgeUser.UserID, Strings.recordProcessingDoneSend, _Action, FileLogger.EventType.Error, ex.Message);
            }
        }
    }
}
