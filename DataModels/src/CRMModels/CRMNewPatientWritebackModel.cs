/*
 * Input for PerformNewPatientWriteback, which returns the created record's ID through
 * createdEntityID; Birthdate is nullable, so an adapter must handle a missing value.
 */
using System;

namespace DataModels.CRMModels
{
    public class CRMNewPatientWritebackModel
    {
        public string CRMPracticeId { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string ProviderId { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Gender { get; set; }
        public DateTime? Birthdate { get; set; }
    }
}
