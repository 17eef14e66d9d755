namespace BusinessLogic
{
    public enum ActionType
    {
        SyncCRMDataCore
    }
}
