using LiteDB;
using System;

namespace DataModels.CRMModels
{
    public class Schedule
    {
        [BsonId] // Marks the Id property as the primary key in LiteDB
        public ObjectId Id { get; set; }
        public bool IsMonday { get; set; }
        public bool IsTuesday { get; set; }
        public bool IsWednesday { get; set; }
        public bool IsThursday { get; set; }
        public bool IsFriday { get; set; }
        public bool IsSaturday { get; set; }
        public bool IsSunday { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime LastRunTime { get; set; }
        public int FrequencyHourSetting { get; set; }
        public int FrequencyMinuteSetting { get; set; }

    }
}
