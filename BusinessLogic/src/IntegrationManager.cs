/*
 * Keeps a local database in step with reference data read from a CRM adapter, and pushes each
 * difference to a server through an SQS handler. The constructor stores the saved configuration
 * and business. When a CRM name is set, it makes sure the adapter registry is loaded and then asks
 * it for the adapter that every Sync method reads from. Each Sync method checks the cancellation
 * token, picks a business ID, fetches the CRM list and the local list, and splits records into
 * removed, changed and new sets by ID and data hash. It hands each set to a matching upload
 * method, which sends the batch and, only on success, writes the items to the local database.
 * Failures are logged rather than thrown.
 */
using DataModels;
using DataModels.Interface;
using DataModels.CRMModels;
using DataModels.LocalDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security;
using Newtonsoft.Json;
using System.Reflection;
using AppLogger;
using System.Data;
using static AppLogger.FileLogger;
using Utility;
using static DataModels.ObjectExtensions;
using System.Reflection.Emit;

namespace BusinessLogic
{
    public partial class IntegrationManager
    {
        /// <summary>
        /// Sends upload batches to the server; each upload method goes on to local writes only when
        /// its send call returns true.
        /// </summary>
        AmazonSQSHandler sqsHandler;

        /// <summary>
        /// Built by AdapterRegistry in the constructor. It stays null when no CRM name is
        /// configured or creation throws; a Sync method's first call on it then throws and is
        /// caught by that method's own handler.
        /// </summary>
        BaseIntegrationInterface integrationInterface;
        private SecureString awsAccessKey;
        private SecureString awsSecretKey;

        string statusMessage = "";

        /// <summary>
        /// Folder of the executing assembly, resolved once per instance when field initializers
        /// run.
        /// </summary>
        string appDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Checked at the start of each Sync method. A cancellation there throws
        /// OperationCanceledException, which that method's catch logs before the completion entry
        /// is still written.
        /// </summary>
        CancellationToken cancellationToken = CancellationToken.None;
        private CancellationTokenSource syncCancelSource;
        CancellationTokenSource guiCancellation;
        private static volatile IntegrationManager activeInstance;
        /// <summary>
        /// Local store whose records carry the ID and DataHash the Sync methods compare against,
        /// and which LocalDataSync updates after an accepted upload.
        /// </summary>
        LightDBManager localDb = new LightDBManager();

        /// <summary>
        /// Replaced by the constructor arguments; the Sync methods read
        /// savedBusiness.business.BusinessID first and fall back to SettingsData when it is empty.
        /// </summary>
        SavedConfigurationModel savedConfiguration = new SavedConfigurationModel();
        SavedBusinessModel savedBusiness = new SavedBusinessModel();

        public IntegrationManager(SavedConfigurationModel _savedConfigurationModel, SavedBusinessModel _savedBusinessModel)
        {
            savedConfiguration = _savedConfigurationModel;
            savedBusiness = _savedBusinessModel;

            // A null configuration or blank CRM name ends construction here, leaving
            // integrationInterface null.
            if (string.IsNullOrEmpty(savedConfiguration?.CRMName))
            {
                // Nothing configured yet, skip building adapter.
                return;
            }

            // CreateCrm needs adapters registered, so an unloaded registry gets one registration
            // attempt from the current AppDomain before the lookup.
            if (!AdapterRegistry.IsLoaded)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID, SettingsData.crmBirdgeUser?.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Warning, "Adapter registry not loaded, attempting to register from current AppDomain.", true, true, LogCategory.Root);

                AdapterRegistry.RegisterFromCurrentAppDomain();

            }

