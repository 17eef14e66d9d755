/*
 * Runs the sign-in step before the main window opens. A click on Connect checks the input and a
 * per-username lockout, then runs a BackgroundWorker whose DoWork authenticates on a separate
 * thread with a 30-second cap. RunWorkerCompleted, back on the form, turns the result into
 * settings, saved business and location data, runtime downloads, sync reporting, an optional
 * agreement upload dialog and finally the main window. The m_ConnectInProgress flag, guarded by
 * connectLock, marks a sign-in in progress; every exit path must clear it. A daily update check
 * runs alongside, and its dialog is held back while that flag is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

using DataModels;
using DataModels.SysaRioModel;
using DataModels.CRMModels;
using DataModels.LocalDB;
using BusinessLogic;
using AppLogger;
using Utility;

public sealed partial class LoginForm : Form
{
    private Label lblBusinessName;
    /// <summary>
    /// Set by the update-check worker and read in its completion handler; true only when
    /// LiveUpdateHelper reported an update.
    /// </summary>
    private bool m_UpdateAvailable = false;
    /// <summary>
    /// True while a Connect attempt is in progress, from the first click until a result is handled.
    /// It blocks a second click and holds back the update dialog. Every early return and catch
    /// clears it, either directly or through ResetButtonState.
    /// </summary>
    private bool m_ConnectInProgress = false;
    /// <summary>
    /// Guards every read and write of m_ConnectInProgress, because the click handler, the completion
    /// handler and the update-check completion all touch it.
    /// </summary>
    private readonly object connectLock = new object();
    private IContainer components;
    private Button btnConnect;
    private Panel pnlT;
    private CheckBox chkbxRememberMeInfo;
    private TextBox txtbxPassword;
    private TextBox txtbxUsername;
    private Label lbPasswordInfo;
    private Label lbAppKeyInfo;
    private Label label4;
    private Panel panelFooter;
    private Label labelVersion;
    private LinkLabel linkLabelEmail;
    private PictureBox picHeaderLogo;
    private Label label3;
    private Label label2;

    /// <summary>
    /// All access to this manager goes through the three wrappers below, each of which takes
    /// _dbLock first.
    /// </summary>
    private LightDBManager lightDBManager = new LightDBManager();
    private string message = String.Empty;
    /// <summary>
    /// Replaced when DoWork finishes with "ok" and cleared when the auth server gives no details,
    /// so the completion handler never tests a model left from an earlier attempt.
    /// </summary>
    private AuthDetails authmodel = new AuthDetails();
    private CloudAPIHandler cloudAPIHandler = new CloudAPIHandler();
    private INIHelper ini = new INIHelper();
    /// <summary>
    /// Business and location saved by an earlier login, read once in the constructor. It is not
    /// reloaded after the new model is saved, so later checks on it still show the state from
    /// before this login.
    /// </summary>
    private SavedBusinessModel previousBusinessModel = new SavedBusinessModel();
    /// <summary>
    /// Filled by the out parameter of CheckUpdates. It is reset to an empty list when the check
    /// throws, so the completion handler never sees stale entries from a failed run.
    /// </summary>
    private List<string> UpdateFiles = new List<string>();

    /// <summary>
    /// Static, so loads and saves through LightDBManager are serialized across every LoginForm
    /// instance in the process, not only within this one.
    /// </summary>
    private static readonly object _dbLock = new object();

    /// <summary>
    /// Cleared at the start of result handling and set only after runtime loading succeeds and the
    /// sync report call has been made. Any failure before that point leaves it false.
    /// </summary>
    public static bool syncCompleted = false;
    /// <summary>
    /// Static, so failure counts survive if the login form is closed and reopened in the same
    /// process. They are lost when the process restarts. Keys are usernames normalized by
    /// username_or_email.
    /// </summary>
    private static Dictionary<string, LoginAttempt> _attemptTracker = new Dictionary<string, LoginAttempt>();

    /// <summary>
    /// Prefers a branded header image. If there is none, it draws a gradient header with a title
    /// label instead. It then loads the saved business model so that Connect can later compare
    /// business IDs against it.
    /// </summary>
    public LoginForm()
    {
        InitializeComponent();

        string productVersion = AppBranding.GetProductVersion();
        this.labelVersion.Text = string.IsNullOrEmpty(productVersion) ? string.Empty : "Version - " + productVersion;

        Image brandedLogo = AppBranding.GetAppNameImage();
        if (brandedLogo != null)
        {
            // Disposes the designer image before replacing it so its GDI resources are released.
            this.picHeaderLogo.Image?.Dispose();
            this.picHeaderLogo.Image = brandedLogo;
            this.picHeaderLogo.SizeMode = PictureBoxSizeMode.Zoom;
        }
        else
        {
            // Only this path creates lblBusinessName, so that field stays null when a branded
            // image exists, and LoginForm_Load checks for that.
            CreateHeaderDesign();
        }

        previousBusinessModel = GetSavedBusinessModel(out message);
    }

    /// <summary>
    /// Never throws to the caller. On any exception it logs the error, puts the error text in
    /// Message and returns an empty SavedBusinessModel, so callers always get an object back.
    /// </summary>
    private SavedBusinessModel GetSavedBusinessModel(out string Message)
    {
        lock (_dbLock)
        {
            try
            {
                return lightDBManager.LoadSavedBusinessModel(out Message);
            }
            catch (Exception ex)
            {
                Message = "Error: " + ex.Message;
                FileLogger.AppendLog("", "", ObjectExtensions.ToStringOrDefault(Application.ProductName, "PointVNextWin"), ObjectExtensions.ToStringOrDefault("LogCategory.Application", string.Empty), FileLogger.EventType.Error, ObjectExtensions.ToStringOrDefault("Thread ", string.Empty) + ObjectExtensions.ToStringOrDefault(Thread.CurrentThread.Name, string.Empty) + ObjectExtensions.ToStringOrDefault(" - ", string.Empty) + Message, false, false, FileLogger.LogCategory.Application);
                return new SavedBusinessModel();
            }
        }
    }

    /// <summary>
    /// Errors are logged and returned through Message only. The caller continues the sign-in even
    /// if the save failed.
    /// </summary>
    private void SaveSavedBusinessModel(SavedBusinessModel model, out string Message)
    {
        lock (_dbLock)
        {
            try
            {
                lightDBManager.SaveSavedBusinessModel(model, out Message);
            }
            catch (Exception ex)
            {
                Message = "Error: " + ex.Message;
                FileLogger.AppendLog("", "", ObjectExtensions.ToStringOrDefault(Application.ProductName, "PointVNextWin"), ObjectExtensions.ToStringOrDefault("LogCategory.Application", string.Empty), FileLogger.EventType.Error, ObjectExtensions.ToStringOrDefault("Thread ID: ", string.Empty) + ObjectExtensions.ToStringOrDefault(Thread.CurrentThread.Name, string.Empty) + ObjectExtensions.ToStringOrDefault(" - Error in SaveSavedBusinessModel: ", string.Empty) + Message, false, false, FileLogger.LogCategory.Application);
            }
        }
    }

    /// <summary>
    /// Returns null on exception. The caller treats null the same as an agreement that was never
    /// uploaded, so a read error leads to the upload dialog.
    /// </summary>
    private BAAForm GetBAAFormTable(out string Message)
    {
        lock (_dbLock)
        {
            try
            {
                return lightDBManager.LoadBAAFormTable(out Message);
            }
            catch (Exception ex)
            {
                Message = "Error: " + ex.Message;
                FileLogger.AppendLog("", "", ObjectExtensions.ToStringOrDefault(Application.ProductName, "PointVNextWin"), ObjectExtensions.ToStringOrDefault("LogCategory.Application", string.Empty), FileLogger.EventType.Error, ObjectExtensions.ToStringOrDefault("Thread ", string.Empty) + ObjectExtensions.ToStringOrDefault(Thread.CurrentThread.Name, string.Empty) + ObjectExtensions.ToStringOrDefault(" - GetBAAFormTable error: ", string.Empty) + Message, false, false, FileLogger.LogCategory.Application);
                return null;
            }
        }
    }

    /// <summary>
    /// Builds a panel with the same bounds as picHeaderLogo and paints a horizontal gradient
    /// between the primary and dark primary brand colours on every repaint. A centred white label
    /// docked to fill the panel sits on top of it.
    /// </summary>
    private void CreateHeaderDesign()
    {
        Color gradientStart = AppBranding.GetPrimaryColor();
        Color gradientEnd = AppBranding.GetDarkPrimaryColor();

        // Create a Panel to act as the Gradient Background & Container
        Panel overlayPanel = new Panel();
        overlayPanel.Location = picHeaderLogo.Location;
        overlayPanel.Size = picHeaderLogo.Size;
        overlayPanel.BackColor = gradientStart;
        // The brush is rebuilt on each Paint using the current ClientRectangle, so the gradient
        // always covers the whole panel.
        overlayPanel.Paint += (s, e) =>
        {
            using (LinearGradientBrush brush = new LinearGradientBrush(
                overlayPanel.ClientRectangle,
                gradientStart,
                gradientEnd,
                LinearGradientMode.Horizontal))
            {
                e.Graphics.FillRectangle(brush, overlayPanel.ClientRectangle);
            }
        };

        // Create the Label for the title
        lblBusinessName = new Label();
        // A transparent background lets the gradient panel show through behind the text.
        lblBusinessName.BackColor = Color.Transparent;

        // Set text color to White
        lblBusinessName.ForeColor = Color.White;

        lblBusinessName.Font = new Font("Segoe UI", 16, FontStyle.Bold);
        lblBusinessName.TextAlign = ContentAlignment.MiddleCenter;
        lblBusinessName.AutoSize = false;
        lblBusinessName.Dock = DockStyle.Fill;
        lblBusinessName.Text = "CRM BIRDGE";

        lblBusinessName.Paint += (s, e) =>
        {
        };

        // Add Label to Panel, then Panel to Form
        overlayPanel.Controls.Add(lblBusinessName);
        this.Controls.Add(overlayPanel);

        // Without this the panel would sit behind picHeaderLogo at the same location and stay
        // hidden.
        overlayPanel.BringToFront();
    }

    /// <summary>
    /// Runs on the UI thread. Its order is: claim the in-progress flag, check the lockout, validate
    /// the fields, disable the form, then hand off to a BackgroundWorker. Each early return before
    /// the worker starts must clear m_ConnectInProgress itself.
    /// </summary>
    private void btnConnect_Click(object sender, EventArgs e)
    {
        try
        {
            // 1. Check if already connecting
            lock (connectLock)
            {
                // A second click while a sign-in is running is logged and dropped, so only one
                // worker runs at a time.
                if (m_ConnectInProgress)
                {
                    FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, "Connect button click ignored - already connecting", true, true, FileLogger.LogCategory.Application);
                    return;
                }
                m_ConnectInProgress = true;
            }

            string username = username_or_email();

            // Check rate limit
            if (IsRateLimited(username))
            {
                lock (connectLock) { m_ConnectInProgress = false; }
                // Gives the end of the 15-minute lock. For example, a lock that started at 2:00 PM
                // shows "02:15 PM" in the "hh:mm tt" format.
                DateTime retryTime = GetRetryTime(username);
                MessageBox.Show("Account temporarily locked. Please try again at " + retryTime.ToString("hh:mm tt"), SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, "Rate limit blocked login for: " + StringHelper.EncryptString(txtbxUsername.Text.Trim()), true, true, FileLogger.LogCategory.Application);
                return;
            }

            // Validation
            if (string.IsNullOrWhiteSpace(txtbxUsername.Text))
            {
                lock (connectLock) { m_ConnectInProgress = false; }
                MessageBox.Show("Please enter your username or email.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtbxUsername.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(txtbxPassword.Text))
            {
                lock (connectLock) { m_ConnectInProgress = false; }
                MessageBox.Show("Please enter your password.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtbxPassword.Focus();
                return;
            }

            // 2. Lock UI
            this.Enabled = false;
            btnConnect.Enabled = false;
            btnConnect.UseWaitCursor = true;
            btnConnect.Text = "Connecting...";
            // Refresh and DoEvents force "Connecting..." and the disabled state to paint before
            // the spinner and worker start.
            this.Refresh();
            btnConnect.Refresh();
            Application.DoEvents();

            ButtonSpinner.StartSpinner(btnConnect, '\uE117', 24, Color.FromArgb(33, 33, 33));
            btnConnect.Refresh();

            FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Starting background worker for SysaRio login", true, false, FileLogger.LogCategory.Application);

            // 3. Run in background thread
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ConnectWorker_DoWork;
            worker.RunWorkerCompleted += ConnectWorker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }
        catch (Exception ex)
        {
            lock (connectLock) { m_ConnectInProgress = false; }
            this.Enabled = true; // Operational UI stays enabled for retry
            FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Login button error: " + ex.Message, true, true, FileLogger.LogCategory.Application);
            ResetButtonState();
            MessageBox.Show("An error occurred. Please try again.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Can be called from any thread. Off the UI thread it re-runs itself through Invoke. It clears
    /// the in-progress flag, re-enables the form, stops the spinner and restores the "CONNECT"
    /// text.
    /// </summary>
    private void ResetButtonState()
    {
        try
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(ResetButtonState));
                return;
            }

            lock (connectLock) { m_ConnectInProgress = false; }

            this.Enabled = true;

            ButtonSpinner.StopSpinner(btnConnect);
            btnConnect.Text = "CONNECT";
            btnConnect.Enabled = true;
            btnConnect.UseWaitCursor = false;
            this.Refresh();
            btnConnect.Refresh();
        }
        catch (Exception ex)
        {
            FileLogger.AppendLog(string.Empty, string.Empty, ObjectExtensions.ToStringOrDefault("VisitConfirmation_Login", string.Empty), ObjectExtensions.ToStringOrDefault("ResetButtonState", string.Empty), FileLogger.EventType.Error, ObjectExtensions.ToStringOrDefault("Error: ", string.Empty) + ex.Message, false, false, FileLogger.LogCategory.Application);
        }
    }

    /// <summary>
    /// Runs on the worker thread and reports only through e.Result. "No credentials",
    /// "Authentication timed out", "Error:" plus a message and "No response from auth server" are
    /// failures; "ok" means authDetails was stored in authmodel. The completion handler matches
    /// these exact strings, so renaming one breaks that handling.
    /// </summary>
    private void ConnectWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        AuthWorkState authState = new AuthWorkState();
        authState.owner = this;

        // Trimmed text is checked here, so a password of only spaces also ends as "No
        // credentials". The completion handler then just resets the button without a message.
        if (string.IsNullOrEmpty(txtbxUsername.Text.Trim()) || string.IsNullOrEmpty(txtbxPassword.Text.Trim()))
        {
            e.Result = "No credentials";
            return;
        }

        authState.machineId = HardWareInfo.GetUUID();

        FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Authenticating user: " + StringHelper.EncryptString(txtbxUsername.Text.Trim()) + " with Hardware ID: " + authState.machineId, true, true, FileLogger.LogCategory.Application);

        // The handler reads these fields after Join to decide the result, so they start in the "no
        // result" state.
        authState.authenticated = false;
        authState.authDetails = null;
        authState.error = null;

        // Run on new thread with hard timeout so UI never freezes
        Thread authThread = new Thread(new ThreadStart(authState.Authenticate));

        authThread.IsBackground = true;
        authThread.Start();

        // Wait max 30 seconds — if no response, give user a clean error
        bool completed = authThread.Join(30000);

        // Join returns false when the thread is still running after 30000 ms. The thread is then
        // aborted and its fields are ignored.
        if (!completed)
        {
            FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Authentication timed out after 30 seconds", true, false, FileLogger.LogCategory.Application);
            try
            {
                // Thread.Abort is available on .NET Framework. Any exception it raises here is
                // swallowed so the timeout result is still reported.
                authThread.Abort();
            }
            catch
            {
            }

            e.Result = "Authentication timed out";
            return;
        }

        if (authState.error != null)
        {
            FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Authentication threw exception: " + authState.error.Message, true, false, FileLogger.LogCategory.Application);
            // Results from this path start with "Error:". The completion handler strips the first
            // six characters, which are exactly that prefix. For example, "Error:Timeout" leaves
            // "Timeout" for the log.
            e.Result = ObjectExtensions.ToStringOrDefault("Error:", string.Empty) + authState.error.Message;
            return;
        }

        // A thread that finished without an exception but did not authenticate, or produced no
        // details, is reported as no response rather than as a failure.
        if (!authState.authenticated || authState.authDetails == null)
        {
            FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Authentication result is null", true, false, FileLogger.LogCategory.Application);
            authmodel = null;
            e.Result = "No response from auth server";
            return;
        }

        authmodel = authState.authDetails;
        FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, string.Format("Authentication result - Success: {0}", authmodel?.isAuthenticated ?? false), true, false, FileLogger.LogCategory.Application);
        e.Result = "ok";
    }

    /// <summary>
    /// Runs on the UI thread after DoWork. Three special results reset the form. Every other
    /// result, including "No response from auth server", falls through to the test on authmodel.
    /// That test either continues the sign-in or records a failed attempt toward the lockout.
    /// </summary>
    private void ConnectWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            // Handle non-success results from DoWork
            if (e.Result != null)
            {
                string result = ObjectExtensions.ToStringOrDefault(e.Result, string.Empty);

                if (result == "Authentication timed out")
                {
                    lock (connectLock) { m_ConnectInProgress = false; }
                    this.Enabled = true;
                    // The form is re-enabled before ResetButtonState so the message box below has
                    // an active owner window.
                    ResetButtonState();
                    MessageBox.Show("Login timed out. Please check your internet connection\nand try again.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (result.StartsWith(ObjectExtensions.ToStringOrDefault("Error:", string.Empty)))
                {
                    lock (connectLock) { m_ConnectInProgress = false; }
                    this.Enabled = true;
                    ResetButtonState();
                    string errorDetail = result.Substring(6);
                    FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Error, ObjectExtensions.ToStringOrDefault("DoWork error: ", string.Empty) + errorDetail, true, false, FileLogger.LogCategory.Application);
                    // Only the fixed text is shown; the error detail goes to the log line above.
                    MessageBox.Show("Login failed: ", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (result == "No credentials")
                {
                    lock (connectLock) { m_ConnectInProgress = false; }
                    this.Enabled = true;
                    ResetButtonState();
                    return;
                }
            }

            syncCompleted = false;
            string username = username_or_email();
            FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Processing authentication result", true, false, FileLogger.LogCategory.Application);

            if (authmodel != null && authmodel.isAuthenticated)
            {
                // A successful sign-in clears the failure count for this normalized username, even
                // if the account then turns out to be locked.
                ResetRateLimit(username);

                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Login successful for username: " + StringHelper.EncryptString(txtbxUsername.Text.Trim()), true, true, FileLogger.LogCategory.Application);

                if (authmodel.isAccountLocked)
                {
                    lock (connectLock) { m_ConnectInProgress = false; }
                    this.Enabled = true;
                    ResetButtonState();
                    MessageBox.Show("Your account appears to be locked. Please contact " + SettingsData.AppSupportEmail, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, "Account locked for user: " + StringHelper.EncryptString(txtbxUsername.Text.Trim()), true, true, FileLogger.LogCategory.Application);
                    // Environment.Exit ends the process, so the return after it is not reached in
                    // practice.
                    Environment.Exit(0);
                    return;
                }

                btnConnect.Text = "LOADING...";
                btnConnect.Refresh();

                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Checking Saved Business Model", true, false, FileLogger.LogCategory.Application);
                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Saving Remember Me details", true, false, FileLogger.LogCategory.Application);

                try
                {
                    // Convert.ToString(bool) writes "True" or "False". LoginForm_Load compares
                    // this value in lowercase against "true".
                    ini.IniWriteValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("loginRemember", string.Empty), ObjectExtensions.ToStringOrDefault(Convert.ToString(chkbxRememberMeInfo.Checked), string.Empty));
                    // When Remember Me is unchecked, both stored credentials are blanked so they
                    // are not filled in on the next start.
                    if (chkbxRememberMeInfo.Checked)
                    {
                        ini.IniWriteValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("appkeyEnc", string.Empty), StringHelper.EncryptString(txtbxUsername.Text));
                        ini.IniWriteValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("passEnc", string.Empty), StringHelper.EncryptString(txtbxPassword.Text));
                    }
                    else
                    {
                        ini.IniWriteValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("appkeyEnc", string.Empty), string.Empty);
                        ini.IniWriteValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("passEnc", string.Empty), string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Error saving login preferences: " + ex.Message, true, true, FileLogger.LogCategory.Application);
                }

                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Remember Me details saved", true, false, FileLogger.LogCategory.Application);
                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Checking Business ID Mismatch", true, false, FileLogger.LogCategory.Application);

                // The comparison runs only when an earlier login saved both a business ID and a
                // location ID. On a first login the check is skipped. IDs are compared in
                // lowercase, so "ABC" and "abc" match.
                if ((ObjectExtensions.ToStringOrDefault(previousBusinessModel.business.BusinessID, string.Empty) != string.Empty) && (ObjectExtensions.ToStringOrDefault(previousBusinessModel.location.LocationID, string.Empty) != string.Empty))
                {
                    if (ObjectExtensions.ToStringOrDefault(authmodel.BusinessId, string.Empty).ToLower() != ObjectExtensions.ToStringOrDefault(previousBusinessModel.business.BusinessID, string.Empty).ToLower())
                    {
                        lock (connectLock) { m_ConnectInProgress = false; }
                        this.Enabled = true;
                        ResetButtonState();
                        MessageBox.Show("Business ID mismatch is detected. The business ID " + previousBusinessModel.business.BusinessID + " received for the account didn't match with the business ID - " + previousBusinessModel.business.BusinessName + ". Please contact " + SettingsData.AppSupportEmail, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        // A mismatch ends the process, so the new business data is never saved
                        // over the stored one.
                        Environment.Exit(0);
                    }
                }

                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Populating Header and Configurations", true, false, FileLogger.LogCategory.Application);
                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Saving Connect (Login) Details", true, false, FileLogger.LogCategory.Application);

                // Cleared first so repeated sign-ins in one process do not stack duplicate
                // headers. The four key/value pairs are rebuilt from the new auth result.
                SettingsData.crmBirdgeHeaderList.Clear();
                SettingsData.crmBirdgeHeaderList.Add(new KeyValuePair<string, string>("app_key", authmodel.ApiKey));
                SettingsData.crmBirdgeHeaderList.Add(new KeyValuePair<string, string>("location_id", authmodel.location.LocationID));
                SettingsData.crmBirdgeHeaderList.Add(new KeyValuePair<string, string>("bussiness_id", authmodel.Business.BusinessID));
                SettingsData.crmBirdgeHeaderList.Add(new KeyValuePair<string, string>("hardwareId", HardWareInfo.GetUUID()));

                SettingsData.sysaRioBusiness = authmodel.Business;
                SettingsData.sysaRioLocation = authmodel.location;
                SettingsData.isBeta = authmodel.isBetaAccount;

                try
                {
                    // Failures here are swallowed. The beta flag is already set in SettingsData
                    // for this session; only the value read at the next start is affected.
                    ini.IniWriteValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("IsBetaAccount", string.Empty), Convert.ToString(authmodel.isBetaAccount));
                }
                catch
                {
                }

                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Populating Location Details", true, false, FileLogger.LogCategory.Application);
                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Checking Location ID", true, false, FileLogger.LogCategory.Application);

                // A missing location ID ends the process before anything is saved or downloaded.
                if (authmodel.location.LocationID != null)
                {
                    SettingsData.crmBirdgeLocation = SettingsData.sysaRioLocation;
                }
                else
                {
                    FileLogger.AppendLog(authmodel.LocationId, authmodel.LocationId, ObjectExtensions.ToStringOrDefault("VisitConfirmation_Login", string.Empty), MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Location ID is NULL", true, true, FileLogger.LogCategory.Application);
                    lock (connectLock) { m_ConnectInProgress = false; }
                    this.Enabled = true;
                    ResetButtonState();
                    MessageBox.Show("Location ID is not found. Please contact " + SettingsData.AppSupportEmail, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Environment.Exit(0);
                }

                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, "btnConnect_Click", FileLogger.EventType.Info, "Saving Login token, user details, business details and location details", true, false, FileLogger.LogCategory.Application);

                FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Ensuring API Key is set", true, false, FileLogger.LogCategory.Application);

                // Copies the account-level key into the location when the location has none, so
                // the saved model carries a usable key.
                if (authmodel.location != null && string.IsNullOrEmpty(authmodel.location.APIKey))
                {
                    authmodel.location.APIKey = authmodel.ApiKey;
                }

                SavedBusinessModel model = new SavedBusinessModel
                {
                    business = authmodel.Business,
                    location = authmodel.location
                };
                SaveSavedBusinessModel(model, out message);

                FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Data saved successfully", true, false, FileLogger.LogCategory.Application);

                FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Making RuntimeLoader Download Call (Enc Key + QuarivanSchedulerService.exe)", true, false, FileLogger.LogCategory.Application);

                // GetAwaiter().GetResult() blocks the UI thread until the runtime download
                // finishes. The form stays disabled and unpainted during that time.
                var runtimeTask = RuntimeLoader.LoadAsync(
                    IntegrationConstant.SysaRioAPIURL,
                    authmodel.Business.BusinessID,
                    authmodel.ApiKey,
                    authmodel.location?.LocationID,
                    HardWareInfo.GetUUID()
                ).GetAwaiter();

                // On failure the user stays on the login form with RuntimeLoader.LastError shown.
                // Business and location data have already been saved by this point.
                if (!runtimeTask.GetResult())
                {
                    FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "VisitConfirmation files missing: " + RuntimeLoader.LastError, true, true, FileLogger.LogCategory.Application);

                    lock (connectLock) { m_ConnectInProgress = false; }
                    this.Enabled = true;
                    ResetButtonState();
                    MessageBox.Show("Something went wrong with the program. Please contact " + SettingsData.AppSupportEmail + " with this error message: " + RuntimeLoader.LastError, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "RuntimeLoader Download Call Completed Successfully (Enc Key + QuarivanSchedulerService.exe)", true, false, FileLogger.LogCategory.Application);

                // previousBusinessModel still holds what was loaded in the constructor, so an empty saved API key
                // marks this as the first login on this machine. The first login goes to
                // SendAuthInBackground and later ones to ReportAuthInBackground.
                if (string.IsNullOrEmpty(previousBusinessModel?.location?.APIKey))
                {
                    FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Scheduling for Once-A-Day update since this is first login - Call", true, false, FileLogger.LogCategory.Application);
                    SysaRioReporter.SendAuthInBackground(authmodel, null);
                }
                else
                {
                    FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Scheduling for Once-A-Day update since this is already logged in once - Call", true, false, FileLogger.LogCategory.Application);
                    SysaRioReporter.ReportAuthInBackground(authmodel, null);
                }

                syncCompleted = true;

                FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Updates Consumed", true, false, FileLogger.LogCategory.Application);

                FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Load BAAForm & Show", true, false, FileLogger.LogCategory.Application);

                try
                {
                    BAAForm baaform = GetBAAFormTable(out message);
                    FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Form Loaded Successfully", true, false, FileLogger.LogCategory.Application);

                    // A null table, from a read error or a missing row, is handled the same way as
                    // an agreement that was never uploaded.
                    if ((baaform == null) || (!baaform.IsBAAUploaded))
                    {
                        FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Showing Form Fill, since there is no BAA Data", true, false, FileLogger.LogCategory.Application);

                        // The form is re-enabled so it can act as the owner of the modal upload
                        // dialog.
                        this.Enabled = true;
                        btnConnect.Text = "LOADING...";
                        btnConnect.Refresh();

                        BaaUploadForm baaLogin = new BaaUploadForm(authmodel);
                        try
                        {
                            // Any result other than OK, including closing the dialog, returns the
                            // user to the login form with the button reset, and the main window is
                            // not opened.
                            if (baaLogin.ShowDialog(this) != DialogResult.OK)
                            {
                                FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, "Form Close Detected", true, true, FileLogger.LogCategory.Application);
                                lock (connectLock) { m_ConnectInProgress = false; }
                                ResetButtonState();
                                return;
                            }
                        }
                        finally
                        {
                            // Disposed in finally so the dialog is released on both the cancel
                            // path and the continue path.
                            baaLogin.Dispose();
                        }

                        FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Showing Application Details", true, false, FileLogger.LogCategory.Application);
                        GoToApplication();
                    }
                    else
                    {
                        FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "BAA Data is already present, opening directly", true, false, FileLogger.LogCategory.Application);
                        GoToApplication();
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.AppendLog(authmodel.BusinessId, authmodel.LocationId, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "ERROR IN LOAD BAA FORM: " + ex.Message, true, true, FileLogger.LogCategory.Application);
                    lock (connectLock) { m_ConnectInProgress = false; }
                    this.Enabled = true;
                    ResetButtonState();
                    MessageBox.Show("Error loading form. Please Contact customer support.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                lock (connectLock) { m_ConnectInProgress = false; }
                this.Enabled = true;
                // The count is incremented first and then read back. For example, the third
                // failure gives fails = 3 and the message shows "2 attempt(s) remaining". At 5 the
                // lock starts and the retry time is shown instead.
                RecordFailedAttempt(username);
                int fails = GetFailedAttempts(username);
                FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Warning, string.Format("Login failed for username: {0}. Attempt #{1} of {2}", StringHelper.EncryptString(txtbxUsername.Text.Trim()), fails, 5), true, true, FileLogger.LogCategory.Application);
                ResetButtonState();

                if (fails >= 5)
                {
                    DateTime retryTime = GetRetryTime(username);
                    MessageBox.Show("Invalid credentials. Try again after " + retryTime.ToString("hh:mm tt"), SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    int remaining = 5 - fails;
                    MessageBox.Show(string.Format("Invalid username or password. Please try again. {0} attempt(s) remaining.", remaining), SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.AppendLog(Application.ProductName, "", Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Connect button completion error: " + ex.Message + "\nStackTrace: " + ex.StackTrace, true, false, FileLogger.LogCategory.Application);
            lock (connectLock) { m_ConnectInProgress = false; }
            this.Enabled = true;
            ResetButtonState();
            MessageBox.Show("An error occurred during login. Please try again.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Applies branding and restores remembered credentials from the "config" section of the INI
    /// file. It also starts the daily update check. Branding errors fall back to fixed titles. INI
    /// errors are swallowed, leaving the fields empty.
    /// </summary>
    private void LoginForm_Load(object sender, EventArgs e)
    {
        FileLogger.AppendLog(string.Empty, string.Empty, ObjectExtensions.ToStringOrDefault("VisitConfirmation_Login", string.Empty), ObjectExtensions.ToStringOrDefault("PointVNextWinFormDemo_Load", string.Empty), FileLogger.EventType.Info, ObjectExtensions.ToStringOrDefault("QuarivanAppointment_Login - Form loading...", string.Empty), false, false, FileLogger.LogCategory.Application);

        try
        {
            string appTitle = AppBranding.GetAppName();
            Text = appTitle + " Login";

            // lblBusinessName exists only when CreateHeaderDesign ran, because no branded header
            // image was found.
            if ((lblBusinessName != null))
            {
                lblBusinessName.Text = appTitle;
            }
            Icon appIcon = AppBranding.GetAppIcon();
            if ((appIcon != null))
            {
                Icon = appIcon;
            }

            // The header picture is replaced only when there is no branded app-name image, so the
            // image set in the constructor is kept.
            if (!AppBranding.HasAppNameImage())
            {
                Image logo = AppBranding.GetAppLogo();
                if (logo != null && picHeaderLogo != null)
                {
                    this.picHeaderLogo.Image?.Dispose();
                    this.picHeaderLogo.Image = logo;
                }
            }

            if (label4 != null)
            {
                label4.Text = "Welcome! Please login to your account";
                label4.TextAlign = ContentAlignment.MiddleCenter;
            }
        }
        catch (Exception)
        {

            if ((lblBusinessName != null))
                lblBusinessName.Text = "Quarivan";

            Text = "Quarivan Login";

            if (label4 != null)
                label4.Text = "Welcome! Please login to your account";

        }

        // Started on the UI thread so the update worker's completion, which opens the dialog, runs
        // here too; the query itself runs on that worker, so form loading does not wait for it.
        CheckForUpdatesDaily();

        try
        {
            // With Remember Me stored as "true", both username and password are restored. The box
            // is re-checked only when a stored password exists; otherwise it keeps the designer
            // default, which is checked.
            if ((ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("loginRemember", string.Empty)).ToLower() == ObjectExtensions.ToStringOrDefault("true", string.Empty)))
            {
                if ((ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("appkeyEnc", string.Empty)).Length > 0))
                {
                    txtbxUsername.Text = StringHelper.DecryptString(ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("appkeyEnc", string.Empty)));
                    // A restored username is made read-only, so a remembered account cannot be
                    // edited from this form.
                    txtbxUsername.ReadOnly = true;
                }

                if (ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("passEnc", string.Empty)).Length > 0)
                {
                    txtbxPassword.Text = StringHelper.DecryptString(ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("passEnc", string.Empty)));
                    chkbxRememberMeInfo.Checked = true;
                }
            }
            else
            {
                // Without Remember Me the username is still restored if present, but the password
                // is always cleared and the box unchecked.
                if (ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("appkeyEnc", string.Empty)).Length > 0)
                {
                    txtbxUsername.Text = StringHelper.DecryptString(ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("appkeyEnc", string.Empty)));
                    txtbxUsername.ReadOnly = true;
                }

                txtbxPassword.Text = string.Empty;
                chkbxRememberMeInfo.Checked = false;
            }

            // Only the value "true", in any case, switches on beta mode and points
            // SettingsData.APIURL at the CRM bridge URL. Any other value leaves the defaults
            // unchanged.
            if (ini.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("IsBetaAccount", string.Empty)).ToLower() == ObjectExtensions.ToStringOrDefault("true", string.Empty))
            {
                SettingsData.isBeta = true;
                SettingsData.APIURL = IntegrationConstant.SysaRioAPIURL;
            }
        }
        catch
        {
        }

        FileLogger.AppendLog(string.Empty, string.Empty, ObjectExtensions.ToStringOrDefault("VisitConfirmation_Login", string.Empty), ObjectExtensions.ToStringOrDefault("PointVNextWinFormDemo_Load", string.Empty), FileLogger.EventType.Info, ObjectExtensions.ToStringOrDefault("QuarivanAppointment_Login - Form loaded successfully", string.Empty), false, false, FileLogger.LogCategory.Application);
    }

    /// <summary>
    /// Hides the login form and shows the main window modally. ShowDialog blocks until the main
    /// window closes, and then this form is closed. When called off the UI thread it re-runs itself
    /// through Invoke. The log line before the check is therefore written once per thread.
    /// </summary>
    private void GoToApplication()
    {
        try
        {
            FileLogger.AppendLog(string.Empty, string.Empty, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Opening main application", true, false, FileLogger.LogCategory.Application);

            if (InvokeRequired)
            {
                Invoke(new Action(GoToApplication));
                return;
            }

            Hide();
            FileLogger.AppendLog(string.Empty, string.Empty, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Form hidden, opening dialog", true, false, FileLogger.LogCategory.Application);

            using (MainWindow dashboard = new MainWindow())
            {
                FileLogger.AppendLog(string.Empty, string.Empty, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Dashboard form created", true, false, FileLogger.LogCategory.Application);
                dashboard.ShowDialog(this);
            }
            FileLogger.AppendLog(string.Empty, string.Empty, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Info, "Dashboard closed, closing login form", true, false, FileLogger.LogCategory.Application);
            // Reached only after the main window has closed, so closing the login form follows the
            // end of the main session.
            Close();
        }
        catch (Exception ex)
        {
            FileLogger.AppendLog(string.Empty, string.Empty, Application.ProductName, MethodBase.GetCurrentMethod().Name, FileLogger.EventType.Error, "Error opening application: " + ex.Message + "\nStackTrace: " + ex.StackTrace, true, false, FileLogger.LogCategory.Application);
            lock (connectLock) { m_ConnectInProgress = false; }
            // On error the hidden login form is shown again and reset so the user can retry.
            Show();
            this.Enabled = true;
            ResetButtonState();
            MessageBox.Show("Error opening application: " + ex.Message, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Reads "nextUpdateTime" from the INI file. A missing or unparseable value counts as now. The
    /// check runs when that date is today or earlier, and times of day are ignored. For example, a
    /// stored value for later today still triggers a check, but one for tomorrow does not.
    /// </summary>
    private void CheckForUpdatesDaily()
    {
        try
        {
            DateTime nextUpdateTime = DateTime.Now;
            INIHelper iniHelper = new INIHelper();

            if (!string.IsNullOrEmpty(iniHelper.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("nextUpdateTime", string.Empty))))
            {
                if (!DateTime.TryParse(iniHelper.IniReadValue(ObjectExtensions.ToStringOrDefault("config", string.Empty), ObjectExtensions.ToStringOrDefault("nextUpdateTime", string.Empty)), out nextUpdateTime))
                {
                    nextUpdateTime = DateTime.Now;
                }
            }

            if (nextUpdateTime.Date <= DateTime.Now.Date)
            {
                StartUpdateCheckWorker();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The update query runs on a BackgroundWorker. Its results are passed to the completion
    /// handler through m_UpdateAvailable and UpdateFiles.
    /// </summary>
    private void StartUpdateCheckWorker()
    {
        try
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += CheckforUpdateWorker_DoWork;
            worker.RunWorkerCompleted += CheckforUpdateWorker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Shows the update dialog only when an update was reported with at least one file. It is held
    /// back while a sign-in is in progress.
    /// </summary>
    private void CheckforUpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        try
        {
            if (m_UpdateAvailable && UpdateFiles != null && UpdateFiles.Count > 0)
            {
                bool connectInProgress = false;
                // The flag is copied under connectLock and the lock is released before the dialog
                // opens, so the lock is not held while ShowDialog blocks.
                lock (connectLock) { connectInProgress = m_ConnectInProgress; }
                if ((!connectInProgress))
                {
                    using (UpdateNotifierForm updater = new UpdateNotifierForm())
                    {
                        updater.ShowDialog(this);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.AppendLog(string.Empty, string.Empty, ObjectExtensions.ToStringOrDefault("PointVNextWinFormDemo", string.Empty), ObjectExtensions.ToStringOrDefault("üppCheckForUpdate_Completed", string.Empty), FileLogger.EventType.Error, ObjectExtensions.ToStringOrDefault("Error: ", string.Empty) + ex.Message, false, false, FileLogger.LogCategory.Application);
        }
    }

    /// <summary>
    /// CheckUpdates returns whether an update exists and fills UpdateFiles through its out
    /// parameter. On any exception both are set to "no update".
    /// </summary>
    private void CheckforUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            FileLogger.AppendLog(string.Empty, string.Empty, ObjectExtensions.ToStringOrDefault("PointVNextWinFormDemo", string.Empty), ObjectExtensions.ToStringOrDefault("üppCheckForUpdate_DoWork", string.Empty), FileLogger.EventType.Info, ObjectExtensions.ToStringOrDefault("Checking for update", string.Empty), false, false, FileLogger.LogCategory.Application);
            LiveUpdateHelper updater = new LiveUpdateHelper(true);
            m_UpdateAvailable = updater.CheckUpdates(out UpdateFiles);
            FileLogger.AppendLog(string.Empty, string.Empty, ObjectExtensions.ToStringOrDefault("PointVNextWinFormDemo", string.Empty), ObjectExtensions.ToStringOrDefault("üppCheckForUpdate_DoWork", string.Empty), FileLogger.EventType.Info, string.Format("Update Result => {0}, Files: {1}", m_UpdateAvailable, UpdateFiles?.Count ?? 0), false, false, FileLogger.LogCategory.Application);
        }
        catch (Exception ex)
        {
            FileLogger.AppendLog(string.Empty, string.Empty, ObjectExtensions.ToStringOrDefault("PointVNextWinFormDemo", string.Empty), ObjectExtensions.ToStringOrDefault("üppCheckForUpdate_DoWork", string.Empty), FileLogger.EventType.Error, ObjectExtensions.ToStringOrDefault("Error: ", string.Empty) + ex.Message, false, false, FileLogger.LogCategory.Application);
            m_UpdateAvailable = false;
            UpdateFiles = new List<string>();
        }
    }

    /// <summary>
    /// Opens the contact URL through the shell. If that throws, for example with no handler
    /// registered for the URL, it shows the support email in a message instead.
    /// </summary>
    private void linkLabelEmail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        string contactUrl = AppBranding.GetContactUrl();
        string supportEmail = AppBranding.GetSupportEmail();
        try
        {
            Process.Start(new ProcessStartInfo()
            {
                FileName = contactUrl,
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            MessageBox.Show("Please send email to " + supportEmail + " and mention subject as " + contactUrl + " to support us.", SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
    }

    private string username_or_email()
    {
        return txtbxUsername.Text.Trim().ToLower();
    }

    /// <summary>
    /// Locked means at least 5 failures and less than 15 minutes since FirstAttemptTime. Once 15
    /// minutes have passed the entry is removed, so the count starts again from zero. For example,
    /// with the lock set at 2:00 PM, a try at 2:16 PM is allowed.
    /// </summary>
    private bool IsRateLimited(string username)
    {
        if (!_attemptTracker.ContainsKey(username)) return false;

        LoginAttempt attempt = _attemptTracker[username];

        if (attempt.FailedAttempts >= 5)
        {
            if ((DateTime.Now - attempt.FirstAttemptTime).TotalMinutes < 15)
            {
                return true;
            }
            else
            {
                _attemptTracker.Remove(username);
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the time 15 minutes after FirstAttemptTime, or now when no entry exists. Callers use
    /// it only when the lockout is active or the count has just reached 5, which is when
    /// FirstAttemptTime has been set.
    /// </summary>
    private DateTime GetRetryTime(string username)
    {
        if (_attemptTracker.ContainsKey(username))
        {
            return _attemptTracker[username].FirstAttemptTime.AddMinutes(15);
        }
        return DateTime.Now;
    }

    /// <summary>
    /// Increments the count and stamps LastAttemptTime. FirstAttemptTime is set only when the count
    /// reaches 5 or more, so it marks the start of the lock rather than the first failure.
    /// </summary>
    private void RecordFailedAttempt(string username)
    {
        if (!_attemptTracker.ContainsKey(username))
        {
            _attemptTracker[username] = new LoginAttempt();
        }

        LoginAttempt attempt = _attemptTracker[username];
        attempt.FailedAttempts++;
        _attemptTracker[username].LastAttemptTime = DateTime.Now;

        // Each failure at or beyond the fifth resets FirstAttemptTime to now, so the 15-minute
        // window runs from the latest such failure.
        if (_attemptTracker[username].FailedAttempts >= 5)
        {
            _attemptTracker[username].FirstAttemptTime = DateTime.Now;
        }
    }

    private void ResetRateLimit(string username)
    {
        if (_attemptTracker.ContainsKey(username))
        {
            _attemptTracker.Remove(username);
        }
    }

    private int GetFailedAttempts(string username)
    {
        if (_attemptTracker.ContainsKey(username))
        {
            return _attemptTracker[username].FailedAttempts;
        }
        return 0;
    }

    /// <summary>
    /// Disposes designer components along with the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout for a fixed-size dialog of 325 by 434. It wires Click to btnConnect_Click
    /// and Load to LoginForm_Load. Remember Me starts checked, and
    /// lbAppKeyInfo starts hidden.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginForm));
        btnConnect = new Button();
        pnlT = new Panel();
        label3 = new Label();
        label2 = new Label();
        txtbxPassword = new TextBox();
        txtbxUsername = new TextBox();
        chkbxRememberMeInfo = new CheckBox();
        lbPasswordInfo = new Label();
        lbAppKeyInfo = new Label();
        label4 = new Label();
        panelFooter = new Panel();
        labelVersion = new Label();
        linkLabelEmail = new LinkLabel();
        picHeaderLogo = new PictureBox();
        pnlT.SuspendLayout();
        panelFooter.SuspendLayout();
        ((ISupportInitialize)picHeaderLogo).BeginInit();
        SuspendLayout();
        btnConnect.BackColor = SystemColors.ControlLightLight;
        btnConnect.BackgroundImageLayout = ImageLayout.Zoom;
        btnConnect.Font = new Font("Segoe UI", 9f);
        btnConnect.ImageAlign = ContentAlignment.MiddleRight;
        btnConnect.Location = new Point(33, 316);
        btnConnect.Name = "btnConnect";
        btnConnect.Size = new Size(254, 35);
        btnConnect.TabIndex = 7;
        btnConnect.Text = "CONNECT";
        btnConnect.UseVisualStyleBackColor = false;
        btnConnect.Click += new EventHandler(btnConnect_Click);
        pnlT.BackColor = Color.WhiteSmoke;
        pnlT.Controls.Add(label3);
        pnlT.Controls.Add(label2);
        pnlT.Controls.Add(txtbxPassword);
        pnlT.Controls.Add(txtbxUsername);
        pnlT.Controls.Add(chkbxRememberMeInfo);
        pnlT.Location = new Point(33, 130);
        pnlT.Name = "pnlT";
        pnlT.Size = new Size(254, 158);
        pnlT.TabIndex = 8;
        label3.AutoSize = true;
        label3.BackColor = Color.Transparent;
        label3.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        label3.ForeColor = Color.FromArgb(80, 80, 80);
        label3.Location = new Point(16, 14);
        label3.Name = "label3";
        label3.Size = new Size(72, 13);
        label3.TabIndex = 6;
        label3.Text = "Username or E-mail id";
        label2.AutoSize = true;
        label2.BackColor = Color.Transparent;
        label2.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        label2.ForeColor = Color.FromArgb(80, 80, 80);
        label2.Location = new Point(16, 64);
        label2.Name = "label2";
        label2.Size = new Size(53, 13);
        label2.TabIndex = 7;
        label2.Text = "Password";
        txtbxPassword.BackColor = SystemColors.ControlLightLight;
        txtbxPassword.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        txtbxPassword.Location = new Point(16, 82);
        txtbxPassword.Name = "txtbxPassword";
        txtbxPassword.PasswordChar = '*';
        txtbxPassword.Size = new Size(213, 21);
        txtbxPassword.TabIndex = 5;
        txtbxUsername.BackColor = SystemColors.ControlLightLight;
        txtbxUsername.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        txtbxUsername.Location = new Point(16, 32);
        txtbxUsername.Name = "txtbxUsername";
        txtbxUsername.Size = new Size(213, 21);
        txtbxUsername.TabIndex = 4;
        chkbxRememberMeInfo.AutoSize = true;
        chkbxRememberMeInfo.Checked = true;
        chkbxRememberMeInfo.CheckState = CheckState.Checked;
        chkbxRememberMeInfo.Font = new Font("Segoe UI", 9f);
        chkbxRememberMeInfo.Location = new Point(13, 122);
        chkbxRememberMeInfo.Name = "chkbxRememberMeInfo";
        chkbxRememberMeInfo.Size = new Size(116, 18);
        chkbxRememberMeInfo.TabIndex = 3;
        chkbxRememberMeInfo.Text = "Remember Me?";
        chkbxRememberMeInfo.UseVisualStyleBackColor = true;
        lbPasswordInfo.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        lbPasswordInfo.ForeColor = Color.Gray;
        lbPasswordInfo.Location = new Point(60, 97);
        lbPasswordInfo.Name = "lbPasswordInfo";
        lbPasswordInfo.Size = new Size(227, 25);
        lbPasswordInfo.TabIndex = 10;
        lbPasswordInfo.Text = "2-Digit Verification Pin";
        lbPasswordInfo.TextAlign = ContentAlignment.MiddleRight;
        lbAppKeyInfo.AutoSize = true;
        lbAppKeyInfo.Font = new Font("Segoe UI", 9f);
        lbAppKeyInfo.ForeColor = Color.Red;
        lbAppKeyInfo.Location = new Point(46, 368);
        lbAppKeyInfo.Name = "lbAppKeyInfo";
        lbAppKeyInfo.Size = new Size(216, 14);
        lbAppKeyInfo.TabIndex = 11;
        lbAppKeyInfo.Text = "Note : Do not share your key with others!";
        lbAppKeyInfo.Visible = false;
        label4.Font = new Font("Segoe UI", 14f, FontStyle.Bold);
        label4.ForeColor = Color.FromArgb(51, 51, 51);
        label4.Location = new Point(33, 63);
        label4.Name = "label4";
        label4.Size = new Size(254, 28);
        label4.TabIndex = 12;
        label4.Text = "Welcome! Please login to your account";
        label4.TextAlign = ContentAlignment.MiddleCenter;
        panelFooter.BackColor = Color.FromArgb(250, 250, 250);
        panelFooter.Controls.Add(labelVersion);
        panelFooter.Controls.Add(linkLabelEmail);
        panelFooter.Dock = DockStyle.Bottom;
        panelFooter.Location = new Point(0, 394);
        panelFooter.Name = "panelFooter";
        panelFooter.Size = new Size(325, 40);
        panelFooter.TabIndex = 13;
        labelVersion.AutoSize = true;
        labelVersion.Font = new Font("Segoe UI", 7f);
        labelVersion.ForeColor = Color.Gray;
        labelVersion.Location = new Point(12, 13);
        labelVersion.Name = "labelVersion";
        labelVersion.Size = new Size(79, 12);
        labelVersion.TabIndex = 0;
        labelVersion.Text = "Version : 1.0.0.0";
        linkLabelEmail.ActiveLinkColor = Color.FromArgb(0, 100, 180);
        linkLabelEmail.AutoSize = true;
        linkLabelEmail.Font = new Font("Segoe UI", 7f);
        linkLabelEmail.LinkBehavior = LinkBehavior.HoverUnderline;
        linkLabelEmail.LinkColor = Color.FromArgb(0, 120, 212);
        linkLabelEmail.Location = new Point(240, 13);
        linkLabelEmail.Name = "linkLabelEmail";
        linkLabelEmail.Size = new Size(65, 12);
        linkLabelEmail.TabIndex = 1;
        linkLabelEmail.TabStop = true;
        linkLabelEmail.Text = "E-mail Support";
        linkLabelEmail.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelEmail_LinkClicked);
        picHeaderLogo.Location = new Point(33, 14);
        picHeaderLogo.Name = "picHeaderLogo";
        picHeaderLogo.Size = new Size(254, 40);
        picHeaderLogo.SizeMode = PictureBoxSizeMode.Zoom;
        picHeaderLogo.TabIndex = 6;
        picHeaderLogo.TabStop = false;
        base.AutoScaleMode = AutoScaleMode.None;
        base.BackColor = Color.White;
        ClientSize = new Size(325, 434);
        Controls.Add(panelFooter);
        Controls.Add(label4);
        Controls.Add(lbAppKeyInfo);
        Controls.Add(lbPasswordInfo);
        Controls.Add(btnConnect);
        Controls.Add(picHeaderLogo);
        Controls.Add(pnlT);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        base.Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        base.Name = "papertest";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Quarivan Login";
        base.Load += new EventHandler(LoginForm_Load);
        pnlT.ResumeLayout(false);
        pnlT.PerformLayout();
        panelFooter.ResumeLayout(false);
        panelFooter.PerformLayout();
        ((ISupportInitialize)picHeaderLogo).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    private sealed partial class AuthWorkState
    {
        /// <summary>
        /// Copied into authmodel only when the thread finishes within the timeout with no error and
        /// authenticated is true.
        /// </summary>
        public AuthDetails authDetails;
        /// <summary>
        /// The form that started this authentication run.
        /// </summary>
        public LoginForm owner;
        /// <summary>
        /// Hardware ID read before the thread starts; also written to the start log.
        /// </summary>
        public string machineId;
        public bool authenticated;
        /// <summary>
        /// An exception captured by the auth thread. When set, the worker reports "Error:" followed
        /// by its message.
        /// </summary>
        public Exception error;
    }

    private sealed class LoginAttempt
    {
        /// <summary>
        /// Compared against 5 by IsRateLimited and by the failure message in the completion
        /// handler.
        /// </summary>
        public int FailedAttempts { get; set; }
        /// <summary>
        /// Updated on every recorded failure; the lockout logic never reads it.
        /// </summary>
        public DateTime LastAttemptTime { get; set; }
        /// <summary>
        /// Start of the 15-minute lock, set when the count reaches 5. It keeps its default value
        /// until then.
        /// </summary>
        public DateTime FirstAttemptTime { get; set; }
    }
}
