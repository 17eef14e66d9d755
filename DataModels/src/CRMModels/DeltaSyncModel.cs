/*
 * ExecuteDeltaSync is a string, not a bool, paired with a LastSyncTime timestamp.
 */
using System;

namespace DataModels.CRMModels
{
    public class DeltaSyncModel
    {
        public string ExecuteDeltaSync { get; set; }
        public DateTime LastSyncTime { get; set; }
    }
}
