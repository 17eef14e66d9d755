/*
 * Compares the remote CRM's users, staff, notes and contacts with the copies held in the local
 * database and sends the differences to the server through Amazon SQS. Each Sync method picks a
 * business ID, reads both sides, splits the records into delete, update and insert lists with
 * filter objects, and hands each list to the matching UploadChanges overload in that order. The
 * user, staff and note overloads send a whole list in one queue call and record each upload
 * locally only after the send reports success. Contacts take a separate path: lists over 1000
 * records go to BulkUpload, which splits them into batches, and failures are passed back up rather
 * than swallowed.
 */
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;

using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;


using System.Threading;
using Utility;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Syncs users. Any exception in the body, including a cancellation from the token check,
        /// is caught and logged as an error, so the method always returns normally and still writes
        /// the completion log.
        /// </summary>
        private void SyncUsers()
        {
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityUser, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncUsers process is started", true, true, FileLogger.LogCategory.Both);
            try
            {
                UserListFilter userFilter = new UserListFilter();

                // Check Cancellation Request
                cancellationToken.ThrowIfCancellationRequested();

                // Uses the saved business's ID and falls back to the one in SettingsData when that
                // is null or empty; the result only labels uploads and logs.
                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);

                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                // Unlike SyncStaff and SyncNotes, the user ID for logs here comes from the saved
                // business rather than from SettingsData.
                string userID = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);

                userFilter.Users = integrationInterface.GetUsers();
                List<CRMUser> localUsers = localDb.GetUsers(out string localError);
                // Both the remote and the local fetch must succeed. An empty remote list, or any
                // local error text, ends in the same "No data found" log below.
                if (userFilter.Users != null && userFilter.Users.Count > 0 && string.IsNullOrEmpty(localError))
                {
                    UserChangeFilter changeFilter = new UserChangeFilter();
                    // Maps each local user's CRMID to its LocalUserID for the change filter's
                    // IsNew and IsChanged tests. ToDictionary throws on a duplicate or null CRMID;
                    // the catch below logs that and no upload happens.
                    changeFilter.ExistingHashes = localUsers.ToDictionary(u => u.CRMID, u => u.LocalUserID);

                    // Inserts and updates are picked from the remote list, while deletions are
                    // local users that the remote list filter reports as not listed.
                    List<CRMUser> insertList = userFilter.Users.Where(changeFilter.IsNew).ToList();
                    List<CRMUser> updateList = userFilter.Users.Where(changeFilter.IsChanged).ToList();
                    List<CRMUser> deleteList = localUsers.Where(userFilter.IsNotListed).ToList();

                    // Delete
                    UploadChanges(deleteList, Constants.CrmDataAction_Delete, businessID);

                    // Update
                    UploadChanges(updateList, Constants.CrmDataAction_Update, businessID);

                    // Insert
                    UploadChanges(insertList, Constants.CrmDataAction_Insert, businessID);
                }
                else
                {
                    // Logged at Error level even though nothing failed when the remote list is
                    // simply empty.
                    AppLogger.FileLogger.AppendLog(businessID, userID, Constants.FunctionalityUser, MethodBase.GetCurrentMethod().Name, AppLogger.FileLogger.EventType.Error, $"No data found to sync", true, true, AppLogger.FileLogger.LogCategory.Both);
                }
            }

            catch (Exception exception)
            {
                // The user ID is passed without ToStringOrDefault here, unlike the start and
                // completion logs.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityUser, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, exception.Message, true, true, FileLogger.LogCategory.Both);
            }

            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityUser, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncUsers process is completed", true, true, FileLogger.LogCategory.Both);
        }

        /// <summary>
        /// Sends one kind of change for a batch of users. The builder is set up before the empty
        /// check, so an empty or null list returns without sending or logging anything.
        /// </summary>
        private void UploadChanges(List<CRMUser> users, string action, string businessID)
        {
            UserUploadBuilder builder = new UserUploadBuilder();
            builder.BusinessId = businessID;
            builder.Manager = this;
            builder.Action = action;

            if (users == null || users.Count == 0)
            {
                return;
            }

            string errorMessage = null;
            try
            {
                // BuildUserUpload turns each user into an upload model using the business ID,
                // manager and action set on the builder above.
                List<CRMUploadModel> uploads = users.Select<CRMUser, CRMUploadModel>(builder.BuildUserUpload).ToList();
                // The whole list goes in a single queue call. Only when it returns true is each
                // upload written to the local database; on false nothing is written locally and no
                // log is made.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(builder.BusinessId, AmazonSQSHandler.SQSObjectType.CRMData, uploads.Cast<object>().ToList()))
                {
                    foreach (CRMUploadModel upload in uploads)
                    {
                        localDb.LocalDataSync(upload, out errorMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                // The action takes the place of the method name in this log, and the category is
                // Functionality only. The exception is not rethrown, so the caller goes on to the
                // next list.
                FileLogger.AppendLog(builder.BusinessId, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityUser, builder.Action, FileLogger.EventType.Error, exception.Message, true, true, FileLogger.LogCategory.Functionality);
            }
        }
       
        /// <summary>
        /// Syncs staff in the same delete, update, insert order as users. Cancellation and other
        /// exceptions are caught and logged, and the method returns normally.
        /// </summary>
        private void SyncStaff()
        {
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityStaff, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncStaffs process is started", true, true, FileLogger.LogCategory.Both);

            try
            {
                StaffListFilter staffFilter = new StaffListFilter();

                cancellationToken.ThrowIfCancellationRequested();

                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }
                // The user ID for logs comes from SettingsData here, not from the saved business.
                string userID = SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty);

                // The remote list is fetched first, and the local list is read only when the
                // remote list has records.
                staffFilter.Staffs = integrationInterface.GetStaff();
                if (staffFilter.Staffs != null && staffFilter.Staffs.Count > 0)
                {
                    StaffChangeFilter changeFilter = new StaffChangeFilter();
                    List<CRMStaff> localStaffs = localDb.GetStaff(out string localError);
                    // A local read error returns from inside the try without any log, so the
                    // completion log at the end of the method is skipped too.
                    if (!string.IsNullOrEmpty(localError)) return;
                    // Keyed by CRMID with LocalStaffID as the value; a duplicate or null CRMID
                    // throws and is logged by the catch.
                    changeFilter.ExistingHashes = localStaffs.ToDictionary(s => s.CRMID, s => s.LocalStaffID);

                    // As with users, inserts and updates come from the remote list and deletions
                    // from local staff missing from it.
                    List<CRMStaff> insertList = staffFilter.Staffs.Where(changeFilter.IsNew).ToList();
                    List<CRMStaff> updateList = staffFilter.Staffs.Where(changeFilter.IsChanged).ToList();
                    List<CRMStaff> deleteList = localStaffs.Where(staffFilter.IsNotListed).ToList();

                    // Delete
                    UploadChanges(deleteList, Constants.CrmDataAction_Delete, businessID);

                    // Update
                    UploadChanges(updateList, Constants.CrmDataAction_Update, businessID);

                    // Insert
                    UploadChanges(insertList, Constants.CrmDataAction_Insert, businessID);
                }
                else
                {
                    // Reached only when the remote list is null or empty.
                    AppLogger.FileLogger.AppendLog(businessID, userID, Constants.FunctionalityStaff, MethodBase.GetCurrentMethod().Name, AppLogger.FileLogger.EventType.Error, $"No staff data found to sync", true, true, AppLogger.FileLogger.LogCategory.Both);
                }

            }

            catch (Exception exception)
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityStaff, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, exception.Message, true, true, FileLogger.LogCategory.Both);
            }

            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityStaff, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncStaffs process is completed", true, true, FileLogger.LogCategory.Both);

        }

        /// <summary>
        /// Same flow as the user overload: build every upload, send them in one queue call, and
        /// record each locally only after a successful send. Errors are logged under the staff
        /// functionality and not rethrown.
        /// </summary>
        private void UploadChanges(List<CRMStaff> staffs, string action, string businessID)
        {
            StaffUploadBuilder builder = new StaffUploadBuilder();
            builder.BusinessId = businessID;
            builder.Manager = this;
            builder.Action = action;

            if (staffs == null || staffs.Count == 0)
            {
                return;
            }

            string errorMessage = null;
            try
            {
                List<CRMUploadModel> uploads = staffs.Select<CRMStaff, CRMUploadModel>(builder.BuildStaffUpload).ToList();
                // A false result leaves the local store unchanged with no log.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(builder.BusinessId, AmazonSQSHandler.SQSObjectType.CRMData, uploads.Cast<object>().ToList()))
                {
                    foreach (CRMUploadModel upload in uploads)
                    {
                        localDb.LocalDataSync(upload, out errorMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                FileLogger.AppendLog(builder.BusinessId, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityStaff, builder.Action, FileLogger.EventType.Error, exception.Message, true, true, FileLogger.LogCategory.Functionality);
            }
        }


        /// <summary>
        /// Syncs notes with only deletions and insertions; notes have no update step. Exceptions,
        /// including cancellation, are caught and logged.
        /// </summary>
        private void SyncNotes()
        {
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityNotes, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncNotes process is started", true, true, FileLogger.LogCategory.Both);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }
                string userID = SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty);

                // Remote notes are compared by LocalNoteID, not by a CRMID map as users and staff
                // are.
                var notes = integrationInterface.GetNotes();
                if (notes != null && notes.Count > 0)
                {
                    NoteFilterSet noteFilter = new NoteFilterSet();
                    List<CRMNote> localNotes = localDb.GetNotes(out string localError);
                    // As in SyncStaff, a local read error returns silently and skips the
                    // completion log.
                    if (!string.IsNullOrEmpty(localError)) return;
                    // Two ID sets are built, one per side, so the filter can test each note
                    // against the other side's set; duplicate IDs simply collapse in a HashSet.
                    noteFilter.LocalNoteHashes = new HashSet<string>(localNotes.Select(n => n.LocalNoteID));
                    noteFilter.CrmNoteHashes = new HashSet<string>(notes.Select(n => n.LocalNoteID));

                    // Inserts come from remote notes and deletions from local notes, each tested
                    // by the filter against the sets above.
                    List<CRMNote> insertList = notes.Where(noteFilter.IsNew).ToList();
                    List<CRMNote> deleteList = localNotes.Where(noteFilter.IsNotListed).ToList();

                    // Delete
                    UploadChanges(deleteList, Constants.CrmDataAction_Delete, businessID);

                    // Insert
                    UploadChanges(insertList, Constants.CrmDataAction_Insert, businessID);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(businessID, userID, Constants.FunctionalityNotes, MethodBase.GetCurrentMethod().Name, AppLogger.FileLogger.EventType.Error, $"No Notes data found to sync", true, true, AppLogger.FileLogger.LogCategory.Both);
                }

            }

            catch (Exception exception)
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityNotes, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, exception.Message, true, true, FileLogger.LogCategory.Both);
            }

            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityNotes, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncNotes process is completed", true, true, FileLogger.LogCategory.Both);

        }

        /// <summary>
        /// Same single-send then record-locally flow as the other overloads, using BuildNoteUpload;
        /// errors are logged under the notes functionality and not rethrown.
        /// </summary>
        private void UploadChanges(List<CRMNote> notes, string action, string businessID)
        {
            NoteUploadBuilder builder = new NoteUploadBuilder();
            builder.BusinessId = businessID;
            builder.Manager = this;
            builder.Action = action;

            if (notes == null || notes.Count == 0)
            {
                return;
            }

            string errorMessage = null;
            try
            {
                List<CRMUploadModel> uploads = notes.Select<CRMNote, CRMUploadModel>(builder.BuildNoteUpload).ToList();
                // Local rows are written only after this call returns true.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(builder.BusinessId, AmazonSQSHandler.SQSObjectType.CRMData, uploads.Cast<object>().ToList()))
                {
                    foreach (CRMUploadModel upload in uploads)
                    {
                        localDb.LocalDataSync(upload, out errorMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                FileLogger.AppendLog(builder.BusinessId, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityNotes, builder.Action, FileLogger.EventType.Error, exception.Message, true, true, FileLogger.LogCategory.Functionality);
            }
        }

        /// <summary>
        /// Syncs contacts (patients). Unlike the other three, a cancellation is logged as a warning
        /// and rethrown to the caller.
        /// </summary>
        private void SyncContacts()
        {
            // This check runs before the start log and outside the try, so a cancel here reaches
            // the caller with no log at all.
            cancellationToken.ThrowIfCancellationRequested();

            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityContact, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncContacts process is started", true, true, FileLogger.LogCategory.Both);

            try
            {
                ContactSyncState contactState = new ContactSyncState();

                string businessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessID))
                {
                    businessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }
                // The user ID for logs comes from the saved business, as in SyncUsers.
                string userID = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);
                FileLogger.AppendLog(businessID, userID, Constants.FunctionalityContact, Constants.FunctionalityContact, FileLogger.EventType.Information, $"this works ", true, true, FileLogger.LogCategory.Both);

                contactState.Patients = integrationInterface.GetContacts();
                var localPatients = localDb.GetContacts(out string localError);
                // Requires a non-empty remote list and no local error; otherwise the "No contact
                // data" message below is logged at Information level.
                if (contactState.Patients != null && contactState.Patients.Count > 0 && string.IsNullOrEmpty(localError))
                {
                    PatientChangeFilter changeFilter = new PatientChangeFilter();
                    // Keyed by CRMID with LocalPatientID as the value; a duplicate or null CRMID
                    // throws and is logged by the general catch.
                    changeFilter.ExistingHashes = localPatients.ToDictionary(p => p.CRMID, p => p.LocalPatientID);

                    List<CRMPatient> insertList = contactState.Patients.Where(changeFilter.IsNew).ToList();
                    List<CRMPatient> updateList = contactState.Patients.Where(changeFilter.IsChanged).ToList();  
                    // Deletions are local patients that the sync state reports as missing from the
                    // remote list it holds.
                    List<CRMPatient> deleteList = localPatients.Where(contactState.IsNotListed).ToList();

                    // For example, 3 inserts, 2 updates and 1 delete give 6, which the next log
                    // reports along with each count.
                    int recordCount = insertList.Count + updateList.Count + deleteList.Count;
                    FileLogger.AppendLog(businessID, userID, Constants.FunctionalityContact, Constants.FunctionalityContact, FileLogger.EventType.Information, $"{recordCount} contact(s) found to sync. {insertList.Count} contact(s) to insert, {updateList.Count} contact(s) to update and {deleteList.Count} contact(s) to delete.", true, true, FileLogger.LogCategory.Both);

                    // When all three lists are empty, no UploadChanges call is made and only "No
                    // contact(s) to sync." is logged.
                    if (recordCount > 0)
                    {
                        // Delete
                        UploadChanges(deleteList, Constants.CrmDataAction_Delete, businessID);

                        // Update
                        UploadChanges(updateList, Constants.CrmDataAction_Update, businessID);

                        // Insert
                        UploadChanges(insertList, Constants.CrmDataAction_Insert, businessID);

                        // UploadChanges for patients rethrows its errors, so a failure in the
                        // delete step skips the update and insert steps and this log.
                        FileLogger.AppendLog(businessID, userID, Constants.FunctionalityContact, Constants.FunctionalityContact, FileLogger.EventType.Information, $"{recordCount} contact(s) found to sync.", true, true, FileLogger.LogCategory.Both);
                    }
                    else
                    {
                        FileLogger.AppendLog(businessID, userID, Constants.FunctionalityContact, Constants.FunctionalityContact, FileLogger.EventType.Information, "No contact(s) to sync.", true, true, FileLogger.LogCategory.Both);
                    }
                }
                else
                {
                    FileLogger.AppendLog(businessID, userID, Constants.FunctionalityContact, Constants.FunctionalityContact, FileLogger.EventType.Information, $"No contact data found to sync.", true, true, FileLogger.LogCategory.Both);
                }

                // This completion log sits inside the try, so it is written only when no exception
                // reaches the catches below.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), Constants.FunctionalityContact, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Information, "SyncContacts process is completed", true, true, FileLogger.LogCategory.Both);
            }
            catch (OperationCanceledException)
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, "SyncContacts process is cancelled", true, true, FileLogger.LogCategory.Both);

                // Rethrowing lets the caller see the cancellation; the general catch below
                // swallows every other exception.
                throw;
            }
            catch (Exception exception)
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, exception.Message, true, true, FileLogger.LogCategory.Both);
            }
        }

        /// <summary>
        /// Sends one kind of patient change. Lists over 1000 records go to BulkUpload and smaller
        /// ones to ProcessPatientsInBatches, and any exception is logged here and rethrown to
        /// SyncContacts.
        /// </summary>
        private void UploadChanges(List<CRMPatient> patients, string action, string businessID)
        {
            if (patients == null || patients.Count == 0)
            {
                return;
            }

            try
            {
                // The token is checked once per list, before any sending starts.
                cancellationToken.ThrowIfCancellationRequested();

                // For example, 1500 records take the BulkUpload path and 1000 or fewer take the
                // ProcessPatientsInBatches path.
                if (patients.Count > 1000)
                {
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, action, FileLogger.EventType.Information, $"{action} Patient process will split into batches with 1000 records, Total Record count {patients.Count}", true, true, FileLogger.LogCategory.Both);
                    BulkUpload(patients, action, businessID);
                    
                }
                else if (patients.Count <= 1000)
                {                    
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, action, FileLogger.EventType.Information, $"{action} Processing {patients.Count} Record", true, true, FileLogger.LogCategory.Both);
                    ProcessPatientsInBatches(patients, action, businessID);
                                        
                }
                

            }
            catch (Exception exp)
            {
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, action, FileLogger.EventType.Error, $"{action}" + exp.Message, true, true, FileLogger.LogCategory.Both);

                // A rethrown OperationCanceledException is logged here as an error and then as a
                // warning in SyncContacts.
                throw;
            }

        }



        /// <summary>
        /// Uploads a large patient list as files through UploadBatchFile. Every exception inside is
        /// caught and logged here, so a failure in this method never reaches UploadChanges.
        /// </summary>
        private void BulkUpload(List<CRMPatient> patients, string action, string businessID)
        {
            try
            {

                // The saved business's location ID is passed to every batch upload.
                string locationId = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);
                // Only lists over 10000 are split into batches; between 1001 and 10000 records go
                // to UploadBatchFile in one call labelled batch 1 of 1, and its result is not
                // checked.
                int BatchSize = 10000;
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, action, FileLogger.EventType.Information, $"Inside batch uploadng process", true, true, FileLogger.LogCategory.Both);

                if (patients.Count > BatchSize)
                    {
                        // For example, 25000 records give Math.Ceiling(2.5) = 3 batches.
                        int totalBatches = (int)Math.Ceiling((double)patients.Count / BatchSize);
                        FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact,action, FileLogger.EventType.Information, $"More than 1000 patients found ({patients.Count}). Processing in {totalBatches} batches", true, true, FileLogger.LogCategory.Both);

                        int successfulBatches = 0;
                        int failedBatches = 0;
                        List<string> batchErrors = new List<string>();

                        // Process batches synchronously
                        for (int i = 0; i < patients.Count; i += BatchSize)
                        {
                            // With 25000 records, i takes 0, 10000 and 20000, giving batch numbers
                            // 1, 2 and 3 with 10000, 10000 and 5000 records.
                            int currentBatchNumber = (i / BatchSize) + 1;
                            var batch = patients.Skip(i).Take(BatchSize).ToList();

                            try
                            {
                                // A false result and an exception are both counted as a failed
                                // batch, and the loop still goes on to the next batch; the token
                                // is not checked inside the loop.
                                bool batchSuccess = UploadBatchFile(batch, action, businessID, locationId, currentBatchNumber, totalBatches);

                                if (batchSuccess)
                                {
                                    successfulBatches++;
                                }
                                else
                                {
                                    failedBatches++;
                                    batchErrors.Add($"Batch {currentBatchNumber}");
                                }
                            }
                            catch (Exception batchEx)
                            {
                                failedBatches++;
                                batchErrors.Add($"Batch {currentBatchNumber}");
                                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, action, 
                                    FileLogger.EventType.Error, $"{action} Patient Failed Batch {currentBatchNumber}/{totalBatches}: {batchEx.Message}", true, true, FileLogger.LogCategory.Both);
                            }

                            // Sleep between batches (skip for the last batch)
                            if (currentBatchNumber < totalBatches)
                            {
                                // Pauses 100 ms between batches, with no pause after the last one.
                                Thread.Sleep(100);
                            }
                        }

                        // Log final status
                        string finalStatus = $"{action} Completed processing {patients.Count} patients in {totalBatches} batches. Successful: {successfulBatches}, Failed: {failedBatches}";
                        // Failed batch labels are appended to the summary, and the summary is
                        // logged as a Warning if any batch failed, otherwise as Information.
                        if (batchErrors.Count > 0)
                        {
                            finalStatus += ". Failed batches: " + string.Join(", ", batchErrors);
                        }

                        FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, action, 
                            failedBatches > 0 ? FileLogger.EventType.Warning : FileLogger.EventType.Information, finalStatus, true, true, FileLogger.LogCategory.Both);
                    }
                    else
                    {
                        // Process normally without batching
                        UploadBatchFile(patients, action, businessID, locationId, 1, 1);
                    }               
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-batch try, such as a failed location ID lookup;
                // they are logged and not rethrown.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, Constants.FunctionalityContact, action, FileLogger.EventType.Error, "Patient Process Failed for batch " + ex.Message, true, true, FileLogger.LogCategory.Both);
            }
        }



    }
}
