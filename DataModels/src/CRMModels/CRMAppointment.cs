/*
 * Appointment row read from a PMS, with a hash built by GetRowHash; AptDateTime only mirrors
 * AppointmentDateTime and is kept out of JSON and LiteDB output.
 */
using System;

namespace DataModels.CRMModels
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMAppointment
    {
        public string CRMAppointmentID { get; set; }
        public string ProviderID { get; set; }
        public string CRMPatientId { get; set; }
        public string PracticeID { get; set; }
        public DateTime AppointmentDateTime { get; set; }
        public string Operatory { get; set; }
        public int AppointmentLength { get; set; }
        public double Amount { get; set; }
        public string Status { get; set; }
        public DateTime? AppointmentCreateDate { get; set; }
        public string AppointmentType { get; set; }
        public string AppointmentNote { get; set; }
        public string ProcedureCodes { get; set; }
        public string ProcedureCodes1 { get; set; }
        public string ProcedureCodes2 { get; set; }
        public string ProcedureCodes3 { get; set; }
        public string ProcedureCodes4 { get; set; }
        public string ProcedureCodes5 { get; set; }
        public string ProcedureCodes6 { get; set; }
        public string ProcedureCodes7 { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public DateTime AptDateTime => AppointmentDateTime;

        public string GetRowHash()
        {
            // Only the first four parts go through ToStringOrDefault and Trim, so surrounding
            // spaces in those fields never change the hash, while spaces in Operatory, Status,
            // type or note do. A null AppointmentCreateDate adds an empty string. PracticeID and
            // ProcedureCodes1 to ProcedureCodes7 are left out, so a change to only those fields
            // keeps the hash.
            string data = ObjectExtensions.ToStringOrDefault(CRMPatientId, "").Trim()
                + "~" + ObjectExtensions.ToStringOrDefault(CRMAppointmentID, "").Trim()
                + "~" + ObjectExtensions.ToStringOrDefault(AppointmentLength, "").Trim()
                + "~" + ObjectExtensions.ToStringOrDefault(ProviderID, "").Trim()
                + "~" + AppointmentDateTime.ToString("yyyy-MM-dd HH:mm:ss")
                + "~" + Operatory
                + "~" + Amount.ToString()
                + "~" + Status
                + "~" + AppointmentCreateDate.ToString()
                + "~" + AppointmentType
                + "~" + AppointmentNote
                + "~" + ProcedureCodes;

            RowHashGenerator rowHashGenerator = new RowHashGenerator();
            return rowHashGenerator.GetRowHash(data);

        }
    }
}
