using System;

namespace DataModels.CRMModels
{
    /// <summary>
    /// One perio chart snapshot for write-back into a CRM. Per-site and per-tooth
    /// values are comma-joined strings parallel to <see cref="ToothNumber"/>.
    /// </summary>
    public class CRMPerioChartWritebackModel
    {
        public string CRMPracticeId { get; set; }
        public string PatientId { get; set; }
        public DateTime ChartDate { get; set; }
        public string ProviderId { get; set; }

        /// <summary>
        /// Optional handler-specific SQL template.
        /// </summary>
        public string Script { get; set; }

        // --- per-site CSVs ---
        public string ToothNumber                { get; set; } // "2,3,5"
        public string PocketDepth                { get; set; } // "1.5,2.0,1.9,..."
        public string GingivalMargin             { get; set; }
        public string MucogingivalJunction       { get; set; }
        public string Bleed                      { get; set; }
        public string Suppuration                { get; set; }

        // --- per-tooth flags ---
        public string Mobility                   { get; set; }
        public string Plaque                     { get; set; }

        // --- per-tooth narrative strings ---
        public string BoneLoss                   { get; set; }
        public string Furcation                  { get; set; }
        public string Calculus                   { get; set; }

        public string Note                       { get; set; }

        // --- pure split helpers ---------------------------------------

        public const char ToothSeparator = ',';
        public const char SiteSeparator  = ',';

        public static string[] SplitTeeth(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s.Split(ToothSeparator);
        }

        public static string[] SplitSites(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s.Split(SiteSeparator);
        }
    }
}
