using AppLogger;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;
using DataModels.LocalDB;
using System;
using System.Reflection;

namespace BusinessLogic
{
    /// <summary>
    /// Manages X-ray EHR API integration for data synchronization
    /// </summary>
    public class XrayIntegrtionManager
    {
        /// <summary>
        /// Sync type enumeration
        /// </summary>
        public enum SyncType
        {
            /// <summary>
            /// Full synchronization of all records
            /// </summary>
            Full,
            /// <summary>
            /// Delta synchronization of changed records only
            /// </summary>
            Delta
        }

        private BaseXrayIntegrationInterface xrayInterface;

        /// <summary>
        /// Initializes a new instance of the XrayIntegrtionManager class
        /// </summary>
        /// <param name="_savedConfigurationModel">Configuration model for X-ray integration settings</param>
        /// <param name="_savedBusinessModel">Business model containing vendor and location information</param>
        public XrayIntegrtionManager(SavedConfigurationModelXray _savedConfigurationModel, SavedBusinessModel _savedBusinessModel)
        {
            _xrayFolderPath = string.Empty;
            _runTimePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            _lightDB = new LightDBManager();
            _savedConfigurationModelXray = new SavedConfigurationModelXray();
            this._savedBusinessModel = new SavedBusinessModel();

            _savedConfigurationModelXray = _savedConfigurationModel;
            this._savedBusinessModel = _savedBusinessModel;

            if (!AdapterRegistry.IsLoaded)
            {
                AdapterRegistry.RegisterFromCurrentAppDomain();
            }

            try
            {
                xrayInterface = AdapterRegistry.CreateXray(_savedConfigurationModelXray.XrayName?.ToLower(), _savedConfigurationModelXray.XrayVersion, ref _savedConfigurationModelXray);
            }
            catch (Exception ex)
            {
                FileLogger.AppendLog(String.Empty, String.Empty, "XrayIntegrationManager", "", FileLogger.EventType.Error, ex.Message);
            }
        }

        private string _xrayFolderPath;
        private string _runTimePath;
        private LightDBManager _lightDB;
        private SavedConfigurationModelXray _savedConfigurationModelXray;
        private SavedBusinessModel _savedBusinessModel;

        /// <summary>
        /// Gets the X-ray integration configuration
        /// </summary>
        /// <returns>XrayIntegrationConfiguration object</returns>
        public XrayIntegrationConfiguration GetXrayConfiguration()
        {
            return xrayInterface.DataPathConfiguration();
        }

        /// <summary>
        /// Synchronizes newly added X-ray data to the specified path
        /// </summary>
        /// <param name="dataPath">Path to the X-ray data file</param>
        public void NewDataSync(string dataPath)
        {
            xrayInterface.SyncNewlyAddedXrayData(dataPath);
        }
    }
}
