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
        AmazonSQSHandler sqsHandler;

        BaseIntegrationInterface integrationInterface;
        private SecureString awsAccessKey;
        private SecureString awsSecretKey;

        string statusMessage = "";

        string appDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        CancellationToken cancellationToken = CancellationToken.None;
        private CancellationTokenSource syncCancelSource;
        CancellationTokenSource guiCancellation;
        private static volatile IntegrationManager activeInstance;
        LightDBManager localDb = new LightDBManager();

        SavedConfigurationModel savedConfiguration = new SavedConfigurationModel();
        SavedBusinessModel savedBusiness = new SavedBusinessModel();

        public IntegrationManager(SavedConfigurationModel _savedConfigurationModel, SavedBusinessModel _savedBusinessModel)
        {
            savedConfiguration = _savedConfigurationModel;
            savedBusiness = _savedBusinessModel;

            if (string.IsNullOrEmpty(savedConfiguration?.CRMName))
            {
                // Nothing configured yet, skip building adapter.
                return;
            }

            if (!AdapterRegistry.IsLoaded)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID, SettingsData.crmBirdgeUser?.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Warning, "Adapter registry not loaded, attempting to register from current AppDomain.", true, true, LogCategory.Root);

                AdapterRegistry.RegisterFromCurrentAppDomain();

            }

            try
            {
                integrationInterface = AdapterRegistry.CreateCrm(savedConfiguration.CRMName, ref savedConfiguration);
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID, SettingsData.crmBirdgeUser?.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Root);
            }
        }


        static readonly object syncLock = new object();
        static volatile bool isSyncRunning = false, isCurrentSyncGuiInitiated = false;
        static DateTime lastSyncTime = DateTime.MinValue;


        static readonly object stateLock = new object();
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
            if (crm == null) return;

            var crmType = crm.GetType();
            if (!string.Equals(crmType.Name, typeName, StringComparison.Ordinal))
                return;

            try
            {
                crmType.GetMethod(methodName,
                                   BindingFlags.Instance | BindingFlags.Public,
                                   null, Type.EmptyTypes, null)
                        ?.Invoke(crm, null);
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID, SettingsData.crmBirdgeUser?.UserID, "", "InitCRMNoRef",
                        EventType.Warning, $"InitCRM {typeName}.{methodName} failed: {ex.Message}", true, true, LogCategory.Root);
            }
        }


        private void SyncLocations()
        {
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                 $"Sync Start Practice", true, false, LogCategory.Entry);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                string businessId = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                if (string.IsNullOrEmpty(businessId))
                {
                    businessId = SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty);
                }

                string user = SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty);

                var addLocations = integrationInterface.GetLocations();

                var localLocations = localDb.GetLocations(out var locationQueue);

                if (addLocations != null && addLocations.Count > 0 && string.IsNullOrEmpty(locationQueue))
                {

                    var LocationpracticesLookup = localLocations.ToDictionary(p => p.ID, p => p.DataHash);

                    var UpdatedLocations = addLocations
                        .Where(a => a.IsModify && LocationpracticesLookup.ContainsKey(a.ID) && a.DataHash != LocationpracticesLookup[a.ID])
                        .ToList();

                    var NewLocations = addLocations
                        .Where(a => a.IsModify && !LocationpracticesLookup.ContainsKey(a.ID))
                        .ToList();

                    var DeleteLocations = localLocations
                        .Where(a => !addLocations.Any(p => p.ID == a.ID))
                        .ToList();

                    CRMUploadLocations(DeleteLocations, LocationType.LocationDelete, businessId);
                    CRMUploadLocations(UpdatedLocations, LocationType.LocationUpdate, businessId);
                    CRMUploadLocations(NewLocations, LocationType.NewLocation, businessId);
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(businessId, user, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, "Locations not found", true, true, LogCategory.Entry);
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Entry);
            }

            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), ActionType.SyncCRMDataCore.ToString(), MethodBase.GetCurrentMethod().Name, EventType.Information,
                                      $"Sync Completed Practice", true, true, LogCategory.Entry);

        }

        private void CRMUploadLocations(List<CRMPractice> locationsList, string uploadTypeString, string businessCode)
        {
            var _LocsList = locationsList;
            string uploadType = uploadTypeString;
            string businessCodeVar = businessCode;

            if (locationsList == null || locationsList.Count == 0)
            {
                return;
            }

            string locationQueueVar = null;

            try
            {

                var _crmUploadAppointmentsList = _LocsList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCodeVar, AmazonSQSHandler.SQSObjectType.Locations, _crmUploadAppointmentsList.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in _crmUploadAppointmentsList)
                    {
                        localDb.LocalDataSync(crmUpload, out locationQueueVar);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }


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

                var addOperatory = integrationInterface.GetOperatory();

                var localOperatory = localDb.GetOperatory(out var locationQueue);

                if (addOperatory != null && addOperatory.Count > 0 && string.IsNullOrEmpty(locationQueue))
                {

                    var LocationpracticesLookup = localOperatory.ToDictionary(p => p.ID, p => p.DataHash);

                    var UpdatedLocations = addOperatory
                        .Where(a => a.IsModify && LocationpracticesLookup.ContainsKey(a.ID) && a.DataHash != LocationpracticesLookup[a.ID])
                        .ToList();

                    var NewLocations = addOperatory
                        .Where(a => a.IsModify && !LocationpracticesLookup.ContainsKey(a.ID))
                        .ToList();

                    var DeleteLocations = localOperatory
                        .Where(a => !addOperatory.Any(p => p.ID == a.ID))
                        .ToList();

                    CRMUploadOperatory(DeleteLocations, LocationType.LocationDelete, businessId);
                    CRMUploadOperatory(UpdatedLocations, LocationType.LocationUpdate, businessId);
                    CRMUploadOperatory(NewLocations, LocationType.NewLocation, businessId);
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

        private void CRMUploadOperatory(List<CRMOperatory> operatoryList, string uploadTypeString, string businessCode)
        {
            var _opsList = operatoryList;
            string uploadType = uploadTypeString;
            string businessCodeVar = businessCode;

            if (operatoryList == null || operatoryList.Count == 0)
            {
                return;
            }

            string locationQueueVar = null;

            try
            {

                var _crmUploadAppointmentsList = _opsList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCodeVar, AmazonSQSHandler.SQSObjectType.Locations, _crmUploadAppointmentsList.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in _crmUploadAppointmentsList)
                    {
                        localDb.LocalDataSync(crmUpload, out locationQueueVar);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), SettingsData.crmBirdgeUser.UserID, "", MethodBase.GetCurrentMethod().Name, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }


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

                var addProvider = integrationInterface.GetProviders();

                if (addProvider != null && addProvider.Count > 0)
                {
                    var localProvider = localDb.GetProviders(out var locationQueue);
                    if (!string.IsNullOrEmpty(locationQueue)) return;

                    var LocationpracticesLookup = localProvider.ToDictionary(p => p.ID, p => p.DataHash);

                    var UpdatedLocations = addProvider
                        .Where(a => a.IsModify && LocationpracticesLookup.ContainsKey(a.ID) && a.DataHash != LocationpracticesLookup[a.ID])
                        .ToList();

                    var NewLocations = addProvider
                        .Where(a => a.IsModify && !LocationpracticesLookup.ContainsKey(a.ID))
                        .ToList();

                    var DeleteLocations = localProvider
                        .Where(a => !addProvider.Any(p => p.ID == a.ID))
                        .ToList();

                    CRMUploadProvider(DeleteLocations, LocationType.LocationDelete, businessId);
                    CRMUploadProvider(UpdatedLocations, LocationType.LocationUpdate, businessId);
                    CRMUploadProvider(NewLocations, LocationType.NewLocation, businessId);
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

        private void CRMUploadProvider(List<CRMProvider> providersList, string uploadTypeString, string businessCode)
        {
            var _prvList = providersList;
            string uploadType = uploadTypeString;
            string businessCodeVar = businessCode;

            if (providersList == null || providersList.Count == 0)
            {
                return;
            }

            string locationQueueVar = null;

            try
            {

                var _crmUploadAppointmentsList = _prvList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCodeVar, AmazonSQSHandler.SQSObjectType.Locations, _crmUploadAppointmentsList.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in _crmUploadAppointmentsList)
                    {
                        localDb.LocalDataSync(crmUpload, out locationQueueVar);
                    }
                }

            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(businessCodeVar, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), "", uploadType, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }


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

                string user = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);

                var addPayment = integrationInterface.GetPaymentTypes();

                var localpaymentType = localDb.GetPaymentTypes(out var locationQueue);

                if (addPayment != null && addPayment.Count > 0 && string.IsNullOrEmpty(locationQueue))
                {

                    var LocationpracticesLookup = localpaymentType.ToDictionary(p => p.ID, p => p.DataHash);

                    var UpdatedLocations = addPayment
                        .Where(a => a.IsModify && LocationpracticesLookup.ContainsKey(a.ID) && a.DataHash != LocationpracticesLookup[a.ID])
                        .ToList();

                    var NewLocations = addPayment
                        .Where(a => a.IsModify && !LocationpracticesLookup.ContainsKey(a.ID))
                        .ToList();

                    var DeleteLocations = localpaymentType
                        .Where(a => !addPayment.Any(p => p.ID == a.ID))
                        .ToList();

                    CRMUploadPayment(DeleteLocations, LocationType.LocationDelete, businessId);
                    CRMUploadPayment(UpdatedLocations, LocationType.LocationUpdate, businessId);
                    CRMUploadPayment(NewLocations, LocationType.NewLocation, businessId);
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

        private void CRMUploadPayment(List<CRMPaymentType> paymenttypeList, string uploadTypeString, string businessCode)
        {
            var _paymentList = paymenttypeList;
            string uploadType = uploadTypeString;
            string businessCodeVar = businessCode;

            if (paymenttypeList == null || paymenttypeList.Count == 0)
            {
                return;
            }

            string locationQueueVar = null;

            try
            {

                var _crmUploadAppointmentsList = _paymentList.Select(obj => new CRMUploadModel { DataObject = obj, Type = uploadType }).ToList();
                if (sqsHandler.SendDataToServerUsingSQSMultipleObject(businessCodeVar, AmazonSQSHandler.SQSObjectType.Locations, _crmUploadAppointmentsList.Cast<object>().ToList()))
                {
                    // Upload successful, sync each item to the local database
                    foreach (var crmUpload in _crmUploadAppointmentsList)
                    {
                        localDb.LocalDataSync(crmUpload, out locationQueueVar);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.FileLogger.AppendLog(businessCodeVar, SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(string.Empty), "", uploadType, EventType.Exception, ex.Message, true, true, LogCategory.Root);
            }
        }
    }
}
