namespace BusinessLogic
{
    public static class SyncQueries
    {
        public const string Delete = "Delete";
        public const string Update = "Update";
        public const string Insert = "Insert";
    }
}
