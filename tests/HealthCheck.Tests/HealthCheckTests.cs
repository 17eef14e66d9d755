using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DataModels.CRMModels;
using DataModels.LocalDB;
using DataModels.SysaRioModel;
using Newtonsoft.Json;
using Xunit;

// Needs the stand-in server of tests/run.sh (port 5080, data folder in STUB_DATA_DIR).
public class HealthCheckTests
{
    // Hidden literals of Types.cs, as they are: the default mode, the NoOpCheck switch, the pass status.
    const string Default = "\b-3<66", NoOp = "\x01?$\x03", Pass = "1)*)";
    static readonly string Url = WebApiClient.ApiBaseUrl, Biz = Guid.NewGuid().ToString("N");
    static readonly LightDBManager Db = new LightDBManager();

    static object Call(string name, params object[] args) => typeof(HealthCheckProgram).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    // Runs the check of type T as Run creates it, on the context Run builds from the saved settings.
    static bool Passes<T>(Action<CommandContext> change = null)
    {
        CommandContext context = (CommandContext)Call("BuildContext", Default, null);
        change?.Invoke(context);
        return ((List<CommandHandlerBase>)Call("CreateChecks", Default)).OfType<T>().Cast<CommandHandlerBase>().Single().Run(context).Status == Pass;
    }

    static void SaveBusiness(Business business) => Db.SaveSavedBusinessModel(new SavedBusinessModel() { business = business, location = new Location() { LocationID = "L1", APIKey = "K1" } }, out _);

    static void DropCommand(string id, string command)
    {
        string dir = Path.Combine(Environment.GetEnvironmentVariable("STUB_DATA_DIR"), "healthcheck", Biz, "commands");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, id + ".json"), JsonConvert.SerializeObject(new { CommandID = id, Command = command }));
    }

    [Fact]
    public void LocalBusinessCheckNeedsSavedBusiness()
    {
        SaveBusiness(new Business());
        Assert.False(Passes<LocalBusinessCheck>());
        SaveBusiness(new Business() { BusinessID = Biz });
        Assert.True(Passes<LocalBusinessCheck>());
    }

    [Fact]
    public void EndpointCheckNeedsServer()
    {
        Assert.True(Passes<EndpointHealthCheck>());
        WebApiClient.ApiBaseUrl = "http://127.0.0.1:1/";
        try { Assert.False(Passes<EndpointHealthCheck>()); }
        finally { WebApiClient.ApiBaseUrl = Url; }
    }

    [Fact]
    public void CrmPathCheckNeedsSavedPath()
    {
        Db.SaveCRMSettings(new SavedConfigurationModel() { CRMName = "Stub", CRMDataPath = "/data" }, out _);
        Assert.True(Passes<CrmPathSetter>());
        Db.SaveCRMSettings(new SavedConfigurationModel() { CRMName = "Stub" }, out _);
        Assert.False(Passes<CrmPathSetter>());
    }

    [Fact]
    public void RestartOnlyAfterFailedStart()
    {
        Assert.True(Passes<ServiceRestartCheck>());
        // There is no service manager here, so the restart itself fails.
        Assert.False(Passes<ServiceRestartCheck>(c => c.ServiceStartFailed = true));
    }

    [Fact]
    public async Task RemoteCommandsAreListedUntilAcknowledged()
    {
        DropCommand("c1", "restart");
        Assert.Contains(await RemoteCommandClient.FetchCommandsAsync(Url, Biz, "L1", "K1"), c => c.CommandID == "c1" && c.Command == "restart");
        Assert.True(await RemoteCommandClient.AcknowledgeCommandAsync(Url, Biz, "L1", "K1", "c1", false, "detail"));
        Assert.DoesNotContain(await RemoteCommandClient.FetchCommandsAsync(Url, Biz, "L1", "K1"), c => c.CommandID == "c1");
        Assert.False(await RemoteCommandClient.AcknowledgeCommandAsync(Url, Biz, "L1", "K1", "unknown", true, ""));
    }

    [Fact]
    public async Task ReportIsRecorded()
    {
        Assert.True(await WebApiClient.PostJsonAsync(new HealthReport(), Biz, "K1", "L1"));
        Assert.Single(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("STUB_DATA_DIR"), "healthcheck", Biz, "reports")));
    }

    static string RunUntilFormatError(params string[] args)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { Assert.Throws<FormatException>(() => HealthCheckProgram.Run(args)); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    // Run prints its mode, runs the first check and then stops at the hidden format string (Types.cs:285).
    [Fact]
    public void NoOpSwitchWinsOverCommandOption()
    {
        Assert.Contains("0,( -'37\x7f'4<4><5%\x68" + "c9", RunUntilFormatError(NoOp, "8+)", "c9"));
    }

    [Fact]
    public void MatchingRemoteCommandNarrowsRun()
    {
        SaveBusiness(new Business() { BusinessID = Biz });
        DropCommand("c2", NoOp);
        string output = RunUntilFormatError();
        Assert.Contains("4,23==\x01?$\x03?;\x01'+ 3\x7f$$\x071=3\a$<\a-20+$<7\x1f\x7f*&%< <\x13", output);
    }
}