            try
            {
                // savedConfiguration is passed by ref, so the registry may replace the instance
                // this manager keeps.
                integrationInterface = AdapterRegistry.CreateCrm(savedConfiguration.CRMName, ref savedConfiguration);
            }
            catch (Exception ex)
            {
                // A creation failure is only logged; the constructor still completes, with no
                // adapter.
                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID, SettingsData.crmBirdgeUser?.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Root);
            }
        }


        /// <summary>
        /// Static, so this lock and these run flags are shared by every IntegrationManager instance
        /// in the process.
        /// </summary>
        static readonly object syncLock = new object();
        static volatile bool isSyncRunning = false, isCurrentSyncGuiInitiated = false;
        static DateTime lastSyncTime = DateTime.MinValue;


        static readonly object stateLock = new object();
        /// <summary>
        /// volatile gives fresh single reads and writes across threads, but a read-then-write
        /// sequence is not atomic without stateLock.
        /// </summary>
        static volatile bool isSyncPending = false;
        static volatile SyncType currentSyncType = SyncType.Delta;

        /// <summary>
        /// Invoke a public, parameterless method of the matching type
        /// only if the runtime instance is really that type (no hard reference).
        /// </summary>
        static void InvokeMethodIfTypeMatches(
                BaseIntegrationInterface crm,
                string typeName,
                string methodName)
        {
            // A null adapter means there is nothing to inspect, so the call is a no-op.
            if (crm == null) return;

            var crmType = crm.GetType();
            // Matches on the short type name with an ordinal, case-sensitive compare, so the
            // namespace is ignored and "FooCrm" does not match "foocrm".
            if (!string.Equals(crmType.Name, typeName, StringComparison.Ordinal))
                return;

            try
            {
                // Only a public instance method with no parameters is looked up. When none exists,
                // GetMethod returns null and the null-conditional skips the call without logging.
                crmType.GetMethod(methodName,
                                   BindingFlags.Instance | BindingFlags.Public,
                                   null, Type.EmptyTypes, null)
                        ?.Invoke(crm, null);
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the invoked method arrive wrapped in
                // TargetInvocationException, so ex.Message here is the wrapper's message.
                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID, SettingsData.crmBirdgeUser?.UserID, "", "InitCRMNoRef",
                        EventType.Warning, $"InitCRM {typeName}.{methodName} failed: {ex.Message}", true, true, LogCategory.Root);
            }
        }


        /// <summary>
        /// Diffs CRM locations against local ones and uploads deletions, updates and additions as
        /// separate batches. It logs start and completion around the work.
        /// </summary>
        private void SyncLocations()
        {
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                 $"Sync Start Practice", true, false, LogCategory.Entry);

            try
            {
                // Throws before any CRM or database call when cancellation was requested; the
                // catch below logs it.
                cancellationToken.ThrowIfCancellationRequested();

                // A business ID from the saved business wins; SettingsData is consulted only when
                // that comes back empty.
                string businessId = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                string user = SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty);

                var crmLocations = integrationInterface.GetLocations();

                // The local read reports problems through localError rather than by throwing; a
                // non-empty value blocks the diff below.
                var localLocations = localDb.GetLocations(out var localError);

                // An empty or null CRM list also blocks the diff, so no deletions are sent when
                // the adapter returns nothing.
                if (crmLocations != null && crmLocations.Count > 0 && string.IsNullOrEmpty(localError))
                {

                    // ToDictionary throws ArgumentException on duplicate local IDs, which ends
                    // this pass in the catch block.
                    var localHashes = localLocations.ToDictionary(p => p.ID, p => p.DataHash);

                    // Example: local {1:"a", 2:"b"} and CRM [1 "a", 2 "c", 3 "d"], all flagged
                    // IsModify, gives updated [2] and added [3]. Records with IsModify false are
                    // never sent as updates or additions.
                    var updated = crmLocations
                        .Where(a => a.IsModify && localHashes.ContainsKey(a.ID) && a.DataHash != localHashes[a.ID])
                        .ToList();

                    var added = crmLocations
                        .Where(a => a.IsModify && !localHashes.ContainsKey(a.ID))
                        .ToList();

                    // Removal ignores IsModify: any local record whose ID is absent from the CRM
                    // list is removed. Each local record scans the CRM list, so cost grows as
                    // local count times CRM count.
                    var removed = localLocations
                        .Where(a => !crmLocations.Any(p => p.ID == a.ID))
                        .ToList();

                    // Deletes go first, then updates, then additions, each as its own send; a
                    // failed batch does not stop the later ones.
                    CRMUploadLocations(removed, LocationType.LocationDelete, businessId);
                    CRMUploadLocations(updated, LocationType.LocationUpdate, businessId);
                    CRMUploadLocations(added, LocationType.NewLocation, businessId);
                }
                else
                {
                    // Reached for a null or empty CRM list or a local read error, logged as an
                    // exception-type event.
                    AppLogger.FileLogger.AppendLog(businessId, user, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, "Locations not found", true, true, LogCategory.Entry);
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Entry);
            }

            // Written after the catch, so completion is logged even when the pass failed.
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                      $"Sync Completed Practice", true, true, LogCategory.Entry);

        }

        private void CRMUploadLocations(List<CRMPractice> locationsList, string uploadType, string businessCode)
        {
            // An empty set skips the send entirely, so no empty batch reaches the server.
            if (locationsList == null || locationsList.Count == 0)
            {
                return;
            }

            string errorMessage = null;

            try
            {

                // Each record is wrapped with the change type so one batch can be replayed item by
                // item into the local store.
                var uploads = locationsList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                // The batch is all-or-nothing locally: on false, nothing is written, so the same
                // differences show up again on the next diff.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCode, AmazonSQSHandler.SQSObjectType.Locations, uploads.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in uploads)
                    {
                        // Items are written one at a time, and an error reported through
                        // errorMessage does not stop the loop.
                        localDb.LocalDataSync(crmUpload, out errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Send or local-write exceptions are logged and swallowed, so the caller carries
                // on with its next batch.
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }


        /// <summary>
        /// Same diff-and-upload pass as SyncLocations, applied to operatory records.
        /// </summary>
        private void SyncOperatories()
        {
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                 $"Sync Start Operatory", true, true, LogCategory.Entry);
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                string businessId = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                string user = SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty);

                var crmOperatories = integrationInterface.GetOperatory();

                var localOperatories = localDb.GetOperatory(out var localError);

                // Same guard as for locations: nothing is diffed unless the CRM returned records
                // and the local read succeeded.
                if (crmOperatories != null && crmOperatories.Count > 0 && string.IsNullOrEmpty(localError))
                {

                    var localHashes = localOperatories.ToDictionary(p => p.ID, p => p.DataHash);

                    var updated = crmOperatories
                        .Where(a => a.IsModify && localHashes.ContainsKey(a.ID) && a.DataHash != localHashes[a.ID])
                        .ToList();

                    var added = crmOperatories
                        .Where(a => a.IsModify && !localHashes.ContainsKey(a.ID))
                        .ToList();

                    var removed = localOperatories
                        .Where(a => !crmOperatories.Any(p => p.ID == a.ID))
                        .ToList();

                    // Removed, updated and added sets are sent in that order, each as a separate
                    // batch.
                    CRMUploadOperatory(removed, LocationType.LocationDelete, businessId);
                    CRMUploadOperatory(updated, LocationType.LocationUpdate, businessId);
                    CRMUploadOperatory(added, LocationType.NewLocation, businessId);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), user, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, "Patients not found", true, true, LogCategory.Entry);
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Entry);
            }

            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                      $"Sync Completed Operatory", true, true, LogCategory.Entry);

        }

        /// <summary>
        /// Sends one operatory batch and mirrors it locally only when the send returns true.
        /// </summary>
        private void CRMUploadOperatory(List<CRMOperatory> operatoryList, string uploadType, string businessCode)
        {
            if (operatoryList == null || operatoryList.Count == 0)
            {
                return;
            }

            string errorMessage = null;

            try
            {

                var uploads = operatoryList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                // On a false result, the local store keeps its old hashes, so these operatories
                // are diffed again next time.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCode, AmazonSQSHandler.SQSObjectType.Locations, uploads.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in uploads)
                    {
                        localDb.LocalDataSync(crmUpload, out errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }


        /// <summary>
        /// Provider pass. Unlike the other passes, it reads the local list only after the CRM
        /// returned providers.
        /// </summary>
        private void SyncProviders()
        {
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                 $"Sync Start Provider", true, true, LogCategory.Entry);
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                string businessId = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                string user = SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty);

                var crmProviders = integrationInterface.GetProviders();

                // The local store is not queried at all when the CRM list is null or empty.
                if (crmProviders != null && crmProviders.Count > 0)
                {
                    var localProviders = localDb.GetProviders(out var localError);
                    // This return leaves the method directly, so the "Sync Completed Provider"
                    // entry below is not written on a local read error.
                    if (!string.IsNullOrEmpty(localError)) return;

                    var localHashes = localProviders.ToDictionary(p => p.ID, p => p.DataHash);

                    // An update needs IsModify set, an existing local ID, and a hash different
                    // from the stored one.
                    var updated = crmProviders
                        .Where(a => a.IsModify && localHashes.ContainsKey(a.ID) && a.DataHash != localHashes[a.ID])
                        .ToList();

                    var added = crmProviders
                        .Where(a => a.IsModify && !localHashes.ContainsKey(a.ID))
                        .ToList();

                    var removed = localProviders
                        .Where(a => !crmProviders.Any(p => p.ID == a.ID))
                        .ToList();

                    // Provider deletions, updates and additions go out in that order.
                    CRMUploadProvider(removed, LocationType.LocationDelete, businessId);
                    CRMUploadProvider(updated, LocationType.LocationUpdate, businessId);
                    CRMUploadProvider(added, LocationType.NewLocation, businessId);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(businessId, user, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, "Provider not found", true, true, LogCategory.Entry);
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Entry);
            }

            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                      $"Sync Completed Provider", true, true, LogCategory.Entry);

        }

        /// <summary>
        /// Uploads one provider batch; local rows change only after the server send succeeds.
        /// </summary>
        private void CRMUploadProvider(List<CRMProvider> providersList, string uploadType, string businessCode)
        {
            if (providersList == null || providersList.Count == 0)
            {
                return;
            }

            string errorMessage = null;

            try
            {

                var uploads = providersList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCode, AmazonSQSHandler.SQSObjectType.Locations, uploads.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in uploads)
                    {
                        localDb.LocalDataSync(crmUpload, out errorMessage);
                    }
                }

            }
            catch (Exception ex)
            {
                // This handler logs the business code and puts the upload type in the slot the
                // other handlers use for the method name.
                AppLogger.FileLogger.AppendLog(businessCode, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), "", uploadType, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }


        /// <summary>
        /// Payment-type pass with the same diff rules as locations.
        /// </summary>
        private void SyncPaymentTypes()
        {
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                 $"Sync Start Payment", true, true, LogCategory.Entry);
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                string businessId = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                // The user ID here comes from the saved business rather than SettingsData, and it
                // is used only in the not-found log.
                string user = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);

                var crmPaymentTypes = integrationInterface.GetPaymentTypes();

                var localPaymentTypes = localDb.GetPaymentTypes(out var localError);

                // Requires a non-empty CRM list and a clean local read before any diff is made.
                if (crmPaymentTypes != null && crmPaymentTypes.Count > 0 && string.IsNullOrEmpty(localError))
                {

                    var localHashes = localPaymentTypes.ToDictionary(p => p.ID, p => p.DataHash);

                    var updated = crmPaymentTypes
                        .Where(a => a.IsModify && localHashes.ContainsKey(a.ID) && a.DataHash != localHashes[a.ID])
                        .ToList();

                    var added = crmPaymentTypes
                        .Where(a => a.IsModify && !localHashes.ContainsKey(a.ID))
                        .ToList();

                    var removed = localPaymentTypes
                        .Where(a => !crmPaymentTypes.Any(p => p.ID == a.ID))
                        .ToList();

                    // Deletes, updates and additions are sent as three separate batches in that
                    // order.
                    CRMUploadPayment(removed, LocationType.LocationDelete, businessId);
                    CRMUploadPayment(updated, LocationType.LocationUpdate, businessId);
                    CRMUploadPayment(added, LocationType.NewLocation, businessId);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(businessId, user, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, "PaymentTypes not found", true, true, LogCategory.Entry);
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Entry);
            }

            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                      $"Sync Completed Payment", true, true, LogCategory.Entry);

        }

        /// <summary>
        /// Uploads one payment-type batch and mirrors each item locally after a successful send.
        /// </summary>
        private void CRMUploadPayment(List<CRMPaymentType> paymenttypeList, string uploadType, string businessCode)
        {
            if (paymenttypeList == null || paymenttypeList.Count == 0)
            {
                return;
            }

            string errorMessage = null;

            try
            {

                var uploads = paymenttypeList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                // A false result leaves local payment types untouched, so the change is retried on
                // the next pass.
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCode, AmazonSQSHandler.SQSObjectType.Locations, uploads.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in uploads)
                    {
                        localDb.LocalDataSync(crmUpload, out errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with the business code and upload type, then swallowed so the remaining
                // batches still run.
                AppLogger.FileLogger.AppendLog(businessCode, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), "", uploadType, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }
    }
}
