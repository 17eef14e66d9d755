/*
 * Holds the app's settings in static fields that every instance shares and that can be read
 * without an instance, and moves them to and from the local store through a LightDBManager that
 * each instance owns. LoadConfiguration fills the five saved models in turn and logs any gathered
 * errors as one warning. The save methods write each model and replace the static copy only when
 * that write reports no error.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Data.HashFunction.MurmurHash;
using Newtonsoft.Json;
using AppLogger;
using DataModels.LocalDB;
using DataModels.CRMModels;
using Utility;
using DataModels.SysaRioModel;
namespace DataModels
{
    public class SettingsData
    {
        /// <summary>
        /// Each SettingsData instance creates its own store handle, but the fields it loads into
        /// and saves from are static, so every instance sees the same settings.
        /// </summary>
        LightDBManager objdb = new LightDBManager();

        public static bool isBeta = false;
        public static string APIURL = "";
        public static string APIURLBeta = "";
        public static SavedConfigurationModel savedConfigurationModel = new SavedConfigurationModel();
        public static SavedScheduleModel savedScheduleModel = new SavedScheduleModel();
        public static SavedBusinessModel savedBusinessModel = new SavedBusinessModel();
        public static CRMIntegratorDetails savedCRMIntegratorDetails = new CRMIntegratorDetails();
        public static SavedDocumentSyncModel savedDocumentSyncModel = new SavedDocumentSyncModel();
        public static string AppBrandName = "Connector";
        public static string AppSupportPhone = "+1.555.010.0100";
        public static string AppSupportEmail = "support@connectorapp.example";
        public static string AppDescription = "";
        /// <summary>
        /// The three-argument FromArgb overload gives a fully opaque colour.
        /// </summary>
        public static Color BannerColor = Color.FromArgb(0, 160, 221);
        public static Color BannerFontColor = Color.White;
        public enum CRMName
        {
            Unconfigured = 0,
            OpenDental = 1,
        }
        /// <summary>
        /// Starts as Unconfigured, the enum's zero value, until something assigns a CRM.
        /// </summary>
        public static CRMName CRM = CRMName.Unconfigured;

        public static Business sysaRioBusiness = new Business();
        public static Location crmBirdgeLocation = new Location();
        public static Location sysaRioLocation = new Location();
        public static List<KeyValuePair<string, string>> crmBirdgeHeaderList = new List<KeyValuePair<string, string>>();
        public static User crmBirdgeUser = new User();
        public static string jallaVelHardWareID = "";

        public void LoadConfiguration()
        {
            // error is reused as the out target for every load, and errors appends each result.
            // For example, two failing loads give their two messages joined with no separator,
            // written as a single warning.
            string error = "";
            string errors = "";
            // Each load result is assigned to its static field whatever error the call reports.
            savedConfigurationModel = objdb.LoadCRMSettings(out error);
            errors += error;
            savedBusinessModel = objdb.LoadSavedBusinessModel(out error);
            errors += error;
            savedCRMIntegratorDetails = objdb.LoadSavedCRMIntegratorDetails(out error);
            errors += error;
            savedScheduleModel = objdb.LoadScheduleSettings(out error);
            errors += error;
            savedDocumentSyncModel = objdb.LoadDocumentSyncSettings(out error);
            errors += error;
            if (!string.IsNullOrEmpty(errors))
            {
                // The business and user IDs come from static objects that start as new, empty
                // instances, with "" passed as the fallback value.
                FileLogger.AppendLog(ObjectExtensions.ToStringOrDefault(SettingsData.sysaRioBusiness.BusinessID, ""), ObjectExtensions.ToStringOrDefault(SettingsData.crmBirdgeUser.UserID, ""), System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, System.Reflection.MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, errors);
            }
        }
        /// <summary>
        /// The three saves run in order and independently, so a failed configuration save does not
        /// stop the schedule or business saves. A static copy changes only if its own save reported
        /// no error, and save errors are neither returned nor logged here.
        /// </summary>
        public void SaveConfiguration(SavedConfigurationModel _savedConfigurationModel, SavedScheduleModel _savedScheduleModel, SavedBusinessModel _savedBusinessModel)
        {
            string error = "";
            objdb.SaveCRMSettings(_savedConfigurationModel, out error);
            if (string.IsNullOrEmpty(error))
            {
                savedConfigurationModel = _savedConfigurationModel;
            }
            objdb.SaveScheduleSettings(_savedScheduleModel, out error);
            if (string.IsNullOrEmpty(error))
            {
                savedScheduleModel = _savedScheduleModel;
            }
            objdb.SaveSavedBusinessModel(_savedBusinessModel, out error);
            if (string.IsNullOrEmpty(error))
            {
                savedBusinessModel = _savedBusinessModel;
            }
        }
        public void SaveCRMIntegrationDetails(CRMIntegratorDetails cRMIntegratorDetails)
        {
            string error = "";
            objdb.SaveCRMIntegratorDetails(cRMIntegratorDetails, out error);
            if (string.IsNullOrEmpty(error))
            {
                // The in-memory details change only after a save that reports no error.
                savedCRMIntegratorDetails = cRMIntegratorDetails;
            }
        }
    }
}
