using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.S3;
using Amazon.SQS;
using Amazon.SQS.Model;
using BusinessLogic;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;
using DataModels.LocalDB;
using DataModels.SysaRioModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// Signs in as the licence check would have left it, with a stand-in PMS whose data folder each test fills.
public class SyncTests
{
    static readonly string Data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pms_" + Guid.NewGuid().ToString("N"))).FullName;
    static readonly AmazonSQSClient Sqs = new AmazonSQSClient(Amazon.RegionEndpoint.USEast2);
    // Under an endpoint override the SDK signs for us-east-1, where moto then keeps the queue the code names.
    static readonly string Queue = Sqs.CreateQueue(new CreateQueueRequest("DataUploadQueue.fifo") { Attributes = { ["FifoQueue"] = "true" } }).QueueUrl;
    static SavedConfigurationModel Config(string path = null) => new SavedConfigurationModel { CRMName = "OpenDental", CRMDataPath = path ?? Data };

    static SyncTests()
    {
        AdapterRegistry.RegisterFromAssembly(typeof(StandInPms.StandInPmsAdapter).Assembly);
        string stub = Environment.GetEnvironmentVariable("STUB_DATA_DIR"), users = Path.Combine(stub, "users.json");
        File.WriteAllText(Path.Combine(stub, "aws.json"), "{\"AccessKeyId\":\"testing\",\"SecretAccessKey\":\"testing\"}");
        var list = File.Exists(users) ? JArray.Parse(File.ReadAllText(users)) : new JArray();
        list.Add(JObject.FromObject(new { UserName = "sync", BusinessID = "B1", LocationID = "L1" }));
        File.WriteAllText(users, list.ToString());
        SettingsData.sysaRioBusiness = new Business { BusinessID = "B1", BusinessName = "Smile" };
        SettingsData.crmBirdgeUser = new User { UserID = "U1", BusinessID = "B1" };
        SettingsData.crmBirdgeLocation = new Location { LocationID = "L1", BusinessID = "B1" };
        var business = new SavedBusinessModel { business = SettingsData.sysaRioBusiness, user = SettingsData.crmBirdgeUser, location = SettingsData.crmBirdgeLocation };
        new SettingsData().SaveConfiguration(Config(), new SavedScheduleModel(), business);
    }

    static void Put<T>(IEnumerable<T> rows) => File.WriteAllText(Path.Combine(Data, typeof(T).Name + ".json"), JsonConvert.SerializeObject(rows));

    static List<CRMUploadModel> Drain()
    {
        var got = new List<CRMUploadModel>();
        for (List<Message> batch; (batch = Sqs.ReceiveMessage(new ReceiveMessageRequest(Queue) { MaxNumberOfMessages = 10 }).Messages).Count > 0;)
            foreach (var m in batch)
            {
                got.Add(JsonConvert.DeserializeObject<CRMUploadModel>(m.Body));
                Sqs.DeleteMessage(Queue, m.ReceiptHandle);
            }
        return got;
    }

    // As MainWindow.PerformSyncOperation: keys from the local store, a fresh IntegrationManager per run.
    static List<CRMUploadModel> Sync(IntegrationManager.SyncType type, bool clean = false, CancellationToken token = default)
    {
        Drain();
        var db = new LightDBManager();
        var (key, secret) = db.GetSafeConfig();
        new IntegrationManager(Config(), db.LoadSavedBusinessModel(out _)).PerformSync(type, clean, key, secret, null, null, token, true);
        return Drain();
    }

