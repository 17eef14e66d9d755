using System.Reflection;

namespace DataModels.CRMModels
{
    /// <summary>
    /// One payment row for write-back into a CRM.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class PaymentWritebackModel
    {
        public string CRMLocationID { get; set; }
        public string CRMContactID { get; set; }

        /// <summary>
        /// Payment date as a string.
        /// </summary>
        public string PaymentDate { get; set; }

        public string PaymentTypeID { get; set; }
        public string ProviderID { get; set; }

        public double Amount { get; set; }
        public string PaymentNote { get; set; }
        public string UserID { get; set; }
        public string PaymentTypeDescription { get; set; }
    }
}
