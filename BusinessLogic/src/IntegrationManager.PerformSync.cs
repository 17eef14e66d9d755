/*
 * Runs one full or delta synchronisation pass and uses shared fields under syncLock to keep runs
 * from overlapping. Each request first checks isSyncRunning. A GUI request may cancel a running
 * service sync and wait briefly for it, while other overlapping requests return. The run that goes
 * ahead records itself in the shared flags, builds a linked cancellation source, resolves
 * credentials and creates the SQS handler. It then calls the Sync steps, either a fixed full list
 * or a delta subset chosen from INI or saved settings, and on exit clears the shared token and
 * flags only while they still belong to it.
 */
using AppLogger;
using DataModels;
using DataModels.Interface;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Utility;
using static AppLogger.FileLogger;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Exceptions other than cancellation are logged and swallowed, so callers learn nothing
        /// from the return, and cancellation also ends quietly. key and secret are used only as a
        /// pair: if either is null, both are replaced from safe storage. isGuiInitiated gives the
        /// call priority over a running service sync but not over a running GUI sync.
        /// </summary>
        public void PerformSync(SyncType syncType, bool fullSyncwithCleanUp = false, SecureString key = null, SecureString secret = null, string businessId = null, string locationId = null, CancellationToken cancellationToken = default, bool isGuiInitiated = false)
        {
            // The first eight characters of a new GUID tag every log line of this call, so
            // interleaved runs can be told apart in the log. The tag is not guaranteed unique.
            string syncId = Guid.NewGuid().ToString().Substring(0, 8); // Short ID for logging
            // Stays false only for a service request that finds a sync running, which makes the
            // check after the lock return.
            bool lockAcquired = false;

            // Use lock for thread-safe check and set of isSyncRunning
            lock (syncLock)
            {
                // Logged before any decision, so a request that is skipped still leaves a trace of
                // the state it saw.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(PerformSync), EventType.Info, $"SyncID: {syncId} - Lock Check: _isSyncRunning = {isSyncRunning}, _isCurrentSyncGuiInitiated = {isCurrentSyncGuiInitiated}, Requested by GUI = {isGuiInitiated}");

                // Cases: if nothing is running, proceed. If a service sync is running and this is
                // a GUI request, cancel it and proceed. A service request while anything runs logs
                // and is skipped. A GUI request while a GUI sync runs logs and returns.
                if (isSyncRunning)
                {
                    // If a sync is running and this is a GUI-initiated request, cancel the current sync and allow the new one
                    if (isGuiInitiated && !isCurrentSyncGuiInitiated)
                    {
                        // Only syncCancelSource, the source used by service runs, is cancelled.
                        // The ?. covers the case where no service run has ever created one.
                        FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(IntegrationManager), EventType.Warning, $"SyncID: {syncId} - Sync already in progress but cancelling it as requested from GUI");

                        // Cancel the current sync operation
                        syncCancelSource?.Cancel();

                        // Continue with the new sync operation
                        lockAcquired = true;
                    }
                    else
                    {
                        if (!isGuiInitiated)
                        {
                            // lastSyncTime was set by the run that is still active, so this is how
                            // long it has been going; a run started 12 minutes ago logs 12.0.
                            TimeSpan syncDuration = DateTime.Now - lastSyncTime;
                            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(PerformSync), EventType.Warning, $"SyncID: {syncId} - Sync already in progress for {syncDuration.TotalMinutes:F1} minutes. IsGuiInitiatedSync = {isCurrentSyncGuiInitiated}");

                        }
                        else
                        {
                            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(PerformSync), EventType.Warning, $"SyncID: {syncId} - Waiting up to 2.5 seconds for existing sync to complete asap");

                            // The GUI request is dropped at once while another GUI sync runs;
                            // nothing on this path waits.
                            return;
                        }
                    }
                }
                else
                {
                    // No sync running, proceed normally
                    lockAcquired = true;
                }
            }

            // Reached with false only by a service request that found a sync running.
            if (!lockAcquired)
            {
                return;
            }

            // Only a GUI request that has just cancelled a service run gets here with the flag
            // still set. The flag is read without the lock while the cancelled run's finally block
            // clears it.
            if (isGuiInitiated && isSyncRunning)
            {
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(IntegrationManager) + ";" + nameof(PerformSync), EventType.Info, $"SyncID: {syncId} - Previous sync still cleaning up, brief wait before continuing...");


                // Wait a bit for the previous sync to fully release resources
                for (int i = 0; i < 10 && isSyncRunning; i++)
                {
                    // Polls at most ten times at 500 ms. The wait ends after about 5 seconds, or
                    // as soon as the old run resets isSyncRunning.
                    Thread.Sleep(500); // Sleep for 500ms, 10 times = max 5 seconds
                }

                if (isSyncRunning)
                {
                    // The GUI run starts regardless, so the two runs may overlap. The older run's
                    // finally will then leave the flags alone, because by then they mark a GUI
                    // run.
                    FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(IntegrationManager) + ";" + nameof(PerformSync), EventType.Warning, $"SyncID: {syncId} - Sync still running after wait, proceeding anyway");
                }
            }

            // Between the two locks another service call may have taken the flag, so a service
            // request checks again. A GUI request proceeds even if the flag is still set.
            lock (syncLock)
            {
                // Double-check in case state changed during the wait
                if (isSyncRunning && !isGuiInitiated)
                {
                    FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(IntegrationManager) + ";" + nameof(PerformSync), EventType.Warning, $"SyncID: {syncId} - Sync already in progress, skipping");

                    return;
                }

                // From here the shared fields describe this run. The finally block uses
                // isCurrentSyncGuiInitiated to decide whether it may clear them.
                isSyncRunning = true;
                isCurrentSyncGuiInitiated = isGuiInitiated;
                // lastSyncTime is shared, so both the busy-duration log and the closing duration
                // log measure from the most recent run that reached this point.
                lastSyncTime = DateTime.Now;

                // Initialize the appropriate CancellationTokenSource based on sync source
                if (isGuiInitiated)
                {
                    // Dispose of old token source if it exists
                    guiCancellation?.Dispose();
                    // The source is linked to the caller's token, so the run stops when either the
                    // caller cancels or this field's source is cancelled. The previous source is
                    // disposed first so it is not left undisposed when replaced.
                    guiCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                }
                else
                {
                    // Dispose of old token source if it exists
                    syncCancelSource?.Dispose();
                    // A later GUI request cancels this source, and that is how a service run gets
                    // pre-empted.
                    syncCancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                }

                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(IntegrationManager) + ";" + nameof(PerformSync), EventType.Info, $"SyncID: {syncId} - Sync started with cancellation token from {(isGuiInitiated ? "GUI" : "Service")}");
            }

            // Read after the lock from the field just set, so in the usual case it is this run's
            // token.
            CancellationToken externalToken = isGuiInitiated ? guiCancellation.Token : syncCancelSource.Token;

            // The checks below read the shared field, not the local. Because another run may
            // overwrite the field, finally compares it with externalToken before clearing it.
            this.cancellationToken = externalToken;

            // From here every exit, including errors and cancellation, goes through finally, which
            // sends COMPLETED and resets the flags.
            try
            {
                // Check for cancellation at start
                this.cancellationToken.ThrowIfCancellationRequested();

                // If the check fails, the sync steps are skipped and the status message is logged,
                // but the last-run time update and StartSync still run below.
                if (integrationInterface.IsConnectionOK(out statusMessage))
                {
                    // Paired with the COMPLETED call in finally; COMPLETED is sent even when this
                    // line was not reached.
                    InvokeMethodIfTypeMatches(integrationInterface, "UpdateCompletedPendant", "STARTED");



                    // If credentials not passed, fetch from safe storage
                    if (key == null || secret == null)
                    {
                        try
                        {
                            // GetSafeConfig returns a pair, and both parts must be non-null. Both
                            // then replace the arguments, even one that was passed in.
                            var credentials = localDb.GetSafeConfig();
                            if (credentials.Item1 != null && credentials.Item2 != null)
                            {
                                key = credentials.Item1;
                                secret = credentials.Item2;

                                FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID.ToStringOrDefault(string.Empty) ?? string.Empty, SettingsData.crmBirdgeUser?.UserID, "IntegrationManager", nameof(IntegrationManager) + ";" + nameof(PerformSync), EventType.Warning, $"SyncID: {syncId} Creating new SQSHandler within PerformSync");

                            }
                            else
                            {
                                // No default credentials - cannot proceed without credentials
                                throw new InvalidOperationException("No AWS credentials provided or available in safe storage for sync operation. Please configure credentials via settings or pass them as parameters.");
                            }
                        }
                        catch (Exception ex) when (!(ex is InvalidOperationException))
                        {
                            // If it's not our custom exception, wrap it
                            FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID.ToStringOrDefault(string.Empty) ?? string.Empty, SettingsData.crmBirdgeUser?.UserID, "IntegrationManager", nameof(IntegrationManager) + ";" + nameof(PerformSync), EventType.Error, $"SyncID: {syncId} Error resolving credentials: {ex.Message}");
                            // The filter lets the InvalidOperationException thrown above pass
                            // unwrapped, while any other failure from storage is logged and
                            // wrapped. Either way it reaches the outer catch, so UpdateLastRunTime
                            // and StartSync are skipped.
                            throw new InvalidOperationException("Failed to resolve AWS credentials for sync operation", ex);
                        }
                    }

                    // Store the credentials for future use
                    awsAccessKey = key;
                    // Kept in fields alongside the handler built just below; a new handler is
                    // created for every run.
                    awsSecretKey = secret;

                    // Create AmazonSQSHandler with credentials
                    sqsHandler = new AmazonSQSHandler(key, secret);

                    #region [Full Sync]
                    // Receives the name of a table that could not be deleted; empty means every
                    // table was removed.
                    string tableName = String.Empty;
                    // A syncType that is neither Full nor Delta runs no steps, but it still logs
                    // completion, updates the last-run time and calls StartSync.
                    if (syncType == SyncType.Full)
                    {
                        if (fullSyncwithCleanUp)
                        {
                            FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "PerformSync ID: " + syncType.ToString(), nameof(PerformSync), EventType.Info, "Deleting old data...");

                            // Checked right before the destructive delete, so a run that is
                            // already cancelled does not wipe data it will not reload.
                            this.cancellationToken.ThrowIfCancellationRequested();
                            localDb.DeleteAllTables(out tableName);
                            // DeleteAllTables reports a missing table through tableName. The run
                            // continues and reloads all data either way.
                            if (string.IsNullOrEmpty(tableName))
                            {
                                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "PerformSync ID: " + syncType.ToString(), nameof(PerformSync), EventType.Info, "Old data deleted");
                            }
                            else
                            {
                                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "PerformSync ID: " + syncType.ToString(), nameof(PerformSync), EventType.Error, $"Could not delete some old data, table did not exist: {tableName}", LogInLogFiles: true, logCategory: FileLogger.LogCategory.Detail);
                            }
                        }

                        // The twenty steps run in this fixed order, with no cancellation check
                        // between them in this method. The four calls that take a flag get false
                        // here and true in the delta branch.
                        SyncLocations();
                        SyncProviders();
                        SyncStaff();
                        SyncPaymentTypes();
                        SyncDefinitions();
                        SyncAdjustmentTypes();
                        SyncReceivables();
                        SyncUsers();
                        SyncContacts();
                        SyncVeterinaryPatients();
                        SyncPerioCharts(false);
                        SyncOperatories();
                        SyncAppointments(false);
                        SyncProcedureCodes();
                        SyncFeeSchedules();
                        SyncInsuranceCompanies();
                        SyncInsuranceClaims();
                        SyncTransactions(false);
                        SyncTreatmentPlans(false);
                        SyncNotes();
                    }
                    #endregion
                    #region [Delta Sync]
                    else if (syncType == SyncType.Delta)
                    {
                        // Saved configuration supplies the base table list; a null configuration
                        // counts as empty.
                        string tablesForDeltaSync = savedConfiguration?.DeltaSyncTables ?? string.Empty;

                        // The INI Sync/Tables value wins whenever it has non-whitespace content.
                        string syncTablesFromIni = new Utility.INIHelper().IniReadValue("Sync", "Tables") ?? string.Empty;
                        // Use INI values only when they are non-empty.
                        if (!string.IsNullOrWhiteSpace(syncTablesFromIni))
                        {
                            tablesForDeltaSync = syncTablesFromIni;
                        }

                        // Used only when both the INI value and the saved list are blank.
                        var defaultTablesByKey = new[] { "ShowSnooze", "GetSnoozeStatus", "GetItems", "appointment", "transaction", "EmployeePropertyList" };

                        // True when both sources are blank. The run still stays in the delta
                        // branch and uses the six default keys.
                        bool isFullSync = string.IsNullOrWhiteSpace(tablesForDeltaSync);

                        HashSet<string> selectedTables;
                        // Example: "appointment; Transaction |note" splits into appointment,
                        // Transaction and note. Matching is case-insensitive, so
                        // SyncAppointments(true), SyncTransactions(true) and SyncNotes run.
                        // Whitespace-only pieces trim to empty strings and, like unknown names,
                        // match no key and are not logged.
                        if (isFullSync)
                        {
                            selectedTables = new HashSet<string>(defaultTablesByKey, StringComparer.OrdinalIgnoreCase);
                        }
                        else
                        {
                            // Process the configured table subset.
                            selectedTables = new HashSet<string>(
                                tablesForDeltaSync
                                    .Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(t => t.Trim()),
                                StringComparer.OrdinalIgnoreCase
                            );
                        }

                        // Used to log all the requested tables when in Delta Sync
                        List<string> requestedTables = new List<string>();



                        // The log list is built from known keys only, in this fixed order. Unknown
                        // names never appear, and the logged order need not match the configured
                        // one.
                        if (selectedTables.Contains("ShowSnooze"))
                            requestedTables.Add("ShowSnooze");


                        if (selectedTables.Contains("GetSnoozeStatus"))
                            requestedTables.Add("GetSnoozeStatus");


                        if (selectedTables.Contains("GetSnoozeSettings"))
                            requestedTables.Add("GetSnoozeSettings");


                        if (selectedTables.Contains("GetItems"))
                            requestedTables.Add("GetItems");


                        if (selectedTables.Contains("appointment"))
                            requestedTables.Add("appointment");


                        if (selectedTables.Contains("transaction"))
                            requestedTables.Add("transaction");


                        if (selectedTables.Contains("treatmentplan"))
                            requestedTables.Add("treatmentplan");

                        if (selectedTables.Contains("EmployeePropertyList"))
                            requestedTables.Add("EmployeePropertyList");

                        if (selectedTables.Contains("SalarySalesSummary"))
                            requestedTables.Add("SalarySalesSummary");

                        if (selectedTables.Contains("SalaryCheckSummary"))
                            requestedTables.Add("SalaryCheckSummary");

                        if (selectedTables.Contains("SyncPaymentMethods"))
                            requestedTables.Add("SyncPaymentMethods");

                        if (selectedTables.Contains("SyncVendors"))
                            requestedTables.Add("SyncVendors");

                        if (selectedTables.Contains("SetGCOnPOS"))
                            requestedTables.Add("SetGCOnPOS");

                        if (selectedTables.Contains("tblTechTimesRpt"))
                            requestedTables.Add("tblTechTimesRpt");

                        if (selectedTables.Contains("GetEmployee"))
                            requestedTables.Add("GetEmployee");

                        if (selectedTables.Contains("SyncEmployee"))
                            requestedTables.Add("SyncEmployee");


                        if (selectedTables.Contains("note"))
                            requestedTables.Add("note");

                        if (selectedTables.Contains("ProcessWebOrders"))
                            requestedTables.Add("ProcessWebOrders");

                        if (selectedTables.Contains("perio_chart"))
                            requestedTables.Add("perio_chart");
                        // The bracket names the source. It says setting file only when the INI
                        // value is blank and the saved list is not; otherwise it says iniFile.
                        FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, nameof(IntegrationManager), nameof(PerformSync), EventType.Info, $"Requested Tables for Delta {Environment.NewLine}    {(isFullSync ? "Full Sync Enabled: INI values were empty" : "INI tables will be processed")}{Environment.NewLine}    Tables to process ({requestedTables.Count}): {string.Join(", ", requestedTables)}{Environment.NewLine}    key used to locate what we should run [{(isFullSync ? "iniFile]" : string.IsNullOrWhiteSpace(syncTablesFromIni) ? "setting file]" : "iniFile]")}");

                        // Steps run in this code order, not the configured order, and each key
                        // selects exactly one step. SyncUsers has no key, so it runs only in a
                        // full sync.
                        if (selectedTables.Contains("ShowSnooze"))
                        {
                            SyncLocations();
                        }

                        if (selectedTables.Contains("GetSnoozeStatus"))
                        {
                            SyncProviders();
                        }

                        if (selectedTables.Contains("GetSnoozeSettings"))
                        {
                            SyncStaff();
                        }

                        if (selectedTables.Contains("GetItems"))
                        {
                            SyncContacts();
                        }

                        if (selectedTables.Contains("appointment"))
                        {
                            // appointment, transaction, treatmentplan and perio_chart pass true,
                            // the opposite of the full branch.
                            SyncAppointments(true);
                        }

                        if (selectedTables.Contains("transaction"))
                        {
                            SyncTransactions(true);
                        }

                        if (selectedTables.Contains("treatmentplan"))
                        {
                            SyncTreatmentPlans(true);
                        }

                        if (selectedTables.Contains("EmployeePropertyList"))
                        {
                            SyncReceivables();
                        }

                        if (selectedTables.Contains("SalarySalesSummary"))
                        {
                            SyncInsuranceCompanies();
                        }

                        if (selectedTables.Contains("SalaryCheckSummary"))
                        {
                            SyncInsuranceClaims();
                        }

                        if (selectedTables.Contains("SyncPaymentMethods"))
                        {
                            SyncPaymentTypes();
                        }

                        if (selectedTables.Contains("SyncVendors"))
                        {
                            SyncDefinitions();
                        }

                        if (selectedTables.Contains("SetGCOnPOS"))
                        {
                            SyncAdjustmentTypes();
                        }

                        if (selectedTables.Contains("tblTechTimesRpt"))
                        {
                            SyncOperatories();
                        }

                        if (selectedTables.Contains("GetEmployee"))
                        {
                            SyncProcedureCodes();
                        }

                        if (selectedTables.Contains("SyncEmployee"))
                        {
                            SyncFeeSchedules();
                        }

                        if (selectedTables.Contains("note"))
                        {
                            SyncNotes();
                        }

                        if (selectedTables.Contains("ProcessWebOrders"))
                        {
                            SyncVeterinaryPatients();
                        }

                        if (selectedTables.Contains("perio_chart"))
                        {
                            SyncPerioCharts(true);
                        }

                        // Repeats the recognised keys after the steps return; a step that throws
                        // skips this log.
                        FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, nameof(IntegrationManager), nameof(PerformSync), EventType.Info, $"Completed Delta Sync Tasks{Environment.NewLine}    Tables Processed ({requestedTables.Count}): {string.Join(", ", requestedTables)}");
                    }
                    #endregion
                    // Logged after either branch, or after neither when syncType matches neither.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "PerformSync ID: " + syncType.ToString(), nameof(PerformSync), EventType.Info, "All Tasks Complete");
                }
                else
                {
                    // statusMessage was filled by IsConnectionOK.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "PerformSync ID: " + syncType.ToString(), nameof(PerformSync), EventType.Error, " - " + statusMessage);
                }

                // Update Last Run Time (Common to both Full and Delta)
                UpdateLastRunTime();
                // Runs after a successful pass and after a failed connection check, but not when
                // an exception or cancellation left the try block.
                StartSync(syncType);
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException, including one from ThrowIfCancellationRequested,
                // ends the call quietly, and finally still runs.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "PerformSync ID: " + syncType.ToString(), nameof(PerformSync), EventType.Warning, $"SyncID: {syncId} - Operation was cancelled");
                return; // Exit gracefully
            }
            catch (Exception ex)
            {
                // Logged with the stack trace and not rethrown.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "PerformSync ID: " + syncType.ToString(), nameof(PerformSync), EventType.Error, $"SyncID: {syncId} - Error - :{ex.Message}{Environment.NewLine}StackTrace:{ex.StackTrace}");
            }
            finally
            {
                // Reset the class-level token to a "none" value, unless a later sync has set its own.
                if (this.cancellationToken == externalToken)
                    this.cancellationToken = CancellationToken.None;

                // Sent on every exit from the try block, including failure and cancellation.
                InvokeMethodIfTypeMatches(integrationInterface, "UpdateCompletedPendant", "COMPLETED");

                // Reset sync flag (thread-safe), unless a GUI sync has taken over from this one: that one resets it
                lock (syncLock)
                {
                    // Clears the flags when this is a GUI run or no GUI run has taken over.
                    // Example: service run S is cancelled by GUI run G. If S finishes during G's
                    // wait, S clears the flag and G's loop ends early. If G has already set the
                    // flags, S leaves them for G to clear.
                    if (isGuiInitiated || !isCurrentSyncGuiInitiated)
                    {
                        isSyncRunning = false;
                        isCurrentSyncGuiInitiated = false;
                    }
                }
                // lastSyncTime may have been reset by a run that started later. For a pre-empted
                // service run this therefore measures from that later start.
                TimeSpan duration = DateTime.Now - lastSyncTime;
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "IntegrationManager", nameof(IntegrationManager) + ";" + nameof(PerformSync), EventType.Info, $"SyncID: {syncId} - Sync completed - reset flag. Duration: {duration.TotalMinutes:F1} minutes");
            }
        }

     
    }
}
