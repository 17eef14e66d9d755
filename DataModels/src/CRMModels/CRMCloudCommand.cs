namespace DataModels.CRMModels
{
    // In-memory mirror of a command the cloud has queued for this Integrator
    // (DB columns: CommandID, LocationID, BusinessID, CommandTime,
    //  IntegratorID, WritebackTime, WritebackStatus, Error,
    //  CommandType, CommandPayload).
    public class CRMCloudCommand
    {
        public string CommandID { get; set; }
        public string LocationID { get; set; }
        public string BusinessID { get; set; }
        public string CommandTime { get; set; }
        public string IntegratorID { get; set; }
        public string WritebackTime { get; set; }
        public bool WritebackStatus { get; set; }
        public string Error { get; set; }

        // CommandType - e.g. "BulkUpsertLocations".
        public string CommandType { get; set; }

        // CommandPayload - Json string; deserialize at execution time using the
        // model matching CommandType.
        public string CommandPayload { get; set; }
    }

    public class CommandWrapper
    {
        public CloudCommandType CommandType { get; set; }
        public string CommandPayload { get; set; }
    }
}
