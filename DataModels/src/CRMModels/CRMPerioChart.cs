/*
 * Represents one perio chart reading for a tooth surface on a chart date, with probe, junction,
 * bleeding, suppuration, margin, furcation and grade readings all held as text. GetRowHash joins
 * the identifying fields and every reading with '~' into one string and hashes it. The hash acts
 * as a content fingerprint: any changed reading, or a different chart time, produces a different
 * value.
 */
using System;
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CRMPerioChart
    {
        public string PatientId { get; set; }
        public string PracticeId { get; set; }
        public string ProviderId { get; set; }
        /// <summary>
        /// This field is not nullable, so an unset ChartDate still contributes DateTime's default
        /// value to the hash rather than an empty segment.
        /// </summary>
        public DateTime ChartDate { get; set; }
        public string Surface { get; set; }
        public string ToothNumber { get; set; }
        public string ProbeDepth1 { get; set; }
        public string ProbeDepth2 { get; set; }
        public string ProbeDepth3 { get; set; }
        public string MgjReading1 { get; set; }
        public string MgjReading2 { get; set; }
        public string MgjReading3 { get; set; }
        public string BleedingFlag1 { get; set; }
        public string BleedingFlag2 { get; set; }
        public string BleedingFlag3 { get; set; }
        public string SuppurationFlag1 { get; set; }
        public string SuppurationFlag2 { get; set; }
        public string SuppurationFlag3 { get; set; }
        public string GingivalMarginReading1 { get; set; }
        public string GingivalMarginReading2 { get; set; }
        public string GingivalMarginReading3 { get; set; }
        public string FurcationDistalLingual { get; set; }
        public string FurcationMesialLingual { get; set; }
        public string FurcationMidLingual { get; set; }
        public string FurcationBuccal { get; set; }
        public string CalculusLevel { get; set; }
        public string PlaqueLevel { get; set; }
        public string MobilityGrade { get; set; }
        public string BoneLossGrade { get; set; }
        // Optional exam-session grouping id. Doesn't participate in GetRowHash(),
        // so rows that don't set it still dedupe consistently against rows that do.
        public string ExamSessionId { get; set; }
        /// <summary>
        /// The segment order is PatientId, ChartDate, ToothNumber, Surface and ProviderId, then the
        /// 23 readings in declaration order, then PracticeId, 29 segments in all. This order, not
        /// the property order, defines the hash, so reordering changes every hash the method
        /// produces.
        /// </summary>
        public string GetRowHash()
        {
            RowHashGenerator rowHashGenerator = new RowHashGenerator();
            // Each string field passes through ToStringOrDefault(string.Empty) and Trim, so " 3 "
            // hashes the same as "3". ChartDate is formatted down to the second on a 24-hour
            // clock. Two otherwise identical readings in the same second therefore share a hash,
            // while a one-second difference separates them.
            return rowHashGenerator.GetRowHash(
                this.PatientId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.ChartDate.ToString("yyyy-MM-dd HH:mm:ss") + "~" +
                this.ToothNumber.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.Surface.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.ProviderId.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.ProbeDepth1.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.ProbeDepth2.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.ProbeDepth3.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.MgjReading1.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.MgjReading2.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.MgjReading3.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.BleedingFlag1.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.BleedingFlag2.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.BleedingFlag3.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.SuppurationFlag1.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.SuppurationFlag2.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.SuppurationFlag3.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.GingivalMarginReading1.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.GingivalMarginReading2.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.GingivalMarginReading3.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.FurcationDistalLingual.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.FurcationMesialLingual.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.FurcationMidLingual.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.FurcationBuccal.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.CalculusLevel.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.PlaqueLevel.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.MobilityGrade.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.BoneLossGrade.ToStringOrDefault(string.Empty).Trim() + "~" +
                this.PracticeId.ToStringOrDefault(string.Empty).Trim());
        }
    }
}
