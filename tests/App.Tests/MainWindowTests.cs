using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataModels.Interface;
using DataModels;
using DataModels.CRMModels;
using DataModels.LocalDB;
using DataModels.SysaRioModel;
using Xunit;

// Opens the main window behind sign-in (what sign-in sets, stand-in PMS registered) on a UI thread of
// its own; a timer there records and answers message boxes and hands every other dialog to onForm.
public class MainWindowTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory, Stub = Environment.GetEnvironmentVariable("STUB_DATA_DIR");
    static readonly string Pms = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mw_" + Guid.NewGuid().ToString("N"))).FullName;
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    readonly List<string> boxes = new List<string>();
    DialogResult answer = DialogResult.OK;
    Action<Form> onForm = f => { };

    static MainWindowTests() => AdapterRegistry.RegisterFromAssembly(typeof(StandInPms.StandInPmsAdapter).Assembly);

    public MainWindowTests()
    {
        foreach (string db in Directory.GetFiles(Bin, "Settings*.db")) File.Delete(db);
        File.Delete(Path.Combine(Bin, "SysaRioSettings.ini"));
        File.WriteAllText(Path.Combine(Stub, "users.json"), "[{\"UserName\":\"mw\",\"BusinessID\":\"B1\",\"LocationID\":\"L1\",\"APIKey\":\"key-mw\"}]");
        File.WriteAllText(Path.Combine(Stub, "aws.json"), "{\"AccessKeyId\":\"testing\",\"SecretAccessKey\":\"testing\"}");
        SettingsData.sysaRioBusiness = new Business { BusinessID = "B1", BusinessName = "Smile" };
        SettingsData.crmBirdgeUser = new User { UserID = "U1", BusinessID = "B1" };
        SettingsData.crmBirdgeLocation = new Location { LocationID = "L1", BusinessID = "B1" };
        SettingsData.crmBirdgeHeaderList = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("app_key", "key-mw") };
    }

    static void Save(string path = null, SavedScheduleModel schedule = null, string tables = "") =>
        new SettingsData().SaveConfiguration(new SavedConfigurationModel { CRMName = "OpenDental", CRMVersion = "1.0", CRMDataPath = path ?? Pms, DeltaSyncTables = tables, SyncWindows = new SyncWindowSettings { AppointmentDeltaMonths = 3 } },
            schedule ?? new SavedScheduleModel(), new SavedBusinessModel { business = SettingsData.sysaRioBusiness, user = SettingsData.crmBirdgeUser, location = SettingsData.crmBirdgeLocation });
    static T F<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
    static void Click(Control c) => typeof(Control).GetMethod("OnClick", Any).Invoke(c, new object[] { EventArgs.Empty });

    void Ui(Action<MainWindow> body)
    {
        Exception error = null;
        var seen = new HashSet<Form>();
        var thread = new Thread(() =>
        {
            // Mono's WindowsFormsSynchronizationContext posts through one static control, made on the first UI thread: this thread's for now.
            var post = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            object before = post.GetValue(null);
            var marshal = new Control();
            marshal.CreateControl();
            post.SetValue(null, marshal);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f is MainWindow || !f.IsHandleCreated || !seen.Add(f)) { }
                    else if (f.GetType().Name != "MessageBoxForm") f.BeginInvoke(new Action(() => onForm(f)));
                    else
                    {
                        boxes.Add((string)f.GetType().GetField("msgbox_text", Any).GetValue(f));
                        f.DialogResult = answer;
                    }
            };
            timer.Start();
            try
            {
                var w = new MainWindow();
                w.Show();
                body(w);
            }
            catch (Exception ex) { error = ex; }
            timer.Dispose();
            post.SetValue(null, before);
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (error != null) throw error;
    }

    static void Until(Func<bool> done)
    {
        for (DateTime end = DateTime.Now.AddSeconds(90); !done(); Thread.Sleep(20))
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
        }
    }

    void Box(Action act)
    {
        int n = boxes.Count;
        act();
        Until(() => boxes.Count > n);
    }

    [Fact]
    public void Load_FillsSavedSettings_FirstStartOpensEmpty()
    {
        Ui(w => Assert.Equal("", w.cmbCRMName.Text));
        Save(schedule: new SavedScheduleModel { isMonday = true, FrequencyHourSetting = 2, StartTime = DateTime.Today.AddHours(8) });
        new LightDBManager().SaveDocumentSyncSettings(new SavedDocumentSyncModel { IsDocumentSyncEnabled = true }, out _);
        Ui(w =>
        {
            Assert.Equal(new[] { "OpenDental", "1.0", Pms, "2" }, new[] { w.cmbCRMName.Text, w.cmbCRMVersion.Text, w.txtCRMDataPath.Text, w.cmbDelayHours.Text });
            Assert.True(F<CheckBox>(w, "ckMonday").Checked && F<CheckBox>(w, "ckbEnableDocumentSync").Checked);
            Assert.Equal(8, F<DateTimePicker>(w, "txtStartAt").Value.Hour);
        });
    }

    [Fact]
    public void ChoosingPms_ShowsItsDataPathFields_BrowseFillsPath()
    {
        onForm = f => { F<FolderBrowserDialog>(Application.OpenForms.OfType<MainWindow>().Single(), "folderBrowserDialog1").SelectedPath = Pms; f.DialogResult = DialogResult.OK; };
        Ui(w =>
        {
            w.cmbCRMName.Text = "OpenDental";
            w.cmbCRMVersion.Text = "1.0";
            Assert.True(w.txtCRMDataPath.Visible && F<PictureBox>(w, "btnBrowseFolder").Visible && !w.txtDBName.Visible && !w.txtPMSDBUser.Visible);
            Click(F<PictureBox>(w, "btnBrowseFolder"));
            Assert.Equal(Pms, w.txtCRMDataPath.Text);
        });
    }

    [Fact]
    public void EditSyncTables_ShowsSavedSelection_OkSavesTablesAndWindows_DeltaSyncHonoursThem()
    {
        Save(tables: "appointment,note");
        bool shown = false;
        onForm = f =>
        {
            var picks = F<Dictionary<string, CheckBox>>(f, "_entitySelectionControls");
            shown = picks.Where(p => p.Value.Checked).Select(p => p.Key).SequenceEqual(new[] { "appointment", "note" }) && F<Dictionary<string, NumericUpDown>>(f, "_deltaMonthControls")["appointment"].Value == 3;
            picks["note"].Checked = false;
            F<Dictionary<string, NumericUpDown>>(f, "_deltaMonthControls")["appointment"].Value = 2;
            F<Button>(f, "okButton").PerformClick();
        };
        Ui(w => Box(() => Click(F<Label>(w, "lblEditSyncTables"))));
        Assert.True(shown);
        Assert.Equal("Sync data items saved: appointment", boxes.Single());
        var saved = new LightDBManager().LoadCRMSettings(out _);
        Assert.Equal("appointment", saved.DeltaSyncTables);
        Assert.Equal(2, saved.SyncWindows.AppointmentDeltaMonths);
        // A delta sync then reads only appointments, 2 months back.
        File.WriteAllText(Path.Combine(Pms, "CRMPatient.json"), "[{\"CRMPatientId\":\"1\",\"FirstName\":\"Ann\"}]");
        File.WriteAllText(Path.Combine(Pms, "CRMAppointment.json"), Newtonsoft.Json.JsonConvert.SerializeObject(new[] { -45, -120 }.Select(d => new CRMAppointment { CRMAppointmentID = "A" + -d, CRMPatientId = "1", AppointmentDateTime = DateTime.Now.AddDays(d) })));
        var db = new LightDBManager();
        var (key, secret) = db.GetSafeConfig();
        new BusinessLogic.IntegrationManager(saved, db.LoadSavedBusinessModel(out _)).PerformSync(BusinessLogic.IntegrationManager.SyncType.Delta, false, key, secret, null, null, default, true);
        Assert.Equal("A45", Assert.Single(db.GetAllAppointments(out _)).CRMAppointmentID);
        Assert.Empty(db.GetContacts(out _));
    }

    [Fact]
    public void DocumentSyncCheckbox_SavesSetting()
    {
        Ui(w => F<CheckBox>(w, "ckbEnableDocumentSync").Checked = true);
        Assert.True(new LightDBManager().LoadDocumentSyncSettings(out _).IsDocumentSyncEnabled);
    }

    [Fact]
    public void Register_TestsConnection_SavesQueue_OverridesExisting_KeepsLastRunAndWindows()
    {
        DateTime lastRun = new DateTime(2024, 5, 6, 7, 8, 9);
        Save(Path.Combine(Pms, "missing"), new SavedScheduleModel { LastRunTime = lastRun });
        answer = DialogResult.Yes;
        Ui(w =>
        {
            Box(() => F<Button>(w, "registerButton").PerformClick());
            w.txtCRMDataPath.Text = Pms;
            SettingsData.crmBirdgeHeaderList[0] = new KeyValuePair<string, string>("app_key", "wrong");
            Box(() => F<Button>(w, "registerButton").PerformClick());
            SettingsData.crmBirdgeHeaderList[0] = new KeyValuePair<string, string>("app_key", "key-mw");
            Box(() => F<Button>(w, "registerButton").PerformClick());
            Box(() => F<Button>(w, "registerButton").PerformClick());
        });
        Assert.Equal("Could not connect to OpenDental. Connection failed: PMS data path '" + Path.Combine(Pms, "missing") + "' does not exist.", boxes[0]);
        Assert.Equal("Error while validating and saving the connection: Invalid API key.", boxes[1]);
        Assert.Equal("The connection was registered successfully.", boxes[2]);
        Assert.Equal("A connection for OpenDental is already registered on another machine. Do you want to move it to this machine?", boxes[3]);
        Assert.Equal(5, boxes.Count);
        var db = new LightDBManager();
        Assert.Equal("https://sqs.us-east-2.amazonaws.com/000000000000/DataUploadQueue.fifo", db.LoadSavedCRMIntegratorDetails(out _).SQSURL);
        Assert.Equal(lastRun, db.LoadScheduleSettings(out _).LastRunTime);
        Assert.Equal(3, db.LoadCRMSettings(out _).SyncWindows.AppointmentDeltaMonths);
    }

    [Fact]
    public void SyncNow_RunsFullSyncWithAnimation_UploadsLogs_SecondClickCancels()
    {
        Save();
        File.WriteAllText(Path.Combine(Pms, "CRMPatient.json"), "[{\"CRMPatientId\":\"1\",\"FirstName\":\"Ann\",\"LastName\":\"Doe\"}]");
        string logs = new WebClient().DownloadString("http://127.0.0.1:5000/crmdatalogs"), animated = null;
        Ui(w =>
        {
            var sync = F<Button>(w, "syncButton");
            sync.TextChanged += (s, e) => animated = animated ?? (sync.Text.StartsWith("Syncing") ? sync.Text : null);
            Box(() => sync.PerformClick());
            Box(() => { sync.PerformClick(); sync.PerformClick(); });
        });
        Assert.Equal("Syncing. (click to cancel)", animated);
        Assert.Equal(new[] { "Sync completed successfully.", "Sync was cancelled." }, boxes);
        Assert.NotEqual(logs, new WebClient().DownloadString("http://127.0.0.1:5000/crmdatalogs"));
    }

    [Fact]
    public void CheckForUpdates_FindsServersUpdate_InstallsIt()
    {
        Save();
        string update = Path.Combine(Stub, "updates", "Tool.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(update));
        File.WriteAllText(update, "new tool");
        answer = DialogResult.Yes;
        string got = null;
        try { Ui(w => { Box(() => F<Button>(w, "checkUpdatesButton").PerformClick()); Until(() => boxes.Count > 1); got = File.ReadAllText(Path.Combine(Bin, "Updates", "Tool.txt")); }); }
        finally { File.Delete(update); }
        Assert.Equal("Updates were installed successfully.", boxes[1]);
        Assert.Equal("new tool", got);
    }

    [Fact]
    public void XraySettings_EditsAndSavesThroughLocalStore()
    {
        onForm = f => { F<TextBox>(f, "txtXrayName").Text = "StandInXray"; F<Button>(f, "btnSave").PerformClick(); };
        Ui(w => F<Button>(w, "btnXraySettings").PerformClick());
        Assert.Equal("StandInXray", new LightDBManager().LoadXrayCRMSettings(out _).XrayName);
    }

    [Fact]
    public void Close_EndsWindowAndItsTimer()
    {
        Ui(w =>
        {
            F<Button>(w, "CloseButton").PerformClick();
            Assert.True(w.IsDisposed);
            Assert.False(F<System.Timers.Timer>(w, "serviceMonitorTimer").Enabled);
        });
    }
}
