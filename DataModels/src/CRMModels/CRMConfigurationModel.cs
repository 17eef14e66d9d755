/*
 * Describes how a PMS adapter finds its data: a name, supported versions, ordered path settings
 * and auto-detected connection details. Each constructor fills every member, so a newly built
 * model has no null list or string.
 */
using System;
using System.Collections.Generic;

namespace DataModels.CRMModels
{
    public class CRMConfigurationModel
    {
        public CRMConfigurationModel() {
            PMSName = "";
            SupportedVersion = new List<string>();
            DataPathSettings = new List<DataPathSetting>();
            autoConfigDetails = new AutoConfigDetails();
        }

        public string PMSName { get; set; }
        public List<string> SupportedVersion { get; set; }
        public List<DataPathSetting> DataPathSettings { get; set; }
        public AutoConfigDetails autoConfigDetails { get; set; }
    }


    public class DataPathSetting
    {
        /// <summary>
        /// The defaults point at DataFolderPath with RowOrder 0, so an unset row still names a
        /// valid enum value.
        /// </summary>
        public DataPathSetting()
        {
            RowOrder = 0;
            variable = DataPathConfigVariables.DataFolderPath;
            LabelName = "";
            CustomPattern = "";
        }

        public int RowOrder { get; set; }
        public DataPathConfigVariables variable { get; set; }
        public string LabelName { get; set; }
        public string CustomPattern { get; set; }
    }

    public class AutoConfigDetails
    {
        /// <summary>
        /// These are public fields rather than properties, and the constructor starts all six as
        /// empty strings.
        /// </summary>
        public string DataPath;
        public string Version;
        public string DatabaseName;
        public string DBPassword;
        public string DBUser;
        public string ServerIP;

        public AutoConfigDetails()
        {
            DataPath = string.Empty;
            Version = string.Empty;
            DBUser = string.Empty;
            DBPassword = string.Empty;
            DatabaseName = string.Empty;
            ServerIP = string.Empty;
        }
    }
}
