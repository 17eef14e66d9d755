// Stand-in for the X-ray imaging software of the practice-management system, reached through the adapter that
// the licensed runtime brings. The images live in the given X-ray data path as ImageUploadDataItemList.json
// (a List<ImageUploadDataItemList>; a missing file is an empty list); a sync posts them, one JSON object each,
// to the configured partner URL and records what was sent in LocalImagehash.json beside them.
using DataModels;
using DataModels.CRMModels;
using DataModels.CRMModels.XrayModels;
using DataModels.Interface;
using DataModels.Xray;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace StandInPms
{
    [XrayAdapter(Name)]
    public class StandInXrayAdapter : BaseXrayIntegrationInterface
    {
        public const string Name = "StandInXray";
        private readonly SavedConfigurationModelXray config;

        public StandInXrayAdapter(ref SavedConfigurationModelXray cfg)
        {
            config = cfg;
        }

        private static List<T> Read<T>(string dataPath)
        {
            string path = Path.Combine(dataPath ?? string.Empty, typeof(T).Name + ".json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>() : new List<T>();
        }

        private static string Hash(ImageUploadDataItemList image) =>
            new RowHashGenerator().GetRowHash(image.patient_number + "~" + image.image_name + "~" + image.image_string_base64);

        // Posts the chosen images to the partner URL; images already sent are skipped unless resend is set.
        private void Upload(string dataPath, Func<ImageUploadDataItemList, bool> choose, bool resend)
        {
            if (string.IsNullOrWhiteSpace(config.PartnerURL))
                throw new InvalidOperationException("No X-ray partner URL is configured.");
            var sent = Read<LocalImagehash>(dataPath);
            foreach (var image in Read<ImageUploadDataItemList>(dataPath).Where(choose))
            {
                string hash = Hash(image);
                if (!resend && sent.Any(h => h.XrayImageHash == hash)) continue;
                image.p_token = config.TokenForPostData;
                image.business_location_number = config.PracticeId;
                image.@override = resend;
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString(config.PartnerURL, JsonConvert.SerializeObject(image));
                }
                sent.RemoveAll(h => h.XrayImageHash == hash);
                sent.Add(new LocalImagehash
                {
                    Id = sent.Count + 1, PatientNumber = image.patient_number, XrayImageName = image.image_name, XrayImageHash = hash,
                    AddedTime = DateTime.Now, RowNumber = image.image_name
                });
                File.WriteAllText(Path.Combine(dataPath, nameof(LocalImagehash) + ".json"), JsonConvert.SerializeObject(sent, Formatting.Indented));
            }
            config.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public override XrayIntegrationConfiguration DataPathConfiguration() => new XrayIntegrationConfiguration
        {
            XrayIntregrationName = Name, XrayIntegrationVersion = config.XrayVersion ?? string.Empty, XrayIntegrationDataLocation = config.XrayDataPath ?? string.Empty
        };

        public override void SyncNewlyAddedXrayData(string dataPath) => Upload(dataPath, i => true, false);

        public override void SyncAllHistoricalData(string dataPath) => Upload(dataPath, i => true, true);

        // Limited to images taken within the last Dexisdaterange days (all images when it holds no number).
        public override void SyncLimitedHistoricalData(string dataPath)
        {
            DateTime since = int.TryParse(config.Dexisdaterange, out int days) ? DateTime.Now.AddDays(-days) : DateTime.MinValue;
            Upload(dataPath, i => DateTime.TryParse(i.image_date_taken, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime taken) && taken >= since, true);
        }
    }
}
