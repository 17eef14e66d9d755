namespace BusinessLogic
{
    public static class LocationType
    {
        public const string LocationDelete = "Delete";
        public const string LocationUpdate = "Update";
        public const string NewLocation = "Insert";
    }
}
