/*
 * Runs writeback commands that arrive from the cloud against the practice system behind
 * integrationInterface, and exposes pass-through read and write calls to that system.
 * PerformCloudWriteback is the entry path. It checks support and local history, claims the
 * writeback in localDb, and deserializes the JSON command by type. It then calls the matching
 * Perform method, reports the outcome to the cloud through CloudAPIHandler and saves it locally.
 * Document writebacks first download a file under the application base folder, with IsWithinFolder
 * keeping the target path inside it. The rest refreshes the stored schedule's last run time, saves
 * schedule settings and builds or unwraps a SecureString credential.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;
using AppLogger;
using System.Data;
using Newtonsoft.Json;
using DataModels;
using DataModels.SysaRioModel;
using DataModels.CRMModels;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Net;
using DataModels.Interface;

namespace BusinessLogic 
{
    /// <summary>
    /// This class has all the services exposed in itm.
    /// </summary>
    public partial class IntegrationManager
    {
        #region WriteBack
        /// <summary>
        /// This method takes the cloud writeback model based on its type. 
        /// </summary>
        /// <param name="cRMCloudWritebackModel">writeback type dependes upon model</param>
        /// <param name="errorstring"></param>
        /// <returns> returns success or failure message</returns>
        public bool PerformCloudWriteback(DataModels.CRMModels.CRMCloudWritebackModel cRMCloudWritebackModel, out string errorstring)
        {
            // errorMessage carries the text returned when claiming fails and is only written to
            // the log; saveError receives the local save result in the finally block.
            string errorMessage = string.Empty;
            string saveError = string.Empty;
            // errorstring is an out parameter, so it is set empty at once; an early false return
            // after a failed claim therefore reaches the caller with no error text.
            errorstring = string.Empty;

            // operationStatus stays false unless a delegated Perform call returns true; an empty
            // payload, a failed key-field check or an unknown type all leave it false, and this
            // value goes to the cloud, into the local record and back to the caller.
            bool operationStatus = false;
            PaymentWritebackModel paymentWritebackModel;
            AdjustmentWriteBackModel adjustmentWriteBackModel;
            CRMNewPatientWritebackModel cRMNewPatientWritebackModel;
            CRMNewApointmentWritebackModel cRMNewApointmentWritebackModel;
            CRMDocumentWritebackModel cRMDocumentWritebackModel;
            CRMUpdatePatientWritebackModel cRMUpdatePatientWritebackModel;
            CRMUpdateAppointmentWritebackModel cRMUpdateAppointmentWritebackModel;
            CRMNotesWritebackModel cRMNotesWritebackModel;
            CRMTreatmentPlanWritebackModel cRMTreatmentPlanWritebackModel;
            CRMProcedureWritebackModel cRMProcedureWritebackModel;
            CRMPerioChartWritebackModel cRMPerioChartWritebackModel;

            // isclaimed turns true only after ClaimWritebackForProcessing succeeds; the catch and
            // finally blocks test it, so a writeback this call never claimed gets neither a cloud
            // status update nor a local save.
            bool isclaimed = false;
            bool isCompleted = false;
            // CreatedEntityID is filled only by types whose Perform method has a createdEntityID
            // output (new patient, new appointment, document, notes, treatment plan, procedure,
            // perio chart); payment, adjustment and the two update types report it empty.
            string CreatedEntityID = string.Empty;
            
            try
            {
                // When the integration does not support writeback the method returns before
                // claiming, so nothing is sent to the cloud or saved locally for this request.
                if(!integrationInterface.isWriteBackSupported())
                {
                    errorstring = "Writeback not supported";
                    return false;
                }
                // If the lookup throws, CheckWriteBackExists logs it and yields false with
                // completed false, so the request goes on to the claim step as if it had never
                // been seen.
                var isWritebackPresent = CheckWriteBackExists(cRMCloudWritebackModel.WritebackID, out isCompleted);

                // The debug entry records both flags before any decision, so the log shows why a
                // repeated WritebackID was skipped or run again.
                AppLogger.FileLogger.AppendLog(DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), DataModels.SettingsData.crmBirdgeUser.UserID, "TTDelta", "TTDelta", AppLogger.FileLogger.EventType.Debug, "IsWritebackPresent: " + isWritebackPresent.ToString() + " isDelta: " + isCompleted.ToString(), true, true, AppLogger.FileLogger.LogCategory.Log);

                // A writeback already stored as completed returns true with a message, so a
                // repeated delivery of the same WritebackID succeeds without running twice; one
                // that exists but is not completed falls through to be claimed and run.
                if (isWritebackPresent)
                {
                    if (isCompleted)
                    {
                        errorstring = "Writeback already completed.";
                        return isCompleted;
                    }
                }

                // Claim writeback
                if (!localDb.ClaimWritebackForProcessing(cRMCloudWritebackModel.WritebackID, cRMCloudWritebackModel.WriteBackType, out errorMessage))
                {
                    // On a failed claim only this log entry is written and false is returned with
                    // errorstring still empty; isclaimed stays false, so the finally block does
                    // not save over the stored record.
                    AppLogger.FileLogger.AppendLog(DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), DataModels.SettingsData.crmBirdgeUser.UserID, "TTDelta", "WriteBack", AppLogger.FileLogger.EventType.Error, "Unable to claim. WritebackID: " + cRMCloudWritebackModel.WritebackID + " Error: " + errorMessage, true, false, AppLogger.FileLogger.LogCategory.Log);
                    return false;
                }

                // Process the claimed writeback
                isclaimed = true;

                // Every case follows the same steps: reject an empty WritebackCommand, deserialize
                // it with Json.NET into that type's model, require one key field to be non-empty,
                // then delegate. The key field is CRMContactID for payment and adjustment,
                // LastName for a new patient, AppointmentId for appointment updates, NoteType for
                // notes and PatientId for the rest. Malformed JSON throws from DeserializeObject
                // and lands in the outer catch.
                switch (cRMCloudWritebackModel.WriteBackType)
                {
                    case WriteBackType.Payment:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel.WritebackCommand))
                        {
                            errorstring = "Payment writeback command payload missing.";
                        }
                        else
                        {
                            // A JSON text of null deserializes to a null model, which the check
                            // below turns into the "not as expected" message rather than an
                            // exception.
                            paymentWritebackModel = JsonConvert.DeserializeObject<PaymentWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (paymentWritebackModel != null && !string.IsNullOrEmpty(paymentWritebackModel.CRMContactID))
                            {
                                operationStatus = PerformPaymentWriteback(paymentWritebackModel, out errorstring);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.Adjustment:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel.WritebackCommand))
                        {
                            errorstring = "Adjustment writeback command payload missing.";
                        }
                        else
                        {
                            adjustmentWriteBackModel = JsonConvert.DeserializeObject<AdjustmentWriteBackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (adjustmentWriteBackModel != null && !string.IsNullOrEmpty(adjustmentWriteBackModel.CRMContactID))
                            {
                                operationStatus = PerformAdjustmentWriteback(adjustmentWriteBackModel, out errorstring);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.Patient:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel.WritebackCommand))
                        {
                            errorstring = "NewPatient writeback command payload missing.";
                        }
                        else
                        {
                            cRMNewPatientWritebackModel = JsonConvert.DeserializeObject<CRMNewPatientWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            // New patients are checked for LastName rather than an ID; the new
                            // patient's ID comes back through CreatedEntityID.
                            if (cRMNewPatientWritebackModel != null && !string.IsNullOrEmpty(cRMNewPatientWritebackModel.LastName))
                            {
                                operationStatus = PerformNewPatientWriteback(cRMNewPatientWritebackModel, out errorstring, out CreatedEntityID);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.Appointment:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel?.WritebackCommand))
                        {
                            errorstring = "NewAppointment writeback command payload missing.";
                        }
                        else
                        {
                            cRMNewApointmentWritebackModel = JsonConvert.DeserializeObject<CRMNewApointmentWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (cRMNewApointmentWritebackModel != null && !string.IsNullOrEmpty(cRMNewApointmentWritebackModel.PatientId))
                            {
                                operationStatus = PerformNewAppointmentWriteback(cRMNewApointmentWritebackModel, out errorstring, out CreatedEntityID);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.Document:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel?.WritebackCommand))
                        {
                            errorstring = "NewDocument writeback command payload missing.";
                        }
                        else
                        {
                            cRMDocumentWritebackModel = JsonConvert.DeserializeObject<CRMDocumentWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (cRMDocumentWritebackModel != null && !string.IsNullOrEmpty(cRMDocumentWritebackModel.PatientId))
                            {
                                // Only the document case wraps its delegate in a local try. An
                                // exception there sets errorstring and logs a warning, and the
                                // status update after the switch still runs with operationStatus
                                // false.
                                try
                                {
                                    operationStatus = PerformDocumentWriteback(cRMDocumentWritebackModel, out errorstring, out CreatedEntityID);
                                }
                                catch (Exception ex)
                                {
                                    errorstring = ex.Message;
                                    AppLogger.FileLogger.AppendLog(DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), DataModels.SettingsData.crmBirdgeUser.UserID, "TTDelta", "PerformDocumentWriteback", AppLogger.FileLogger.EventType.Warning, ex.Message, true, true, AppLogger.FileLogger.LogCategory.Log);
                                }
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.UpdatePatient:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel.WritebackCommand))
                        {
                            errorstring = "UpdatePatient writeback command payload missing.";
                        }
                        else
                        {
                            cRMUpdatePatientWritebackModel = JsonConvert.DeserializeObject<CRMUpdatePatientWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (cRMUpdatePatientWritebackModel != null && !string.IsNullOrEmpty(cRMUpdatePatientWritebackModel.PatientId))
                            {
                                operationStatus = PerformUpdatePatientWriteback(cRMUpdatePatientWritebackModel, out errorstring);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.UpdateAppointment:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel?.WritebackCommand))
                        {
                            errorstring = "UpdateAppointment writeback command payload missing.";
                        }
                        else
                        {
                            cRMUpdateAppointmentWritebackModel =
                                JsonConvert.DeserializeObject<CRMUpdateAppointmentWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            // Appointment updates are keyed by AppointmentId, unlike the other
                            // appointment and clinical types, which require PatientId.
                            if (cRMUpdateAppointmentWritebackModel != null &&
                                !string.IsNullOrEmpty(cRMUpdateAppointmentWritebackModel.AppointmentId))
                            {
                                operationStatus = PerformUpdateAppointmentWriteback(cRMUpdateAppointmentWritebackModel, out errorstring);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.Notes:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel?.WritebackCommand))
                        {
                            errorstring = "Notes writeback command payload missing.";
                        }
                        else
                        {
                            cRMNotesWritebackModel = JsonConvert.DeserializeObject<CRMNotesWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            // Notes are keyed by NoteType rather than by a patient or contact ID.
                            if (cRMNotesWritebackModel != null && !string.IsNullOrEmpty(cRMNotesWritebackModel.NoteType))
                            {
                                operationStatus = PerformNotesWriteback(cRMNotesWritebackModel, out errorstring, out CreatedEntityID);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.TreatmentPlan:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel?.WritebackCommand))
                        {
                            errorstring = "TreatmentPlan writeback command payload missing.";
                        }
                        else
                        {
                            cRMTreatmentPlanWritebackModel = JsonConvert.DeserializeObject<CRMTreatmentPlanWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (cRMTreatmentPlanWritebackModel != null && !string.IsNullOrEmpty(cRMTreatmentPlanWritebackModel.PatientId))
                            {
                                operationStatus = PerformTreatmentPlanWriteback(cRMTreatmentPlanWritebackModel, out errorstring, out CreatedEntityID);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.Procedure:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel?.WritebackCommand))
                        {
                            errorstring = "Procedure writeback command payload missing.";
                        }
                        else
                        {
                            cRMProcedureWritebackModel = JsonConvert.DeserializeObject<CRMProcedureWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (cRMProcedureWritebackModel != null && !string.IsNullOrEmpty(cRMProcedureWritebackModel.PatientId))
                            {
                                operationStatus = PerformProcedureWriteback(cRMProcedureWritebackModel, out errorstring, out CreatedEntityID);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    case WriteBackType.PerioChart:
                        if (string.IsNullOrEmpty(cRMCloudWritebackModel?.WritebackCommand))
                        {
                            errorstring = "PerioChart writeback command payload missing.";
                        }
                        else
                        {
                            cRMPerioChartWritebackModel = JsonConvert.DeserializeObject<CRMPerioChartWritebackModel>(cRMCloudWritebackModel.WritebackCommand);
                            if (cRMPerioChartWritebackModel != null && !string.IsNullOrEmpty(cRMPerioChartWritebackModel.PatientId))
                            {
                                operationStatus = PerformPerioChartWriteback(cRMPerioChartWritebackModel, out errorstring, out CreatedEntityID);
                            }
                            else
                            {
                                errorstring = "Command data not as expected by entity";
                            }
                        }
                        break;
                    default:
                        // An unrecognised WriteBackType still reaches the status update below, so
                        // the cloud receives a false status with this message instead of the
                        // writeback going unreported.
                        errorstring = $"This method does not handle writebacks of type {cRMCloudWritebackModel.WriteBackType.ToString()}";
                        break;
                }

                //Always send the update to cloud.
                {
                    // The request carries the final errorstring, operationStatus and
                    // CreatedEntityID plus the local current time formatted with
                    // DateTimeFormat.YYYY_MM_DD_T_HH_MM_SS; the finally block writes the same kind
                    // of values onto the model and saves it locally.
                    DataModels.SysaRioModel.WritebackStatusUpdateRequest writebackStatusUpdateRequest = new DataModels.SysaRioModel.WritebackStatusUpdateRequest()
                    {
                        Error = errorstring,
                        WritebackID = cRMCloudWritebackModel.WritebackID,
                        WritebackStatus = operationStatus,
                        WritebackTime = DateTime.Now.ToString(DateTimeFormat.YYYY_MM_DD_T_HH_MM_SS)
                        , CreatedEntityID = CreatedEntityID
                    };

                    CloudAPIHandler c = new CloudAPIHandler();
                    string msg;
                    // A failed cloud update is reported only through msg and logged; it changes
                    // neither operationStatus nor the return value.
                    c.UpdateWritebackStatus(writebackStatusUpdateRequest, out msg);

                    if (!string.IsNullOrEmpty(msg))
                    {
                        AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), string.Empty, string.Empty, AppLogger.FileLogger.EventType.Error, "Error reported when trying to update writeback info in Serenas backed. Msg: " + msg, true, true, AppLogger.FileLogger.LogCategory.Log);
                    }

                    // The finally block still runs after this return, saving the claimed
                    // writeback's outcome to localDb.
                    return operationStatus;
                }

            }
            catch (Exception ex)
            {
                // The exception text replaces errorstring, with the inner exception's message
                // appended when present, e.g. "X InnerException - Y".
                errorstring = ex.Message;
                if (ex.InnerException != null)
                {
                    errorstring += " InnerException - " + ex.InnerException.Message;
                }
                AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), string.Empty, string.Empty, AppLogger.FileLogger.EventType.Error, "Unexpected Exception Occured. Error: " + errorstring, true, true, AppLogger.FileLogger.LogCategory.Log);
                // A claimed writeback's failure is sent to cloud as well.
                if (isclaimed)
                {
                    // operationStatus is sent as it stands. If the delegated call had already
                    // returned true and a later step such as the status update threw, the cloud
                    // gets true with the exception text while the method returns false. The
                    // response message is discarded.
                    new CloudAPIHandler().UpdateWritebackStatus(new DataModels.SysaRioModel.WritebackStatusUpdateRequest() { Error = errorstring, WritebackID = cRMCloudWritebackModel.WritebackID, WritebackStatus = operationStatus, WritebackTime = DateTime.Now.ToString(DateTimeFormat.YYYY_MM_DD_T_HH_MM_SS), CreatedEntityID = CreatedEntityID }, out _);
                }
                return false;
            }
            finally
            {
                // Runs after the normal return and after the catch, so each claimed writeback gets
                // its final status, time, error and created ID saved locally.
                if (isclaimed)
                {
                    try
                    {
                        cRMCloudWritebackModel.WritebackStatus = operationStatus;
                        cRMCloudWritebackModel.WritebackTime = DateTime.Now.ToString(DateTimeFormat.YYYY_MM_DD_T_HH_MM_SS);
                        // These assignments change the caller's model object, so the caller also
                        // sees the final status, time, error and created ID.
                        cRMCloudWritebackModel.Error = errorstring;
                        cRMCloudWritebackModel.CreatedEntityID = CreatedEntityID;

                        localDb.SaveCRMCloudWritebackModel(cRMCloudWritebackModel, out saveError);
                    }
                    catch(Exception ex)
                    {
                        // A failed local save is logged as a warning and swallowed, so an
                        // exception here cannot replace the return value already chosen.
                        AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), DataModels.SettingsData.crmBirdgeUser.UserID, "TTDelta", "WriteBack", AppLogger.FileLogger.EventType.Warning, "Save Operation Failed" + ex.Message, true, false, AppLogger.FileLogger.LogCategory.Log);
                    }
                }
            }
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// This method Updates the last successful run time.
        /// </summary>
        public void UpdateLastRunTime()
        {
            try
            {
                AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "UpdateLastRunTime", AppLogger.FileLogger.EventType.Debug, "Updating last run time", true, false, AppLogger.FileLogger.LogCategory.Log);

                string errorString = string.Empty;

                // A load error or a missing schedule row stops the update after a warning, leaving
                // LastRunTime and the cloud refresh time as they were.
                SavedScheduleModel schedule = localDb.LoadScheduleSettings(out errorString);
                if (!string.IsNullOrEmpty(errorString))
                {
                    AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "Load Schedule from database", AppLogger.FileLogger.EventType.Warning, "Loading Schedule from database failed with:" + errorString, true, false, AppLogger.FileLogger.LogCategory.Log);
                    return;
                }

                if (schedule == null)
                {
                    AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "Load Schedule from database", AppLogger.FileLogger.EventType.Warning, "No detail schedule was found in the database for this location.", true, false, AppLogger.FileLogger.LogCategory.Log);

                    return;
                }

                // oldTime is kept only to log the before and after values once the save succeeds.
                DateTime oldTime = schedule.LastRunTime;
                schedule.LastRunTime = DateTime.Now;

                // The cloud refresh below runs only if this save reports no error, so the cloud is
                // not told of a run time the local store failed to keep.
                localDb.SaveScheduleSettings(schedule, out errorString);
                if (!string.IsNullOrEmpty(errorString))
                {
                    AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "Load Schedule from database", AppLogger.FileLogger.EventType.Warning, "Saving Schedule from database failed with:" + errorString, true, false, AppLogger.FileLogger.LogCategory.Log);
                    return;
                }
                else
                {
                    AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "UpdateLastRunTime", AppLogger.FileLogger.EventType.Debug, string.Format("Last run time updated from {0} to {1}", oldTime, schedule.LastRunTime), true, false, AppLogger.FileLogger.LogCategory.Log);

                    // The cloud call has its own try, so a failure there is logged as an error
                    // without reaching the outer catch; the saved LastRunTime stays either way.
                    try
                    {
                        CloudAPIHandler ch = new CloudAPIHandler();
                        string msg;
                        // A false result comes with a reason in msg, which is appended to the
                        // logged text.
                        bool refresh = ch.UpdateDataRefreshTime(out msg);
                        if (!refresh)
                        {
                            AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "UpdateDataRefresh in zentadex database", AppLogger.FileLogger.EventType.Error, "Save Operation Failed" + msg, true, false, AppLogger.FileLogger.LogCategory.Log);
                        }
                    }
                    catch (Exception cex)
                    {
                        AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "UpdateDataRefresh in zentadex database", AppLogger.FileLogger.EventType.Error, "Save Operation Failed" + cex.Message, true, false, AppLogger.FileLogger.LogCategory.Log);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack trace and not rethrown; the void
                // return gives callers no sign of whether the update happened.
                AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TimeLog", "UpdateLastRuntimeInSerenasdata", AppLogger.FileLogger.EventType.Warning, "Unable to update last run time from SysarioController: " + ex.Message + " - Stacktrace: " + ex.StackTrace, true, false, AppLogger.FileLogger.LogCategory.Log);
            }
        }

        /// <summary>
        /// This method gets the crm configurations
        /// </summary>
        /// <returns></returns>
        public CRMConfigurationModel GetCRMDataPathConfig()
        {
            // Without an integration, a default model is returned with autoConfigDetails already
            // created, so callers can read its members without a null check.
            if (integrationInterface == null)
            {
                return new CRMConfigurationModel()
                {
                    autoConfigDetails = new AutoConfigDetails()
                };
            }
            return integrationInterface.GetCRMDataPathConfig();
        }

        /// <summary>
        /// This method gets the adjustment types
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMAdjustmentType> GetAdjustmentTypes()
        {
            // Each method from here to GetUsers forwards to integrationInterface and returns its
            // list as given.
            return integrationInterface.GetAdjustmentTypes();
        }

        /// <summary>
        /// This method gets the contact
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMPatient> GetContacts()
        {
            return integrationInterface.GetContacts();
        }

        /// <summary>
        /// This method gets the office locations
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMPractice> GetLocations()
        {
            return integrationInterface.GetLocations();
        }

        /// <summary>
        ///  This method gets the payment types 
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMPaymentType> GetPaymentTypes()
        {
            return integrationInterface.GetPaymentTypes();
        }

        /// <summary>
        /// This method gets the practice defination
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMDefinition> GetDefinitions()
        {
            return integrationInterface.GetDefinitions();
        }

        /// <summary>
        ///  This method gets the providers 
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMProvider> GetProviders()
        {
            return integrationInterface.GetProviders();
        }

        /// <summary>
        ///  This method gets the staff 
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMStaff> GetStaff()
        {
            return integrationInterface.GetStaff();
        }
        public List<CRMNote> GetNotes()
        {
            return integrationInterface.GetNotes();
        }

        /// <summary>
        ///  This method gets the users 
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMUser> GetUsers()
        {
            return integrationInterface.GetUsers();
        }

        /// <summary>
        /// This method checks the connection availability
        /// </summary>
        /// <returns></returns>
        public bool IsConnectionOK(out string ErrorReason)
        {
            // The forwarded call assigns the out value, so the reason text comes from the
            // integration.
            ErrorReason = string.Empty;
            return integrationInterface.IsConnectionOK(out ErrorReason);
        }

        /// <summary>
        /// This method performs Adjustment writeback
        /// </summary>
        /// <param name="W">AdjustmentWriteBackModel</param>
        /// <param name="ErrorReason">out as string</param>
        /// <returns></returns>
        public bool PerformAdjustmentWriteback(DataModels.CRMModels.AdjustmentWriteBackModel W, out string ErrorReason)
        {
            // PerformCloudWriteback calls this once the adjustment command has a CRMContactID; the
            // integration decides success and the error text.
            return integrationInterface.PerformAdjustmentWriteback(W, out ErrorReason);
        }

        /// <summary>        
        /// This method performs Payment writeback
        /// </summary>
        /// <param name="W">PaymentWritebackModel</param>
        /// <param name="ErrorReason">out as string</param>
        /// <returns></returns>
        public bool PerformPaymentWriteback(DataModels.CRMModels.PaymentWritebackModel W, out string ErrorReason)
        {
            // PerformCloudWriteback calls this once the payment command has a CRMContactID; the
            // integration decides success and the error text.
            return integrationInterface.PerformPaymentWriteback(W, out ErrorReason);
        }

        /// <summary>
        /// This method determines whether delta is supported or not.
        /// </summary>
        /// <returns></returns>
        public bool isDeltaSupported()
        {
            // The answer comes from the integration, not from local settings.
            return integrationInterface.isDeltaSupported();
        }

        /// <summary>
        /// This method gets the contacts modified since the date 
        /// </summary>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMPatient> GetContacts(DateTime ModifiedTime)
        {
            // This overload passes ModifiedTime so the integration can limit the result to
            // contacts changed since then.
            return integrationInterface.GetContacts(ModifiedTime);
        }

        /// <summary>
        /// This method returns the appointments conducted between the DateTimes
        /// </summary>
        /// <param name="ApptStartTime"></param>
        /// <param name="ApptEndTime"></param>
        /// <returns></returns>
        public List<CRMAppointment> GetAppointments(DateTime ApptStartTime, DateTime ApptEndTime)
        {
            // No range check is done here; both times are passed through as given.
            return integrationInterface.GetAppointments(ApptStartTime, ApptEndTime);
        }

        /// <summary>
        /// Get the current zentadex data as a custom SQL query
        /// </summary>
        /// <returns></returns>
        public DataTable GetQueryResult(string query)
        {
            // The query text goes to the integration unchanged and its DataTable is returned.
            return integrationInterface.GetQueryResult(query);
        }

        /// <summary>
        /// This method determines whether writeback is supported or not.
        /// </summary>
        /// <returns></returns>
        public bool isWriteBackSupported()
        {
            // PerformCloudWriteback makes the same check first, before claiming anything.
            return integrationInterface.isWriteBackSupported();
        }
        public List<DataModels.CRMModels.CRMAccountReceivable> GetARData()
        {
            // The receivables list comes straight from the integration.
            return integrationInterface.GetARData();
        }

        /// <summary>
        /// This method performs the new patient writeback, all the data models will follow the same pattern.
        /// </summary>
        /// <param name="W"></param>
        /// <param name="ErrorReason"></param>
        /// <param name="createdEntityID"></param>
        /// <returns></returns>
        public bool PerformNewPatientWriteback(DataModels.CRMModels.CRMNewPatientWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            // Called from the Patient case of PerformCloudWriteback once LastName is present; the
            // createdEntityID set by the integration flows into the status report and the local
            // record.
            return integrationInterface.PerformNewPatientWriteback(W, out ErrorReason, out createdEntityID);
        }
        public bool PerformNewAppointmentWriteback(DataModels.CRMModels.CRMNewApointmentWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            // Called once the command has a PatientId; the integration's createdEntityID becomes
            // the reported CreatedEntityID.
            return integrationInterface.PerformNewAppointmentWriteback(W, out ErrorReason, out createdEntityID);
        }

        public bool PerformUpdatePatientWriteback(DataModels.CRMModels.CRMUpdatePatientWritebackModel W, out string ErrorReason)
        {
            // No created ID is produced for updates, so the reported CreatedEntityID stays empty.
            return integrationInterface.PerformUpdatePatientWriteback(W, out ErrorReason);
        }

        public bool PerformUpdateAppointmentWriteback(DataModels.CRMModels.CRMUpdateAppointmentWritebackModel W, out string ErrorReason)
        {
            // Like the patient update, this yields only success and an error text.
            return integrationInterface.PerformUpdateAppointmentWriteback(W, out ErrorReason);
        }
        public List<CRMOperatory> GetOperatory()
        {
            // The operatory list comes straight from the integration.
            return integrationInterface.GetOperatory();
        }
        
        public bool PerformNotesWriteback(DataModels.CRMModels.CRMNotesWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            // Called once the command has a NoteType; the integration supplies the created note's
            // ID.
            return integrationInterface.PerformNotesWriteback(W, out ErrorReason, out createdEntityID);
        }

        public bool PerformTreatmentPlanWriteback(DataModels.CRMModels.CRMTreatmentPlanWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            // Treatment plan, procedure and perio chart writebacks share this shape: forward the
            // model and return the integration's result and created ID.
            return integrationInterface.PerformTreatmentPlanWriteback(W, out ErrorReason, out createdEntityID);
        }

        public bool PerformProcedureWriteback(DataModels.CRMModels.CRMProcedureWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            return integrationInterface.PerformProcedureWriteback(W, out ErrorReason, out createdEntityID);
        }

        public bool PerformPerioChartWriteback(DataModels.CRMModels.CRMPerioChartWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            return integrationInterface.PerformPerioChartWriteback(W, out ErrorReason, out createdEntityID);
        }

        /// <summary>
        /// This method gets the perio charts modified since the date
        /// </summary>
        /// <param name="modifiedSince"></param>
        /// <returns></returns>
        public List<DataModels.CRMModels.CRMPerioChart> GetPerioCharts(DateTime modifiedSince)
        {
            // modifiedSince is passed through unchanged; any filtering is done by the integration.
            return integrationInterface.GetPerioCharts(modifiedSince);
        }

        /// <summary>
        /// This method downloads the document and performs the document writeback
        /// </summary>
        /// <param name="W"></param>
        /// <param name="ErrorReason"></param>
        /// <param name="createdEntityID"></param>
        /// <returns></returns>
        public bool PerformDocumentWriteback(DataModels.CRMModels.CRMDocumentWritebackModel W, out string ErrorReason, out string createdEntityID)
        {

            // createdEntityID is set up front so it is defined on the failed-download and catch
            // paths, where the integration is never called.
            createdEntityID = string.Empty;

            try
            {
                string image;
                // Copies the business, location, patient, form and URL fields into the command
                // shape that DownloadFormDocument takes.
                UploadFormCommand uploadFormCommand = new UploadFormCommand() { BusinessId = W.BusinessId, LocationId = W.LocationId, DocumentURL = W.DocumentURL, formId = W.formId, formName = W.formName, PatientId = W.PatientId };
                // Success is judged only by whether image comes back as a non-empty local path.
                DownloadFormDocument(uploadFormCommand, out image);
                if (!string.IsNullOrEmpty(image))
                {
                    // Each "//" in the local path becomes two backslash characters, e.g. a//b
                    // becomes a\\b, and the result is stored as SourceFilePath before the
                    // integration writes the document.
                    string imagePath = image.Replace("//", "\\\\");
                    W.SourceFilePath = imagePath;
                    return integrationInterface.PerformDocumentWriteback(W, out ErrorReason, out createdEntityID);
                }
                else
                {
                    ErrorReason = "Unable to download from Cloud!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception here, including one from the download, is turned into ErrorReason
                // with false, so it does not reach PerformCloudWriteback's own catch.
                ErrorReason = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Download document from amazon cloud 
        /// </summary>
        /// <param name="imageCommand"></param>
        /// <param name="image"></param>
        /// <returns></returns>
        private static string DownloadFormDocument(UploadFormCommand imageCommand, out string image)
        {
            // Returns an error text that is empty on success and "Unable to download from Cloud "
            // on a failed path check or download; the local path comes back through image, which
            // stays empty on any failure.
            string errorString = string.Empty;
            //save the file on local disk 
            image = string.Empty;
            string imgURL = imageCommand.DocumentURL;
            // A null form name becomes empty, because Path.Combine throws on a null argument.
            string formName = imageCommand.formName ?? string.Empty;
            //Download File to a location
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            // The folder is the base directory plus a fixed prefix joined with LocationId, then
            // PatientId; both come from the command, so the result is checked to stay under the
            // base directory before anything is created.
            string localFilePath = Path.Combine(baseFolder, "Zentadex" + imageCommand.LocationId + "//" + imageCommand.PatientId);
            if (!IsWithinFolder(baseFolder, localFilePath))
            {
                errorString += "Unable to download from Cloud ";
                return errorString;
            }
            // CreateDirectory also succeeds when the folder already exists; d.FullName gives its
            // absolute form, which becomes the root for the second check.
            DirectoryInfo d = Directory.CreateDirectory(localFilePath);
            localFilePath = d.FullName;
            localFilePath = Path.Combine(localFilePath, formName);
            // The form name becomes the file name and comes from the command, so the combined path
            // must stay inside the patient folder; a name such as ..\x, or a rooted path that
            // Path.Combine returns as is, resolves outside it and is rejected.
            if (!IsWithinFolder(d.FullName, localFilePath))
            {
                errorString += "Unable to download from Cloud ";
                return errorString;
            }
            // The current local time is passed as the timestamp to set on the downloaded file.
            bool downloadted = DownloadFileFromAmazon(imgURL, localFilePath, DateTime.Now);
            if (downloadted)
            {
                image = localFilePath;
            }
            else
            {
                image = string.Empty;
                errorString += "Unable to download from Cloud ";
            }
            return errorString;
        }

        /// <summary>
        /// Checks that a path resolves to a location below the given folder
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsWithinFolder(string folder, string path)
        {
            // An empty folder is treated as the current directory. The trailing separator means
            // that with folder C:\app, C:\app\f passes but C:\app2\f does not. GetFullPath
            // resolves C:\app\..\x to C:\x, which fails, and the comparison ignores case, so
            // C:\App\f passes.
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Download file from amazon cloud 
        /// </summary>
        /// <param name="FileURL"></param>
        /// <param name="FilePathtoDownload"></param>
        /// <param name="LastWriteStamp"></param>
        /// <returns></returns>
        public static bool DownloadFileFromAmazon(string FileURL, string FilePathtoDownload, DateTime LastWriteStamp)
        {
            // Returns true only when both the download and the timestamp change complete; an
            // exception from either step is logged as a warning and yields false.
            bool downloaded = false;
            try
            {
                using (WebClient myWebClient = new WebClient())
                {
                    myWebClient.DownloadFile(FileURL, FilePathtoDownload);
                }
                // The file's last write time is set to LastWriteStamp, which callers here pass as
                // DateTime.Now, so it marks when the copy was fetched.
                System.IO.File.SetLastWriteTime(FilePathtoDownload, LastWriteStamp);
                downloaded = true;
            }
            catch (Exception ex)
            {
                downloaded = false;
                AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(string.Empty), DataModels.SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(string.Empty), "TTDelta", MethodBase.GetCurrentMethod().Name, AppLogger.FileLogger.EventType.Warning, "Exception during Response: " + ex.Message, true, true, AppLogger.FileLogger.LogCategory.Log);
            }
            return downloaded;
        }

    
        /// <summary>
        /// This method updates the schedule configuration in Sql database
        /// </summary>
        /// <param name="savedConfigurationModel">This model type defines understandable properties for LastRunTime, AutoScheduleTimeInterval, and AutoScheduleTimeInterval</param>
        /// <returns></returns>
        public bool UpdateScheduleConfiguration(SavedScheduleModel savedConfigurationModel)
        {
            bool isSaveSuccessful = false;
            try
            {
                string errorString;

                // The result is whatever SaveScheduleSettingsViaCommand returns; its error text
                // stays in a local variable, and an exception is logged as a warning, leaving
                // false as the result.
                isSaveSuccessful = localDb.SaveScheduleSettingsViaCommand(savedConfigurationModel, out errorString);
            }
            catch (Exception ex)
            {
                string Businessid = savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty);
                string UserId = savedBusiness.user.UserID.ToStringOrDefault(string.Empty);
                AppLogger.FileLogger.AppendLog(Businessid, UserId, "TTDelta", "TTDelta", AppLogger.FileLogger.EventType.Warning, ex.Message, true, true, AppLogger.FileLogger.LogCategory.Log);
            }
            return isSaveSuccessful;
        }

        #endregion

        /// <summary>
        /// This method checks and gets writeback exist.
        /// </summary>
        /// <param name="WritebackId"></param>
        /// <param name="completed"></param>
        /// <returns></returns>
        private bool CheckWriteBackExists(string WritebackId, out bool completed)
        {
            // Both results default to false, so a thrown lookup leaves the writeback looking
            // absent and incomplete, which PerformCloudWriteback treats as new.
            bool result = false;
            completed = false;
            try
            {
                result = localDb.IsWriteBackIdExistInDatabase(WritebackId, out completed);
            }
            catch(Exception ex)
            {
                AppLogger.FileLogger.AppendLog(savedBusiness.business.BusinessID.ToStringOrDefault(string.Empty), savedBusiness.user.UserID.ToStringOrDefault(string.Empty), "TTDelta", "TTDelta", AppLogger.FileLogger.EventType.Warning, ex.Message, true, true, AppLogger.FileLogger.LogCategory.Log);
            }
            return result;
        }

        #region Secure String Related
        /// <summary>
        /// This method combines the user name and password with the default key values
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <param name="password">Password</param>       
        /// <returns></returns>
        private string BuildCredentialText(string userName, string password)
        {
            // Joins the user name, a fixed text, the password and a fixed suffix in that order
            // with no separators, so the same pair always gives the same string.
            return userName + "super_secret_key" + password + ":1313131313131313";
        }

        /// <summary>
        /// This method builds a read-only secure string from the user name and password
        /// </summary>
        /// <param name="userName">User Name</param>
        /// <param name="password">Password</param>       
        /// <returns></returns>
        private SecureString BuildSecureCredential(string userName, string password)
        {
            try
            {
                // The combined text is copied one character at a time into the SecureString;
                // MakeReadOnly then blocks further changes, so the returned value can only be read
                // or disposed.
                var encodedValue = BuildCredentialText(userName, password);
                var credentials = new SecureString();
                foreach (var c in encodedValue)
                {
                    credentials.AppendChar(c);
                }
                credentials.MakeReadOnly();
                return credentials;

            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown, so callers still receive the original
                // exception.
                AppLogger.FileLogger.AppendLog("CrmIntegration", "GetSecureString", "Exception Occured: " + ex.Message, string.Empty, AppLogger.FileLogger.EventType.Warning, string.Empty, true, true, FileLogger.LogCategory.General);
                throw;
            }
        }

        /// <summary>
        /// This method Convert Secure String to String
        /// </summary>
        /// <param name="value">value</param>      
        /// <returns></returns>
        private string SecureStringToPlainText(SecureString value)
        {
            // valuePtr starts at IntPtr.Zero so the finally block frees nothing if
            // SecureStringToGlobalAllocUnicode throws, for example on a null value.
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(value);
                // PtrToStringUni copies the unmanaged characters into a managed string before the
                // finally runs, so the buffer can be zeroed and freed while the returned string
                // stays valid.
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                }
            }
        }
        #endregion
    }
}
