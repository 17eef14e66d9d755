using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataModels;
using DataModels.LocalDB;
using Utility;
using Xunit;

// Drives the program's own forms on a UI thread of their own. The program's message boxes would
// block: a timer on that thread records the text of each one and answers it.
public class LoginFormTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory, Data = Environment.GetEnvironmentVariable("STUB_DATA_DIR");
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    readonly List<string> boxes = new List<string>();
    DialogResult answer = DialogResult.OK;
    Action<Form> onForm = f => { };
    Func<string, bool> exitsAfter = text => false;

    public LoginFormTests()
    {
        File.Delete(Path.Combine(Bin, "SysaRioSettings.ini"));
        File.Delete(Path.Combine(Bin, "Settings.db"));
        File.WriteAllText(Path.Combine(Data, "users.json"), "[" + User("ann", "B1") + "," + User("bob", "B2") + "," + User("cat", "B1") + "]");
    }

    static string User(string name, string biz) =>
        $"{{\"UserName\":\"{name}\",\"Password\":\"pw-{name}\",\"BusinessID\":\"{biz}\",\"BusinessName\":\"Clinic {biz}\",\"LocationID\":\"L-{biz}\",\"LocationName\":\"Main\",\"APIKey\":\"key-{name}\"}}";
    static T F<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);
    static string Jp(int id) => (string)typeof(LoginForm).Assembly.GetType("ResourceStrings").GetMethod("jp").Invoke(null, new object[] { id });
    static void Main() => typeof(LoginForm).Assembly.EntryPoint.Invoke(null, null);

    void Ui(Action body)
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
            var timers = new List<System.Windows.Forms.Timer>();
            EventHandler tick = null;
            Action start = () => { timers.Add(new System.Windows.Forms.Timer { Interval = 100 }); timers.Last().Tick += tick; timers.Last().Start(); };
            tick = (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name != "MessageBoxForm") onForm(f);
                    else if (seen.Add(f))
                    {
                        boxes.Add((string)f.GetType().GetField("msgbox_text", Any).GetValue(f));
                        f.DialogResult = answer;
                        // Where the program would end the process after this message, end this thread
                        // instead. Mono fires a timer no more once its tick has thrown: a new one goes on.
                        if (exitsAfter(boxes.Last())) { start(); Thread.CurrentThread.Abort(); }
                    }
            };
            start();
            try { body(); }
            catch (ThreadAbortException) { Thread.ResetAbort(); }
            catch (Exception ex) { error = ex; }
            // Mono can leave that abort pending past the program's handlers: it must not cut the cleanup short.
            try { Thread.ResetAbort(); } catch (ThreadStateException) { }
            timers.ForEach(t => t.Dispose());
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
        for (DateTime end = DateTime.Now.AddSeconds(60); !done(); Thread.Sleep(20))
        {
            Assert.True(DateTime.Now < end, "timed out");
            Application.DoEvents();
        }
    }

    void Click(LoginForm form)
    {
        int n = boxes.Count;
        F<Button>(form, "btnConnect").PerformClick();
        Until(() => boxes.Count > n);
    }

    LoginForm Connect(string user, string password, bool remember = false)
    {
        var form = new LoginForm();
        form.Show();
        F<TextBox>(form, "txtbxUsername").Text = user;
        F<TextBox>(form, "txtbxPassword").Text = password;
        F<CheckBox>(form, "chkbxRememberMeInfo").Checked = remember;
        Click(form);
        return form;
    }

    [Fact]
    public void Start_OpensSignInWindowWithBrandingFromItsFile()
    {
        string dir = Path.Combine(Bin, Jp(1185619042)), title = null;
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, Jp(1185619059)), "{\"AppName\":\"Smile Sync\"}");
        typeof(AppBranding).GetField("settings", Any).SetValue(null, null);
        onForm = f => { if (f is LoginForm) { title = f.Text; f.Close(); } };
        try { Ui(Main); }
        finally { Directory.Delete(dir, true); typeof(AppBranding).GetField("settings", Any).SetValue(null, null); }
        Assert.Equal("Smile Sync Login", title);
    }

    [Fact]
    public void SecondStart_WhileOneRuns_AsksWhatToDo()
    {
        answer = DialogResult.Cancel;
        bool second = false;
        onForm = f => { if (f is LoginForm && !second) { second = true; f.BeginInvoke(new Action(() => { Main(); f.Close(); })); } };
        Ui(Main);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.Equal(new[] { Jp(1185620502) }, boxes);
    }

    [Fact]
    public void Connect_EmptyUserNameOrPassword_RefusedBeforeAnyRequest()
    {
        Ui(() =>
        {
            var form = new LoginForm();
            form.Show();
            F<Button>(form, "btnConnect").PerformClick();
            F<TextBox>(form, "txtbxUsername").Text = "ann";
            F<Button>(form, "btnConnect").PerformClick();
        });
        Assert.Equal(new[] { "Please enter your username or email.", "Please enter your password." }, boxes);
    }

    [Fact]
    public void Connect_WrongPassword_RefusedByServer_LockedAfterFiveFailures()
    {
        Ui(() =>
        {
            var form = Connect("cat", "wrong");
            for (int i = 0; i < 5; i++) Click(form);
        });
        Assert.Equal("Invalid username or password. Please try again. 4 attempt(s) remaining.", boxes[0]);
        Assert.StartsWith("Invalid credentials. Try again after ", boxes[4]);
        Assert.Equal("Account temporarily locked. Please try again at " + boxes[4].Substring(37), boxes[5]);
    }

    [Fact]
    public void Connect_RightPassword_SavesBusinessAndRemembersSignIn()
    {
        Ui(() =>
        {
            Connect("ann", "pw-ann", true).Close();
            var next = new LoginForm();
            next.Show();
            Assert.Equal("ann", F<TextBox>(next, "txtbxUsername").Text);
            Assert.Equal("pw-ann", F<TextBox>(next, "txtbxPassword").Text);
        });
        var saved = new LightDBManager().LoadSavedBusinessModel(out _);
        Assert.Equal("B1", saved.business.BusinessID);
        Assert.Equal("L-B1", saved.location.LocationID);
        var ini = new INIHelper();
        Assert.Equal("ann", StringHelper.DecryptString(ini.IniReadValue("config", "appkeyEnc")));
        Assert.NotEqual("pw-ann", ini.IniReadValue("config", "passEnc"));
    }

    [Fact]
    public void Connect_AuthAnswersNoDetailsAfterSignInThatFailedLater_CountedAsFailure()
    {
        string url = BusinessLogic.IntegrationConstant.SysaRioAPIURL;
        Ui(() =>
        {
            var form = Connect("ann", "pw-ann");
            F<TextBox>(form, "txtbxPassword").Text = "wrong";
            // The stand-in's licence endpoint answers the sign-in without auth details.
            BusinessLogic.IntegrationConstant.SysaRioAPIURL = url + "/GetIntegrationsKey";
            try { Click(form); }
            finally { BusinessLogic.IntegrationConstant.SysaRioAPIURL = url; }
        });
        Assert.Equal("Invalid username or password. Please try again. 4 attempt(s) remaining.", boxes[1]);
    }

    [Fact]
    public void Connect_OtherBusinessThanEarlierSignIn_RefusedAsMismatch()
    {
        exitsAfter = text => text.StartsWith("Business ID mismatch");
        Ui(() =>
        {
            Connect("ann", "pw-ann").Close();
            Connect("bob", "pw-bob");
        });
        Assert.StartsWith("Business ID mismatch is detected. The business ID B1 ", boxes[1]);
    }

    [Fact]
    public void Connect_RuntimeKeyRefusedByLicenceServer_StaysOnSignInWindow()
    {
        Ui(() =>
        {
            var form = Connect("ann", "pw-ann");
            Assert.True(form.Visible && form.Enabled && F<Button>(form, "btnConnect").Text == "CONNECT");
        });
        Assert.Equal("Something went wrong with the program. Please contact " + SettingsData.AppSupportEmail + " with this error message: Integrations key endpoint returned no key.", boxes.Single());
        Assert.Contains("\"businessId\":\"B1\"", File.ReadAllText(Path.Combine(Data, "status", "GetIntegrationsKey.jsonl")));
    }

    // Starts the sign-in window, whose daily check offers the server's update, presses the update
    // dialog's button once it is up, and waits until the dialog has closed and done() holds.
    // Tells whether the dialog ran on the sign-in window's thread.
    bool AnswerDailyUpdateCheck(string button, Func<bool> done)
    {
        bool offered = false, onSignInThread = false;
        onForm = f =>
        {
            if (f is UpdateNotifierForm && !offered && f.IsHandleCreated)
            {
                offered = true;
                onSignInThread = !f.InvokeRequired;
                f.BeginInvoke(new Action(() => f.GetType().GetMethod(button, Any).Invoke(f, new object[] { null, EventArgs.Empty })));
            }
        };
        Ui(() => { new LoginForm().Show(); Until(() => offered && !Application.OpenForms.OfType<UpdateNotifierForm>().Any() && done()); });
        return onSignInThread;
    }

    [Fact]
    public void DailyUpdateCheck_OffersUpdateOfServer_LaterWritesNextCheckTime()
    {
        string update = Path.Combine(Data, "updates", "ReleaseNotes.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(update));
        File.WriteAllText(update, "1.0.1");
        answer = DialogResult.Yes;
        try { Assert.True(AnswerDailyUpdateCheck("LaterButton_Click", () => true)); }
        finally { File.Delete(update); }
        Assert.Equal(new[] { Jp(1185633626) }, boxes);
        Assert.NotEmpty(new INIHelper().IniReadValue(Jp(1185617329), Jp(1185617056)));
    }

    [Fact]
    public void DailyUpdateCheck_UpdateNow_InstallerShippedWithTheUpdateCopiesItBesideTheProgram()
    {
        string dir = Path.Combine(Data, "updates"), notes = Path.Combine(dir, "ReleaseNotes.txt"), installer = Path.Combine(dir, "InstallUpdate.exe");
        Directory.CreateDirectory(dir);
        File.WriteAllText(notes, "1.0.2");
        File.Copy(Path.Combine(Bin, "../../../../../stubs/InstallUpdate/bin/Debug/net48/InstallUpdate.exe"), installer, true);
        string installed = Path.Combine(Bin, "ReleaseNotes.txt");
        try { AnswerDailyUpdateCheck("UpdateButton_Click", () => File.Exists(installed)); }
        finally { File.Delete(notes); File.Delete(installer); }
        Assert.Equal("1.0.2", File.ReadAllText(installed));
        File.Delete(installed);
    }
}
