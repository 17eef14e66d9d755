using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using BusinessLogic;
using DataModels;
using DataModels.CRMModels;
using DataModels.Interface;
using DataModels.LocalDB;
using DataModels.SysaRioModel;
using LiteDB;
using Newtonsoft.Json;
using Xunit;

// Library jobs against the API stand-in (STUB_DATA_DIR), signed in as LoginForm leaves it.
public class CloudApiTests
{
    const string Biz = "B-CLOUD", Loc = "L-CLOUD", Key = "K-CLOUD";
    static readonly string Data = Environment.GetEnvironmentVariable("STUB_DATA_DIR");
    readonly string pms = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    readonly LightDBManager db = new LightDBManager();
    readonly IntegrationManager manager;

    public CloudApiTests()
    {
        var user = new { UserName = "ann", Password = "pw", BusinessID = Biz, BusinessName = "Smile", LocationID = Loc, LocationName = "Main", APIKey = Key, isAccountLocked = false };
        File.WriteAllText(Path.Combine(Data, "users.json"), JsonConvert.SerializeObject(new object[] { user, new { UserName = "bob", Password = "pw", BusinessID = Biz, LocationID = Loc, APIKey = "K-BOB", isAccountLocked = true } }));
        SettingsData.crmBirdgeHeaderList.Clear();
        SettingsData.crmBirdgeHeaderList.AddRange(new Dictionary<string, string> { ["app_key"] = Key, ["location_id"] = Loc, ["bussiness_id"] = Biz, ["hardwareId"] = "HW" });
        SettingsData.sysaRioBusiness = new Business { BusinessID = Biz, BusinessName = "Smile" };
        SettingsData.crmBirdgeLocation = new Location { LocationID = Loc, BusinessID = Biz, APIKey = Key };
        var business = new SavedBusinessModel { business = SettingsData.sysaRioBusiness, location = SettingsData.crmBirdgeLocation };
        var config = new SavedConfigurationModel { CRMName = "OpenDental", CRMDataPath = pms };
        new SettingsData().SaveConfiguration(config, new SavedScheduleModel(), business);
        AdapterRegistry.RegisterFromAssembly(typeof(StandInPms.StandInPmsAdapter).Assembly);
        manager = new IntegrationManager(config, business);
    }

    static string Drop(string kind, object item)
    {
        string id = Guid.NewGuid().ToString("N"), dir = Directory.CreateDirectory(Path.Combine(Data, kind, Biz, Loc)).FullName;
        File.WriteAllText(Path.Combine(dir, id + ".json"), JsonConvert.SerializeObject(item));
        return id;
    }

