using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMPaymentType
    {
        public string PaymentTypeID { get; set; }
        public string PaymentTypeName { get; set; }
        public string PracticeID { get; set; }

        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.PaymentTypeID + "~" +
                this.PaymentTypeName + "~" +
                this.PracticeID);
        }
    }
}
