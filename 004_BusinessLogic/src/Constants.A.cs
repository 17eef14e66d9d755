namespace BusinessLogic
{
    public static partial class Constants
    {
        public const string FunctionalityUser = "User";
        public const string FunctionalityStaff = "Staff";
        public const string FunctionalityNotes = "Notes";
        public const string FunctionalityContact = "Contact";

        public const string CrmDataAction_Delete = "Delete";
        public const string CrmDataAction_Update = "Update";
        public const string CrmDataAction_Insert = "Insert";
    }
}
