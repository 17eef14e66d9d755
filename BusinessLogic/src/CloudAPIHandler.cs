/*
 * Wraps the cloud service's endpoints under IntegrationConstant.SysaRioAPIURL: authentication,
 * connector registration, status updates, and fetching pending writeback and cloud commands. Each
 * method posts a JSON body through one shared APIHandler, mostly with the header list in
 * SettingsData.crmBirdgeHeaderList. Each treats only HTTP 200 as success and ignores
 * PostAPIResponse's boolean. Failures become return values rather than exceptions: a default
 * object, false with text in an out string, an empty list or null, with exceptions logged through
 * FileLogger. UpdateDataRefreshTime differs by building its own headers from the business saved in
 * the local LightDBManager store.
 */
using AppLogger;
using DataModels;
using DataModels.SysaRioModel;
using DataModels.CRMModels;
using DataModels.LocalDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using Utility;

namespace BusinessLogic
{
    public class CloudAPIHandler
    {
        /// <summary>
        /// Every call on this instance uses it. APIHandler has no fields, so reuse carries no state
        /// between requests.
        /// </summary>
        APIHandler apiHandler = new APIHandler();
        public CloudAPIHandler()
        {

        }
        /// <summary>
        /// Returns an unauthenticated AuthDetails with empty IDs unless /Auth answers 200. In that
        /// case the server's AuthDetails replaces it as-is. A non-200 reply, an unreachable service
        /// and a parse error all give the same default, so the return value cannot tell them apart.
        /// </summary>
        public AuthDetails Auth(AuthRequest authRequest)
        {
            AuthDetails authDetails = new AuthDetails { LocationId = string.Empty, ApiKey = string.Empty, BusinessId = string.Empty, isAuthenticated = false, isAccountLocked = false, Business = null, location = null };
            try
            {
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                apiHandler.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/Auth", authRequest, SettingsData.crmBirdgeHeaderList, out httpStatusCode, out responseResult);
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    AuthResponse authResponse = JsonConvert.DeserializeObject<AuthResponse>(responseResult);
                    authDetails = authResponse.AuthDetails;
                }
            }
            catch (Exception ex)
            {
                // Any exception here occurs before authDetails is replaced, so this logs the
                // default empty IDs.
                FileLogger.AppendLog(authDetails?.BusinessId, authDetails?.LocationId, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
            return authDetails;
        }

        /// <summary>
        /// Returns the /RegisterInfo reply parsed as a JSON string. A body of "Done", with its
        /// quotes, yields Done. A bare unquoted word fails to parse, so its message lands in
        /// errorstring through the catch and the result stays empty.
        /// </summary>
        public string RegisterConnector(CRMIntegratorDetails _CRMIntegratorDetails, out string errorstring)
        {
            string registerStatus = string.Empty;
            errorstring = string.Empty;
            try
            {
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                apiHandler.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/RegisterInfo", _CRMIntegratorDetails, SettingsData.crmBirdgeHeaderList, out httpStatusCode, out responseResult);
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    registerStatus = JsonConvert.DeserializeObject<string>(responseResult);
                }
                else
                {
                    // Holds the server's error body, or the WebException message when no body
                    // could be read.
                    errorstring = responseResult;
                }
            }
            catch (Exception ex)
            {
                errorstring = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
            return registerStatus;
        }


        /// <summary>
        /// Reports a writeback outcome to /Update_Writeback. It returns true only on 200 and does
        /// not examine the success body; otherwise errorstring carries the reply or exception text.
        /// </summary>
        public bool UpdateWritebackStatus(WritebackStatusUpdateRequest _writebackStatusUpdateRequest, out string errorstring)
        {
            errorstring = string.Empty;
            bool updateStatus = false;
            try
            {
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                apiHandler.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/Update_Writeback", _writebackStatusUpdateRequest, SettingsData.crmBirdgeHeaderList, out httpStatusCode, out responseResult);
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    updateStatus = true;
                    errorstring = string.Empty;
                }
                else
                {
                    errorstring = responseResult;
                }
            }
            catch (Exception ex)
            {
                errorstring = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
            return updateStatus;
        }

        /// <summary>
        /// Tells the service this location's data was refreshed. BusinessId, LocationId and ApiKey
        /// headers come from the locally saved business model instead of the shared list, and the
        /// body is an empty object serialized as {}.
        /// </summary>
        public bool UpdateDataRefreshTime(out string errorstring)
        {
            errorstring = string.Empty;
            bool updateStatus = false;
            try
            {
                LightDBManager _LightDBManager = new LightDBManager();
                // The load's own error text is discarded. A missing model shows up as null IDs and
                // fails the check below.
                SavedBusinessModel savedBusinessModel = _LightDBManager.LoadSavedBusinessModel(out _);
                string businessID = savedBusinessModel?.business?.BusinessID;
                string locationID = savedBusinessModel?.location?.LocationID;
                string apiKey = savedBusinessModel?.location?.APIKey;

                // All three values are required. Without any of them the request is skipped and
                // false is returned.
                if (string.IsNullOrEmpty(businessID) || string.IsNullOrEmpty(locationID) || string.IsNullOrEmpty(apiKey))
                {
                    errorstring = "Authenticated Business Details Missing.";
                    return false;
                }

                var headers = new List<KeyValuePair<string,string>>
                {
                    new KeyValuePair<string,string>("BusinessId", businessID),
                    new KeyValuePair<string,string>("LocationId", locationID),
                    new KeyValuePair<string,string>("ApiKey", apiKey)
                };
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                apiHandler.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/UpdateLocationDataRefreshTime", new { }, headers, out httpStatusCode, out responseResult);
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    updateStatus = true;
                }
                else
                {
                    errorstring = responseResult;
                }
            }
            catch (Exception ex)
            {
                errorstring = ex.Message;
                // The null-conditional access lets logging proceed even when these settings
                // objects are null.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness?.BusinessID, SettingsData.crmBirdgeUser?.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
            return updateStatus;
        }

        /// <summary>
        /// Follows the UpdateWritebackStatus pattern against /UpdateCloudCommand: 200 gives true,
        /// and anything else leaves false with the reply or error text.
        /// </summary>
        public bool UpdateCloudCommandStatus(CommandStatusUpdateRequest _commandStatusUpdateRequest, out string errorstring)
        {
            errorstring = string.Empty;
            bool updateStatus = false;
            try
            {
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                apiHandler.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/UpdateCloudCommand", _commandStatusUpdateRequest, SettingsData.crmBirdgeHeaderList, out httpStatusCode, out responseResult);
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    updateStatus = true;
                    errorstring = string.Empty;
                }
                else
                {
                    errorstring = responseResult;
                }
            }
            catch (Exception ex)
            {
                errorstring = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
            return updateStatus;

        }

        /// <summary>
        /// Posts changed integration settings to /UpdateCRMIntegration, with the same success rule
        /// and error reporting as the other update methods.
        /// </summary>
        public bool UpdateCRMIntegrationMasterSetting(UpdateCRMIntegratorMaster cRMIntegratorMaster, out string errorString)
        {
            errorString = string.Empty;
            bool updateStatus = false;
            try
            {
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                apiHandler.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/UpdateCRMIntegration", cRMIntegratorMaster, SettingsData.crmBirdgeHeaderList, out httpStatusCode, out responseResult);
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    updateStatus = true;
                    errorString = string.Empty;
                }
                else
                {
                    errorString = responseResult;
                }
            }
            catch (Exception ex)
            {
                errorString = ex.Message;
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
            return updateStatus;
        }

        /// <summary>
        /// Fetches writeback commands waiting for this business and location. The IDs go into the
        /// URL path and locationId query as given, and again into the JSON body. It always returns
        /// a list, empty on any failure, and parses items one at a time so valid ones survive a
        /// malformed neighbour. The request URL and empty replies are logged only when
        /// DebugFlag.Enabled is set. Replies with data, each hydrated item, errors and a non-zero
        /// final count are always logged.
        /// </summary>
        public List<CRMCloudWritebackModel> GetPendingWriteBackCommands(string businessId, string locationId)
        {
            List<CRMCloudWritebackModel> cRMCloud = new List<CRMCloudWritebackModel>();
            try
            {
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                var body = new { businessId, locationId };

                var url = IntegrationConstant.SysaRioAPIURL + "/GetCRMWriteBackInfo/" + businessId + "?locationId=" + locationId;

                bool debugEnabled = DebugFlag.Enabled;

                if (debugEnabled)
                {
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                         SettingsData.crmBirdgeUser.UserID,
                                         MethodBase.GetCurrentMethod().Name,
                                         "GetPendingWriteBackCommands",
                                         FileLogger.EventType.Information,
                                         $"POST outbound URL: {url}",
                                         LogInLogFiles: false);
                }

                apiHandler.PostAPIResponse(url, body, SettingsData.crmBirdgeHeaderList, out httpStatusCode, out responseResult);

                if (httpStatusCode == HttpStatusCode.OK)
                {
                    // A blank body, or one that is exactly [] after trimming, counts as no pending
                    // items. A body such as [ ] with an inner space passes this test and simply
                    // parses to zero items.
                    bool hasResponse = !string.IsNullOrWhiteSpace(responseResult) && responseResult.Trim() != "[]";

                    if (debugEnabled || hasResponse)
                    {
                        // Only the first 500 characters of the body are logged. Math.Min keeps
                        // Substring in range, so a 120-character body is logged whole.
                        FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                             SettingsData.crmBirdgeUser.UserID,
                                             MethodBase.GetCurrentMethod().Name,
                                             "GetPendingWriteBackCommands",
                                             FileLogger.EventType.Information,
                                             $"HTTP {httpStatusCode}. Raw response: {responseResult?.Substring(0, Math.Min(500, responseResult?.Length ?? 0))}",
                                             LogInLogFiles: false);
                    }

                    if (hasResponse)
                    {
                        try
                        {
                            // StringEnumConverter lets enum fields accept names as well as
                            // numbers. Unknown JSON properties and null values are skipped, so
                            // properties keep their defaults rather than failing or being
                            // overwritten.
                            var serializer = JsonSerializer.Create(new JsonSerializerSettings
                            {
                                Converters = new List<JsonConverter> { new StringEnumConverter() },
                                NullValueHandling = NullValueHandling.Ignore,
                                MissingMemberHandling = MissingMemberHandling.Ignore
                            });

                            // Parse the array, then hydrate **per item**
                            var jArray = JArray.Parse(responseResult);
                            foreach (var jItem in jArray)
                            {
                                try
                                {
                                    // Hydrate each element independently so one bad object doesn’t drop the whole batch
                                    var writebackItem = jItem.ToObject<CRMCloudWritebackModel>(serializer);
                                    // ToObject returns null for a JSON null element, which is
                                    // skipped without logging.
                                    if (writebackItem != null)
                                    {
                                        cRMCloud.Add(writebackItem);
                                        // Logs the item's ID, type and command length, not the
                                        // command text.
                                        FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                                             SettingsData.crmBirdgeUser.UserID,
                                                             MethodBase.GetCurrentMethod().Name,
                                                             "GetPendingWriteBackCommands",
                                                             FileLogger.EventType.Information,
                                                             $"Hydrated writeback item: ID={writebackItem.WritebackID}, Type={writebackItem.WriteBackType}, Cmd.Len={writebackItem.WritebackCommand?.Length ?? 0}",
                                                             LogInLogFiles: false);
                                    }
                                }
                                catch (Exception itemEx)
                                {
                                    // Log the raw item if hydration fails, but keep going
                                    var rawItem = jItem.ToString(Formatting.None);
                                    // The raw item text is cut to 300 characters.
                                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                                         SettingsData.crmBirdgeUser.UserID,
                                                         MethodBase.GetCurrentMethod().Name,
                                                         "GetPendingWriteBackCommands",
                                                         FileLogger.EventType.Error,
                                                         $"Hydration error on one item: {itemEx.Message}. Raw item: {rawItem?.Substring(0, Math.Min(300, rawItem?.Length ?? 0))}",
                                                         LogInLogFiles: false);
                                }
                            }
                        }
                        catch (Exception parseEx)
                        {
                            // Reached when the body is not a JSON array, such as an object or
                            // plain error text. The list stays empty because parsing fails before
                            // any item is added.
                            FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                                 SettingsData.crmBirdgeUser.UserID,
                                                 MethodBase.GetCurrentMethod().Name,
                                                 "GetPendingWriteBackCommands",
                                                 FileLogger.EventType.Error,
                                                 $"Array-level parse error: {parseEx.Message}. Raw payload(first 500 chars): {responseResult?.Substring(0, Math.Min(500, responseResult?.Length ?? 0))}",
                                                 LogInLogFiles: false);
                        }
                    }
                    else
                    {
                        if (debugEnabled)
                        {
                            FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                                 SettingsData.crmBirdgeUser.UserID,
                                                 MethodBase.GetCurrentMethod().Name,
                                                 "GetPendingWriteBackCommands",
                                                 FileLogger.EventType.Information,
                                                 "Writeback response empty (no pending items).",
                                                 LogInLogFiles: false);
                        }
                    }
                }
                else
                {
                    // Non-200 replies are logged with the full, untruncated body, and the method
                    // falls through to return an empty list.
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                         SettingsData.crmBirdgeUser.UserID,
                                         MethodBase.GetCurrentMethod().Name,
                                         "GetPendingWriteBackCommands",
                                         FileLogger.EventType.Error,
                                         $"Non-OK HTTP {httpStatusCode}. Response: {responseResult}",
                                         LogInLogFiles: false);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the parsing blocks, such as exceptions thrown by
                // PostAPIResponse itself.
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                     SettingsData.crmBirdgeUser.UserID,
                                     MethodBase.GetCurrentMethod().Name,
                                     "GetPendingWriteBackCommands",
                                     FileLogger.EventType.Error,
                                     ex.Message,
                                     LogInLogFiles: false);
            }


            {
                // cRMCloud is created at the start and never reassigned, so after any handled
                // failure an empty list, not null, reaches the caller.
                var count = cRMCloud?.Count ?? 0;
                if (count > 0 || DebugFlag.Enabled)
                {
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID,
                                         SettingsData.crmBirdgeUser.UserID,
                                         MethodBase.GetCurrentMethod().Name,
                                         "GetPendingWriteBackCommands",
                                         FileLogger.EventType.Information,
                                         $"Returning {count} writeback item(s) to caller.",
                                         LogInLogFiles: false);
                }
                return cRMCloud ?? new List<CRMCloudWritebackModel>();
            }
        }


        /// <summary>
        /// Returns null, not an empty list, when the call throws, the status is not 200, the body
        /// is blank or it cannot be parsed, so callers need a null check. A body of [] yields an
        /// empty list. The whole array is deserialized in one call, so one malformed element
        /// discards the batch.
        /// </summary>
        public List<CRMCloudCommand> GetPendingCloudCommands(string businessId, string locationId)
        {
            List<CRMCloudCommand> cRMCloud = null;
            try
            {
                System.Net.HttpStatusCode httpStatusCode = HttpStatusCode.OK;
                string responseResult = string.Empty;
                string exceptionResoult = string.Empty;
                var businessIdlocationId = new
                {
                    businessId = businessId,
                    locationId = locationId
                };
                // As with writebacks, the IDs travel both in the URL and in the body.
                apiHandler.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/GetPendingCloudCommands/"+ businessId + "?locationId="+ locationId, businessIdlocationId, SettingsData.crmBirdgeHeaderList, out httpStatusCode, out responseResult);
                if (httpStatusCode == HttpStatusCode.OK)
                {
                    if (!string.IsNullOrWhiteSpace(responseResult))
                    {
                        try
                        {
                            cRMCloud = JsonConvert.DeserializeObject<List<CRMCloudCommand>>(responseResult);
                        }
                        catch (Exception  ex)
                        {
                            FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
                        }
                    }
                }
                else
                {
                    exceptionResoult = responseResult;
                    FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, exceptionResoult);
                }
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID, SettingsData.crmBirdgeUser.UserID, MethodBase.GetCurrentMethod().Module.Name, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, ex.Message);
            }
            return cRMCloud;
        }

    }
}