    List<T> Pms<T>() => JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(Path.Combine(pms, typeof(T).Name + ".json")));

    static int Logged(string name) { string f = Path.Combine(Data, "status", name + ".jsonl"); return File.Exists(f) ? File.ReadAllLines(f).Length : 0; }

    [Fact]
    public void Auth_AnswersUsersBusinessLocationAndKey_RefusesWrongPassword_ReportsLock()
    {
        var api = new CloudAPIHandler();
        var ok = api.Auth(new AuthRequest { ApiKey = "ann", LocationId = "pw" });
        Assert.True(ok.isAuthenticated);
        Assert.Equal(new[] { Biz, Loc, Key }, new[] { ok.Business.BusinessID, ok.location.LocationID, ok.ApiKey });
        Assert.False(api.Auth(new AuthRequest { ApiKey = "ann", LocationId = "nope" }).isAuthenticated);
        Assert.True(api.Auth(new AuthRequest { ApiKey = "bob", LocationId = "pw" }).isAccountLocked);
    }

    [Fact]
    public void RegisterConnector_GivesSqsUrl_SameHardwareAgainNeedsOverride()
    {
        var api = new CloudAPIHandler();
        var details = new CRMIntegratorDetails { IntegratorID = Guid.NewGuid().ToString(), BusinessID = Biz, LocationID = Loc, CRMName = "OpenDental" };
        Assert.Contains("DataUploadQueue.fifo", api.RegisterConnector(details, out string error));
        Assert.Equal("", error);
        Assert.Equal("", api.RegisterConnector(details, out error));
        Assert.Contains("already exists", error);
        details.IsOverRider = true;
        Assert.NotEmpty(api.RegisterConnector(details, out error));
        Assert.Equal("", error);
    }

    [Fact]
    public void APIHandler_ReadsUtf8_ReportsUnansweredAndFailedCalls()
    {
        var api = new APIHandler();
        var headers = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("BusinessId", Biz), new KeyValuePair<string, string>("ApiKey", Key) };
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Data, "healthcheck", Biz, "commands")).FullName, "c1.json"), "{\"Command\":\"Café\"}");
        Assert.Contains("Café", api.GetAPIResponse(IntegrationConstant.SysaRioAPIURL + "/healthcheck/commands", headers, out HttpStatusCode code));
        api.GetAPIResponse("http://127.0.0.1:1/", headers, out code);
        Assert.NotEqual(HttpStatusCode.OK, code);
        Assert.False(api.PostAPIResponse(IntegrationConstant.SysaRioAPIURL + "/NoSuch", new { }, headers, out code, out _));
    }

    [Fact]
    public void Writebacks_RunThroughAdapter_AreAcknowledgedRecordedAndRunOnce()
    {
        var api = new CloudAPIHandler();
        string id = Drop("writebacks", new { WriteBackType = "Patient", WritebackCommand = JsonConvert.SerializeObject(new CRMNewPatientWritebackModel { FirstName = "Ann", LastName = "Lee" }) });
        var patient = Assert.Single(api.GetPendingWriteBackCommands(Biz, Loc), w => w.WritebackID == id);
        Assert.True(manager.PerformCloudWriteback(patient, out string error), error);
        Assert.Equal("1", Assert.Single(Pms<CRMPatient>(), p => p.LastName == "Lee").CRMPatientId);
        Assert.DoesNotContain(api.GetPendingWriteBackCommands(Biz, Loc), w => w.WritebackID == id);
        Assert.True(db.IsWriteBackIdExistInDatabase(id, out bool done) && done);
        manager.PerformCloudWriteback(patient, out error);
        Assert.Equal("Writeback already completed.", error);
        Assert.Single(Pms<CRMPatient>());

        id = Drop("writebacks", new { WriteBackType = "Appointment", WritebackCommand = JsonConvert.SerializeObject(new CRMNewApointmentWritebackModel { PatientId = "1", AppointmentDate = DateTime.Today, TimeHour = 9 }) });
        Assert.True(manager.PerformCloudWriteback(api.GetPendingWriteBackCommands(Biz, Loc).Single(w => w.WritebackID == id), out error), error);
        Assert.Equal(DateTime.Today.AddHours(9), Assert.Single(Pms<CRMAppointment>()).AppointmentDateTime);

        id = Drop("writebacks", new { WriteBackType = "Payment", WritebackCommand = "not json" });
        Assert.False(manager.PerformCloudWriteback(api.GetPendingWriteBackCommands(Biz, Loc).Single(w => w.WritebackID == id), out error));
        Assert.DoesNotContain(api.GetPendingWriteBackCommands(Biz, Loc), w => w.WritebackID == id);
    }

    [Fact]
    public void CloudCommands_ListedUntilStatusPosted()
    {
        var api = new CloudAPIHandler();
        string id = Drop("cloudcommands", new { CommandType = "RunQuery", CommandPayload = "{}" });
        Assert.Equal("RunQuery", api.GetPendingCloudCommands(Biz, Loc).Single(c => c.CommandID == id).CommandType);
        Assert.True(api.UpdateCloudCommandStatus(new CommandStatusUpdateRequest { CommandId = id, CommandStatus = true }, out string error), error);
        Assert.DoesNotContain(api.GetPendingCloudCommands(Biz, Loc), c => c.CommandID == id);
    }

    [Fact]
    public void Schedule_UpdateKeepsLastRun_UpdateLastRunTimeReachesServer()
    {
        var lastRun = new DateTime(2025, 1, 2, 3, 4, 5);
        db.SaveScheduleSettings(new SavedScheduleModel { LastRunTime = lastRun }, out _);
        Assert.True(manager.UpdateScheduleConfiguration(new SavedScheduleModel { isFriday = true, FrequencyHourSetting = 3 }));
        var saved = db.LoadScheduleSettings(out _);
        Assert.True(saved.isFriday && saved.FrequencyHourSetting == 3 && saved.LastRunTime == lastRun);
        int before = Logged("UpdateLocationDataRefreshTime");
        manager.UpdateLastRunTime();
        Assert.True(db.LoadScheduleSettings(out _).LastRunTime > DateTime.Now.AddMinutes(-1));
        Assert.Equal(before + 1, Logged("UpdateLocationDataRefreshTime"));
    }

    [Fact]
    public void GetQueryResult_AnswersFromAdapter()
    {
        File.WriteAllText(Path.Combine(pms, "CRMPatient.json"), JsonConvert.SerializeObject(new[] { new CRMPatient { CRMPatientId = "7", FirstName = "Ann" } }));
        Assert.Equal("Ann", manager.GetQueryResult("SELECT FirstName FROM CRMPatient WHERE CRMPatientId = '7'").Rows[0][0]);
    }

    [Fact]
    public void GetSafeConfig_FetchesKeyPairOnceAndStoresIt()
    {
        string cs = (string)typeof(LightDBManager).GetField("connectionString", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        using (var lite = new LiteDatabase(cs)) lite.GetCollection("serverconfig").DeleteAll();
        File.WriteAllText(Path.Combine(Data, "aws.json"), "{\"AccessKeyId\":\"AKID1\",\"SecretAccessKey\":\"secret1\"}");
        var (id, secret) = db.GetSafeConfig();
        Assert.Equal(new[] { "AKID1", "secret1" }, new[] { new NetworkCredential("", id).Password, new NetworkCredential("", secret).Password });
        File.WriteAllText(Path.Combine(Data, "aws.json"), "{\"AccessKeyId\":\"AKID2\",\"SecretAccessKey\":\"secret2\"}");
        Assert.Equal("AKID1", new NetworkCredential("", db.GetSafeConfig().accessKeyId).Password);
    }

    [Fact]
    public void CheckUpdates_NoneWhenCurrent_SeesNewerVersion()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Data, "updates")).FullName, dll = typeof(JsonConvert).Assembly.Location;
        File.Copy(dll, Path.Combine(dir, "Newtonsoft.Json.dll"), true);
        Assert.False(new LiveUpdateHelper(false).CheckUpdates(out var files));
        File.WriteAllText(Path.Combine(dir, "updateinfo.json"), "[{\"BinaryName\":\"Newtonsoft.Json.dll\",\"Version\":\"99.0.0.0\"}]");
        Assert.True(new LiveUpdateHelper(false).CheckUpdates(out files));
        Assert.Equal(new[] { "Newtonsoft.Json.dll" }, files);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void RuntimeLoader_RefusedByLicenceServer()
    {
        Assert.False(RuntimeLoader.LoadAsync(IntegrationConstant.SysaRioAPIURL, Biz, Key, Loc, "HW").Result);
        Assert.Equal("Integrations key endpoint returned no key.", RuntimeLoader.LastError);
    }
}
