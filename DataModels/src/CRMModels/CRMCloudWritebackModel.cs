/*
 * Tracks one cloud write-back request, its outcome and the ID of any entity it created.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMCloudWritebackModel
    {
        public string WritebackID { get; set; }
        public string LocationID { get; set; }
        public string BusinessID { get; set; }
        public string ContactID { get; set; }
        public string CommandTime { get; set; }
        public string IntegratorID { get; set; }
        /// <summary>
        /// StringEnumConverter makes Newtonsoft read and write WriteBackType as its member name
        /// rather than its integer, so renaming an enum member changes the JSON.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WriteBackType WriteBackType { get; set; }
        public string WritebackCommand { get; set; }
        public string WritebackTime { get; set; }
        public bool WritebackStatus { get; set; }
        public string Error { get; set; }
        public bool IsProcessing { get; set; }
        public DateTime ProcessingStartTime { get; set; }
        public string CreatedEntityID { get; set; }
    }
}
