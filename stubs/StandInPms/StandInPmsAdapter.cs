// Stand-in for the practice-management system (PMS) a practice runs, reached through the adapter that the
// licensed runtime brings. The practice data lives in the configured data path (CRMDataPath) as JSON files,
// one per entity named after its model (CRMPatient.json holds a List<CRMPatient>; a missing file is an empty
// list); reads come from them and writebacks are written back into them.
using DataModels.CRMModels;
using DataModels.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace StandInPms
{
    [CrmAdapter(Name)]
    public class StandInPmsAdapter : BaseIntegrationInterface
    {
        public const string Name = "OpenDental";
        private static readonly object fileLock = new object();
        private readonly SavedConfigurationModel config;

        public StandInPmsAdapter(ref SavedConfigurationModel cfg)
        {
            config = cfg;
        }

        private string FilePath(string entity) => Path.Combine(config.CRMDataPath ?? string.Empty, entity + ".json");

        private List<T> Read<T>()
        {
            lock (fileLock)
            {
                string path = FilePath(typeof(T).Name);
                return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>() : new List<T>();
            }
        }

        private void Write<T>(List<T> rows)
        {
            lock (fileLock)
                File.WriteAllText(FilePath(typeof(T).Name), JsonConvert.SerializeObject(rows, Formatting.Indented));
        }

        // Adds one row to an entity file; the new id is one more than the largest numeric id there.
        private string Add<T>(T row, Func<T, string> getId, Action<T, string> setId)
        {
            lock (fileLock)
            {
                var rows = Read<T>();
                string id = (rows.Select(r => long.TryParse(getId(r), out long n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
                setId(row, id);
                rows.Add(row);
                Write(rows);
                return id;
            }
        }

        private bool PatientExists(string patientId, out string ErrorReason)
        {
            ErrorReason = Read<CRMPatient>().Any(p => p.CRMPatientId == patientId) ? string.Empty : "Patient '" + patientId + "' not found.";
            return ErrorReason.Length == 0;
        }

        private static string Tooth(string start, string end) => string.IsNullOrEmpty(end) || end == start ? start : start + "-" + end;

        public override bool IsConnectionOK(out string ErrorReason)
        {
            if (string.IsNullOrWhiteSpace(config.CRMDataPath))
                ErrorReason = "No PMS data path is configured.";
            else if (!Directory.Exists(config.CRMDataPath))
                ErrorReason = "PMS data path '" + config.CRMDataPath + "' does not exist.";
            else
            {
                ErrorReason = string.Empty;
                foreach (string file in Directory.GetFiles(config.CRMDataPath, "*.json"))
                {
                    try { JArray.Parse(File.ReadAllText(file)); }
                    catch (Exception ex) { ErrorReason = "PMS data file '" + Path.GetFileName(file) + "' is unreadable: " + ex.Message; break; }
                }
            }
            return ErrorReason.Length == 0;
        }

        public override bool isDeltaSupported() => true;
        public override bool isWriteBackSupported() => true;

        public override List<CRMPatient> GetContacts() => Read<CRMPatient>();

        // The stand-in keeps no per-row change times: the patient file changed since ModifiedTime means all its rows may have.
        public override List<CRMPatient> GetContacts(DateTime ModifiedTime) =>
            File.Exists(FilePath(nameof(CRMPatient))) && File.GetLastWriteTime(FilePath(nameof(CRMPatient))) >= ModifiedTime ? Read<CRMPatient>() : new List<CRMPatient>();

        public override List<CRMAppointment> GetAppointments(DateTime ApptStartTime, DateTime ApptEndTime) =>
            Read<CRMAppointment>().Where(a => a.AppointmentDateTime >= ApptStartTime && a.AppointmentDateTime <= ApptEndTime).ToList();

        public override List<CRMProvider> GetProviders() => Read<CRMProvider>();
        public override List<CRMStaff> GetStaff() => Read<CRMStaff>();
        public override List<CRMAccountReceivable> GetARData() => Read<CRMAccountReceivable>();
        public override List<CRMPaymentType> GetPaymentTypes() => Read<CRMPaymentType>();
        public override List<CRMAdjustmentType> GetAdjustmentTypes() => Read<CRMAdjustmentType>();
        public override List<CRMPractice> GetLocations() => Read<CRMPractice>();

        public override List<CRMTransaction> GetTransactions(DateTime StartTime, DateTime EndTime) =>
            Read<CRMTransaction>().Where(t => t.TransactionDate >= StartTime && t.TransactionDate <= EndTime).ToList();

        public override List<CRMUser> GetUsers() => Read<CRMUser>();

        public override bool PerformPaymentWriteback(PaymentWritebackModel W, out string ErrorReason)
        {
            if (!DateTime.TryParse(W.PaymentDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                ErrorReason = "Invalid payment date '" + W.PaymentDate + "'.";
                return false;
            }
            if (!PatientExists(W.CRMContactID, out ErrorReason)) return false;
            Add(new CRMTransaction
            {
                PatientId = W.CRMContactID, TransactionDate = date, ProviderId = W.ProviderID, Amount = W.Amount, Practiceid = W.CRMLocationID,
                Note = W.PaymentNote, Type = "Payment", TransactionCode = W.PaymentTypeID, Description = W.PaymentTypeDescription,
                EntryDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            }, t => t.TransactionId, (t, id) => t.TransactionId = id);
            return true;
        }

        public override bool PerformAdjustmentWriteback(AdjustmentWriteBackModel W, out string ErrorReason)
        {
            if (!DateTime.TryParse(W.AdjustmentDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                ErrorReason = "Invalid adjustment date '" + W.AdjustmentDate + "'.";
                return false;
            }
            if (!PatientExists(W.CRMContactID, out ErrorReason)) return false;
            Add(new CRMTransaction
            {
                PatientId = W.CRMContactID, TransactionDate = date, ProviderId = W.ProviderID, Amount = W.Amount, Practiceid = W.CRMLocationID,
                Note = W.AdjustmentNote, Type = "Adjustment", TransactionCode = W.AdjustmentTypeID,
                Description = Read<CRMAdjustmentType>().FirstOrDefault(a => a.AdjustmentTypeID == W.AdjustmentTypeID)?.AdjustmentTypeName,
                EntryDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ClaimId = W.OriginalReferenceID
            }, t => t.TransactionId, (t, id) => t.TransactionId = id);
            return true;
        }

        public override CRMConfigurationModel GetCRMDataPathConfig()
        {
            var model = new CRMConfigurationModel { PMSName = Name, SupportedVersion = new List<string> { "1.0" } };
            model.DataPathSettings.Add(new DataPathSetting { RowOrder = 0, variable = DataPathConfigVariables.DataFolderPath, LabelName = "PMS data folder" });
            return model;
        }

        public override List<CRMProcedureCode> GetProcedureCodes() => Read<CRMProcedureCode>();
        public override List<CRMFeeSchedule> GetFeeSchedule() => Read<CRMFeeSchedule>();
        public override List<CRMInsuranceCompany> GetInsuranceCompany() => Read<CRMInsuranceCompany>();
        public override List<CRMInsuranceClaim> GetInsuranceClaims() => Read<CRMInsuranceClaim>();

        public override List<CRMTreatmentPlan> GetTreatmentPlans(DateTime StartTime, DateTime EndTime) =>
            Read<CRMTreatmentPlan>().Where(t => t.Plandate >= StartTime && t.Plandate <= EndTime).ToList();

        public override bool PerformNewPatientWriteback(CRMNewPatientWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            createdEntityID = Add(new CRMPatient
            {
                FirstName = W.FirstName, LastName = W.LastName, PrimaryProviderId = W.ProviderId, Email = W.Email, HomePhone = W.Phone,
                Address1 = W.Address1, Address2 = W.Address2, City = W.City, State = W.State, Zip = W.Zip, Gender = W.Gender,
                Bdate = W.Birthdate, PracticeId = W.CRMPracticeId, PatientStatus = "Active"
            }, p => p.CRMPatientId, (p, id) => p.CRMPatientId = id);
            ErrorReason = string.Empty;
            return true;
        }

        public override bool PerformNewAppointmentWriteback(CRMNewApointmentWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            createdEntityID = string.Empty;
            if (!PatientExists(W.PatientId, out ErrorReason)) return false;
            createdEntityID = Add(new CRMAppointment
            {
                CRMPatientId = W.PatientId, ProviderID = W.ProviderId, PracticeID = W.CRMPracticeId, Operatory = W.OperatoryId,
                AppointmentDateTime = W.AppointmentDate.Date.AddHours(W.TimeHour).AddMinutes(W.TimeMin), AppointmentLength = W.AppointmentLength,
                AppointmentType = W.AppointmentType, AppointmentNote = W.AppointmentReason, Status = "Scheduled", AppointmentCreateDate = DateTime.Now
            }, a => a.CRMAppointmentID, (a, id) => a.CRMAppointmentID = id);
            return true;
        }

        public override bool PerformUpdatePatientWriteback(CRMUpdatePatientWritebackModel W, out string ErrorReason)
        {
            lock (fileLock)
            {
                var rows = Read<CRMPatient>();
                var p = rows.FirstOrDefault(r => r.CRMPatientId == W.PatientId);
                if (p == null)
                {
                    ErrorReason = "Patient '" + W.PatientId + "' not found.";
                    return false;
                }
                p.FirstName = W.FirstName ?? p.FirstName;
                p.LastName = W.LastName ?? p.LastName;
                p.PrimaryProviderId = W.ProviderId ?? p.PrimaryProviderId;
                p.Email = W.Email ?? p.Email;
                p.HomePhone = W.Phone ?? p.HomePhone;
                p.Address1 = W.Address1 ?? p.Address1;
                p.Address2 = W.Address2 ?? p.Address2;
                p.City = W.City ?? p.City;
                p.State = W.State ?? p.State;
                p.Zip = W.Zip ?? p.Zip;
                p.Gender = W.Gender ?? p.Gender;
                p.Bdate = W.Birthdate ?? p.Bdate;
                Write(rows);
            }
            ErrorReason = string.Empty;
            return true;
        }

        public override bool PerformUpdateAppointmentWriteback(CRMUpdateAppointmentWritebackModel W, out string ErrorReason)
        {
            lock (fileLock)
            {
                var rows = Read<CRMAppointment>();
                var a = rows.FirstOrDefault(r => r.CRMAppointmentID == W.AppointmentId);
                if (a == null)
                {
                    ErrorReason = "Appointment '" + W.AppointmentId + "' not found.";
                    return false;
                }
                if (W.PatientId != null && !PatientExists(W.PatientId, out ErrorReason)) return false;
                DateTime start = a.AppointmentDateTime;
                a.AppointmentDateTime = (W.AppointmentDate ?? start).Date.AddHours(W.TimeHour ?? start.Hour).AddMinutes(W.TimeMin ?? start.Minute);
                a.CRMPatientId = W.PatientId ?? a.CRMPatientId;
                a.ProviderID = W.ProviderId ?? a.ProviderID;
                a.Operatory = W.OperatoryId ?? a.Operatory;
                a.AppointmentLength = W.AppointmentLength ?? a.AppointmentLength;
                a.AppointmentNote = W.AppointmentReason ?? a.AppointmentNote;
                a.AppointmentType = W.AppointmentType ?? a.AppointmentType;
                a.Status = W.AppointmentStatus ?? a.Status;
                Write(rows);
            }
            ErrorReason = string.Empty;
            return true;
        }

        public override List<CRMOperatory> GetOperatory() => Read<CRMOperatory>();
        public override List<CRMDefinition> GetDefinitions() => Read<CRMDefinition>();

        // The document file is copied into the Documents folder of the data path and listed in CRMPatientDocument.json.
        public override bool PerformDocumentWriteback(CRMDocumentWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            createdEntityID = string.Empty;
            if (!PatientExists(W.PatientId, out ErrorReason)) return false;
            if (!File.Exists(W.SourceFilePath))
            {
                ErrorReason = "Document file '" + W.SourceFilePath + "' not found.";
                return false;
            }
            var doc = new CRMPatientDocument
            {
                PatientId = W.PatientId, DocumentType = "Form", Description = W.formName ?? string.Empty, PracticeId = W.LocationId ?? string.Empty,
                FileSize = new FileInfo(W.SourceFilePath).Length, CreatedDate = DateTime.Now, ModifiedDate = DateTime.Now
            };
            Directory.CreateDirectory(Path.Combine(config.CRMDataPath, "Documents"));
            createdEntityID = Add(doc, d => d.PMSDocumentId, (d, id) => { d.PMSDocumentId = id; d.FileName = id + "_" + Path.GetFileName(W.SourceFilePath); });
            File.Copy(W.SourceFilePath, Path.Combine(config.CRMDataPath, "Documents", doc.FileName), true);
            return true;
        }

        public override bool PerformNotesWriteback(CRMNotesWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            createdEntityID = string.Empty;
            if (!PatientExists(W.PatientId, out ErrorReason)) return false;
            var note = new CRMNote
            {
                PatientID = W.PatientId, AppointmentID = W.AppointmentId, NoteType = W.NoteType ?? W.NoteTypeId, NoteText = W.NoteText,
                NoteDate = (W.DateCreated ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss"), PracticeID = W.CRMPracticeId
            };
            lock (fileLock)
            {
                var rows = Read<CRMNote>();
                rows.Add(note);
                Write(rows);
            }
            createdEntityID = note.GetRowHash(); // notes carry no id of their own
            return true;
        }

        public override bool PerformTreatmentPlanWriteback(CRMTreatmentPlanWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            createdEntityID = string.Empty;
            if (!PatientExists(W.PatientId, out ErrorReason)) return false;
            createdEntityID = Add(new CRMTreatmentPlan
            {
                PatientId = W.PatientId, Plandate = W.TreatmentPlanDate ?? DateTime.Now, ProviderId = W.ProviderId, Amount = (double)(W.Amount ?? 0),
                Practiceid = W.CRMPracticeId, TransactionCode = W.ProcedureCode, ToothNo = Tooth(W.ToothNumberStart, W.ToothNumberEnd), Note = W.Surface,
                Description = Read<CRMProcedureCode>().FirstOrDefault(c => c.ProcedureCode == W.ProcedureCode)?.Description,
                EntryDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Status = "Planned"
            }, t => t.TreatmentPlanId, (t, id) => t.TreatmentPlanId = id);
            return true;
        }

        public override bool PerformProcedureWriteback(CRMProcedureWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            createdEntityID = string.Empty;
            if (!PatientExists(W.PatientId, out ErrorReason)) return false;
            createdEntityID = Add(new CRMTransaction
            {
                PatientId = W.PatientId, TransactionDate = W.ProcedureDate ?? DateTime.Now, ProviderId = W.ProviderId, Amount = (double)(W.Amount ?? 0),
                Practiceid = W.CRMPracticeId, Type = "Procedure", TransactionCode = W.ProcedureCode, ToothNo = Tooth(W.ToothNumberStart, W.ToothNumberEnd),
                Note = W.Surface, Description = Read<CRMProcedureCode>().FirstOrDefault(c => c.ProcedureCode == W.ProcedureCode)?.Description,
                EntryDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            }, t => t.TransactionId, (t, id) => t.TransactionId = id);
            return true;
        }

        // Answers "SELECT * | col, ... FROM <entity> [WHERE col = 'value']" over the entity's JSON file.
        public override DataTable GetQueryResult(string query)
        {
            var m = Regex.Match(query ?? string.Empty, @"^\s*SELECT\s+(.+?)\s+FROM\s+\[?(\w+)\]?(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*;?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                throw new NotSupportedException("The PMS answers only SELECT <columns> FROM <table> [WHERE <column> = <value>].");
            string path = FilePath(m.Groups[2].Value);
            JArray rows;
            lock (fileLock)
                rows = File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
            var table = new DataTable(m.Groups[2].Value);
            var columns = m.Groups[1].Value.Trim() == "*"
                ? rows.OfType<JObject>().SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().ToList()
                : m.Groups[1].Value.Split(',').Select(c => c.Trim().Trim('[', ']')).ToList();
            columns.ForEach(c => table.Columns.Add(c));
            foreach (JObject row in rows.OfType<JObject>())
            {
                if (m.Groups[3].Success && !string.Equals((string)row[m.Groups[3].Value], m.Groups[4].Value, StringComparison.OrdinalIgnoreCase))
                    continue;
                table.Rows.Add(columns.Select(c => row[c] == null || row[c].Type == JTokenType.Null ? (object)DBNull.Value : row[c].ToString()).ToArray());
            }
            return table;
        }

        // Each tooth's per-site readings are taken three at a time: the first three the buccal, the next three the lingual surface.
        public override bool PerformPerioChartWriteback(CRMPerioChartWritebackModel W, out string ErrorReason, out string createdEntityID)
        {
            createdEntityID = string.Empty;
            if (!PatientExists(W.PatientId, out ErrorReason)) return false;
            string[] teeth = CRMPerioChartWritebackModel.SplitTeeth(W.ToothNumber) ?? new string[0];
            if (teeth.Length == 0)
            {
                ErrorReason = "The perio chart lists no teeth.";
                return false;
            }
            string[] depth = CRMPerioChartWritebackModel.SplitSites(W.PocketDepth), margin = CRMPerioChartWritebackModel.SplitSites(W.GingivalMargin),
                mgj = CRMPerioChartWritebackModel.SplitSites(W.MucogingivalJunction), bleed = CRMPerioChartWritebackModel.SplitSites(W.Bleed),
                supp = CRMPerioChartWritebackModel.SplitSites(W.Suppuration), mobility = CRMPerioChartWritebackModel.SplitTeeth(W.Mobility),
                plaque = CRMPerioChartWritebackModel.SplitTeeth(W.Plaque), bone = CRMPerioChartWritebackModel.SplitTeeth(W.BoneLoss),
                furcation = CRMPerioChartWritebackModel.SplitTeeth(W.Furcation), calculus = CRMPerioChartWritebackModel.SplitTeeth(W.Calculus);
            int sites = Math.Max(1, (depth?.Length ?? 0) / teeth.Length);
            string At(string[] values, int i) => values != null && i < values.Length ? values[i] : null;
            createdEntityID = Guid.NewGuid().ToString("N");
            lock (fileLock)
            {
                var rows = Read<CRMPerioChart>();
                for (int t = 0; t < teeth.Length; t++)
                    for (int s = 0; s < sites; s += 3)
                    {
                        int i = t * sites + s;
                        rows.Add(new CRMPerioChart
                        {
                            PatientId = W.PatientId, PracticeId = W.CRMPracticeId, ProviderId = W.ProviderId, ChartDate = W.ChartDate, ExamSessionId = createdEntityID,
                            ToothNumber = teeth[t], Surface = s == 0 ? "B" : "L",
                            ProbeDepth1 = At(depth, i), ProbeDepth2 = At(depth, i + 1), ProbeDepth3 = At(depth, i + 2),
                            GingivalMarginReading1 = At(margin, i), GingivalMarginReading2 = At(margin, i + 1), GingivalMarginReading3 = At(margin, i + 2),
                            MgjReading1 = At(mgj, i), MgjReading2 = At(mgj, i + 1), MgjReading3 = At(mgj, i + 2),
                            BleedingFlag1 = At(bleed, i), BleedingFlag2 = At(bleed, i + 1), BleedingFlag3 = At(bleed, i + 2),
                            SuppurationFlag1 = At(supp, i), SuppurationFlag2 = At(supp, i + 1), SuppurationFlag3 = At(supp, i + 2),
                            MobilityGrade = At(mobility, t), PlaqueLevel = At(plaque, t), BoneLossGrade = At(bone, t),
                            FurcationBuccal = At(furcation, t), CalculusLevel = At(calculus, t)
                        });
                    }
                Write(rows);
            }
            return true;
        }

        public override List<CRMNote> GetNotes() => Read<CRMNote>();

        // Document files live in the Documents folder of the data path.
        public override List<CRMPatientDocument> GetPatientDocumentsForPatient(string patientId, int sinceDays = -1095) =>
            Read<CRMPatientDocument>().Where(d => d.PatientId == patientId && d.ModifiedDate >= DateTime.Now.AddDays(sinceDays))
                .Select(d => { d.FilePath = Path.Combine(config.CRMDataPath, "Documents", d.FileName); return d; }).ToList();

        public override List<string> GetPatientIdsWithModifiedDocuments(int sinceDays) =>
            Read<CRMPatientDocument>().Where(d => d.ModifiedDate >= DateTime.Now.AddDays(sinceDays)).Select(d => d.PatientId).Distinct().ToList();

        public override List<CRMVeterinaryPatient> GetVeterinaryPatients() => Read<CRMVeterinaryPatient>();

        public override List<CRMPerioChart> GetPerioCharts(DateTime modifiedSince) => Read<CRMPerioChart>().Where(p => p.ChartDate >= modifiedSince).ToList();
    }
}
