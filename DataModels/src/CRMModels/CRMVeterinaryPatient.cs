/*
 * Carries one animal patient from a veterinary CRM; PatientCode mirrors PatientId and is excluded
 * from JSON and LiteDB. GetRowHash fingerprints all fifteen stored fields, so any edit yields a
 * new hash.
 */
using System;
using System.Collections.Generic;

namespace DataModels.CRMModels
{
    public class CRMVeterinaryPatient
    {
        public string PatientId { get; set; }
        public string PetName { get; set; }
        public string Species { get; set; }
        public string Breed { get; set; }
        public string Color { get; set; }
        public string Sex { get; set; }
        public DateTime? Birthday { get; set; }
        public float? Weight { get; set; }
        public string WeightUnit { get; set; }
        public string GuardianId { get; set; }
        public string PatientStatus { get; set; }
        public DateTime? FirstVisitDate { get; set; }
        public string Microchip { get; set; }
        /// <summary>
        /// RecallDate is part of the hash, so moving a recall changes GetRowHash even when nothing
        /// else about the animal has changed.
        /// </summary>
        public DateTime? RecallDate { get; set; }
        public string PracticeId { get; set; }
        [Newtonsoft.Json.JsonIgnore, LiteDB.BsonIgnore]
        public string PatientCode => PatientId;

        /// <summary>
        /// String fields pass through ToStringOrDefault(string.Empty) and Trim. The three dates
        /// each contribute only their day as yyyy-MM-dd, or an empty segment when unset. Weight
        /// uses the nullable float's ToString, which gives an empty segment when it is null. The 15
        /// segments follow declaration order.
        /// </summary>
        public string GetRowHash()
        {
            return new RowHashGenerator().GetRowHash(
                this.PatientId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.PetName.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Species.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Breed.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Color.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Sex.ToStringOrDefault(string.Empty).Trim() + "~" +
                (this.Birthday.HasValue ? this.Birthday.GetValueOrDefault().ToString("yyyy-MM-dd") : null) + "~" +
                this.Weight.ToString() + "~" +
                this.WeightUnit.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.GuardianId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.PatientStatus.ToStringOrDefault(string.Empty).Trim() + "~" +
                (this.FirstVisitDate.HasValue ? this.FirstVisitDate.GetValueOrDefault().ToString("yyyy-MM-dd") : null) + "~" +
                this.Microchip.ToStringOrDefault(string.Empty).Trim() + "~" +
                (this.RecallDate.HasValue ? this.RecallDate.GetValueOrDefault().ToString("yyyy-MM-dd") : null) + "~" +
                this.PracticeId.ToStringOrDefault(string.Empty).Trim());
        }
    }
}
