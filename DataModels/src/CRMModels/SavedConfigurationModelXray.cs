/*
 * Holds one saved configuration record for LiteDB, with an ObjectId key and string settings for
 * data paths, database credentials, connection string, upload details and sync times.
 */
using LiteDB;

namespace DataModels.CRMModels
{
   public class SavedConfigurationModelXray
    {

        /// <summary>
        /// Every string property except LastUpdateTime starts as an empty string, so only
        /// LastUpdateTime is null on a new record.
        /// </summary>
        public SavedConfigurationModelXray()
        {
            XrayName = "";
            XrayVersion = "";
            XrayDataPath = "";
            XrayDataBaseName = "";
            DatabaseUser = "";
            DatabasePassword = "";
            SavedConnectionString = "";
            FullImport = "";
            PartnerURL = "";
            TokenForPostData = "";
            firstfullsynctime = "";
            BusinessId = "";
            PracticeId = "";
            AddedTime = "";
            UploadMethod = "";
            Dexisdaterange = "";
       
   
    }

        /// <summary>
        /// BsonId makes Id the document key LiteDB uses for this record.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        public string XrayName { get; set; }
        public string XrayVersion { get; set; }
        public string XrayDataPath { get; set; }
        public string XrayDataBaseName { get; set; }
        public string DatabaseUser { get; set; }
        public string DatabasePassword { get; set; }
        public string SavedConnectionString { get; set; }
        public string FullImport { get; set; }
        public string TokenForPostData { get; set; }
        public string PartnerURL { get; set; }
        /// <summary>
        /// Sync and added times are plain strings, so any conversion to a date has to be done by
        /// the code that reads them.
        /// </summary>
        public string firstfullsynctime { get; set; }
        public string BusinessId { get; set; }
        public string PracticeId { get; set; }
        public string AddedTime { get; set; }
        public string UploadMethod { get; set; }
        public string Dexisdaterange { get; set; }
        public string LastUpdateTime { get; set; }



    }
}
