/*
 * Stores a saved CRM connection setup: name, version, data path, database name, credentials,
 * connection string and a delta-sync table list, plus per-table sync windows. In
 * SyncWindowSettings, GetMonthsBack and GetMonthsForward normalize the table name, pick the delta
 * or full override, and fall back to the matching constant in Defaults when that override is null.
 * A freshly constructed model has an empty SyncWindows, so every lookup returns the defaults until
 * overrides are set.
 */
using System;
using System.Reflection;

namespace DataModels.CRMModels
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class SavedConfigurationModel
    {
        /// <summary>
        /// The field starts as empty text, and the property coalesces null on both get and set, so
        /// readers never see null even when null is assigned.
        /// </summary>
        private string _deltaSyncTables = "";

        /// <summary>
        /// Every string setting starts as empty text rather than null. Only DeltaSyncTables also
        /// guards against later null assignments; the other setters accept null as given.
        /// </summary>
        public SavedConfigurationModel()
        {
            CRMName = "";
            CRMVersion = "";
            CRMDataPath = "";
            CRMDataBaseName = "";

            DatabaseUser = "";
            DatabasePassword = "";
            SavedConnectionString = "";
            DeltaSyncTables = "";
            SyncWindows = new SyncWindowSettings();
        }

        public string CRMName { get; set; }
        public string CRMVersion { get; set; }
        public string CRMDataPath { get; set; }
        public string CRMDataBaseName { get; set; }
        public string DatabaseUser { get; set; }
        public string DatabasePassword { get; set; }
        public string SavedConnectionString { get; set; }

        // Null-safe: older persisted configs predate this property.
        public string DeltaSyncTables
        {
            get { return _deltaSyncTables ?? ""; }
            set { _deltaSyncTables = value ?? ""; }
        }

        /// <summary>
        /// Persisted per-table sync retention overrides. Unset values fall back to
        /// <see cref="SyncWindowSettings.Defaults"/>.
        /// </summary>
        public SyncWindowSettings SyncWindows { get; set; }
    }

    /// <summary>
    /// Per-table backup/delta-sync retention windows - how far back (and how far forward) the
    /// sync reaches for each clinical table.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class SyncWindowSettings
    {
        // Lookback window in months.
        public int? AppointmentFullMonths { get; set; }
        /// <summary>
        /// GetMonthsBack reads each Full/Delta pair, taking the Delta value when isDelta is true; a
        /// null value means the matching Defaults constant is used.
        /// </summary>
        public int? AppointmentDeltaMonths { get; set; }
        public int? TransactionFullMonths { get; set; }
        public int? TransactionDeltaMonths { get; set; }
        public int? TreatmentPlanFullMonths { get; set; }
        public int? TreatmentPlanDeltaMonths { get; set; }
        public int? NoteFullMonths { get; set; }
        public int? NoteDeltaMonths { get; set; }
        public int? PerioChartFullMonths { get; set; }
        public int? PerioChartDeltaMonths { get; set; }

        // Forward window in months.
        public int? AppointmentFullFutureMonths { get; set; }
        /// <summary>
        /// Only the appointment, transaction and treatment-plan tables have forward windows.
        /// </summary>
        public int? AppointmentDeltaFutureMonths { get; set; }
        public int? TransactionFullFutureMonths { get; set; }
        public int? TransactionDeltaFutureMonths { get; set; }
        public int? TreatmentPlanFullFutureMonths { get; set; }
        public int? TreatmentPlanDeltaFutureMonths { get; set; }

        /// <summary>
        /// Months to look back for the given table, for a delta or a full sync.
        /// </summary>
        public int GetMonthsBack(string table, bool isDelta)
        {
            // The name is lowercased invariantly, so "PerioChart", "PERIOCHART" and "periochart"
            // all hit the same case. A null table becomes empty text, falls to the default branch
            // and returns 0. For example, a null AppointmentDeltaMonths with isDelta true gives
            // the Defaults value 1, and AppointmentFullMonths set to 12 with isDelta false gives
            // 12. An override of 0 is kept, because ?? replaces only null.
            switch ((table ?? string.Empty).ToLowerInvariant())
            {
                case "appointment": return isDelta ? (this.AppointmentDeltaMonths ?? Defaults.AppointmentDeltaMonths) : (this.AppointmentFullMonths ?? Defaults.AppointmentFullMonths);
                case "transaction": return isDelta ? (this.TransactionDeltaMonths ?? Defaults.TransactionDeltaMonths) : (this.TransactionFullMonths ?? Defaults.TransactionFullMonths);
                case "treatmentplan": return isDelta ? (this.TreatmentPlanDeltaMonths ?? Defaults.TreatmentPlanDeltaMonths) : (this.TreatmentPlanFullMonths ?? Defaults.TreatmentPlanFullMonths);
                case "note": return isDelta ? (this.NoteDeltaMonths ?? Defaults.NoteDeltaMonths) : (this.NoteFullMonths ?? Defaults.NoteFullMonths);
                case "periochart": return isDelta ? (this.PerioChartDeltaMonths ?? Defaults.PerioChartDeltaMonths) : (this.PerioChartFullMonths ?? Defaults.PerioChartFullMonths);
                default: return 0; // tables without a configurable window
            }
        }

        /// <summary>
        /// It uses the same name normalization and override-then-default lookup as GetMonthsBack,
        /// but only three tables have forward windows. For example, a null
        /// TreatmentPlanDeltaFutureMonths with isDelta true yields 2, and a null table name yields
        /// 0.
        /// </summary>
        public int GetMonthsForward(string table, bool isDelta)
        {
            switch ((table ?? string.Empty).ToLowerInvariant())
            {
                case "appointment": return isDelta ? (this.AppointmentDeltaFutureMonths ?? Defaults.AppointmentDeltaFutureMonths) : (this.AppointmentFullFutureMonths ?? Defaults.AppointmentFullFutureMonths);
                case "transaction": return isDelta ? (this.TransactionDeltaFutureMonths ?? Defaults.TransactionDeltaFutureMonths) : (this.TransactionFullFutureMonths ?? Defaults.TransactionFullFutureMonths);
                case "treatmentplan": return isDelta ? (this.TreatmentPlanDeltaFutureMonths ?? Defaults.TreatmentPlanDeltaFutureMonths) : (this.TreatmentPlanFullFutureMonths ?? Defaults.TreatmentPlanFullFutureMonths);
                default: return 0; // backlog tables (Note/PerioChart) have no future window
            }
        }

        /// <summary>
        /// These are the fallback values used whenever the matching SyncWindowSettings property is
        /// null. Changing one alters the window for every configuration that has no override for
        /// it.
        /// </summary>
        public static class Defaults
        {
            public const int AppointmentFullMonths = 36;
            public const int AppointmentDeltaMonths = 1;
            public const int TransactionFullMonths = 60;
            public const int TransactionDeltaMonths = 1;
            public const int TreatmentPlanFullMonths = 60;
            public const int TreatmentPlanDeltaMonths = 1;
            public const int NoteFullMonths = 36;
            public const int NoteDeltaMonths = 1;
            public const int PerioChartFullMonths = 1;
            public const int PerioChartDeltaMonths = 0;

            public const int AppointmentFullFutureMonths  = 24;
            public const int AppointmentDeltaFutureMonths = 6;
            public const int TransactionFullFutureMonths  = 24;
            public const int TransactionDeltaFutureMonths = 6;
            public const int TreatmentPlanFullFutureMonths  = 24;
            public const int TreatmentPlanDeltaFutureMonths = 2;
        }
    }
}