    // Lines of today's app log that hold the text.
    static int Logged(string text)
    {
        string log = Path.Combine(Path.GetDirectoryName(typeof(IntegrationManager).Assembly.Location), "Logs", "app_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        if (!File.Exists(log)) return 0;
        using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd().Split('\n').Count(l => l.Contains(text));
    }

    // One "Table:Action" per record; bulk messages carry RecordCount records.
    static string Sent(List<CRMUploadModel> msgs) => string.Join(" ", msgs.SelectMany(m => Enumerable.Repeat(m.TableName + ":" + m.Action, m.RecordCount)).OrderBy(s => s));

    static void SmallPractice()
    {
        DateTime now = DateTime.Now;
        Put(new[] { new CRMPractice { CRMPracticeID = "1", PracticeName = "Main" } });
        Put(new[] { new CRMProvider { ProviderID = "D1", ProviderLastName = "Lee" }, new CRMProvider { ProviderID = "D2", ProviderLastName = "Kim" } });
        Put(Enumerable.Range(1, 3).Select(i => new CRMPatient { CRMPatientId = i.ToString(), FirstName = "P" + i, LastName = "Doe" }));
        Put(new[] { new CRMAppointment { CRMAppointmentID = "A1", CRMPatientId = "1", AppointmentDateTime = now.AddDays(3) }, new CRMAppointment { CRMAppointmentID = "A2", CRMPatientId = "2", AppointmentDateTime = now.AddDays(-3) } });
        Put(new[] { new CRMTransaction { TransactionId = "T1", PatientId = "1", TransactionDate = now.AddDays(-2), Amount = 90 }, new CRMTransaction { TransactionId = "T2", PatientId = "2", TransactionDate = now.AddDays(-1), Amount = 40 } });
        Put(new[] { new CRMTreatmentPlan { TreatmentPlanId = "TP1", PatientId = "1", Plandate = now.AddDays(-1), Amount = 300 } });
        Put(new[] { new CRMInsuranceCompany { InsuranceCompanyId = "I1", CarrierName = "Delta" } });
        Put(new[] { new CRMNote { PatientID = "1", NoteText = "Sensitive tooth", NoteDate = "2026-01-05 10:00:00" } });
        Put(new CRMStaff[0]);
    }

    [Fact]
    public void FullSync_SendsEachRecordUnderItsTableAndFillsLocalCopies_SecondRunSendsNothing()
    {
        SmallPractice();
        int plainAppointments = Logged("CRMAppointmentID\\\":\\\"A1");
        var sent = Sent(Sync(IntegrationManager.SyncType.Full, true));
        Assert.Equal("CRMAppointment:Insert CRMAppointment:Insert CRMInsurancecompany:Insert CRMNotes:Insert CRMPatient:Insert CRMPatient:Insert CRMPatient:Insert"
            + " CRMPractice:Insert CRMProvider:Insert CRMProvider:Insert CRMTransaction:Update CRMTransaction:Update CRMTreatmentPlan:Insert", sent);
        var db = new LightDBManager();
        Assert.Equal(3, db.GetContacts(out _).Count);
        Assert.Equal(2, db.GetAllAppointments(out _).Count);
        Assert.Equal(2, db.GetProviders(out _).Count);
        Assert.Equal(2, db.GetTransactions(DateTime.Now.AddYears(-1), DateTime.Now.AddYears(1), out _).Count);
        Assert.Single(db.GetTreatmentPlans(DateTime.Now.AddYears(-1), DateTime.Now.AddYears(1), out _));
        Assert.Single(db.GetInsurance(out _));
        Assert.Single(db.GetNotes(out _));
        Assert.Empty(db.GetStaff(out _));
        Assert.Equal(plainAppointments, Logged("CRMAppointmentID\\\":\\\"A1"));
        Assert.Empty(Sync(IntegrationManager.SyncType.Full));
    }

    [Fact]
    public void FullSync_AboveBulkThreshold_UploadsEncryptedZipToS3AndSendsOneMessage()
    {
        SmallPractice();
        Put(Enumerable.Range(1, 1001).Select(i => new CRMPatient { CRMPatientId = i.ToString(), FirstName = "P" + i }));
        var patients = Sync(IntegrationManager.SyncType.Full, true).Where(m => m.TableName == "CRMPatient").ToList();
        var msg = Assert.Single(patients);
        Assert.True(msg.IsBulk && msg.IsCompressed && msg.IsEncrypted);
        var s3 = new AmazonS3Client(Amazon.RegionEndpoint.USEast2);
        Assert.Contains(s3.ListObjects("sysariointegratordata").S3Objects, o => o.Key.EndsWith(msg.FileName));
    }

    [Fact]
    public void DeltaSync_SendsOnlyTheChangedAndTheDeletedRecord()
    {
        SmallPractice();
        Sync(IntegrationManager.SyncType.Full, true);
        Put(Enumerable.Range(1, 3).Select(i => new CRMPatient { CRMPatientId = i.ToString(), FirstName = i == 2 ? "Changed" : "P" + i, LastName = "Doe" }));
        Put(new[] { new CRMAppointment { CRMAppointmentID = "A1", CRMPatientId = "1", AppointmentDateTime = JsonConvert.DeserializeObject<CRMAppointment[]>(File.ReadAllText(Path.Combine(Data, "CRMAppointment.json")))[0].AppointmentDateTime } });
        var sent = Sync(IntegrationManager.SyncType.Delta);
        Assert.Equal("CRMAppointment:Delete CRMPatient:Update", Sent(sent));
        Assert.Equal("Changed", new LightDBManager().GetContacts(out _).Single(p => p.CRMPatientId == "2").FirstName);
        Assert.Single(new LightDBManager().GetAllAppointments(out _));
    }

    [Fact]
    public void CancelledSync_SendsNothing()
    {
        SmallPractice();
        Assert.Empty(Sync(IntegrationManager.SyncType.Full, true, new CancellationToken(true)));
    }

    [Fact]
    public void XrayManager_SendsNewImagesOnceThroughItsAdapter()
    {
        var got = new List<string>();
        var partner = new System.Net.HttpListener { Prefixes = { "http://127.0.0.1:5091/" } };
        partner.Start();
        new Thread(() => { try { while (true) { var c = partner.GetContext(); got.Add(new StreamReader(c.Request.InputStream).ReadToEnd()); c.Response.Close(); } } catch (Exception) { } }).Start();
        string dir = Directory.CreateDirectory(Path.Combine(Data, "xray")).FullName;
        File.WriteAllText(Path.Combine(dir, "ImageUploadDataItemList.json"), "[{\"patient_number\":\"7\",\"image_name\":\"bw.png\"}]");
        var xray = new XrayIntegrtionManager(new SavedConfigurationModelXray { XrayName = "StandInXray", PartnerURL = "http://127.0.0.1:5091/", XrayDataPath = dir }, new SavedBusinessModel());
        xray.NewDataSync(dir);
        xray.NewDataSync(dir);
        partner.Stop();
        Assert.Equal("7", JObject.Parse(Assert.Single(got))["patient_number"].ToString());
        Assert.Equal(dir, xray.GetXrayConfiguration().XrayIntegrationDataLocation);
    }

    [Fact]
    public void IsConnectionOK_FalseWithReasonForMissingDataPath_ConfigComesFromAdapter()
    {
        var missing = Path.Combine(Data, "missing");
        Assert.False(new IntegrationManager(Config(missing), new SavedBusinessModel()).IsConnectionOK(out string reason));
        Assert.Contains(missing, reason);
        var config = new IntegrationManager(Config(), new SavedBusinessModel()).GetCRMDataPathConfig();
        Assert.Equal("OpenDental", config.PMSName);
        Assert.Equal(DataPathConfigVariables.DataFolderPath, Assert.Single(config.DataPathSettings).variable);
    }
}
