namespace BusinessLogic
{
    // Table names read by LightDBManager
    internal static class Settings
    {
        public const string insuranceCompanyTBLName = "CRMInsurancecompany";
        public const string insuranceClaimTBLName = "CRMInsuranceClaim";
    }
}
