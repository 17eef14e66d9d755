/*
 * Lists the command kinds as an enum, each pinned to an explicit integer value from 0 to 6.
 */
namespace DataModels.CRMModels
{
    public enum CloudCommandType
    {
        PerformFullSync = 0,
        PerformDeltaSync = 1,
        UpdateSyncConfiguration = 2,
        ExecuteQuery = 3,
        PerfromUpdateDownload =4,
        RestartIntegrationService=5,
        PushBeta=6
    }
}
