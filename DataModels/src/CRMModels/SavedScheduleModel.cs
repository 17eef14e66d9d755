using LiteDB;
using System;

namespace DataModels.CRMModels
{
    public class SavedScheduleModel
    {
        [BsonId] // Marks the Id property as the primary key in LiteDB
        public ObjectId Id { get; set; }
        public bool isMonday { get; set; }
        public bool isTuesday { get; set; }
        public bool isWednesday { get; set; }
        public bool isThursday { get; set; }
        public bool isFriday { get; set; }
        public bool isSaturday { get; set; }
        public bool isSunday { get; set; }
        public DateTime StartTime { get; set; } = DateTime.Today;
        public DateTime EndTime { get; set; } = DateTime.Today;
        public DateTime LastRunTime { get; set; }
        public int FrequencyHourSetting { get; set; }
        public int FrequencyMinuteSetting { get; set; }

    }
}
