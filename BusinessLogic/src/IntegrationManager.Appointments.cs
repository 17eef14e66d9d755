/*
 * Pulls appointments from the integration in six-month sections, compares them with a snapshot of
 * the local store and sends each difference to the server as bulk uploads. SyncAppointments
 * resolves the date range and keys the local records by CRMAppointmentID. It then asks
 * integrationInterface for each section and sorts the results into new, changed and removed sets.
 * Each set goes through ProcessAppointmentGroup in the order Delete, Update, Insert, and
 * SaveAppointmentDataToS3 turns each page into an encrypted zip, uploads it, queues a message
 * through sqsHandler and then applies the same action to localDb. The shared cancellationToken is
 * checked before the run, before each section and before each group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using Newtonsoft.Json;
using Utility;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Runs one appointment sync. isDelta only changes the default edges handed to the date
        /// resolvers; the six-month section size is the same for both. The closing log entry at the
        /// end is written only when the try block runs to its end or a non-cancellation exception
        /// is caught. The early returns inside the try and a rethrown cancellation both skip it.
        /// </summary>
        private void SyncAppointments(bool isDelta)
        {
            // This check sits outside the try, so a token that is already cancelled throws
            // straight to the caller without the cancel log entry written by the catch below.
            cancellationToken.ThrowIfCancellationRequested();
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), LandenorCRMConstants.ModuleAction.CRMAppointmentModule, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.InfoLog, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, true, true, FileLogger.LogCategory.GENERAL);

            try
            {
                // The saved business ID is used for every log entry and upload below. When it is
                // empty, the ID from SettingsData is used instead.
                string ourBusinessID = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(ourBusinessID))
                {
                    ourBusinessID = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }
                // The user ID is used only in log entries.
                string ourUserID = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);
                // === STEP 1: DETERMINE THE DEFAULT START OF THE WINDOW ===
                DateTime defaultStart;
                if (!isDelta)
                {
                    // Run at any date in year Y, the default start is 1 January of Y-3, so the
                    // range can cover up to four calendar years of past data.
                    defaultStart = new DateTime(DateTime.Now.AddYears(-3).Year, 1, 1);  // Jan 1, three years back
                }
                else
                {
                    // A delta sync defaults to AppointmentDeltaMonths before today, cut to
                    // midnight by .Date.
                    defaultStart = DateTime.Now.AddMonths(-SyncWindowSettings.Defaults.AppointmentDeltaMonths).Date;                        // one month back
                }

                //// === STEP 2: PRE-LOAD ALL APPOINTMENTS IN THE FULL RANGE ===
                string errMsg;

                // The resolver receives the configured SyncWindows together with the computed
                // default. The date it returns is the first day of the first section, and the loop
                // below advances this variable in place.
                DateTime processingStart = ResolveSyncStartDate(
                      savedConfiguration.SyncWindows,               // UI/config
                      "Appointment",
                      isDelta,
                      defaultStart
                  );

                // Both branches below set processingEnd and monthsPerSection. They differ only in
                // the default future edge and the log text.
                DateTime processingEnd;
                int monthsPerSection;

                if (isDelta)
                {
                    // The end edge comes from the same configuration, with a default of
                    // AppointmentDeltaFutureMonths ahead of today, so the range can reach into
                    // future appointments.
                    processingEnd = ResolveFutureSyncDate(
                        savedConfiguration.SyncWindows,
                        "Appointment",
                        isDelta,
                        DateTime.Now.AddMonths(SyncWindowSettings.Defaults.AppointmentDeltaFutureMonths).Date
                    );

                    // Section length in months; both branches use 6.
                    monthsPerSection = 6;
                    var durationBefore = (DateTime.Today - processingStart).TotalDays;
                    // These month counts feed only the log line and treat a month as 30 days,
                    // rounded. For example, 1096 days before today gives 36.53, which rounds to
                    // 37.
                    int monthsBefore = (int)Math.Round(durationBefore / 30.0);
                    var durationAfter = (processingEnd - DateTime.Today).TotalDays;
                    int monthsAfter = (int)Math.Round(durationAfter / 30.0);

                    FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                    $"Full-pull window from {processingStart:yyyy-MM-dd} to {processingEnd:yyyy-MM-dd} — " +
                    $"{monthsBefore} month block before today, {monthsAfter} months after.",
                    true, true, FileLogger.LogCategory.GENERAL);
                }
                else
                {
                    // A full sync takes its default end edge from AppointmentFullFutureMonths
                    // instead.
                    processingEnd = ResolveFutureSyncDate(
                        savedConfiguration.SyncWindows,
                        "Appointment",
                        isDelta,
                        DateTime.Now.AddMonths(SyncWindowSettings.Defaults.AppointmentFullFutureMonths).Date
                    );

                    monthsPerSection = 6;
                    var durationBefore = (DateTime.Today - processingStart).TotalDays;
                    int monthsBefore = (int)Math.Round(durationBefore / 30.0);
                    var durationAfter = (processingEnd - DateTime.Today).TotalDays;
                    int monthsAfter = (int)Math.Round(durationAfter / 30.0);

                    FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                    $"Increment-pull window from {processingStart:yyyy-MM-dd} to {processingEnd:yyyy-MM-dd} — " +
                    $"{monthsBefore} months before today, {monthsAfter} months after.",
                    true, true, FileLogger.LogCategory.GENERAL);

                }

                FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                   "Pre-Loading appointments and auxiliary data from CRM",
                 true, true, FileLogger.LogCategory.GENERAL);



                // Every local appointment is loaded once, up front, and all sections compare
                // against this one snapshot. Any error message ends the sync before the
                // integration is called.
                var allAppointments = localDb.GetAllAppointments(out errMsg);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.ErrorLog,
                       $"ERROR: GetAllAppointments: {errMsg}",
                     true, true, FileLogger.LogCategory.GENERAL);

                    return;
                }
                Dictionary<string, CRMAppointment> appointmentDictionary;
                try
                {
                    // Keys the snapshot by CRMAppointmentID. Records with empty IDs are dropped,
                    // and for duplicate IDs GroupBy keeps the first in list order. A null snapshot
                    // leaves the dictionary null, so reading its Count below throws into the
                    // catch, which logs and returns.
                    appointmentDictionary = allAppointments?
                                             .Where(a => !string.IsNullOrEmpty(a.CRMAppointmentID))
                                             .GroupBy(a => a.CRMAppointmentID)
                                             .Select(g => g.First())
                                             .ToDictionary(a => a.CRMAppointmentID, a => a);

                    FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                        $"[Startup] Found {appointmentDictionary.Count} valid appointment records",

                    true, true, FileLogger.LogCategory.GENERAL);

                    // Log skipped records
                    int skippedCount = (allAppointments?.Count ?? 0) - appointmentDictionary.Count;
                    // skippedCount covers both dropped kinds, while emptyIdCount below counts only
                    // empty IDs. For 10 records with 2 empty IDs and one ID appearing twice, the
                    // dictionary holds 7, skippedCount is 3 and emptyIdCount is 2.
                    if (skippedCount > 0)
                    {
                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.WarnLog,
                        $"[Warning] Skipped {skippedCount} appointments with missing or empty IDs",
                    true, true, FileLogger.LogCategory.GENERAL);
                    }

                    // Check for empty IDs
                    int emptyIdCount = allAppointments?.Count(a => string.IsNullOrEmpty(a.CRMAppointmentID)) ?? 0;
                    if (emptyIdCount > 0)
                    {
                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.WarnLog,
                                       $"[Warning] Found {emptyIdCount} records with empty IDs that were skipped",
                    true, true, FileLogger.LogCategory.GENERAL);
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.ErrorLog,
                                      $"[ERROR] Exception in logging: {ex.Message}",
                    true, true, FileLogger.LogCategory.GENERAL);
                    return;
                }


                /* = STEP 3: WALK THROUGH THE WINDOWS AND SORT THE APPOINTMENTS ===*/
                Dictionary<string, CRMAppointment> newAppointments = new Dictionary<string, CRMAppointment>();
                // The three result sets are keyed by CRMAppointmentID, so an appointment reported
                // in more than one section appears at most once per set.
                Dictionary<string, CRMAppointment> changedAppointments = new Dictionary<string, CRMAppointment>();
                Dictionary<string, CRMAppointment> removedAppointments = new Dictionary<string, CRMAppointment>();
                int batchCounter = 0;

                // Walks the range in consecutive sections that share no day. The loop ends once
                // the next start passes processingEnd, so a start later than the end means no
                // integration call at all.
                while (processingStart <= processingEnd)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Each section spans monthsPerSection months minus one day. A start of 1
                    // January gives an end of 30 June, and the next section begins on 1 July. The
                    // last section is cut short at processingEnd.
                    DateTime sectionEnd = processingStart
                        .AddMonths(monthsPerSection)
                        .AddDays(-1)
                        .Date;

                    if (sectionEnd > processingEnd)
                    {
                        sectionEnd = processingEnd;
                    }

                    // batchCounter counts every section requested, including those that return
                    // nothing or null.
                    batchCounter++;

                    // Fetch a single batch from the integration
                    var currentSectionAppointments = integrationInterface.GetAppointments(processingStart, sectionEnd);


                    // Only a non-empty batch is classified. An empty batch is skipped silently and
                    // a null batch only logs a warning, so neither marks any local appointment in
                    // that section as removed.
                    if (currentSectionAppointments != null && currentSectionAppointments.Count > 0)
                    {
                        // Remote records with empty IDs cannot be matched to the local keys, so
                        // they are left out of all three sets.
                        var validSectionAppointments =
                            currentSectionAppointments
                                 .Where(a => !string.IsNullOrEmpty(a.CRMAppointmentID))
                                 .ToList();
                        // This count covers empty IDs only. Duplicate IDs within a batch stay in
                        // the valid list, and the accumulation loops below keep one of them.
                        int skippedCount = currentSectionAppointments.Count - validSectionAppointments.Count;
                        if (skippedCount > 0)
                        {
                            FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.WarnLog,

                          $"[Batch] Skipped {skippedCount} appointments with empty IDs in batch",
                        true, true, FileLogger.LogCategory.GENERAL);

                        }

                        // New means the ID is absent from the local snapshot. Changed means the ID
                        // is present but GetRowHash differs, so an unchanged record lands in
                        // neither list.
                        var sectionNewAppointments = validSectionAppointments
                            .Where(a => !appointmentDictionary.ContainsKey(a.CRMAppointmentID))
                            .ToList();
                        var sectionChangedAppointments = validSectionAppointments
                            .Where(a => appointmentDictionary.TryGetValue(a.CRMAppointmentID, out var existing)
                                        && existing.GetRowHash() != a.GetRowHash())
                            .ToList();

                        List<CRMAppointment> localSectionAppointments = new List<CRMAppointment>();
                        if (allAppointments != null)
                        {
                            // The local side of the comparison takes the snapshot records whose
                            // AptDateTime lies between the section's start and end, inclusive.
                            localSectionAppointments = allAppointments
                                .Where(a => a.AptDateTime >= processingStart && a.AptDateTime <= sectionEnd)
                                .ToList();
                        }

                        // Any of those local records whose ID is not in this remote batch becomes
                        // a removal candidate.
                        var sectionRemovedAppointments = localSectionAppointments
                            .Where(a => !validSectionAppointments.Any(b => b.CRMAppointmentID == a.CRMAppointmentID))
                            .ToList();

                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                       $"[Batch] Counts — totalLateOps:{localSectionAppointments.Count} past:{sectionNewAppointments.Count} future:{sectionChangedAppointments.Count} lateOps:{sectionRemovedAppointments.Count}",
                    true, true, FileLogger.LogCategory.GENERAL);


                        // Add unique appointments from current batch to our collection
                        foreach (var appointment in sectionNewAppointments)
                        {
                            // A new ID is kept from the first section that reports it; later
                            // copies are ignored.
                            if (!newAppointments.ContainsKey(appointment.CRMAppointmentID))
                            {
                                newAppointments[appointment.CRMAppointmentID] = appointment;
                            }
                        }
                        foreach (var appointment in sectionChangedAppointments)
                        {
                            // A changed record is dropped when its ID is already in the new set.
                            // Otherwise, a later section overwrites an earlier entry for the same
                            // ID.
                            if (!newAppointments.ContainsKey(appointment.CRMAppointmentID))
                            {
                                changedAppointments[appointment.CRMAppointmentID] = appointment;
                            }
                        }
                        foreach (var appointment in sectionRemovedAppointments)
                        {
                            // A removal is recorded only when the ID is in neither the new nor the
                            // changed set at this point. The check looks only at entries already
                            // collected from this and earlier sections.
                            if (!newAppointments.ContainsKey(appointment.CRMAppointmentID))
                            {
                                if (!changedAppointments.ContainsKey(appointment.CRMAppointmentID))
                                {
                                    removedAppointments[appointment.CRMAppointmentID] = appointment;
                                }
                            }
                        }

                        // The logged counts are running totals across all sections processed so
                        // far.
                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                       $"[Progress] Completed batch {batchCounter} - Accumulated counts: past ({newAppointments.Count}), future ({changedAppointments.Count}), lateOps ({removedAppointments.Count})",
                    true, true, FileLogger.LogCategory.GENERAL);


                    }
                    else if (currentSectionAppointments == null)
                    {
                        // A null batch is logged and the loop moves on to the next section without
                        // retrying this one.
                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.WarnLog,
                     $"[Info] Null data received within current batch range: {processingStart:yyyy-MM-dd} to {sectionEnd:yyyy-MM-dd}",
                  true, true, FileLogger.LogCategory.GENERAL);
                    }


                    // .Date drops any time of day, so every later section starts at midnight.
                    processingStart = sectionEnd.AddDays(1).Date; // Start next batch from the day after the current batch ended
                }

                // Log batch processing results
                FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                       $"[Progress] Proccessed {batchCounter} batches",
                    true, true, FileLogger.LogCategory.GENERAL);

                // Log results before processing            
                var totalAppointmentsCount = newAppointments.Count + changedAppointments.Count + removedAppointments.Count;
                FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk,
                    FileLogger.EventType.InfoLog,
                    $"Pulled {totalAppointmentsCount} total appointments to process → Past: {newAppointments.Count}, Upcoming: {changedAppointments.Count}, Before: {removedAppointments.Count}",
                      true, true, FileLogger.LogCategory.GENERAL);


                // When all three sets are empty, nothing is uploaded and localDb is left
                // untouched.
                if (totalAppointmentsCount > 0)
                {
                    if (newAppointments.Count > 0)
                    {
                        // Only the first five keys of each set are logged, joined with "; ".
                        string newIds = string.Join("; ", newAppointments.Keys.Take(5));
                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk,
                                        FileLogger.EventType.InfoLog,
                       $"[Sample] Past appointment IDs: {newIds}",
                     true, true, FileLogger.LogCategory.GENERAL);

                    }

                    if (changedAppointments.Count > 0)
                    {
                        string changedIds = string.Join("; ", changedAppointments.Keys.Take(5));
                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk,
                                        FileLogger.EventType.InfoLog,
                       $"[Sample] Upcoming appointment IDs: {changedIds}",
                     true, true, FileLogger.LogCategory.GENERAL);

                    }

                    if (removedAppointments.Count > 0)
                    {
                        string removedIds = string.Join("; ", removedAppointments.Keys.Take(5));
                        // This is the last sample log. The three groups are then processed one
                        // after another, and an exception rethrown by ProcessAppointmentGroup
                        // skips the remaining groups and is logged by the outer catch.
                        FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk,
                                        FileLogger.EventType.InfoLog,
                       $"[Sample] Before window appointment IDs: {removedIds}",
                     true, true, FileLogger.LogCategory.GENERAL);
                    }

                    // / STEP 4: PROCESS EACH GROUP SEPARATELY (SYNCHRONOUS) ===
                    // Process in this EXACT order: removed → changed → new

                    // Process removed appointments
                    this.ProcessAppointmentGroup(removedAppointments.Values.ToList(), "Delete", ourBusinessID);


                    // Process changed appointments
                    this.ProcessAppointmentGroup(changedAppointments.Values.ToList(), "Update", ourBusinessID);


                    // Process new appointments
                    this.ProcessAppointmentGroup(newAppointments.Values.ToList(), "Insert", ourBusinessID);

                    // Final summary of all processing
                    FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk,
                        FileLogger.EventType.InfoLog,
                   $"[Summary] Processed {totalAppointmentsCount} total appointments",
                 true, true, FileLogger.LogCategory.GENERAL);


                }
                else
                {
                    // Reached when every section was empty or null, or matched the local snapshot
                    // exactly.
                    FileLogger.AppendLog(ourBusinessID, ourUserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, LandenorCRMConstants.Activity.GetCRMAppointmentsBulk, FileLogger.EventType.InfoLog,
                       $"No Appointments pulled from CRM sent to AWS",
                     true, true, FileLogger.LogCategory.GENERAL);

                }
            }
            catch (OperationCanceledException)
            {
                // A cancellation from any section or group ends here. It is logged and rethrown,
                // which also skips the completion log below.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty),
                                 SettingsData.crmBirdgeUser.UserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                                 MethodBase.GetCurrentMethod().Name, FileLogger.EventType.WarnLog,
                                 LandenorCRMConstants.Activity.Cancel_BulkLoadAppointments,
                                 true, true, FileLogger.LogCategory.GENERAL);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack trace and not rethrown, so the
                // completion log below is still written and the caller sees a normal return.
                FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.ErrorLog, ex.Message + Environment.NewLine + ex.StackTrace, true, true, FileLogger.LogCategory.GENERAL);
            }
            FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), LandenorCRMConstants.ModuleAction.CRMAppointmentModule, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.InfoLog, LandenorCRMConstants.Activity.Completed_GetCRMAppointmentsBulk, true, true, FileLogger.LogCategory.GENERAL);
        }

        /// <summary>
        /// Process a group of appointments (removed, changed or new) completely before proceeding to next group
        /// </summary>
        /// <param name="appointments">List of appointments to process</param>
        /// <param name="action">Sync action of this group, also used for logging</param>
        /// <param name="businessID">Business ID for logging</param>
        private void ProcessAppointmentGroup(List<CRMAppointment> appointments, string action, string businessID)
        {
            // A null or empty group returns at once, with no log entry and no cancellation check.
            if (appointments == null || appointments.Count == 0) return;

            try
            {
                // Check cancellation
                cancellationToken.ThrowIfCancellationRequested();

                // For large sets, process in pages
                if (appointments.Count > 1000)
                {
                    // Groups above 1000 records go to ProcessLargeAppointmentSet, which catches
                    // and logs its own exceptions, so failures inside it do not reach the catch
                    // below.
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                  action, FileLogger.EventType.InfoLog,
                  $"[Chunked] Processing {action} group in chunks due to large size ({appointments.Count})",
                   true, true, FileLogger.LogCategory.GENERAL);

                    ProcessLargeAppointmentSet(appointments, action, businessID);
                }
                else
                {
                    // For smaller sets, process directly
                    FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                   action, FileLogger.EventType.InfoLog,
                   $"[Direct] Processing {action} group directly ({appointments.Count})",
                   true, true, FileLogger.LogCategory.GENERAL);

                    // Groups of 1 to 1000 records are handed whole to
                    // ProcessAppointmentPageWithSave.
                    ProcessAppointmentPageWithSave(appointments, action, businessID);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under the group's action and rethrown, so SyncAppointments
                // stops before the next group.
                FileLogger.AppendLog(businessID, SettingsData.crmBirdgeUser.UserID, LandenorCRMConstants.ModuleAction.CRMAppointmentModule, action, FileLogger.EventType.ErrorLog,
                                  action + " - failed to process group: " + ex.Message,
                                   true, true, FileLogger.LogCategory.GENERAL);
                throw;
            }
        }

        /// <summary>
        /// Sends one group to SaveAppointmentDataToS3, in pages of 10000 records when the group is
        /// larger than that and as a single page otherwise. A failed page is counted and named in
        /// the summary but does not stop later pages. Exceptions are logged here rather than
        /// rethrown.
        /// </summary>
        private void ProcessLargeAppointmentSet(
             List<CRMAppointment> appointments,
             string action,
             string businessID)
        {
            try
            {
                // page‐size we chose
                int pageSize = 10000;

                // The location ID from savedBusiness becomes part of every file name and of the
                // queued file key.
                var locationId = savedBusiness.location.LocationID.ToStringOrDefault(string.Empty);
                var userId = SettingsData.crmBirdgeUser.UserID;
                var category = FileLogger.LogCategory.GENERAL;

                FileLogger.AppendLog(
                    businessID,
                    userId,
                    LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                    action,
                    FileLogger.EventType.InfoLog,
                    $"[Page] Received {appointments.Count} records",
                    true, true, category);

                // For 25000 records, totalPages is 3. Offsets 0, 10000 and 20000 give pages 1, 2
                // and 3, and the last page holds 5000 records.
                if (appointments.Count > pageSize)
                {
                    // chunk into S3‐upload pages
                    var totalPages = (int)Math.Ceiling((double)appointments.Count / pageSize);

                    FileLogger.AppendLog(
                        businessID,
                        userId,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                        action,
                        FileLogger.EventType.InfoLog,
                        $"[Chunked] Processing {appointments.Count} records in {totalPages} pages of up to {pageSize}",
                        true, true, category);

                    int success = 0;
                    int failed = 0;
                    var failedPages = new List<string>();

                    for (int offset = 0; offset < appointments.Count; offset += pageSize)
                    {
                        int pageNum = offset / pageSize + 1;
                        var batch = appointments
                            .Skip(offset)
                            .Take(pageSize)
                            .ToList();

                        try
                        {
                            bool ok = SaveAppointmentDataToS3(
                                batch,
                                action,
                                businessID,
                                locationId,
                                pageNum,
                                totalPages);

                            // A page counts as failed when SaveAppointmentDataToS3 returns false
                            // or throws; both cases add it to failedPages.
                            if (ok) success++;
                            else failed++;

                            if (!ok)
                                failedPages.Add($"Page {pageNum}");
                        }
                        catch (Exception ex)
                        {
                            failed++;
                            failedPages.Add($"Page {pageNum}");
                            FileLogger.AppendLog(
                                businessID,
                                userId,
                                LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                                $"Page {pageNum}",
                                FileLogger.EventType.ErrorLog,
                                $"[Page Error] Page {pageNum}/{totalPages} fatal: {ex.Message}",
                                true, true, category);
                        }

                        // short pause before the next page
                        if (pageNum < totalPages)
                        {
                            // The 100 ms pause is skipped after the last page.
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    // final summary
                    var summary =
                      $"[Chunked] {appointments.Count} records in {totalPages} pages: {success} succeeded, {failed} failed";
                    if (failedPages.Count > 0)
                        summary += $" ({string.Join("; ", failedPages)})";
                    // The summary is logged as a warning when any page failed.
                    var eventType = failed > 0
                        ? FileLogger.EventType.WarnLog
                        : FileLogger.EventType.InfoLog;

                    FileLogger.AppendLog(
                        businessID,
                        userId,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                        action,
                        eventType,
                        summary,
                        true, true, category);
                }
                else
                {
                    FileLogger.AppendLog(
                        businessID,
                        userId,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                        action,
                        FileLogger.EventType.InfoLog,
                        $"[Direct] Processing {appointments.Count} records as a single page",
                        true, true, category);

                    // The single-page result is not checked here; a failure shows only in the log
                    // entries written by SaveAppointmentDataToS3.
                    SaveAppointmentDataToS3(appointments, action, businessID, locationId, 1, 1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the per-page try end here and are not rethrown, so
                // ProcessAppointmentGroup sees a normal return.
                FileLogger.AppendLog(
                    businessID,
                    SettingsData.crmBirdgeUser.UserID,
                    LandenorCRMConstants.ModuleAction.CRMAppointmentModule,
                    action,
                    FileLogger.EventType.ErrorLog,
                    $"[Chunked] ProcessLargeAppointmentSet fatal: {ex.Message}",
                    true, true, FileLogger.LogCategory.GENERAL);
            }
        }

        /// <summary>
        /// Writes one page of appointments to JSON, compresses and encrypts it,
        /// uploads it to S3, queues it for processing and then syncs the local store.
        /// </summary>
        private bool SaveAppointmentDataToS3(
            List<CRMAppointment> chunk,
            string action,
            string businessId,
            string locationId,
            int pageNumber,
            int totalPages)
        {
            // The table name travels in the queue message and is passed to the local sync.
            string tableName = "CRMAppointment";
            // The first eight hex digits of a new GUID set apart two files written for the same
            // action within the same second.
            string uniqueId = Guid.NewGuid().ToString("N").Substring(0, 8);
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // With 3 pages, page 2 of an Update group is named
            // {locationId}_Update_{timestamp}_Page2of3_{uniqueId}.json. A single page drops the
            // Page part.
            string fileName = totalPages > 1
                ? $"{locationId}_{action}_{timestamp}_Page{pageNumber}of{totalPages}_{uniqueId}.json"
                : $"{locationId}_{action}_{timestamp}_{uniqueId}.json";
            string jsonFilePath = Path.Combine(appDirectory, fileName);
            // Both files sit in appDirectory and share a base name; only the extension differs.
            string zipFilePath = Path.Combine(appDirectory, Path.GetFileNameWithoutExtension(fileName) + ".zip");
            string pageActivity = $"Page {pageNumber}";

            try
            {
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                    LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                    FileLogger.EventType.InfoLog,
                    $"[Page] Processing page {pageNumber}/{totalPages} with {chunk.Count} records into {fileName}",
                    true, true, FileLogger.LogCategory.GENERAL);

                // 1) Serialize the page to a JSON file
                string writeMessage;
                // Each step below returns false at its first failure and leaves later steps
                // undone. The finally block deletes whichever of the two files exist either way.
                if (!JsonFileWriter.WriteToJsonFile<CRMAppointment>(chunk, jsonFilePath, out writeMessage))
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                        FileLogger.EventType.ErrorLog,
                        $"[Page] Failed to write JSON for page {pageNumber}: {writeMessage}",
                        true, true, FileLogger.LogCategory.GENERAL);
                    return false;
                }

                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                    LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                    FileLogger.EventType.InfoLog,
                    $"[Page] JSON written for page {pageNumber}: {writeMessage}",
                    true, true, FileLogger.LogCategory.GENERAL);

                // 2) Compress and encrypt the file
                bool compressed = false;
                string compressMessage;
                // The zip password is built from the business and location IDs. Its plain copy
                // exists only for the compression call and is wiped in the inner finally, while
                // the using block disposes the SecureString.
                using (SecureString credential = BuildSecureCredential(businessId, locationId))
                {
                    string password = SecureStringToPlainText(credential);
                    try
                    {
                        compressed = ZipEncryptionHelper.CompressAndEncryptFile(jsonFilePath, zipFilePath, password, out compressMessage);
                    }
                    finally
                    {
                        if (password != null)
                        {
                            WipeString(ref password);
                        }
                    }
                }

                if (!compressed)
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                        FileLogger.EventType.ErrorLog,
                        $"[Page] Failed to compress page {pageNumber}: {compressMessage}",
                        true, true, FileLogger.LogCategory.GENERAL);
                    return false;
                }

                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                    LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                    FileLogger.EventType.InfoLog,
                    $"[Page] Compressed page {pageNumber}: {compressMessage}",
                    true, true, FileLogger.LogCategory.GENERAL);

                // 3) Upload that exact file to S3
                S3LogUploader uploader = new S3LogUploader(awsAccessKey, awsSecretKey);
                // The upload receives the local zip path, and its out message is logged if the
                // upload fails.
                string zipFileName = Path.GetFileName(zipFilePath);
                string uploadMessage;
                if (!uploader.UploadDataFileonAmazon(businessId, locationId, zipFilePath, out uploadMessage))
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                        FileLogger.EventType.ErrorLog,
                        $"[Bulk Load] Failed to upload page {pageNumber} to S3: {uploadMessage}",
                         true, true, FileLogger.LogCategory.GENERAL);
                    return false;
                }

                // 4) Queue the uploaded file for processing
                string s3Key = $"{businessId}/{locationId}/{zipFileName}";
                // The queued message refers to the upload by s3Key, built as
                // businessId/locationId/zip name. It flags the file as a compressed, encrypted
                // bulk upload of chunk.Count rows for the table named above.
                CRMUploadModel uploadModel = new CRMUploadModel
                {
                    UploadID = Guid.NewGuid().ToString(),
                    BusinessID = businessId,
                    LocationID = locationId,
                    Action = action,
                    HardwareID = string.Empty,
                    FileName = s3Key,
                    ObjectString = string.Empty,
                    TableName = tableName,
                    IsBulk = true,
                    RecordCount = chunk.Count,
                    IsCompressed = true,
                    IsEncrypted = true
                };

                // The model is sent as a one-item list with the BulkUpload object type. A send
                // failure returns false before localDb is touched.
                if (!sqsHandler.SendDataToServerUsingSQSMultipleObject(businessId, AmazonSQSHandler.SQSObjectType.BulkUpload, new List<object> { uploadModel }))
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                        FileLogger.EventType.ErrorLog,
                        $"[Page] Failed to queue page {pageNumber} for processing",
                        true, true, FileLogger.LogCategory.GENERAL);
                    return false;
                }

                // 5) Sync the local store
                Stopwatch stopwatch = Stopwatch.StartNew();
                string syncMessage;
                // The local store is updated only after the page is queued, using the same action
                // and table name. The stopwatch times just this call.
                bool synced = localDb.BulkLocalDataSync<CRMAppointment>(chunk, action, tableName, out syncMessage);
                stopwatch.Stop();

                if (synced)
                {
                    FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                        LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                        FileLogger.EventType.InfoLog,
                        $"[Page] Synced page {pageNumber}/{totalPages} ({chunk.Count} records) in {stopwatch.ElapsedMilliseconds} ms",
                        true, true, FileLogger.LogCategory.GENERAL);
                    return true;
                }

                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                    LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                    FileLogger.EventType.WarnLog,
                    $"[Page] Local sync failed for page {pageNumber}: {syncMessage}",
                    true, true, FileLogger.LogCategory.GENERAL);
                // Once the page is queued, a failed local sync is logged as a warning but the page
                // still returns true.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the steps above returns false, and the finally cleanup still
                // runs.
                FileLogger.AppendLog(businessId, SettingsData.crmBirdgeUser.UserID,
                    LandenorCRMConstants.ModuleAction.CRMAppointmentModule, pageActivity,
                    FileLogger.EventType.ErrorLog,
                    $"Error processing page {pageNumber}: {ex.Message}",
                    true, true, FileLogger.LogCategory.GENERAL);
                return false;
            }
            finally
            {
                try
                {
                    // Deletion errors are swallowed, so cleanup cannot change the method's result
                    // or throw to the caller.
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
        }

        /// <summary>
        /// Overwrites the string's characters in place with null characters through a pointer, then
        /// clears the caller's reference. The project must allow unsafe code for this method to
        /// compile.
        /// </summary>
        private unsafe void WipeString(ref string value)
        {
            if (value == null)
            {
                return;
            }
            // fixed pins the string, so the garbage collector cannot move it while the loop writes
            // through the pointer.
            fixed (char* chars = value)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    chars[i] = '\0';
                }
            }
            // Because value is a ref parameter, setting it to null also clears the caller's
            // variable.
            value = null;
        }
    }
}
