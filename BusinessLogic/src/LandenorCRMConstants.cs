namespace BusinessLogic
{
    public static class LandenorCRMConstants
    {
        public static class ModuleAction
        {
            public const string CRMAppointmentModule = "CRMAppointment";
        }

        public static class Activity
        {
            public const string GetCRMAppointmentsBulk = "GetCRMAppointmentsBulk";
            public const string Cancel_BulkLoadAppointments = "Bulk load of appointments was cancelled";
            public const string Completed_GetCRMAppointmentsBulk = "Bulk load of appointments completed";
        }
    }
}
