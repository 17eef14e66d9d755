/*
 * Records the hash of one image for a patient, along with the time it was added and a row number
 * kept as a string.
 */
using System;

namespace DataModels.CRMModels.XrayModels
{
    public class LocalImagehash
    {
        public int Id { get; set; }
        public string PatientNumber { get; set; }
        public string XrayImageName { get; set; }
        public string XrayImageHash { get; set; }
        public DateTime AddedTime { get; set; }
        public string RowNumber { get; set; }
    }
}
