/*
 * ExecuteFullSync is a string, not a bool, paired with StartTime.
 */
using System;

namespace DataModels.CRMModels
{
    public class FullSyncModel
    {
        public string ExecuteFullSync { get; set; }
        public DateTime StartTime { get; set; }
    }
}
