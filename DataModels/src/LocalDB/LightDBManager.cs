/*
 * Keeps local state in one password-protected LiteDB file beside the running assembly:
 * single-document settings, a copy of CRM tables, X-ray image hashes, writeback and
 * uploaded-document markers, and encrypted server keys. Each database method opens its own
 * LiteDatabase from the shared connection string and disposes it before returning, and many also
 * hold the static _dbLock. Settings are saved by emptying their collection and inserting one
 * document, and loaded as the first document or a new default object. CRM rows arrive through
 * LocalDataSync (encrypted JSON) or BulkLocalDataSync (typed lists in one transaction). Most
 * failures are logged and returned as an out message with a false or empty result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using AppLogger;
using DataModels.CRMModels;
using DataModels.CRMModels.XrayModels;
using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utility;
using static AppLogger.FileLogger;

namespace DataModels.LocalDB
{
    /// <summary>
    /// Instances hold no state of their own, because the connection string and the lock are static.
    /// Any number of instances therefore work on the same file and wait on the same lock, so
    /// callers can create one wherever it is needed.
    /// </summary>
    public class LightDBManager
    {
        #region private members

        /// <summary>
        /// Collection name shared by SaveDocumentSyncSettings and LoadDocumentSyncSettings. Keeping
        /// it in one constant means the two methods always read and write the same collection.
        /// </summary>
        private const string DocumentSyncSettingsCollection = "DocumentSyncSettings";
        /// <summary>
        /// Collection of UploadedPatientDocument markers. MarkPatientDocumentUploaded upserts into
        /// it and IsPatientDocumentUploaded looks records up in it by id.
        /// </summary>
        private const string UploadedPatientDocumentCollection = "UploadedPatientDocuments";
        /// <summary>
        /// Static, so the same monitor is shared by every instance in the process. A C# lock is
        /// re-entrant on the owning thread, which lets GetSafeConfig call LoadSavedBusinessModel
        /// and SaveServerEncryptedKeysToLiteDb, which both lock again, without blocking itself. It
        /// only orders threads of this process.
        /// </summary>
        private static readonly object _dbLock = new object();
        private static string connectionString = "Filename=" + Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).ToString().Substring(5).TrimStart('\\'), "Settings.db") + ";Connection=shared;Password=SECRET_KEY_PLACEHOLDER";
        #endregion


        // Save CRM Settings
        public bool SaveCRMSettings(SavedConfigurationModel obCRM, out string ErrorResponse)
        {
            // The delete-then-insert pair runs under the lock, so a concurrent LoadCRMSettings on
            // another thread cannot read between the two steps and get an empty collection.
            lock (_dbLock)
            {
                // Stays false unless both DeleteAll and Insert return normally.
                bool result = false;
                // Set before the try so the out parameter is always assigned, even when the method
                // returns false.
                ErrorResponse = string.Empty;

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<SavedConfigurationModel>("CRMSettings", BsonAutoId.ObjectId);
                        // Emptying the collection first keeps CRMSettings at a single document,
                        // which is the one LoadCRMSettings returns with First.
                        collection.DeleteAll();
                        // The two calls are not wrapped in a transaction. If Insert throws after
                        // DeleteAll, the collection stays empty and LoadCRMSettings then returns a
                        // new default model.
                        collection.Insert(obCRM);
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message reaches the caller, and the exception is not
                    // rethrown.
                    ErrorResponse = ex.Message;
                    // Every catch block in this class logs through FileLogger with the current
                    // business and user ids from SettingsData, plus a tag and the method name
                    // taken from reflection.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "SaveCRMSettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // The return runs inside the lock block, and the lock is released as control
                // leaves it.
                return result;
            }
        }

        // Save Schedule Settings
        public bool SaveScheduleSettings(SavedScheduleModel obSchedule, out string ErrorResponse)
        {
            // Same single-document replace pattern as SaveCRMSettings, here for the
            // ScheduleSettings collection that LoadScheduleSettings and
            // SaveScheduleSettingsViaCommand also use.
            lock (_dbLock)
            {
                bool result = false;
                ErrorResponse = string.Empty;

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<SavedScheduleModel>("ScheduleSettings", BsonAutoId.ObjectId);
                        // Any LastRunTime held by the stored record is discarded here, and
                        // obSchedule's own value is kept. SaveScheduleSettingsViaCommand is the
                        // variant that carries the stored LastRunTime forward.
                        collection.DeleteAll();
                        collection.Insert(obSchedule);
                        // A true result means the old document was removed and the new one
                        // inserted in the same open database.
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "SaveScheduleSettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returns false together with ErrorResponse when opening the file or writing the
                // document throws.
                return result;
            }
        }

        // Save BAA FormSettings
        public bool SaveBAAFormSettings(BAAForm obBAAForm, out string ErrorResponse)
        {
            // Replaces the single BAAForm document. LoadBAAFormTable reads back the same
            // BAAFormSetting collection.
            lock (_dbLock)
            {
                bool result = false;
                ErrorResponse = string.Empty;

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<BAAForm>("BAAFormSetting", BsonAutoId.ObjectId);
                        // Clearing the collection before inserting keeps exactly one BAAForm
                        // document stored.
                        collection.DeleteAll();
                        collection.Insert(obBAAForm);
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    // The message is passed back to the caller through the out parameter and is
                    // also logged.
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "SaveScheduleSettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returns false when any step in the try throws.
                return result;
            }
        }

        /// <summary>
        /// Stores the business and location model as the only document in BusinessSettings.
        /// GetSafeConfig reads it back, through LoadSavedBusinessModel, to obtain the ids it sends
        /// when fetching server keys.
        /// </summary>
        public bool SaveSavedBusinessModel(SavedBusinessModel obBusiness, out string ErrorResponse)
        {
            // Serialized with the loads and saves that share _dbLock, so a reader never sees the
            // collection between DeleteAll and Insert.
            lock (_dbLock)
            {
                bool result = false;
                ErrorResponse = string.Empty;

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<SavedBusinessModel>("BusinessSettings", BsonAutoId.ObjectId);
                        // Earlier business documents are removed, so LoadSavedBusinessModel always
                        // reads this one.
                        collection.DeleteAll();
                        collection.Insert(obBusiness);
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "SaveSavedBusinessModel", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // True only after the insert has completed.
                return result;
            }
        }

        //Save Writeback model

        public bool SaveCRMCloudWritebackModel(CRMCloudWritebackModel cRMCloudWritebackModel, out string ErrorResponse)
        {
            // Stores the final state of one writeback. Unlike the settings savers it replaces only
            // the entries with the same WritebackID and leaves all others in place.
            var result = false;
            ErrorResponse = string.Empty;
            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<CRMCloudWritebackModel>("CRMCloudWritebackModel", BsonAutoId.ObjectId);
                    // Removes every stored entry for this WritebackID, including the in-progress
                    // marker written by ClaimWritebackForProcessing. Duplicates for the same id
                    // therefore do not build up.
                    collection.DeleteMany(x=>x.WritebackID == cRMCloudWritebackModel.WritebackID);
                    // Clearing IsProcessing on the caller's object marks the writeback as
                    // finished. After this, IsWritebackOrphaned reports false,
                    // GetWritebackProcessingStartTime returns null and ClaimWritebackForProcessing
                    // will accept the id again.
                    cRMCloudWritebackModel.IsProcessing = false;
                    // The inserted document carries the caller's WritebackStatus, which
                    // IsWriteBackIdExistInDatabase later reports.
                    collection.Insert(cRMCloudWritebackModel);
                    result = true;                    
                }
            }
            catch (Exception ex)
            {
                // ErrorResponse carries the exception text, and the result stays false.
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "SaveCRMCloudWritebackModel", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            return result;
        }
        /// <summary>
        /// The return value says whether any entry exists for writebackId. existingstatus gives
        /// that entry's WritebackStatus, and stays false when no entry exists or an error occurs.
        /// </summary>
        public bool IsWriteBackIdExistInDatabase(string writebackId, out bool existingstatus)
        {
            var result = false;
            // Defaults to false, so callers see false both for an unknown id and for a failed
            // read.
            existingstatus = false;
            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<CRMCloudWritebackModel>("CRMCloudWritebackModel", BsonAutoId.ObjectId);
                    // Exists is checked first so that FirstOrDefault below cannot return null and
                    // throw on .WritebackStatus.
                    if (collection.Exists(x => x.WritebackID == writebackId))
                    {
                        result = true;
                        // If several entries share the id, the first one found supplies the
                        // status. For example, an id whose entry holds WritebackStatus = true
                        // yields a return of true and existingstatus = true.
                        existingstatus = collection.Find(x => x.WritebackID == writebackId).FirstOrDefault().WritebackStatus;
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller receives false, exactly as for an id that
                // was never stored.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetWriteBackId", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // True means an entry existed at the time of the read.
            return result;
        }



        // Save CRM Integrator Details
        public bool SaveCRMIntegratorDetails(SysaRioModel.CRMIntegratorDetails cRMIntegratorDetails, out string ErrorResponse)
        {
            // Replaces the single CRMIntegratorDetails document, which
            // LoadSavedCRMIntegratorDetails reads back.
            bool result = false;
            ErrorResponse = string.Empty;

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<SysaRioModel.CRMIntegratorDetails>("CRMIntegratorDetails", BsonAutoId.ObjectId);
                    // DeleteAll leaves at most one integrator record after the insert.
                    collection.DeleteAll();
                    collection.Insert(cRMIntegratorDetails);
                    // True is set only after both calls succeed.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is turned into a false result and a message.
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "SaveCRMIntegratorDetails", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // The caller checks this flag, or ErrorResponse, to tell whether the details were
            // stored.
            return result;
        }

        // Load CRM Settings
        public SavedConfigurationModel LoadCRMSettings(out string ErrorResponse)
        {
            // Assigned up front so the out value is empty on success.
            ErrorResponse = string.Empty;
            // A new default model is the result when nothing is stored or reading fails. Callers
            // can only tell a failure apart from an empty store through ErrorResponse.
            var obCRM = new SavedConfigurationModel();

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<SavedConfigurationModel>("CRMSettings", BsonAutoId.ObjectId);

                    // The Count check keeps First from throwing on an empty collection.
                    // GetCollection creates the collection object on demand, so the null test does
                    // not trigger here.
                    if (collection != null && collection.Count() > 0)
                    {
                        // The save methods keep only one document, so First returns the last saved
                        // settings.
                        obCRM = collection.FindAll().First();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "LoadCRMSettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // Returns either the stored document or the default instance created above.
            return obCRM;
        }

        // Load Schedule Settings
        public SavedScheduleModel LoadScheduleSettings(out string ErrorResponse)
        {
            // Loads run under the same lock as SaveScheduleSettings, so they never observe the
            // brief empty state between its DeleteAll and Insert.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Returned unchanged when the collection is empty or the read fails.
                var obSchedule = new SavedScheduleModel();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<SavedScheduleModel>("ScheduleSettings", BsonAutoId.ObjectId);

                        // An empty ScheduleSettings collection leaves the default schedule in
                        // place.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Reads the one document kept by the save methods.
                            obSchedule = collection.FindAll().First();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "LoadScheduleSettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // The lock is released after the result is chosen.
                return obSchedule;
            }
        }

        // Load BAAFormSettings
        public BAAForm LoadBAAFormTable(out string ErrorResponse)
        {
            // Reads the BAAForm stored by SaveBAAFormSettings while holding the shared lock.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // A new BAAForm is the fallback for an empty collection or an exception.
                var obBAAForm = new BAAForm();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<BAAForm>("BAAFormSetting", BsonAutoId.ObjectId);

                        // Guards First against an empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            obBAAForm = collection.FindAll().First();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "LoadBAAFormTable", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Either the stored form or the default instance.
                return obBAAForm;
            }
        }

        /// <summary>
        /// Returns the stored business and location model, or a new empty one. GetSafeConfig relies
        /// on the null checks it makes against business and location when this result is still a
        /// default object.
        /// </summary>
        public SavedBusinessModel LoadSavedBusinessModel(out string ErrorResponse)
        {
            // May be entered while the calling thread already holds _dbLock, as it is from
            // GetSafeConfig; the re-entrant lock allows this.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Its business and location members are whatever the type's constructor sets,
                // which is what GetSafeConfig tests before fetching keys.
                var obBusiness = new SavedBusinessModel();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<SavedBusinessModel>("BusinessSettings", BsonAutoId.ObjectId);

                        // Only a non-empty collection replaces the default model.
                        if (collection != null && collection.Count() > 0)
                        {
                            obBusiness = collection.FindAll().First();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "LoadSavedBusinessModel", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returns inside the lock after the read has finished.
                return obBusiness;
            }
        }

        // Load Saved CRM Integrator Details
        public SysaRioModel.CRMIntegratorDetails LoadSavedCRMIntegratorDetails(out string ErrorResponse)
        {
            // Reads the integrator details without taking _dbLock.
            ErrorResponse = string.Empty;
            // The default value is returned when none are stored or reading fails.
            var cRMIntegratorDetails = new SysaRioModel.CRMIntegratorDetails();

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<SysaRioModel.CRMIntegratorDetails>("CRMIntegratorDetails", BsonAutoId.ObjectId);

                    // An empty collection keeps the default instance.
                    if (collection != null && collection.Count() > 0)
                    {
                        // The single document written by SaveCRMIntegratorDetails.
                        cRMIntegratorDetails = collection.FindAll().First();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "LoadSavedCRMIntegratorDetails", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // ErrorResponse tells the caller whether this came from storage or is the fallback.
            return cRMIntegratorDetails;
        }

        // Get Locations


        public List<CRMPractice> GetLocations(out string ErrorResponse)
        {
            // Reads the whole CRMPractice collection under the lock, so it never interleaves with
            // LocalDataSync or BulkLocalDataSync writing the same table.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Stays empty when the collection has no documents or the read fails, so callers
                // always receive a list and never null.
                var lstLocations = new List<CRMPractice>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMPractice>("CRMPractice", BsonAutoId.ObjectId);

                        // An empty collection skips FindAll and keeps the empty list.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Materializes every stored practice, including any duplicates left by
                            // repeated Insert actions in LocalDataSync.
                            lstLocations = collection.FindAll().ToList();                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetLocations", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Empty or filled, the list is returned together with ErrorResponse.
                return lstLocations;
            }
        }

        // Get Operatory

        public List<CRMOperatory> GetOperatory(out string ErrorResponse)
        {
            // Reads all operatories that LocalDataSync stored under CRMOperatory.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // The empty list is the result for no data and for errors alike.
                var lstOperatory = new List<CRMOperatory>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMOperatory>("CRMOperatory", BsonAutoId.ObjectId);

                        // Count first so an empty collection returns immediately.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Copies the whole collection into a list. Nothing is filtered or
                            // ordered beyond what FindAll returns.
                            lstOperatory = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetOperatory", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Callers must look at ErrorResponse to tell a failure from an empty table.
                return lstOperatory;
            }
        }

        // Get Contacts

        public List<CRMPatient> GetContacts(out string ErrorResponse)
        {
            // Returns every stored CRMPatient document, the collection that LocalDataSync and
            // BulkLocalDataSync key by CRMPatientId.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Stays empty on no data or on error.
                var lstContacts = new List<CRMPatient>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMPatient>("CRMPatient", BsonAutoId.ObjectId);

                        // Skips the read when nothing is stored.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Loads the whole patient collection into memory at once.
                            lstContacts = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetContacts", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // The list and ErrorResponse together form the result.
                return lstContacts;
            }
        }

        // Get Providers
       
        public List<CRMProvider> GetProviders(out string ErrorResponse)
        {
            // Reads all providers stored under CRMProvider, the name the sync code keys by
            // ProviderID.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty when nothing is stored or the read fails.
                var lstProviders = new List<CRMProvider>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMProvider>("CRMProvider", BsonAutoId.ObjectId);

                        // An empty collection leaves the list empty.
                        if (collection != null && collection.Count() > 0)
                        {
                            // All provider documents, in the order FindAll yields them.
                            lstProviders = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetProviders", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // The lock is released after the list is built.
                return lstProviders;
            }
        }

        // Get Staff
        public List<CRMStaff> GetStaff(out string ErrorResponse)
        {
            // Reads the CRMStaff collection, which LocalDataSync fills one record at a time.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty on no data or on error.
                var lstStaff = new List<CRMStaff>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMStaff>("CRMStaff", BsonAutoId.ObjectId);

                        // Avoids FindAll on an empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Every stored staff record.
                            lstStaff = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetStaff", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }
                
                // Returned with ErrorResponse set only when the read threw.
                return lstStaff;
            }
        }

        // Get Payment Types
        
        public List<CRMPaymentType> GetPaymentTypes(out string ErrorResponse)
        {
            // Reads all payment types stored by the sync methods under CRMPaymentType.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // The fallback when nothing is stored or reading fails.
                var lstPaymentTypes = new List<CRMPaymentType>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMPaymentType>("CRMPaymentType", BsonAutoId.ObjectId);

                        // Only non-empty collections are read.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Copies every stored payment type.
                            lstPaymentTypes = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    // The log tag passed here is GetProviders; the method name argument still
                    // comes from reflection.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetProviders", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstPaymentTypes;
            }
        }

        // Get Definitions
        
        public List<CRMDefinition> GetDefinitions(out string ErrorResponse)
        {
            // Reads the CRMDefinitions collection, which the sync code keys on DefinitionID
            // together with DefinitionType.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty on no data or on error.
                var lstDefinitions = new List<CRMDefinition>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMDefinition>("CRMDefinitions", BsonAutoId.ObjectId);

                        // Guards against an empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Every definition of every type. Callers filter by DefinitionType
                            // themselves.
                            lstDefinitions = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetDefinitions", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // The lock ends after this return.
                return lstDefinitions;
            }
        }

        // Get Notes
        
        public List<CRMNote> GetNotes(out string ErrorResponse)
        {
            // Reads all notes stored in CRMNotes.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // The fallback value.
                var lstNotes = new List<CRMNote>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMNote>("CRMNotes", BsonAutoId.ObjectId);

                        // Skips the read on an empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Notes have no single id. The sync code matches them on patient,
                            // appointment, type and date.
                            lstNotes = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetNotes", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstNotes;
            }
        }

        // Get Veterinary Patients
        public List<CRMVeterinaryPatient> GetVeterinaryPatients(out string ErrorResponse)
        {
            // Reads the CRMVeterinaryPatient collection, keyed by PatientId in the sync code.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty on no data or on error.
                var lstVeterinaryPatients = new List<CRMVeterinaryPatient>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMVeterinaryPatient>("CRMVeterinaryPatient", BsonAutoId.ObjectId);

                        // Only reads when documents exist.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Every stored veterinary patient.
                            lstVeterinaryPatients = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetVeterinaryPatients", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned whatever the outcome; ErrorResponse tells the outcome.
                return lstVeterinaryPatients;
            }
        }

        // Get Adjustment Types
      
        public List<CRMAdjustmentType> GetAdjustmentTypes(out string ErrorResponse)
        {
            // Reads all adjustment types from CRMAdjustmentType.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Fallback list.
                var lstAdjustmentTypes = new List<CRMAdjustmentType>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMAdjustmentType>("CRMAdjustmentType", BsonAutoId.ObjectId);

                        // An empty collection is skipped.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Copies all stored adjustment types.
                            lstAdjustmentTypes = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    // The log tag is GetAdjustmentType, in the singular.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetAdjustmentType", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstAdjustmentTypes;
            }
        }

        // Get Appointments
        public List<CRMAppointment> GetAppointments(DateTime Start, DateTime End, out string ErrorResponse)
        {
            // Returns appointments whose AppointmentDateTime lies between Start and End, both
            // bounds included.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty when nothing matches, nothing is stored, or the read fails.
                var lstAppointments = new List<CRMAppointment>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMAppointment>("CRMAppointment", BsonAutoId.ObjectId);

                        // Skips loading when the collection is empty.
                        if (collection != null && collection.Count() > 0)
                        {
                            // The filter runs in memory after FindAll, so every appointment is
                            // read before filtering. With Start equal to End, only appointments at
                            // exactly that instant are kept, and a Start later than End returns
                            // none.
                            lstAppointments = collection.FindAll().Where(x => x.AppointmentDateTime >= Start && x.AppointmentDateTime <= End).ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetAppointments", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstAppointments;
            }
        }
        /// <summary>
        /// Same read as GetAppointments but without a date filter, reporting errors through
        /// errorString.
        /// </summary>
        public List<CRMAppointment> GetAllAppointments(out string errorString)
        {
            lock (_dbLock)
            {
                errorString = string.Empty;
                // Remains empty when the collection is empty.
                var lstAppointments = new List<CRMAppointment>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMAppointment>("CRMAppointment", BsonAutoId.ObjectId);

                        // Only a non-empty collection is read.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Every stored appointment.
                            lstAppointments = collection.FindAll().ToList();
                        }
                    }

                    // This success path returns inside the try, still inside the using and the
                    // lock.
                    return lstAppointments;
                }
                catch (Exception ex)
                {
                    // The message is copied to the out parameter before logging.
                    errorString = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetAppointments", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                    // A failure returns a fresh empty list, not the partially assigned variable.
                    return new List<CRMAppointment>();

                }
            }
        }
        // Get Account Receivables
       
        public List<CRMAccountReceivable> GetAccountReceivables(out string ErrorResponse)
        {
            // Reads all account receivable records from CRMAccountReceivable, which the sync code
            // keys by CRMGuarantorId.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty on no data or on error.
                var lstAccountReceivables = new List<CRMAccountReceivable>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMAccountReceivable>("CRMAccountReceivable", BsonAutoId.ObjectId);

                        // Avoids reading an empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Every stored receivable row.
                            lstAccountReceivables = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetAccountReceivables", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstAccountReceivables;
            }
        }

        /// <summary>
        /// Reads all CRMUser documents without taking _dbLock.
        /// </summary>
        public List<CRMUser> GetUsers(out string ErrorResponse)
        {
            ErrorResponse = string.Empty;
            // Empty on no data or on error.
            var lstUsers = new List<CRMUser>();

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<CRMUser>("CRMUser", BsonAutoId.ObjectId);

                    // The read happens only when documents exist.
                    if (collection != null && collection.Count() > 0)
                    {
                        // Every stored user, keyed by UserID in the sync code.
                        lstUsers = collection.FindAll().ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetUsers", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // ErrorResponse distinguishes failure from an empty table.
            return lstUsers;
        }

        // Get Procedure Codes
        
        public List<CRMProcedureCode> GetProcedureCodes(out string ErrorResponse)
        {
            // Reads all procedure codes stored under CRMProcedureCode, where the sync code matches
            // rows on ProcedureCode.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Fallback list.
                var lstProcedureCodes = new List<CRMProcedureCode>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMProcedureCode>("CRMProcedureCode", BsonAutoId.ObjectId);

                        // Skips an empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Copies all procedure codes.
                            lstProcedureCodes = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetProcedureCodes", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstProcedureCodes;
            }
        }

        // Get Fee Schedule
        
        public List<CRMFeeSchedule> GetFeeSchedule(out string ErrorResponse)
        {
            // Reads the CRMFeeSchedule collection.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty on no data or on error.
                var lstFeeSchedule = new List<CRMFeeSchedule>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMFeeSchedule>("CRMFeeSchedule", BsonAutoId.ObjectId);

                        // Only non-empty collections are read.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Fee schedule rows are matched by ProcedureCode alone in the sync
                            // code, so this list holds at most one row per code unless Insert
                            // actions added duplicates.
                            lstFeeSchedule = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetFeeSchedule", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // The lock is released once the list is returned.
                return lstFeeSchedule;
            }
        }

        // Get Insurance
      
        public List<CRMInsuranceCompany> GetInsurance(out string ErrorResponse)
        {
            // Reads insurance companies from CRMInsurancecompany. This spelling, with a lower-case
            // c, is the one used by LocalDataSync, DeleteRecordById and DeleteAllTables.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty when nothing is stored or on error.
                var lstInsurance = new List<CRMInsuranceCompany>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMInsuranceCompany>("CRMInsurancecompany", BsonAutoId.ObjectId);

                        // The read happens only when documents exist.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Every stored insurance company.
                            lstInsurance = collection.FindAll().ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetInsurance", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstInsurance;
            }
        }

        // Get InsuranceClaims
       
        public List<CRMInsuranceClaim> GetClaims(out string ErrorResponse)
        {
            // Reads all insurance claims without holding _dbLock.
            ErrorResponse = string.Empty;
            // Empty on no data or on error.
            var lstInsuranceClaims = new List<CRMInsuranceClaim>();

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<CRMInsuranceClaim>("CRMInsuranceClaim", BsonAutoId.ObjectId);

                    // An empty collection keeps the empty list.
                    if (collection != null && collection.Count() > 0)
                    {
                        // Every stored claim, keyed by InsuranceClaimId in the sync code.
                        lstInsuranceClaims = collection.FindAll().ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetClaims", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // ErrorResponse tells a failure from an empty table.
            return lstInsuranceClaims;
        }
        // Get Transactions
        public List<CRMTransaction> GetTransactions(DateTime Start, DateTime End, out string ErrorResponse)
        {
            // Returns transactions whose TransactionDate lies from Start through End, both
            // inclusive.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty when none match or on error.
                var lstTransactions = new List<CRMTransaction>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMTransaction>("CRMTransaction", BsonAutoId.ObjectId);

                        // Skips the read on an empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            // Filters in memory after loading the whole collection. A transaction
                            // dated exactly at End is included.
                            lstTransactions = collection.FindAll().Where(x => x.TransactionDate >= Start && x.TransactionDate <= End).ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetTransactions", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstTransactions;
            }
        }

        // Get Treatment plans
        
        public List<CRMTreatmentPlan> GetTreatmentPlans(DateTime Start, DateTime End, out string ErrorResponse)
        {
            // Returns treatment plans whose Plandate falls within Start..End, both ends included.
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // Empty when none match or on error.
                var lstTreatmentplans = new List<CRMTreatmentPlan>();

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMTreatmentPlan>("CRMTreatmentPlan", BsonAutoId.ObjectId);

                        // Only reads a non-empty collection.
                        if (collection != null && collection.Count() > 0)
                        {
                            // The whole collection is loaded and then filtered by Plandate.
                            lstTreatmentplans = collection.FindAll().Where(x => x.Plandate >= Start && x.Plandate <= End).ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetTreatmentplans", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned together with ErrorResponse.
                return lstTreatmentplans;
            }
        }


        // Local DataSync
        public bool LocalDataSync(CRMUploadModel objdata, out string ErrorResponse)
        {
            // Applies one change described by objdata to one local CRM table. Holding the lock
            // keeps the delete and insert of an Update together with respect to other threads of
            // this process.
            lock (_dbLock)
            {
                // Stays false for an unrecognized TableName, a null deserialized object or an
                // empty bulk list.
                bool result = false;
                ErrorResponse = string.Empty;

                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {

                        // TableName chooses both the collection and the key used to find existing
                        // rows. A name with no case here changes nothing and returns false with an
                        // empty ErrorResponse.
                        switch (objdata.TableName)
                        {
                            // Practices are matched on CRMPracticeID.
                            case "CRMPractice":
                                {
                                    var collection = db.GetCollection<CRMPractice>("CRMPractice", BsonAutoId.ObjectId);
                                    // ObjectString is decrypted with StringHelper and then parsed
                                    // as JSON. A decryption or parse failure throws and is
                                    // reported through the catch below.
                                    var tmpobj = JsonConvert.DeserializeObject<CRMPractice>(StringHelper.DecryptString(objdata.ObjectString));
                                    // A payload of JSON null deserializes to null and leaves the
                                    // result false.
                                    if (tmpobj != null)
                                    {
                                        // Delete removes every row with the same id, not just the
                                        // first one.
                                        if (objdata.Action == "Delete")
                                        {
                                            collection.DeleteMany(r => r.CRMPracticeID == tmpobj.CRMPracticeID);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Update is delete then insert, so it also works as an
                                            // upsert when no earlier row exists.
                                            collection.DeleteMany(r => r.CRMPracticeID == tmpobj.CRMPracticeID);
                                            collection.Insert(tmpobj);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Insert only appends. Sending the same record twice
                                            // leaves two rows until a later Update or Delete on
                                            // that id removes both.
                                            collection.Insert(tmpobj);
                                        }
                                        // True for any Action value once the object parsed. An
                                        // Action other than Delete, Update or Insert reports true
                                        // without changing anything.
                                        result = true;
                                    }
                                    // Each case ends with break; nothing falls through to the next
                                    // table.
                                    break;
                                }
                            // Providers are matched on ProviderID.
                            case "CRMProvider":
                                {
                                    var collection = db.GetCollection<CRMProvider>("CRMProvider", BsonAutoId.ObjectId);
                                    // Decrypted and parsed exactly like the practice case.
                                    var tmpobjProvider = JsonConvert.DeserializeObject<CRMProvider>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjProvider != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // Removes all providers with this ProviderID.
                                            collection.DeleteMany(r => r.ProviderID == tmpobjProvider.ProviderID);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // The delete before insert keeps one row per
                                            // ProviderID after an Update.
                                            collection.DeleteMany(r => r.ProviderID == tmpobjProvider.ProviderID);
                                            collection.Insert(tmpobjProvider);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Plain append with no duplicate check.
                                            collection.Insert(tmpobjProvider);
                                        }
                                        // Set for every Action value once the payload parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Staff rows are matched on StaffID. This table has no bulk branch, so
                            // IsBulk is not consulted here.
                            case "CRMStaff":
                                {
                                    var collection = db.GetCollection<CRMStaff>("CRMStaff", BsonAutoId.ObjectId);
                                    // A list payload sent here fails to parse as a single object
                                    // and lands in the catch.
                                    var tmpobjStaff = JsonConvert.DeserializeObject<CRMStaff>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjStaff != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // Removes every row with this StaffID.
                                            collection.DeleteMany(r => r.StaffID == tmpobjStaff.StaffID);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Replaces the row for this StaffID.
                                            collection.DeleteMany(r => r.StaffID == tmpobjStaff.StaffID);
                                            collection.Insert(tmpobjStaff);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Appends without checking for an existing StaffID.
                                            collection.Insert(tmpobjStaff);
                                        }
                                        // Reports success once the object parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Payment types are matched on PaymentTypeID.
                            case "CRMPaymentType":
                                {
                                    var collection = db.GetCollection<CRMPaymentType>("CRMPaymentType", BsonAutoId.ObjectId);
                                    // Single-object payload only.
                                    var tmpobjPaymentType = JsonConvert.DeserializeObject<CRMPaymentType>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjPaymentType != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // Deletes every matching PaymentTypeID.
                                            collection.DeleteMany(r => r.PaymentTypeID == tmpobjPaymentType.PaymentTypeID);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Delete-then-insert replacement.
                                            collection.DeleteMany(r => r.PaymentTypeID == tmpobjPaymentType.PaymentTypeID);
                                            collection.Insert(tmpobjPaymentType);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Append only.
                                            collection.Insert(tmpobjPaymentType);
                                        }
                                        // Reports success once the object parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Definitions are identified by DefinitionID and DefinitionType
                            // together. The same DefinitionID under two types gives two separate
                            // rows.
                            case "CRMDefinitions":
                                {
                                    var collection = db.GetCollection<CRMDefinition>("CRMDefinitions", BsonAutoId.ObjectId);
                                    // Single-object payload only.
                                    var tmpobjDefinition = JsonConvert.DeserializeObject<CRMDefinition>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjDefinition != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // Both fields must match, so deleting one type's
                                            // definition leaves the other types' rows with the
                                            // same id in place.
                                            collection.DeleteMany(r => r.DefinitionID == tmpobjDefinition.DefinitionID && r.DefinitionType == tmpobjDefinition.DefinitionType);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Replaces only the row for this exact ID and type
                                            // pair.
                                            collection.DeleteMany(r => r.DefinitionID == tmpobjDefinition.DefinitionID && r.DefinitionType == tmpobjDefinition.DefinitionType);
                                            collection.Insert(tmpobjDefinition);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Appends without a duplicate check.
                                            collection.Insert(tmpobjDefinition);
                                        }
                                        // Reports success once the object parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Operatories are matched on OperatoryID.
                            case "CRMOperatory":
                                {
                                    var collection = db.GetCollection<CRMOperatory>("CRMOperatory", BsonAutoId.ObjectId);
                                    // Single-object payload only.
                                    var tmpobjOperatory = JsonConvert.DeserializeObject<CRMOperatory>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjOperatory != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // Removes all rows for this OperatoryID.
                                            collection.DeleteMany(r => r.OperatoryID == tmpobjOperatory.OperatoryID);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Replacement by delete then insert.
                                            collection.DeleteMany(r => r.OperatoryID == tmpobjOperatory.OperatoryID);
                                            collection.Insert(tmpobjOperatory);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Append only.
                                            collection.Insert(tmpobjOperatory);
                                        }
                                        // Reports success once the object parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Adjustment types are matched on AdjustmentTypeID.
                            case "CRMAdjustmentType":
                                {
                                    var collection = db.GetCollection<CRMAdjustmentType>("CRMAdjustmentType", BsonAutoId.ObjectId);
                                    // Single-object payload only.
                                    var tmpobjAdjustmentType = JsonConvert.DeserializeObject<CRMAdjustmentType>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjAdjustmentType != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // Removes all rows for this AdjustmentTypeID.
                                            collection.DeleteMany(r => r.AdjustmentTypeID == tmpobjAdjustmentType.AdjustmentTypeID);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Replacement by delete then insert.
                                            collection.DeleteMany(r => r.AdjustmentTypeID == tmpobjAdjustmentType.AdjustmentTypeID);
                                            collection.Insert(tmpobjAdjustmentType);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Append only.
                                            collection.Insert(tmpobjAdjustmentType);
                                        }
                                        // Reports success once the object parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Account receivables accept either one object or, when IsBulk is set,
                            // a JSON array, and are matched on CRMGuarantorId.
                            case "CRMAccountReceivable":
                                {
                                    var collection = db.GetCollection<CRMAccountReceivable>("CRMAccountReceivable", BsonAutoId.ObjectId);
                                    // IsBulk decides whether ObjectString is parsed as a list or
                                    // as a single object. A mismatch makes the JSON parse throw.
                                    if (objdata.IsBulk)
                                    {
                                        // The whole array is decrypted and parsed before any row
                                        // is touched.
                                        var lstTmpobjAccountReceivableType = JsonConvert.DeserializeObject<List<CRMAccountReceivable>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // A null or empty list leaves the result false and changes
                                        // nothing.
                                        if (lstTmpobjAccountReceivableType != null && lstTmpobjAccountReceivableType.Count>0)
                                        {
                                            // Rows are applied one by one without a transaction. A
                                            // failure part-way leaves earlier rows applied and
                                            // jumps to the catch with the result still false.
                                            foreach(var tmpobjAccountReceivableType in lstTmpobjAccountReceivableType)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Every row for each guarantor in the list is
                                                    // removed.
                                                    collection.DeleteMany(r => r.CRMGuarantorId == tmpobjAccountReceivableType.CRMGuarantorId);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Within one list, a repeated guarantor id ends up
                                                    // as its last occurrence, because each Update
                                                    // deletes the previous insert.
                                                    collection.DeleteMany(r => r.CRMGuarantorId == tmpobjAccountReceivableType.CRMGuarantorId);
                                                    collection.Insert(tmpobjAccountReceivableType);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each item.
                                                    collection.Insert(tmpobjAccountReceivableType);
                                                }
                                            }
                                            // Set once after the loop, only when the list had at
                                            // least one item.
                                            result = true;
                                        }                                        
                                    }
                                    else
                                    {
                                        // Single receivable payload.
                                        var tmpobjAccountReceivableType = JsonConvert.DeserializeObject<CRMAccountReceivable>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjAccountReceivableType != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this guarantor.
                                                collection.DeleteMany(r => r.CRMGuarantorId == tmpobjAccountReceivableType.CRMGuarantorId);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.CRMGuarantorId == tmpobjAccountReceivableType.CRMGuarantorId);
                                                collection.Insert(tmpobjAccountReceivableType);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjAccountReceivableType);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }                                   
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Users are matched on UserID and accept only single objects.
                            case "CRMUser":
                                {
                                    var collection = db.GetCollection<CRMUser>("CRMUser", BsonAutoId.ObjectId);
                                    // Single-object payload only.
                                    var tmpobjUser = JsonConvert.DeserializeObject<CRMUser>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjUser != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // Removes all rows for this UserID.
                                            collection.DeleteMany(r => r.UserID == tmpobjUser.UserID);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Replacement by delete then insert.
                                            collection.DeleteMany(r => r.UserID == tmpobjUser.UserID);
                                            collection.Insert(tmpobjUser);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Append only.
                                            collection.Insert(tmpobjUser);
                                        }
                                        // Reports success once the object parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Patients are matched on CRMPatientId and accept single or bulk
                            // payloads.
                            case "CRMPatient":
                                {
                                    var collection = db.GetCollection<CRMPatient>("CRMPatient", BsonAutoId.ObjectId);
                                    // Chooses between list parsing and single-object parsing.
                                    if (objdata.IsBulk)
                                    {
                                        // The decrypted array is parsed in full before any changes
                                        // are made.
                                        var lstTmpobjContact = JsonConvert.DeserializeObject<List<CRMPatient>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty array changes nothing and reports false.
                                        if (lstTmpobjContact != null && lstTmpobjContact.Count>0)
                                        {
                                            // No transaction, so an exception mid-list keeps the
                                            // rows already applied.
                                            foreach(var tmpobjContact in lstTmpobjContact)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes every row for this patient id.
                                                    collection.DeleteMany(r => r.CRMPatientId == tmpobjContact.CRMPatientId);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replaces the patient row. Repeated ids in one list
                                                    // keep the last one.
                                                    collection.DeleteMany(r => r.CRMPatientId == tmpobjContact.CRMPatientId);
                                                    collection.Insert(tmpobjContact);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Appends each patient.
                                                    collection.Insert(tmpobjContact);
                                                }
                                            }
                                            // True once a non-empty list has been processed.
                                            result = true;
                                        }                                        
                                    }                                    
                                    else
                                    {
                                        // Single patient payload.
                                        var tmpobjContact = JsonConvert.DeserializeObject<CRMPatient>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjContact !=null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this patient id.
                                                collection.DeleteMany(r => r.CRMPatientId == tmpobjContact.CRMPatientId);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.CRMPatientId == tmpobjContact.CRMPatientId);
                                                collection.Insert(tmpobjContact);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjContact);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }                                   
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Appointments are matched on CRMAppointmentID and accept single or
                            // bulk payloads.
                            case "CRMAppointment":
                                {
                                    var collection = db.GetCollection<CRMAppointment>("CRMAppointment", BsonAutoId.ObjectId);
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of appointments.
                                        var lstTmpobjAppointment = JsonConvert.DeserializeObject<List<CRMAppointment>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty or null list returns false.
                                        if (lstTmpobjAppointment != null && lstTmpobjAppointment.Count>0)
                                        {
                                            // Each appointment is applied in turn without a
                                            // transaction.
                                            foreach(var tmpobjAppointment in lstTmpobjAppointment)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes all rows for this appointment id.
                                                    collection.DeleteMany(r => r.CRMAppointmentID == tmpobjAppointment.CRMAppointmentID);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replacement for each appointment.
                                                    collection.DeleteMany(r => r.CRMAppointmentID == tmpobjAppointment.CRMAppointmentID);
                                                    collection.Insert(tmpobjAppointment);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each appointment.
                                                    collection.Insert(tmpobjAppointment);
                                                }
                                            }
                                            // Set after the whole list has been applied.
                                            result = true;
                                        }                                        
                                    }                                    
                                    else
                                    {
                                        // Single appointment payload.
                                        var tmpobjAppointment = JsonConvert.DeserializeObject<CRMAppointment>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjAppointment != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this appointment id.
                                                collection.DeleteMany(r => r.CRMAppointmentID == tmpobjAppointment.CRMAppointmentID);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.CRMAppointmentID == tmpobjAppointment.CRMAppointmentID);
                                                collection.Insert(tmpobjAppointment);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjAppointment);                                                
                                            }                                            
                                            // Reports success once the object parsed.
                                            result = true;
                                        }                                        
                                    }
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Procedure codes use the code value itself as the key.
                            case "CRMProcedureCode":
                                {
                                    var collection = db.GetCollection<CRMProcedureCode>("CRMProcedureCode", BsonAutoId.ObjectId);
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of procedure codes.
                                        var lstTmpobjProcedureCodes = JsonConvert.DeserializeObject<List<CRMProcedureCode>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // Nothing happens for an empty list.
                                        if (lstTmpobjProcedureCodes != null && lstTmpobjProcedureCodes.Count>0)
                                        {
                                            // Applied item by item.
                                            foreach(var tmpobjProcedureCodes in lstTmpobjProcedureCodes)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes every row with this code.
                                                    collection.DeleteMany(r => r.ProcedureCode == tmpobjProcedureCodes.ProcedureCode);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Leaves one row per code after an Update.
                                                    collection.DeleteMany(r => r.ProcedureCode == tmpobjProcedureCodes.ProcedureCode);
                                                    collection.Insert(tmpobjProcedureCodes);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append with no duplicate check.
                                                    collection.Insert(tmpobjProcedureCodes);
                                                }
                                            }
                                            // Set only for a non-empty list.
                                            result = true;

                                        }                                        
                                    }
                                    else
                                    {
                                        // Single procedure code payload.
                                        var tmpobjProcedureCodes = JsonConvert.DeserializeObject<CRMProcedureCode>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjProcedureCodes != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows with this code.
                                                collection.DeleteMany(r => r.ProcedureCode == tmpobjProcedureCodes.ProcedureCode);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.ProcedureCode == tmpobjProcedureCodes.ProcedureCode);
                                                collection.Insert(tmpobjProcedureCodes);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjProcedureCodes);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Fee schedule rows are keyed on ProcedureCode alone. Two fee rows for
                            // the same code, say under different schedules, replace each other on
                            // Update or Delete.
                            case "CRMFeeSchedule":
                                {
                                    var collection = db.GetCollection<CRMFeeSchedule>("CRMFeeSchedule", BsonAutoId.ObjectId);
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of fee schedule rows.
                                        var lstTmpobjFeeSchedule = JsonConvert.DeserializeObject<List<CRMFeeSchedule>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty list leaves the result false.
                                        if (lstTmpobjFeeSchedule != null && lstTmpobjFeeSchedule.Count>0)
                                        {
                                            // Applied in order. For a list holding two rows with
                                            // the same ProcedureCode, an Update keeps only the
                                            // second.
                                            foreach(var tmpobjFeeSchedule in lstTmpobjFeeSchedule)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes every fee row for this code.
                                                    collection.DeleteMany(r => r.ProcedureCode == tmpobjFeeSchedule.ProcedureCode);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Removes all rows for the code, then inserts this
                                                    // one.
                                                    collection.DeleteMany(r => r.ProcedureCode == tmpobjFeeSchedule.ProcedureCode);
                                                    collection.Insert(tmpobjFeeSchedule);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each item.
                                                    collection.Insert(tmpobjFeeSchedule);
                                                }
                                            }
                                            // Set once the list has been applied.
                                            result = true;
                                        }                                        
                                    }                                    
                                    else
                                    {
                                        // Single fee schedule payload.
                                        var tmpobjFeeSchedule = JsonConvert.DeserializeObject<CRMFeeSchedule>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjFeeSchedule != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all fee rows with this code.
                                                collection.DeleteMany(r => r.ProcedureCode == tmpobjFeeSchedule.ProcedureCode);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.ProcedureCode == tmpobjFeeSchedule.ProcedureCode);
                                                collection.Insert(tmpobjFeeSchedule);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjFeeSchedule);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }                                   
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // The case label and collection name use the lower-case spelling
                            // CRMInsurancecompany; senders must use exactly this string to reach
                            // this branch.
                            case "CRMInsurancecompany":
                                {
                                    var collection = db.GetCollection<CRMInsuranceCompany>("CRMInsurancecompany", BsonAutoId.ObjectId);
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of companies.
                                        var lstTmpobjIns = JsonConvert.DeserializeObject<List<CRMInsuranceCompany>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty list changes nothing.
                                        if (lstTmpobjIns != null && lstTmpobjIns.Count>0)
                                        {
                                            // Applied item by item without a transaction.
                                            foreach(var tmpobjIns in lstTmpobjIns)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes all rows for this company id.
                                                    collection.DeleteMany(r => r.InsuranceCompanyId == tmpobjIns.InsuranceCompanyId);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replacement for each company.
                                                    collection.DeleteMany(r => r.InsuranceCompanyId == tmpobjIns.InsuranceCompanyId);
                                                    collection.Insert(tmpobjIns);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each company.
                                                    collection.Insert(tmpobjIns);
                                                }
                                            }
                                            // Set after a non-empty list.
                                            result = true;
                                        }                                        
                                    }                                    
                                    else
                                    {
                                        // Single company payload.
                                        var tmpobjIns = JsonConvert.DeserializeObject<CRMInsuranceCompany>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjIns != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this company id.
                                                collection.DeleteMany(r => r.InsuranceCompanyId == tmpobjIns.InsuranceCompanyId);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.InsuranceCompanyId == tmpobjIns.InsuranceCompanyId);
                                                collection.Insert(tmpobjIns);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjIns);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }                                    
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Claims are matched on InsuranceClaimId and accept single or bulk
                            // payloads.
                            case "CRMInsuranceClaim":
                                {
                                    var collection = db.GetCollection<CRMInsuranceClaim>("CRMInsuranceClaim", BsonAutoId.ObjectId);
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of claims.
                                        var lstTmpobjInsClaims = JsonConvert.DeserializeObject<List<CRMInsuranceClaim>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty list returns false.
                                        if (lstTmpobjInsClaims != null && lstTmpobjInsClaims.Count>0)
                                        {
                                            // Applied item by item.
                                            foreach(var tmpobjInsClaims in lstTmpobjInsClaims)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes all rows for this claim id.
                                                    collection.DeleteMany(r => r.InsuranceClaimId == tmpobjInsClaims.InsuranceClaimId);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replacement for each claim.
                                                    collection.DeleteMany(r => r.InsuranceClaimId == tmpobjInsClaims.InsuranceClaimId);
                                                    collection.Insert(tmpobjInsClaims);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each claim.
                                                    collection.Insert(tmpobjInsClaims);
                                                }
                                            }
                                            // Set after a non-empty list.
                                            result = true;
                                        }                                        
                                    }                                    
                                    else
                                    {
                                        // Single claim payload.
                                        var tmpobjInsClaims = JsonConvert.DeserializeObject<CRMInsuranceClaim>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjInsClaims != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this claim id.
                                                collection.DeleteMany(r => r.InsuranceClaimId == tmpobjInsClaims.InsuranceClaimId);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.InsuranceClaimId == tmpobjInsClaims.InsuranceClaimId);
                                                collection.Insert(tmpobjInsClaims);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjInsClaims);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }                                    
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Treatment plans are matched on TreatmentPlanId and accept single or
                            // bulk payloads.
                            case "CRMTreatmentPlan":
                                {
                                    var collection = db.GetCollection<CRMTreatmentPlan>("CRMTreatmentPlan", BsonAutoId.ObjectId);
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of treatment plans.
                                        var lstTmpobjTreatmentplan = JsonConvert.DeserializeObject<List<CRMTreatmentPlan>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty list changes nothing.
                                        if (lstTmpobjTreatmentplan != null && lstTmpobjTreatmentplan.Count>0)
                                        {
                                            // Applied item by item.
                                            foreach(var tmpobjTreatmentplan in lstTmpobjTreatmentplan)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes all rows for this plan id.
                                                    collection.DeleteMany(r => r.TreatmentPlanId == tmpobjTreatmentplan.TreatmentPlanId);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replacement for each plan.
                                                    collection.DeleteMany(r => r.TreatmentPlanId == tmpobjTreatmentplan.TreatmentPlanId);
                                                    collection.Insert(tmpobjTreatmentplan);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each plan.
                                                    collection.Insert(tmpobjTreatmentplan);
                                                }
                                            }
                                            // Set after a non-empty list.
                                            result = true;
                                        }                                        
                                    }
                                    else
                                    {
                                        // Single treatment plan payload.
                                        var tmpobjTreatmentplan = JsonConvert.DeserializeObject<CRMTreatmentPlan>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjTreatmentplan != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this plan id.
                                                collection.DeleteMany(r => r.TreatmentPlanId == tmpobjTreatmentplan.TreatmentPlanId);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.TreatmentPlanId == tmpobjTreatmentplan.TreatmentPlanId);
                                                collection.Insert(tmpobjTreatmentplan);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjTreatmentplan);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }                                    
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Notes have no single id and accept only single objects; they are
                            // identified by four fields together.
                            case "CRMNotes":
                                {
                                    var collection = db.GetCollection<CRMNote>("CRMNotes", BsonAutoId.ObjectId);
                                    
                                    // Single-object payload only.
                                    var tmpobjNote = JsonConvert.DeserializeObject<CRMNote>(StringHelper.DecryptString(objdata.ObjectString));
                                    if (tmpobjNote != null)
                                    {
                                        if (objdata.Action == "Delete")
                                        {
                                            // A note is removed only when patient, appointment,
                                            // note type and note date all match. A NoteDate that
                                            // differs even slightly from the stored value matches
                                            // nothing.
                                            collection.DeleteMany(r => 
                                                r.PatientID == tmpobjNote.PatientID &&
                                                r.AppointmentID == tmpobjNote.AppointmentID &&
                                                r.NoteType == tmpobjNote.NoteType &&
                                                r.NoteDate == tmpobjNote.NoteDate);
                                        }
                                        else if (objdata.Action == "Update")
                                        {
                                            // Replaces the note with the same four-part key. A
                                            // changed NoteDate therefore adds a new row and leaves
                                            // the old one in place.
                                            collection.DeleteMany(r => 
                                                r.PatientID == tmpobjNote.PatientID &&
                                                r.AppointmentID == tmpobjNote.AppointmentID &&
                                                r.NoteType == tmpobjNote.NoteType &&
                                                r.NoteDate == tmpobjNote.NoteDate);
                                            collection.Insert(tmpobjNote);
                                        }
                                        else if (objdata.Action == "Insert")
                                        {
                                            // Append without checking the four-part key.
                                            collection.Insert(tmpobjNote);
                                        }
                                        // Reports success once the object parsed.
                                        result = true;
                                    }
                                    break;
                                }
                            // Both the plural and the singular table names reach the same
                            // CRMPerioChart collection.
                            case "CRMPerioCharts":
                            case "CRMPerioChart":
                                {
                                    // There is no getter for this collection in this class; it is
                                    // emptied by DeleteAllTables.
                                    var collection = db.GetCollection<CRMPerioChart>("CRMPerioChart", BsonAutoId.ObjectId);
                                    
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of chart entries.
                                        var lstTmpobjPerioChart = JsonConvert.DeserializeObject<List<CRMPerioChart>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty list leaves the result false.
                                        if (lstTmpobjPerioChart != null && lstTmpobjPerioChart.Count > 0)
                                        {
                                            // Each entry is identified by patient, chart date,
                                            // tooth number and surface.
                                            foreach(var pc in lstTmpobjPerioChart)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes the matching entry for this patient, date,
                                                    // tooth and surface.
                                                    collection.DeleteMany(r =>
                                                        r.PatientId == pc.PatientId &&
                                                        r.ChartDate == pc.ChartDate &&
                                                        r.ToothNumber == pc.ToothNumber &&
                                                        r.Surface == pc.Surface);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replaces the entry with the same four-part key.
                                                    collection.DeleteMany(r =>
                                                        r.PatientId == pc.PatientId &&
                                                        r.ChartDate == pc.ChartDate &&
                                                        r.ToothNumber == pc.ToothNumber &&
                                                        r.Surface == pc.Surface);
                                                    collection.Insert(pc);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Unlike the other tables, Insert also deletes
                                                    // first, so repeating an insert for the same tooth
                                                    // and surface replaces rather than duplicates.
                                                    collection.DeleteMany(r =>
                                                        r.PatientId == pc.PatientId &&
                                                        r.ChartDate == pc.ChartDate &&
                                                        r.ToothNumber == pc.ToothNumber &&
                                                        r.Surface == pc.Surface);
                                                    collection.Insert(pc);
                                                }
                                            }
                                            // Set after a non-empty list.
                                            result = true;
                                        }                                        
                                    }
                                    else
                                    {
                                        // Single chart entry payload.
                                        var tmpobjPerioChart = JsonConvert.DeserializeObject<CRMPerioChart>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjPerioChart != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Delete removes the entry with the same four-part
                                                // key.
                                                collection.DeleteMany(r =>
                                                    r.PatientId == tmpobjPerioChart.PatientId &&
                                                    r.ChartDate == tmpobjPerioChart.ChartDate &&
                                                    r.ToothNumber == tmpobjPerioChart.ToothNumber &&
                                                    r.Surface == tmpobjPerioChart.Surface);
                                            }
                                            else
                                            {
                                                collection.DeleteMany(r =>
                                                    r.PatientId == tmpobjPerioChart.PatientId &&
                                                    r.ChartDate == tmpobjPerioChart.ChartDate &&
                                                    r.ToothNumber == tmpobjPerioChart.ToothNumber &&
                                                    r.Surface == tmpobjPerioChart.Surface);
                                                // Inserted after the matching entry was removed.
                                                collection.Insert(tmpobjPerioChart);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }
                                    // Leaves the switch for this table.
                                    break;
                                }
                            // Veterinary patients are matched on PatientId and accept single or
                            // bulk payloads.
                            case "CRMVeterinaryPatient":
                                {
                                    var collection = db.GetCollection<CRMVeterinaryPatient>("CRMVeterinaryPatient", BsonAutoId.ObjectId);
                                   
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of veterinary patients.
                                        var lstTmpobjVetPatient = JsonConvert.DeserializeObject<List<CRMVeterinaryPatient>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty list changes nothing.
                                        if (lstTmpobjVetPatient != null && lstTmpobjVetPatient.Count > 0)
                                        {
                                            // Applied item by item.
                                            foreach(var vp in lstTmpobjVetPatient)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes all rows for this PatientId.
                                                    collection.DeleteMany(r => r.PatientId == vp.PatientId);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replacement for each patient.
                                                    collection.DeleteMany(r => r.PatientId == vp.PatientId);
                                                    collection.Insert(vp);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each patient.
                                                    collection.Insert(vp);
                                                }
                                            }
                                            // Set after a non-empty list.
                                            result = true;
                                        }                                        
                                    }
                                    else
                                    {
                                        // Single veterinary patient payload.
                                        var tmpobjVetPatient = JsonConvert.DeserializeObject<CRMVeterinaryPatient>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjVetPatient != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this PatientId.
                                                collection.DeleteMany(r => r.PatientId == tmpobjVetPatient.PatientId);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.PatientId == tmpobjVetPatient.PatientId);
                                                collection.Insert(tmpobjVetPatient);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjVetPatient);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;
                                        }
                                    }                                    
                                    // Leaves the switch for this table.
                                    break;
                                }

                            // Transactions are matched on TransactionId and accept single or bulk
                            // payloads.
                            case "CRMTransaction":
                                {
                                    var collection = db.GetCollection<CRMTransaction>("CRMTransaction", BsonAutoId.ObjectId);
                                    
                                    // Chooses the list or single-object path.
                                    if (objdata.IsBulk)
                                    {
                                        // Parsed as a list of transactions.
                                        var lstTmpobjTransactions = JsonConvert.DeserializeObject<List<CRMTransaction>>(StringHelper.DecryptString(objdata.ObjectString));
                                        // An empty list returns false.
                                        if (lstTmpobjTransactions != null && lstTmpobjTransactions.Count > 0)
                                        {
                                            // Applied item by item without a transaction.
                                            foreach (var tmpobjTransactions in lstTmpobjTransactions)
                                            {
                                                if (objdata.Action == "Delete")
                                                {
                                                    // Removes all rows for this TransactionId.
                                                    collection.DeleteMany(r => r.TransactionId == tmpobjTransactions.TransactionId);
                                                }
                                                else if (objdata.Action == "Update")
                                                {
                                                    // Replacement for each transaction.
                                                    collection.DeleteMany(r => r.TransactionId == tmpobjTransactions.TransactionId);
                                                    collection.Insert(tmpobjTransactions);
                                                }
                                                else if (objdata.Action == "Insert")
                                                {
                                                    // Append for each transaction.
                                                    collection.Insert(tmpobjTransactions);
                                                }

                                            }
                                            // Set after a non-empty list.
                                            result = true;
                                        }
                                    }
                                    else
                                    {
                                        // Single transaction payload.
                                        var tmpobjTransactions = JsonConvert.DeserializeObject<CRMTransaction>(StringHelper.DecryptString(objdata.ObjectString));
                                        if (tmpobjTransactions != null)
                                        {
                                            if (objdata.Action == "Delete")
                                            {
                                                // Removes all rows for this TransactionId.
                                                collection.DeleteMany(r => r.TransactionId == tmpobjTransactions.TransactionId);
                                            }
                                            else if (objdata.Action == "Update")
                                            {
                                                // Replacement by delete then insert.
                                                collection.DeleteMany(r => r.TransactionId == tmpobjTransactions.TransactionId);
                                                collection.Insert(tmpobjTransactions);
                                            }
                                            else if (objdata.Action == "Insert")
                                            {
                                                // Append only.
                                                collection.Insert(tmpobjTransactions);
                                            }
                                            // Reports success once the object parsed.
                                            result = true;

                                        }
                                    }                                    
                                    // Leaves the switch for the last table.
                                    break;
                                }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Decryption, JSON and database errors all end here. The result stays false,
                    // although changes made before the error remain.
                    ErrorResponse = ex.Message;
                    // Logged under the LocalDataSync tag.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "LocalDataSync", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned inside the lock.
                return result;
            }
        }
        /// <summary>
        /// Applies one action to a typed list of rows inside one LiteDB transaction. tableName is
        /// used both as the collection name and as the key for finding rows in DeleteRecordById, so
        /// T must be the model type that name expects.
        /// </summary>
        public bool BulkLocalDataSync<T>(List<T> records, string action, string tableName, out string errorResponse) where T : class
        {
            // Serialized with the other locked methods, which keeps the transaction from
            // overlapping other writes made by this process.
            lock(_dbLock)
            {
                // True only after Commit succeeds, or for an empty list.
                bool result = false;
                errorResponse = string.Empty;

                // A null or empty list returns true straight away, with an empty errorResponse and
                // without opening the file.
                if (records == null || records.Count == 0)
                {
                    return true; // Nothing to sync
                }

                // The outer catch covers failures while opening the database or the collection,
                // before any transaction exists.
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        // The collection is typed as T. If T and tableName disagree, inserts still
                        // go into the named collection while deletes find nothing.
                        var collection = db.GetCollection<T>(tableName, BsonAutoId.ObjectId);

                        // Wrap in transaction for atomicity
                        db.BeginTrans();
                        // The inner try pairs with Rollback, so partial work is undone.
                        try
                        {
                            // An action other than Delete, Update or Insert matches no case,
                            // commits an empty transaction and returns true.
                            switch (action)
                            {
                                // Delete removes the stored rows that match each record's key.
                                case "Delete":
                                    {
                                        // One query per record; for example, a list of 3 patients
                                        // issues 3 DeleteMany calls.
                                        foreach (var record in records)
                                        {
                                            // Table names that DeleteRecordById does not handle
                                            // delete nothing here.
                                            DeleteRecordById(collection, record, tableName);
                                        }
                                        break;
                                    }

                                // Update removes old rows for every record first and then inserts
                                // the whole list at once.
                                case "Update":
                                    {
                                        // Delete existing then insert new
                                        foreach (var record in records)
                                        {
                                            // All deletes run before any insert, so a record that
                                            // appears twice in the list is inserted twice.
                                            DeleteRecordById(collection, record, tableName);
                                        }
                                        // Inserts in batches of 5000. For example, 12000 records
                                        // go in as 5000, 5000 and 2000.
                                        collection.InsertBulk(records, batchSize: 5000);
                                        // Leaves the switch after the Update.
                                        break;
                                    }

                                // Insert adds all records without removing existing ones.
                                case "Insert":
                                    {
                                        // Use BulkInsert for Insert action
                                        collection.InsertBulk(records, batchSize: 5000);
                                        // Leaves the switch after the Insert.
                                        break;
                                    }
                            }

                            // Makes all changes durable together.
                            db.Commit();
                            // Reached only when Commit returned.
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            // Undoes every delete and insert made since BeginTrans.
                            db.Rollback();
                            // The message is prefixed so callers can tell a rolled-back
                            // transaction from a failure to open the file.
                            errorResponse = "Transaction failed: " + ex.Message;
                            // Logs the prefixed message.
                            FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "BulkLocalDataSync", MethodInfo.GetCurrentMethod().Name, EventType.Error, errorResponse, true, true, LogCategory.Application);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when opening the file or starting the transaction fails.
                    errorResponse = ex.Message;
                    // Logged under the BulkLocalDataSync tag.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "BulkLocalDataSync", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }

                // Returned inside the lock.
                return result;
            }
        }

        /// <summary>
        /// Removes the stored rows that share a key with record, choosing the key fields from
        /// tableName. Each branch casts record with as, so a record of the wrong type gives null
        /// and deletes nothing. The double cast through object lets the generic lambda refer to the
        /// concrete property, and LiteDB receives that expression as its query.
        /// </summary>
        private void DeleteRecordById<T>(ILiteCollection<T> collection, T record, string tableName)
        {
            // Unlisted table names, such as CRMStaff or CRMPerioChart, fall out of the switch
            // without deleting.
            switch (tableName)
            {
                // Practices are keyed on CRMPracticeID.
                case "CRMPractice":
                    {
                        // Null when T is not CRMPractice.
                        var practice = record as CRMPractice;
                        if (practice != null)
                            collection.DeleteMany(r => ((CRMPractice)(object)r).CRMPracticeID == practice.CRMPracticeID);
                        // Ends this table's branch.
                        break;
                    }
                // Providers are keyed on ProviderID.
                case "CRMProvider":
                    {
                        // Null when T is not CRMProvider.
                        var provider = record as CRMProvider;
                        if (provider != null)
                            collection.DeleteMany(r => ((CRMProvider)(object)r).ProviderID == provider.ProviderID);
                        // Ends this table's branch.
                        break;
                    }
                // Payment types are keyed on PaymentTypeID.
                case "CRMPaymentType":
                    {
                        // Null when T is not CRMPaymentType.
                        var paymentType = record as CRMPaymentType;
                        if (paymentType != null)
                            collection.DeleteMany(r => ((CRMPaymentType)(object)r).PaymentTypeID == paymentType.PaymentTypeID);
                        // Ends this table's branch.
                        break;
                    }
                // Uses the same two-field key, DefinitionID plus DefinitionType, as LocalDataSync.
                case "CRMDefinitions":
                    {
                        // Null when T is not CRMDefinition.
                        var definition = record as CRMDefinition;
                        if (definition != null)
                            collection.DeleteMany(r => ((CRMDefinition)(object)r).DefinitionID == definition.DefinitionID
                                                    && ((CRMDefinition)(object)r).DefinitionType == definition.DefinitionType);
                        // Ends this table's branch.
                        break;
                    }
                // Operatories are keyed on OperatoryID.
                case "CRMOperatory":
                    {
                        // Null when T is not CRMOperatory.
                        var operatory = record as CRMOperatory;
                        if (operatory != null)
                            collection.DeleteMany(r => ((CRMOperatory)(object)r).OperatoryID == operatory.OperatoryID);
                        // Ends this table's branch.
                        break;
                    }
                // Adjustment types are keyed on AdjustmentTypeID.
                case "CRMAdjustmentType":
                    {
                        // Null when T is not CRMAdjustmentType.
                        var adjustmentType = record as CRMAdjustmentType;
                        if (adjustmentType != null)
                            collection.DeleteMany(r => ((CRMAdjustmentType)(object)r).AdjustmentTypeID == adjustmentType.AdjustmentTypeID);
                        // Ends this table's branch.
                        break;
                    }
                // Receivables are keyed on CRMGuarantorId.
                case "CRMAccountReceivable":
                    {
                        // Null when T is not CRMAccountReceivable.
                        var accountReceivable = record as CRMAccountReceivable;
                        if (accountReceivable != null)
                            collection.DeleteMany(r => ((CRMAccountReceivable)(object)r).CRMGuarantorId == accountReceivable.CRMGuarantorId);
                        // Ends this table's branch.
                        break;
                    }
                // Users are keyed on UserID.
                case "CRMUser":
                    {
                        // Null when T is not CRMUser.
                        var user = record as CRMUser;
                        if (user != null)
                            collection.DeleteMany(r => ((CRMUser)(object)r).UserID == user.UserID);
                        // Ends this table's branch.
                        break;
                    }
                // Patients are keyed on CRMPatientId.
                case "CRMPatient":
                    {
                        // Null when T is not CRMPatient.
                        var patient = record as CRMPatient;
                        if (patient != null)
                            collection.DeleteMany(r => ((CRMPatient)(object)r).CRMPatientId == patient.CRMPatientId);
                        // Ends this table's branch.
                        break;
                    }
                // Appointments are keyed on CRMAppointmentID.
                case "CRMAppointment":
                    {
                        // Null when T is not CRMAppointment.
                        var appointment = record as CRMAppointment;
                        if (appointment != null)
                            collection.DeleteMany(r => ((CRMAppointment)(object)r).CRMAppointmentID == appointment.CRMAppointmentID);
                        // Ends this table's branch.
                        break;
                    }
                // Procedure codes are keyed on the code value.
                case "CRMProcedureCode":
                    {
                        // Null when T is not CRMProcedureCode.
                        var procedureCode = record as CRMProcedureCode;
                        if (procedureCode != null)
                            collection.DeleteMany(r => ((CRMProcedureCode)(object)r).ProcedureCode == procedureCode.ProcedureCode);
                        // Ends this table's branch.
                        break;
                    }
                // Fee schedule rows are keyed on ProcedureCode alone, as in LocalDataSync.
                case "CRMFeeSchedule":
                    {
                        // Null when T is not CRMFeeSchedule.
                        var feeSchedule = record as CRMFeeSchedule;
                        if (feeSchedule != null)
                            collection.DeleteMany(r => ((CRMFeeSchedule)(object)r).ProcedureCode == feeSchedule.ProcedureCode);
                        // Ends this table's branch.
                        break;
                    }
                // Uses the lower-case collection spelling shared with LocalDataSync and
                // DeleteAllTables.
                case "CRMInsurancecompany":
                    {
                        // Null when T is not CRMInsuranceCompany.
                        var insuranceCompany = record as CRMInsuranceCompany;
                        if (insuranceCompany != null)
                            collection.DeleteMany(r => ((CRMInsuranceCompany)(object)r).InsuranceCompanyId == insuranceCompany.InsuranceCompanyId);
                        // Ends this table's branch.
                        break;
                    }
                // Claims are keyed on InsuranceClaimId.
                case "CRMInsuranceClaim":
                    {
                        // Null when T is not CRMInsuranceClaim.
                        var insuranceClaim = record as CRMInsuranceClaim;
                        if (insuranceClaim != null)
                            collection.DeleteMany(r => ((CRMInsuranceClaim)(object)r).InsuranceClaimId == insuranceClaim.InsuranceClaimId);
                        // Ends this table's branch.
                        break;
                    }
                // Treatment plans are keyed on TreatmentPlanId.
                case "CRMTreatmentPlan":
                    {
                        // Null when T is not CRMTreatmentPlan.
                        var treatmentPlan = record as CRMTreatmentPlan;
                        if (treatmentPlan != null)
                            collection.DeleteMany(r => ((CRMTreatmentPlan)(object)r).TreatmentPlanId == treatmentPlan.TreatmentPlanId);
                        // Ends this table's branch.
                        break;
                    }
                // Transactions are keyed on TransactionId.
                case "CRMTransaction":
                    {
                        // Null when T is not CRMTransaction.
                        var transaction = record as CRMTransaction;
                        if (transaction != null)
                            collection.DeleteMany(r => ((CRMTransaction)(object)r).TransactionId == transaction.TransactionId);
                        // Ends this table's branch.
                        break;
                    }
                // Notes use the same four-field key as LocalDataSync: patient, appointment, type
                // and date.
                case "CRMNotes":
                    {
                        // Null when T is not CRMNote.
                        var note = record as CRMNote;
                        if (note != null)
                            collection.DeleteMany(r => ((CRMNote)(object)r).PatientID == note.PatientID &&
                                ((CRMNote)(object)r).AppointmentID == note.AppointmentID &&
                                ((CRMNote)(object)r).NoteType == note.NoteType &&
                                ((CRMNote)(object)r).NoteDate == note.NoteDate);
                        // Ends this table's branch.
                        break;
                    }
                // Veterinary patients are keyed on PatientId.
                case "CRMVeterinaryPatient":
                    {
                        // Null when T is not CRMVeterinaryPatient.
                        var vetPatient = record as CRMVeterinaryPatient;
                        if (vetPatient != null)
                            collection.DeleteMany(r => ((CRMVeterinaryPatient)(object)r).PatientId == vetPatient.PatientId);
                        // Ends the last handled table.
                        break;
                    }
            }
        }
        /// <summary>
        /// Appends one hash record per call, with no duplicate check and no lock. Any exception
        /// from opening or inserting reaches the caller, because nothing is caught here.
        /// </summary>
        public void InsertLocalImageHash(string patientNumber, string jpegImageFileName, string filehash, DateTime curDateTime, string rowNumber)
        {
            // The connection is opened for this one insert and disposed right after.
            using (var db = new LiteDatabase(connectionString))
            {
                // The same LocalImageHash collection is read by the three X-ray hash queries
                // below.
                var localImageHashCollection = db.GetCollection<LocalImagehash>("LocalImageHash", BsonAutoId.ObjectId);
                // RowNumber is stored as the caller's string. GetXrayImageHashTotalRowsAsDataTable
                // only counts values that parse as int.
                var localImagehash = new LocalImagehash
                {
                    PatientNumber = patientNumber,
                    XrayImageName = jpegImageFileName,
                    XrayImageHash = filehash,
                    AddedTime = curDateTime,
                    RowNumber = rowNumber
                };
                // Every call adds a new record, so the same patient and image can collect several
                // hashes over time.
                localImageHashCollection.Insert(localImagehash);
            }
           
        }
        /// <summary>
        /// Returns all stored hashes for one patient and image file as a DataTable, newest
        /// AddedTime first.
        /// </summary>
        public DataTable LoadXrayImageHashes(string patientNumber, string jpegImageFileName, out string ErrorResponse)
        {
            ErrorResponse = string.Empty;
            // The columns are defined before the query, so callers receive the same schema even
            // when there are no rows or the read fails.
            DataTable dtResponse = new DataTable();

            dtResponse.Columns.Add("PatientNumber", typeof(string));
            dtResponse.Columns.Add("XrayImageName", typeof(string));
            dtResponse.Columns.Add("XrayImageHash", typeof(string));
            // AddedTime is typed DateTime, matching the value stored by InsertLocalImageHash.
            dtResponse.Columns.Add("AddedTime", typeof(DateTime));
            dtResponse.Columns.Add("RowNumber", typeof(string));

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<LocalImagehash>("LocalImageHash", BsonAutoId.ObjectId);

                    // Both names are compared ignoring case, so PAT1 and image.JPG match pat1 and
                    // image.jpg. The whole collection is loaded before filtering.
                    var filteredData = collection.FindAll()
                        .Where(x => string.Equals(x.PatientNumber, patientNumber, StringComparison.OrdinalIgnoreCase) && string.Equals(x.XrayImageName, jpegImageFileName, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(x => x.AddedTime);

                    // The ordered sequence runs during this loop, so an error here can leave some
                    // rows already added.
                    foreach (var item in filteredData)
                    {
                        // The argument order must follow the column order defined above.
                        dtResponse.Rows.Add(item.PatientNumber,
                                            item.XrayImageName,
                                            item.XrayImageHash,
                                            item.AddedTime,
                                            item.RowNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                // The table keeps its columns, and any rows already added, when an error occurs.
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "LoadXrayImageHashes", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }
            // Callers check ErrorResponse to tell a failed read from an empty result.
            return dtResponse;
        }
        /// <summary>
        /// Despite its column name, this returns the highest numeric RowNumber in LocalImageHash,
        /// not a count of records.
        /// </summary>
        public DataTable GetXrayImageHashTotalRowsAsDataTable(out string ErrorResponse)
        {
            ErrorResponse = string.Empty;
            DataTable resultTable = new DataTable();
            // A single int column; one row is added on success.
            resultTable.Columns.Add("TotalCount", typeof(int));

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    // Reads every hash record. The parsing and ordering run in memory, in the
                    // statements that follow this line.
                    var collection = db.GetCollection<LocalImagehash>("LocalImageHash", BsonAutoId.ObjectId);

                // Get the record with the maximum RowNumber.  Handle possible parsing failures by filtering out non-numeric RowNumbers.
                var result = collection.FindAll()
                                .Where(x => int.TryParse(x.RowNumber, out _)) // Filter out non-numeric RowNumbers
                                .OrderByDescending(x => int.Parse(x.RowNumber))
                                .FirstOrDefault();

                    // If a record was found, get its RowNumber; otherwise, default to "0".
                    string maxRowNumber = result != null ? result.RowNumber : "0";

                    // The chosen RowNumber string goes into the int column and is converted by the
                    // DataTable. For stored values 3, 12, abc and 7, the non-numeric abc is
                    // skipped, numeric ordering puts 12 ahead of 7, and the row holds 12. An empty
                    // collection gives 0.
                    resultTable.Rows.Add(maxRowNumber);
                }
            }
            catch (Exception ex)
            {
                // On failure the table has its column but no row.
                ErrorResponse = ex.Message;
                // Logged under the GetXrayImageHashCountAsDataTable tag.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetXrayImageHashCountAsDataTable", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // Callers read the first row when ErrorResponse is empty.
            return resultTable;
        }
        /// <summary>
        /// Returns the number of stored hash records as a one-row table.
        /// </summary>
        public DataTable GetXrayImageHashCountAsDataTable(out string ErrorResponse)
        {
            ErrorResponse = string.Empty;
            DataTable resultTable = new DataTable();
            // The same column name as GetXrayImageHashTotalRowsAsDataTable, which lets callers
            // read both results the same way.
            resultTable.Columns.Add("TotalCount", typeof(int));

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<LocalImagehash>("LocalImageHash", BsonAutoId.ObjectId);

                    // Counts every record, including repeated entries for the same image.
                    int totalCount = collection.Count();

                    // The single result row.
                    resultTable.Rows.Add(totalCount);
                }
            }
            catch (Exception ex)
            {
                // On failure the table has no rows.
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetXrayImageHashCountAsDataTable", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // Empty ErrorResponse means the single row is present.
            return resultTable;
        }
        /// <summary>
        /// Sets one property of the stored X-ray settings by name and saves the record. Returns
        /// true only when the property exists, is writable and the value converts.
        /// </summary>
        public bool UpdateXrayCRMSettingColumn(string columnName, string value, out string ErrorResponse)
        {
            // Stays empty on success. The two failure branches below and the catch fill it in.
            ErrorResponse = string.Empty;

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<SavedConfigurationModelXray>("CRMXraySettings", BsonAutoId.ObjectId);
                    // Only the first settings document is edited. With no document stored, nothing
                    // is created.
                    var currentRecord = collection.FindAll().FirstOrDefault();

                    // A missing record is reported as an error instead of inserting a new one.
                    if (currentRecord != null)
                    {
                        // Get the property info for the specified column name
                        var propertyInfo = typeof(SavedConfigurationModelXray).GetProperty(columnName);

                        // GetProperty matches the public property name with case sensitivity, so a
                        // wrong-case name fails here.
                        if (propertyInfo != null && propertyInfo.CanWrite)
                        {
                            // Convert value to appropriate type and set it
                            object convertedValue = Convert.ChangeType(value, propertyInfo.PropertyType);
                            // Convert.ChangeType handles types such as string, int, bool and
                            // DateTime; for example 42 becomes int 42 and true becomes bool true.
                            // Nullable or enum targets make it throw, which lands in the catch.
                            propertyInfo.SetValue(currentRecord, convertedValue);

                            // Update the record
                            collection.Update(currentRecord);
                            // Returns inside the using after the update has been written.
                            return true;
                        }
                        else
                        {
                            // The property name is echoed in the message.
                            ErrorResponse = $"Property '{columnName}' not found or not writable.";
                        }
                    }
                    else
                    {
                        // SaveXraySettings must have stored a record first.
                        ErrorResponse = "No settings found to update.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Conversion and database errors are reported here.
                ErrorResponse = ex.Message;
                // Logged under the CRMXraySettings tag.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "CRMXraySettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // Every path other than the successful update reaches this false.
            return false;
        }
        /// <summary>
        /// Reads one property of the stored X-ray settings by name and returns it as a string.
        /// </summary>
        public bool ReadXrayCRMSettingColumn(string columnName, out string value, out string ErrorResponse)
        {
            // Stays empty unless the property is found.
            value = string.Empty;
            ErrorResponse = string.Empty;

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<SavedConfigurationModelXray>("CRMXraySettings", BsonAutoId.ObjectId);
                    // Reads the first settings document, the same one UpdateXrayCRMSettingColumn
                    // edits.
                    var currentRecord = collection.FindAll().FirstOrDefault();

                    // With no stored settings, the method reports an error and leaves value empty.
                    if (currentRecord != null)
                    {
                        // Get the property info for the specified column name
                        var propertyInfo = typeof(SavedConfigurationModelXray).GetProperty(columnName);

                        // Uses the same case-sensitive name lookup as the update method.
                        if (propertyInfo != null && propertyInfo.CanRead)
                        {
                            // Get the value and convert to string
                            object propertyValue = propertyInfo.GetValue(currentRecord);
                            // A null property value becomes an empty string, so callers cannot
                            // tell null from an empty string.
                            value = propertyValue?.ToString() ?? string.Empty;
                            // True even when value is empty because the property was null.
                            return true;
                        }
                        else
                        {
                            // The unknown or write-only name is echoed in the message.
                            ErrorResponse = $"Property '{columnName}' not found or not readable.";
                        }
                    }
                    else
                    {
                        // Reported when SaveXraySettings has never stored a record.
                        ErrorResponse = "No settings found to read.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Reflection or database errors end here.
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "CRMXraySettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // Every failure path returns false.
            return false;
        }
        /// <summary>
        /// Replaces the single X-ray settings document read by LoadXrayCRMSettings and the column
        /// helpers.
        /// </summary>
        public bool SaveXraySettings(SavedConfigurationModelXray obXRayCRM, out string errorReason)
        {
            bool result = false;
            errorReason = string.Empty;

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    // The collection name shared by all X-ray settings methods.
                    var collection = db.GetCollection<SavedConfigurationModelXray>("CRMXraySettings", BsonAutoId.ObjectId);
                    // Delete all existing records
                    collection.DeleteAll();
                    // Insert the new record
                    collection.Insert(obXRayCRM);
                    // True once the delete and insert are both done.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The exception message goes out as errorReason.
                errorReason = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "CRMXraySettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // False when opening the file or writing failed.
            return result;
        }


        /// <summary>
        /// Returns the stored X-ray settings or a new default instance.
        /// </summary>
        public SavedConfigurationModelXray LoadXrayCRMSettings(out string ErrorResponse)
        {
            ErrorResponse = string.Empty;
            // The fallback when nothing is stored or the read fails.
            var obXRayCRM = new SavedConfigurationModelXray();

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<SavedConfigurationModelXray>("CRMXraySettings", BsonAutoId.ObjectId);
                    // Guards First against an empty collection.
                    if (collection != null && collection.Count() > 0)
                    {
                        // The one document kept by SaveXraySettings.
                        obXRayCRM = collection.FindAll().First();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "CRMXraySettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // Returned together with ErrorResponse.
            return obXRayCRM;
        }

        /// <summary>
        /// Saves schedule settings but keeps the LastRunTime already stored, so changing the
        /// schedule does not reset when the last run happened.
        /// </summary>
        public bool SaveScheduleSettingsViaCommand(SavedScheduleModel obSchedule, out string ErrorResponse)
        {
            bool result = false;
            ErrorResponse = string.Empty;

            try
            {
                using (var db = new LiteDatabase(connectionString))
                {
                    var collection = db.GetCollection<SavedScheduleModel>("ScheduleSettings", BsonAutoId.ObjectId);
                    // Reads the current record to recover its LastRunTime.
                    var currentRecord = collection.FindAll().FirstOrDefault();

                    // Only an existing record triggers the merge. Otherwise obSchedule is stored
                    // as given.
                    if (currentRecord != null)
                    {

                        // Only the listed fields are copied from obSchedule. Any other property of
                        // SavedScheduleModel gets its default value in the new record.
                        var newRecord = new SavedScheduleModel
                        {
                            isMonday = obSchedule.isMonday,
                            isTuesday = obSchedule.isTuesday,
                            isWednesday = obSchedule.isWednesday,
                            isThursday = obSchedule.isThursday,
                            isFriday = obSchedule.isFriday,
                            isSaturday = obSchedule.isSaturday,
                            isSunday = obSchedule.isSunday,
                            FrequencyHourSetting = obSchedule.FrequencyHourSetting,
                            FrequencyMinuteSetting = obSchedule.FrequencyMinuteSetting,
                            StartTime = obSchedule.StartTime,
                            EndTime = obSchedule.EndTime,                            
                            LastRunTime = currentRecord.LastRunTime
                        };
                        // Clearing the collection first keeps a single schedule document.
                        collection.DeleteAll();
                        // The merged record replaces the old one. The pair is not wrapped in a
                        // transaction.
                        collection.Insert(newRecord);
                    }
                    else
                    {
                        // Fallback: insert if no record exists
                        collection.Insert(obSchedule);
                    }

                    // Reached after either branch completed.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The message is returned and logged.
                ErrorResponse = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "SaveScheduleSettings", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }

            // False only when an exception occurred.
            return result;
        }


        /// <summary>
        /// Empties the local CRM mirror collections named below in one connection, leaving
        /// settings, writebacks, image hashes and server keys untouched.
        /// </summary>
        public bool DeleteAllTables(out string errorString)
        {
            errorString = string.Empty;

            try
            {
                // These 20 names must match the ones used by LocalDataSync, including the
                // CRMInsurancecompany spelling and the singular CRMPerioChart.
                string[] tableNames = new string[]
                {
                    "CRMTreatmentPlan", "CRMTransaction", "CRMInsuranceClaim",
                    "CRMInsurancecompany", "CRMFeeSchedule", "CRMProcedureCode",
                    "CRMAppointment", "CRMPatient", "CRMUser", "CRMAccountReceivable",
                    "CRMAdjustmentType", "CRMOperatory", "CRMPaymentType",
                    "CRMProvider", "CRMPractice","CRMDefinitions", "CRMNotes", "CRMStaff", "CRMVeterinaryPatient", "CRMPerioChart"
                };

              

                // One connection serves all the deletes.
                using (var db = new LiteDatabase(connectionString))
                {
                    foreach (string name in tableNames)
                    {
                        // The untyped collection works on raw documents, so no model types are
                        // needed to clear them.
                        var collection = db.GetCollection(name, BsonAutoId.ObjectId);
                        // No transaction: if one collection fails, the ones before it stay emptied
                        // and the rest are skipped.
                        collection.DeleteAll();
                    }
                }

                // True once all names have been processed.
                return true;
            }
            catch (Exception ex)
            {
                // The error is returned but not logged here, unlike most methods in this class.
                errorString = ex.Message;
                // False after the first failure.
                return false;
            }
        }

        #region helper functions
        /// <summary>
        /// Returns (keyId, keySecret) as SecureString pair, or (null, null) if not found
        /// </summary>
        public (SecureString accessKeyId, SecureString secretKey) GetSafeConfig()
        {
            // The lock covers the local read, the remote fetch and the re-read, so concurrent
            // callers wait instead of fetching keys twice.
            lock (_dbLock)
            {
                // Stays null when the record is absent or the first read fails.
                LocalAwsConfig config = null;

                using (var db = new LiteDatabase(connectionString))
                {
                    // A failure in this first read is only written to the console, and the method
                    // goes on as if no record were stored.
                    try
                    {
                        var collection = db.GetCollection<LocalAwsConfig>("serverconfig", BsonAutoId.ObjectId);
                        // The keys are kept under the fixed id 1, the id that
                        // SaveServerEncryptedKeysToLiteDb upserts.
                        config = collection.FindById(1);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error reading config: " + ex.Message);
                    }
                }

                // With no stored keys, the method tries once to fetch them from the config
                // service.
                if (config == null)
                {
                    // This call takes _dbLock again on the same thread, which the re-entrant lock
                    // allows.
                    var businessModel = LoadSavedBusinessModel(out string savedErrorResponse);
                    // Without both a business and a location there are no ids to send, and the
                    // fetch is skipped.
                    if (businessModel?.business != null && businessModel?.location != null)
                    {
                        // Fetches and stores the keys. It logs its own failures and does not
                        // throw, so the re-read below decides the outcome.
                        SaveServerEncryptedKeysToLiteDb(businessModel.business.BusinessID, businessModel.location.LocationID);
                    }

                    // This second read is outside any try, so an exception here reaches the
                    // caller.
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<LocalAwsConfig>("serverconfig", BsonAutoId.ObjectId);
                        config = collection.FindById(1);
                    }
                    // Still no record after the fetch attempt.
                    if (config == null)
                    {
                        // The documented (null, null) result for keys that cannot be found.
                        return (null, null);
                    }
                }

                // Both values are base64 ciphertext as returned by the config service.
                var encryptedKeyId = config.ConfigKeyEncrypted;
                var encryptedKeySecret = config.ConfigSecretEncrypted;

                // DecryptBytes returns null for an empty value or any decryption failure.
                var keyIdDecryptedBytes = DecryptBytes(encryptedKeyId);       // returns byte[] or null
                var keySecretDecryptedBytes = DecryptBytes(encryptedKeySecret); // returns byte[] or null

                // Convert to SecureString

                SecureString keyIdSecure = BytesToSecureString(keyIdDecryptedBytes);

                // A null or empty byte array gives a null SecureString, so either element of the
                // returned pair can be null on its own.
                SecureString keySecretSecure = BytesToSecureString(keySecretDecryptedBytes);

                // Zero out buffers for security
                if (keyIdDecryptedBytes != null)
                    Array.Clear(keyIdDecryptedBytes, 0, keyIdDecryptedBytes.Length);
                // Clears the plaintext arrays once they have been copied into the SecureStrings.
                if (keySecretDecryptedBytes != null)
                    Array.Clear(keySecretDecryptedBytes, 0, keySecretDecryptedBytes.Length);


                // Both SecureStrings are read-only. Callers own them and can dispose them.
                return (keyIdSecure, keySecretSecure);
            }
        }

        /// <summary>
        /// Turns each byte into one char with the same code value; for example 0x41 0x42 becomes
        /// AB. Multi-byte UTF-8 sequences therefore become several chars rather than one character.
        /// </summary>
        private static SecureString BytesToSecureString(byte[] bytes)
        {
            // Null or empty input gives null, not an empty SecureString.
            if (bytes == null || bytes.Length == 0)
                return null;

            var secureString = new SecureString();
            // The string is built one char at a time.
            foreach (byte b in bytes)
            {
                secureString.AppendChar((char)b);
            }

            // Makes it read-only so the caller cannot change it.
            secureString.MakeReadOnly();
            return secureString;
        }


        /// <summary>
        /// Decrypts a base64 TripleDES ciphertext and returns the plaintext bytes, or null on any
        /// failure.
        /// </summary>
        public static byte[] DecryptBytes(string encryptedBase64)
        {
            try
            {
                // An empty or null input returns null without an exception.
                if (string.IsNullOrEmpty(encryptedBase64))
                    return null;

                // Invalid base64 throws here and is turned into null by the catch.
                byte[] messageBytes = Convert.FromBase64String(encryptedBase64);

                UTF8Encoding utf8Encoding = new UTF8Encoding();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // The key is the 16-byte MD5 digest of a fixed passphrase, which TripleDES accepts
                // as a two-part key. Ciphertext made with any other key fails padding checks or
                // yields wrong bytes.
                byte[] key = md5.ComputeHash(utf8Encoding.GetBytes("SECRET_KEY_PLACEHOLDER"));

                using (var tdes = new TripleDESCryptoServiceProvider())
                {
                    tdes.Key = key;
                    // ECB mode needs no IV, so the ciphertext is all the input required.
                    tdes.Mode = CipherMode.ECB;
                    // The PKCS7 padding is checked and removed during the final block.
                    tdes.Padding = PaddingMode.PKCS7;

                    using (var transform = tdes.CreateDecryptor())
                    {
                        // Decrypts the whole buffer in one call.
                        return transform.TransformFinalBlock(messageBytes, 0, messageBytes.Length);
                    }
                }
            }
            catch
            {
                // Every failure, from bad base64 to bad padding, gives null.
                return null;
            }
        }

        /// <summary>
        /// Fetches the encrypted server keys for a business and location from the config service
        /// and stores them locally under id 1. Failures are logged, not thrown.
        /// </summary>
        public void SaveServerEncryptedKeysToLiteDb(string businessId, string locationId)
        {
            try
            {
                // Filled from the response and checked before anything is stored.
                string configKeyEncrypted = null;
                string configSecretEncrypted = null;

                // Call GetConfig API - headers only
                var request = (HttpWebRequest)WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["ConfigServiceURL"] ?? "https://api.config-service.example/v1/GetConfig");
                // The ids travel as request headers; the request has no body.
                request.Method = "GET";
                request.ContentType = "application/json";
                request.Headers.Add("BusinessID", businessId);
                request.Headers.Add("LocationId", locationId);
                // A 30000 ms, that is 30 second, limit. A timeout raises a WebException.
                request.Timeout = 30000;

                string responseBody;

                // A non-success HTTP status also throws WebException from GetResponse, so only
                // successful bodies are read.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    // The whole response body is read as one string.
                    responseBody = reader.ReadToEnd();
                }

                // Parse response
                JObject responseData = JObject.Parse(responseBody);


                // A missing field gives null through the null-conditional, so no exception is
                // raised at this point.
                configKeyEncrypted = responseData["ConfigKeyEncrypted"]?.ToString();
                configSecretEncrypted = responseData["ConfigSecretEncrypted"]?.ToString();

                // Both keys are required. A missing one is logged, and nothing is written.
                if (string.IsNullOrEmpty(configKeyEncrypted) || string.IsNullOrEmpty(configSecretEncrypted))
                {
                    throw new Exception("Encrypted keys not found in API response.");
                }

                // Save to LiteDB
                lock (_dbLock)
                {
                    // The connection is opened only after the response has been validated.
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<LocalAwsConfig>("serverconfig", BsonAutoId.ObjectId);

                        // The fixed id 1 is the value GetSafeConfig reads with FindById.
                        var record = new LocalAwsConfig
                        {
                            Id = 1,
                            ConfigKeyEncrypted = configKeyEncrypted,
                            ConfigSecretEncrypted = configSecretEncrypted
                        };

                        // Upsert inserts the record the first time and replaces it afterwards, so
                        // at most one key record exists.
                        collection.Upsert(record);
                    }
                }
            }
            catch (WebException ex)
            {
                // Network and HTTP errors are logged under the saveServerKeys tag.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "saveServerKeys", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }
            catch (Exception ex)
            {
                // Parse errors, missing keys and database errors are logged under the same tag.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "saveServerKeys", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
            }
        }

        #endregion

        /// <summary>
        /// Marks a writeback as in progress before work starts. Returns false when an earlier claim
        /// for the same id is still marked as processing, which happens when a run stopped before
        /// SaveCRMCloudWritebackModel cleared the flag.
        /// </summary>
        public bool ClaimWritebackForProcessing(string writebackId, WriteBackType writeBackType, out string errorResponse)
        {
            // The check and the insert run under one lock, so two threads cannot both claim the
            // same id.
            lock (_dbLock)
            {
                errorResponse = string.Empty;
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMCloudWritebackModel>("CRMCloudWritebackModel", BsonAutoId.ObjectId);
                        // FindOne returns the first entry with this id, or null.
                        var existing = collection.FindOne(x => x.WritebackID == writebackId);
                        if (existing != null)
                        {
                            // A leftover in-progress entry blocks a new claim until it is cleared
                            // or replaced.
                            if (existing.IsProcessing)
                            {
                                // This exact text tells callers the claim failed because of a
                                // leftover entry, not because of an exception.
                                errorResponse = "Crash orphan exists";
                                return false;
                            }
                            // Earlier finished entries for this id are removed, so only the new
                            // claim remains.
                            collection.DeleteMany(x => x.WritebackID == writebackId);
                        }

                        // ProcessingStartTime lets GetWritebackProcessingStartTime report how long
                        // the claim has been held. WritebackStatus starts false and Error holds a
                        // placeholder until the final save replaces the entry.
                        collection.Insert(new CRMCloudWritebackModel
                        {
                            WritebackID = writebackId,
                            WriteBackType = writeBackType,
                            IsProcessing = true,
                            ProcessingStartTime = DateTime.Now,
                            WritebackStatus = false,
                            Error = "In progress"
                        });
                        // True means this caller now owns the writeback.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    errorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "ClaimWritebackForProcessing", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                    // Errors are reported as a failed claim.
                    return false;
                }
            }
        }

        /// <summary>
        /// True when an entry for this id exists and is still marked as processing, the state
        /// ClaimWritebackForProcessing refuses to overwrite.
        /// </summary>
        public bool IsWritebackOrphaned(string writebackId, out string errorResponse)
        {
            lock (_dbLock)
            {
                errorResponse = string.Empty;
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMCloudWritebackModel>("CRMCloudWritebackModel", BsonAutoId.ObjectId);
                        // Looks at the first entry for the id.
                        var record = collection.FindOne(x => x.WritebackID == writebackId);
                        // An unknown id and a finished entry both give false.
                        return record != null && record.IsProcessing;
                    }
                }
                catch (Exception ex)
                {
                    errorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "IsWritebackOrphaned", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                    // A read failure also returns false, which callers cannot tell apart from no
                    // leftover entry without checking errorResponse.
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns when the current claim on a writeback started, or null when the id is unknown,
        /// already finished or the read fails.
        /// </summary>
        public DateTime? GetWritebackProcessingStartTime(string writebackId)
        {
            lock (_dbLock)
            {
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<CRMCloudWritebackModel>("CRMCloudWritebackModel", BsonAutoId.ObjectId);
                        // Uses the first entry for the id.
                        var record = collection.FindOne(x => x.WritebackID == writebackId);
                        // Only in-progress entries report a time; a finished entry returns null.
                        if (record != null && record.IsProcessing)
                            return record.ProcessingStartTime;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged, and the method falls through to null.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, "GetWritebackProcessingStartTime", MethodInfo.GetCurrentMethod().Name, EventType.Error, ex.Message, true, true, LogCategory.Application);
                }
                // Also reached when no in-progress entry exists.
                return null;
            }
        }

        /// <summary>
        /// Replaces the single document-sync settings document.
        /// </summary>
        public bool SaveDocumentSyncSettings(SavedDocumentSyncModel model, out string ErrorResponse)
        {
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        // Uses the shared collection constant so the save and load always agree.
                        var collection = db.GetCollection<SavedDocumentSyncModel>(DocumentSyncSettingsCollection, BsonAutoId.ObjectId);
                        // The collection is cleared first so that only the new model remains.
                        collection.DeleteAll();
                        collection.Insert(model);
                    }
                    // Returned after the using has disposed the database.
                    return true;
                }
                catch (Exception ex)
                {
                    // The message is returned and logged.
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                        SettingsData.crmBirdgeUser.UserID, "SaveDocumentSyncSettings",
                        MethodInfo.GetCurrentMethod().Name, EventType.Error,
                        ex.Message, true, true, LogCategory.Application);
                    // False on any exception.
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the stored document-sync settings, or a new default model.
        /// </summary>
        public SavedDocumentSyncModel LoadDocumentSyncSettings(out string ErrorResponse)
        {
            lock (_dbLock)
            {
                ErrorResponse = string.Empty;
                // The fallback for an empty collection or a failed read.
                var result = new SavedDocumentSyncModel();
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<SavedDocumentSyncModel>(DocumentSyncSettingsCollection, BsonAutoId.ObjectId);
                        // First is called only when documents exist.
                        if (collection != null && collection.Count() > 0)
                            result = collection.FindAll().First();
                    }
                }
                catch (Exception ex)
                {
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                        SettingsData.crmBirdgeUser.UserID, "LoadDocumentSyncSettings",
                        MethodInfo.GetCurrentMethod().Name, EventType.Error,
                        ex.Message, true, true, LogCategory.Application);
                }
                // Returned together with ErrorResponse.
                return result;
            }
        }

        /// <summary>
        /// Tells whether a PMS document was already uploaded in a version at least as new as
        /// pmsModifiedDate. False means the caller should upload it.
        /// </summary>
        public bool IsPatientDocumentUploaded(string pmsDocumentId, DateTime pmsModifiedDate)
        {
            // A null or empty id is treated as not uploaded, and the database is not opened.
            if (string.IsNullOrEmpty(pmsDocumentId)) return false;
            lock (_dbLock)
            {
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<UploadedPatientDocument>(UploadedPatientDocumentCollection, BsonAutoId.ObjectId);
                        // FindById looks the string up as the document's _id, so only markers
                        // stored under this exact id match.
                        var record = collection.FindById(pmsDocumentId);
                        // No marker means not uploaded.
                        if (record == null) return false;
                        // The stored date is compared to the incoming one. Equal dates give true,
                        // so the upload is skipped, and a newer incoming date gives false, so the
                        // document is sent again.
                        return record.ModifiedDateFromPMS >= pmsModifiedDate;
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                        SettingsData.crmBirdgeUser.UserID, "IsPatientDocumentUploaded",
                        MethodInfo.GetCurrentMethod().Name, EventType.Error,
                        ex.Message, true, true, LogCategory.Application);
                    // On error the document counts as not uploaded, so it will be tried again.
                    return false;
                }
            }
        }

        /// <summary>
        /// Records, or overwrites, the upload marker for one PMS document.
        /// </summary>
        public bool MarkPatientDocumentUploaded(UploadedPatientDocument record, out string ErrorResponse)
        {
            ErrorResponse = string.Empty;
            // The record is checked before any locking or file access, and a missing PMSDocumentId
            // is rejected with a fixed message.
            if (record == null || string.IsNullOrEmpty(record.PMSDocumentId)) { ErrorResponse = "Invalid record"; return false; }
            lock (_dbLock)
            {
                try
                {
                    using (var db = new LiteDatabase(connectionString))
                    {
                        var collection = db.GetCollection<UploadedPatientDocument>(UploadedPatientDocumentCollection, BsonAutoId.ObjectId);
                        // Upsert replaces an existing marker with the same id, or inserts a new
                        // one, so there is one marker per document.
                        collection.Upsert(record);
                    }
                    // True after the upsert and dispose.
                    return true;
                }
                catch (Exception ex)
                {
                    // The message is returned and logged.
                    ErrorResponse = ex.Message;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                        SettingsData.crmBirdgeUser.UserID, "MarkPatientDocumentUploaded",
                        MethodInfo.GetCurrentMethod().Name, EventType.Error,
                        ex.Message, true, true, LogCategory.Application);
                    // False on any database error.
                    return false;
                }
            }
        }

        /// <summary>
        /// The stored shape of the encrypted server keys. The property named Id serves as the
        /// LiteDB document id by convention, and the code always sets it to 1.
        /// </summary>
        public class LocalAwsConfig
        {
            public int Id { get; set; }
            /// <summary>
            /// Base64 ciphertext that GetSafeConfig passes to DecryptBytes.
            /// </summary>
            public string ConfigKeyEncrypted { get; set; }
            public string ConfigSecretEncrypted { get; set; }
        }
    }
}
