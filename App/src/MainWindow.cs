/*
 * Runs a Windows Forms window that controls a locally installed Windows service and edits the sync
 * configuration it uses. On load, saved settings are read through SettingsData into the CRM,
 * schedule and document-sync controls. Picking a CRM or version asks IntegrationManager which
 * data-path fields to show, and the path kind it reports decides what the browse box opens. A
 * two-second System.Timers.Timer polls the service and marshals RefreshProcessStatus to the UI
 * thread, and every start, stop or restart calls it too. Manual sync and update checks each run on
 * a BackgroundWorker; the sync keeps its worker, token source and animation timer in fields, so a
 * second click cancels it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using BusinessLogic;
using DataModels;
using DataModels.CRMModels;
using SysaRioModel = DataModels.SysaRioModel;
using DataModels.LocalDB;
using Utility;
using AppLogger;
using Newtonsoft.Json;

public sealed class MainWindow : Form
{
    /// <summary>
    /// Form-local CRM settings. MainWindow_Load fills this from SettingsData, the two combo
    /// handlers write CRMName and CRMVersion into it, and SaveLocalConfiguration overwrites it from
    /// the controls before every save or registration.
    /// </summary>
    SavedConfigurationModel savedConfigurationModel = new SavedConfigurationModel();
    /// <summary>
    /// Replaced on load by SettingsData.savedBusinessModel. It is then passed to every
    /// IntegrationManager and SaveConfiguration call made from this window.
    /// </summary>
    SavedBusinessModel savedBusinessModel = new SavedBusinessModel();
    /// <summary>
    /// Starts out built from empty models. It is rebuilt from the current fields whenever the CRM
    /// name or version changes or a registration runs. PerformSyncOperation builds its own instance
    /// instead of using this one.
    /// </summary>
    IntegrationManager integrationManager = new IntegrationManager(new SavedConfigurationModel(), new SavedBusinessModel());
    /// <summary>
    /// Filled only by SaveLocalConfiguration from the day checkboxes, time pickers and frequency
    /// combos. On load, the schedule goes from SettingsData into the controls, not into this field.
    /// </summary>
    SavedScheduleModel savedScheduleModel = new SavedScheduleModel();
    /// <summary>
    /// File dialog filter, set only by the CRM name handler from a DataFilePath setting's
    /// CustomPattern. While it is empty, the file dialog keeps whatever filter it already had.
    /// </summary>
    string fileSearchPattern = string.Empty;
    /// <summary>
    /// Instance used for LoadConfiguration and SaveConfiguration; loading fills the static
    /// SettingsData members that the rest of the window reads.
    /// </summary>
    SettingsData settingsData = new SettingsData();

    #region Service Status Monitoring

    /// <summary>
    /// Timer for automatic service status monitoring.
    /// </summary>
    private System.Timers.Timer serviceMonitorTimer;

    // Animation timer and counter
    private System.Windows.Forms.Timer _syncButtonTimer;
    /// <summary>
    /// Animation step for the sync button, cycling 0 to 3 in SyncButtonTimer_Tick. It is not reset
    /// between syncs, so each new animation continues from the last count.
    /// </summary>
    private int _syncButtonDotCount = 0;
    /// <summary>
    /// Created in StartSync, cancelled by CancelSync, then disposed and set to null in
    /// Sync_RunWorkerCompleted. It is null whenever no manual sync is running.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Non-null and busy while a manual sync runs; syncButton_Click uses that to decide between
    /// starting and cancelling.
    /// </summary>
    private BackgroundWorker _syncWorker;
    /// <summary>
    /// Path kind from the last data-path setting processed for the current selection. Until a CRM
    /// is picked it holds Folder, the enum's first member.
    /// </summary>
    private DataPathType pathType;
    #endregion

    /// <summary>
    /// Kind of data path the selected CRM uses.
    /// </summary>
    private enum DataPathType
    {
        /// <summary>
        /// Folder and File each open a picker in btnBrowseFolder_Click. ODBC and SQL paths are
        /// typed by hand, and the browse box stays hidden for them.
        /// </summary>
        Folder,
        File,
        ODBC,
        SQL
    }

    /// <summary>
    /// The order matters: InitializeComponent creates every control, the icon and branding steps
    /// then restyle them, and monitoring starts with an immediate status read that writes into the
    /// status labels.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        InitializeIcons();
        InitializeApplicationBranding();
        InitializeServiceMonitoring();
        // These assignments run after InitializeComponent and replace its values. For example, the
        // fixed border becomes Sizable while the maximize box stays off.
        this.ControlBox = true;
        this.MinimizeBox = true;
        this.MaximizeBox = false;
        this.TopMost = false;
        this.FormBorderStyle = FormBorderStyle.Sizable;
        this.ShowInTaskbar = true;
        this.StartPosition = FormStartPosition.CenterScreen;
    }

    /// <summary>
    /// Puts glyph icons on the sync, update, register and close buttons, and gives the browse
    /// picture box a 26-pixel dark rendered glyph.
    /// </summary>
    private void InitializeIcons()
    {
        // Set glyph icons on the buttons
        GlyphIconFactory.ApplyGlyphIcon(syncButton, '\uE117');
        GlyphIconFactory.ApplyGlyphIcon(checkUpdatesButton, '\uE777');
        GlyphIconFactory.ApplyGlyphIcon(registerButton, '\uE74E');
        GlyphIconFactory.ApplyGlyphIcon(CloseButton, '\uE8BB');

        // Glyph image for the browse picture box
        if (btnBrowseFolder.Image != null)
        {
            // Disposes any image already on the picture box so that replacing it does not keep the
            // old bitmap alive.
            btnBrowseFolder.Image.Dispose();
        }
        // The rendered bitmap now belongs to the picture box; any later replacement needs the same
        // dispose step first.
        btnBrowseFolder.Image = GlyphIconFactory.RenderGlyphBitmap('\uED25', 26, Color.FromArgb(33, 33, 33));
    }

    /// <summary>
    /// Replaces the title, icons, tray tooltip and button colors with AppBranding values. It must
    /// run after InitializeComponent, which creates notifyIcon1 and the buttons.
    /// </summary>
    private void InitializeApplicationBranding()
    {
        // Set form title from branding
        this.Text = AppBranding.GetWindowTitle();

        // Set application icon (for taskbar/title bar) and NotifyIcon (tray)
        var appIcon = AppBranding.GetAppIcon();
        // With no branding icon, the form and the tray keep the icon loaded from the form's
        // resources.
        if (appIcon != null)
        {
            this.Icon = appIcon;
            if (notifyIcon1 != null)
            {
                // The tray icon gets the same icon as the title bar.
                notifyIcon1.Icon = appIcon;
            }
        }

        // Set tray tooltip
        if (notifyIcon1 != null)
        {
            // The branded app name replaces the tray tooltip text.
            notifyIcon1.Text = AppBranding.GetAppName();
        }

        // Set custom button colors from branding
        var buttonColor = AppBranding.GetPrimaryColor();
        // The sync button's color changes during a sync and is set to LightSteelBlue on
        // completion, so this branding color lasts only until the first manual sync ends.
        syncButton.BackColor = buttonColor;
        checkUpdatesButton.BackColor = buttonColor;
        registerButton.BackColor = buttonColor;
    }

    #region Service Monitoring Methods

    /// <summary>
    /// Initializes the timer-based polling of the service status.
    /// </summary>
    private void InitializeServiceMonitoring()
    {
        // Setup timer to poll service status every 2 seconds.
        serviceMonitorTimer = new System.Timers.Timer(2000);
        // Elapsed fires on a thread-pool thread, so the handler has to move the work to the UI
        // thread before it touches any label.
        serviceMonitorTimer.Elapsed += ProcessMonitoring_Elapsed;
        // AutoReset keeps the timer firing every two seconds until OnFormClosing stops and
        // disposes it.
        serviceMonitorTimer.AutoReset = true;
        // Monitoring starts in the constructor, before Load, so the first status poll can run
        // before the configuration is loaded.
        serviceMonitorTimer.Start();

        // Initial status check.
        RefreshProcessStatus();
    }

    /// <summary>
    /// Handles timer elapsed event for service monitoring.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void ProcessMonitoring_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Marshal the UI update to the UI thread (this runs on timer thread)
        if (this.InvokeRequired)
        {
            // BeginInvoke queues the refresh on the UI thread without blocking the timer thread
            // while the service is queried.
            this.BeginInvoke(new Action(RefreshProcessStatus));
        }
        else
        {
            // This path is taken only when the call already comes from the UI thread.
            RefreshProcessStatus();
        }
    }

    /// <summary>
    /// Refreshes the service status display by polling the service controller.
    /// </summary>
    private void RefreshProcessStatus()
    {
        // Maps the service state to the text and color of lblStatus and lblDescription and to
        // which of the Start and Stop links is enabled. Every branch sets all of these, so nothing
        // from the previous poll is left over.
        try
        {
            // A new controller is created for each poll and disposed by the using block, so every
            // call reads the state afresh.
            using (var serviceController = new ServiceController(LiveUpdateHelper.SERVICE_NAME))
            {
                // Force status refresh.
                serviceController.Refresh();

                // Get current status with enum for reliable comparison.
                var controllerStatus = serviceController.Status;

                // Update environment indicator - service is installed/detected.
                lblEnvironment.Text = MainWindowText.AppEnvironment;

                // Update status display based on ServiceControllerStatus enum.
                switch (controllerStatus)
                {
                    // Running: only Stop is offered.
                    case ServiceControllerStatus.Running:
                        lblStatus.Text = MainWindowText.StatusDot;
                        lblStatus.ForeColor = Color.FromArgb(76, 175, 80); // Success Green
                        lblDescription.Text = MainWindowText.RunningStatusText;
                        lblDescription.ForeColor = Color.FromArgb(76, 175, 80);

                        // Force link colors to apply
                        lnkStart.Enabled = false;
                        SetLinkColor(lnkStart, Color.Gray);

                        lnkStop.Enabled = true;
                        SetLinkColor(lnkStop, Color.FromArgb(220, 38, 38)); // Error Red
                        break;

                    // Stopped: only Start is offered.
                    case ServiceControllerStatus.Stopped:
                        lblStatus.Text = MainWindowText.StatusDot;
                        lblStatus.ForeColor = Color.FromArgb(244, 67, 54); // Error Red
                        lblDescription.Text = MainWindowText.StoppedStatusText;
                        lblDescription.ForeColor = Color.FromArgb(244, 67, 54);

                        // Force link colors to apply
                        lnkStart.Enabled = true;
                        SetLinkColor(lnkStart, Color.FromArgb(22, 163, 74)); // Verdant Green (#16A34A)

                        lnkStop.Enabled = false;
                        SetLinkColor(lnkStop, Color.Gray);
                        break;

                    // StartPending: both links are off while the state changes, so no conflicting
                    // command can be sent until a later poll sees a settled state.
                    case ServiceControllerStatus.StartPending:
                        lblStatus.Text = MainWindowText.StatusDot;
                        lblStatus.ForeColor = Color.FromArgb(255, 152, 0); // Warning Amber
                        lblDescription.Text = MainWindowText.StartingStatusText;
                        lblDescription.ForeColor = Color.FromArgb(255, 152, 0);

                        // Force link colors to apply
                        lnkStart.Enabled = false;
                        SetLinkColor(lnkStart, Color.Gray);

                        lnkStop.Enabled = false;
                        SetLinkColor(lnkStop, Color.Gray);
                        break;

                    // StopPending gets the same treatment as StartPending: amber text and both
                    // links disabled.
                    case ServiceControllerStatus.StopPending:
                        lblStatus.Text = MainWindowText.StatusDot;
                        lblStatus.ForeColor = Color.FromArgb(255, 152, 0); // Warning Amber
                        lblDescription.Text = MainWindowText.StoppingStatusText;
                        lblDescription.ForeColor = Color.FromArgb(255, 152, 0);

                        // Force link colors to apply
                        lnkStart.Enabled = false;
                        SetLinkColor(lnkStart, Color.Gray);

                        lnkStop.Enabled = false;
                        SetLinkColor(lnkStop, Color.Gray);
                        break;

                    // Paused: both links are enabled, because lnkStart_LinkClicked and
                    // lnkStop_LinkClicked both act on a paused service.
                    case ServiceControllerStatus.Paused:
                        lblStatus.Text = MainWindowText.StatusDot;
                        lblStatus.ForeColor = Color.Gray;
                        lblDescription.Text = MainWindowText.PausedStatusText;
                        lblDescription.ForeColor = Color.Gray;

                        // Force link colors to apply
                        lnkStart.Enabled = true;
                        SetLinkColor(lnkStart, Color.FromArgb(22, 163, 74)); // Verdant Green (#16A34A)

                        lnkStop.Enabled = true;
                        SetLinkColor(lnkStop, Color.FromArgb(220, 38, 38)); // Error Red
                        break;

                    // Covers the remaining states, ContinuePending and PausePending. The enum name
                    // itself is shown as the description.
                    default:
                        lblStatus.Text = MainWindowText.StatusDot;
                        lblStatus.ForeColor = Color.Gray;
                        lblDescription.Text = controllerStatus.ToString();
                        lblDescription.ForeColor = Color.Gray;

                        // Force link colors to apply
                        lnkStart.Enabled = false;
                        SetLinkColor(lnkStart, Color.Gray);

                        lnkStop.Enabled = false;
                        SetLinkColor(lnkStop, Color.Gray);
                        break;
                }
            }
        }
        catch (InvalidOperationException)
        {
            // Service not installed or not accessible.
            lblStatus.Text = MainWindowText.StatusDot;
            // Gray marks the not-installed case, distinct from the dark red used for read errors
            // below.
            lblStatus.ForeColor = Color.Gray;
            lblDescription.Text = MainWindowText.NotInstalledStatusText;
            lblDescription.ForeColor = Color.Gray;
            // This branch also resets lblEnvironment; the general error branch below leaves
            // whatever the last successful poll wrote there.
            lblEnvironment.Text = MainWindowText.AppEnvironment;

            // Force link colors to apply
            lnkStart.Enabled = false;
            SetLinkColor(lnkStart, Color.Gray);

            lnkStop.Enabled = false;
            SetLinkColor(lnkStop, Color.Gray);
        }
        catch (Exception)
        {
            // Error reading service status.
            lblStatus.Text = MainWindowText.StatusDot;
            // Any other exception is swallowed after this dark red display, so the next timer tick
            // simply tries again.
            lblStatus.ForeColor = Color.DarkRed;
            lblDescription.Text = MainWindowText.ErrorStatusText;
            lblDescription.ForeColor = Color.DarkRed;

            // Force link colors to apply
            lnkStart.Enabled = false;
            SetLinkColor(lnkStart, Color.Gray);

            lnkStop.Enabled = false;
            SetLinkColor(lnkStop, Color.Gray);
        }
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Runs after the constructor, once the form is about to be shown. Only here do the
    /// configuration controls get the saved values.
    /// </summary>
    private void MainWindow_Load(object sender, EventArgs e)
    {
        // Must run first: every line below reads static SettingsData members that this call fills.
        settingsData.LoadConfiguration();
        // From here on the form and SettingsData use the same business model reference in every
        // save.
        this.savedBusinessModel = SettingsData.savedBusinessModel;
        // A saved CRM name is taken as the sign that a configuration exists. Without one, the CRM
        // controls keep their defaults and only the schedule and document-sync settings are
        // loaded.
        if (SettingsData.savedConfigurationModel != null && SettingsData.savedConfigurationModel.CRMName != null)
        {
            // ?.ToString() turns missing values into null, and the IsNullOrWhiteSpace checks below
            // then skip them.
            string cRMDataPath = SettingsData.savedConfigurationModel.CRMDataPath?.ToString();
            string cRMDataBaseName = SettingsData.savedConfigurationModel.CRMDataBaseName?.ToString();
            string dBUser = SettingsData.savedConfigurationModel.DatabaseUser?.ToString();
            string dBPassword = SettingsData.savedConfigurationModel.DatabasePassword?.ToString();
            string cRMVersion = SettingsData.savedConfigurationModel.CRMVersion;

            // Set CRM name - check if it matches any item in dropdown list
            txtCRMDataPath.Text = cRMDataPath;
            // If the text matches an item, it becomes the selection and fires
            // cmbCRMName_SelectedIndexChanged, which rebuilds the version list and the path fields.
            // txtCRMDataPath is filled just before this so that handler's fallback DataPath is the
            // saved path.
            cmbCRMName.Text = SettingsData.savedConfigurationModel.CRMName;
            // The case-insensitive match selects the item with its own spelling. For example, a
            // saved all-lowercase name selects the list item written with capitals.
            foreach (string item in cmbCRMName.Items)
            {
                if (item.ToLower() == SettingsData.savedConfigurationModel.CRMName.ToLower())
                {
                    cmbCRMName.Text = item; // Use the exact case from the dropdown item
                    break;
                }
            }
            // Set CRM version - check if it matches any item in dropdown list
            foreach (string item in cmbCRMVersion.Items)
            {
                // The list searched is the one the CRM handler just rebuilt, so only a version
                // that CRM supports is selected. An empty saved version never matches.
                if (!string.IsNullOrEmpty(cRMVersion) && item.ToLower() == cRMVersion.ToLower())
                {
                    cmbCRMVersion.Text = item; // Use the exact case from the dropdown item
                    break;
                }
            }
            // Writes the saved path again after the CRM handler may have replaced it with an
            // auto-detected DataPath, so a saved path wins over detection.
            if (!string.IsNullOrWhiteSpace(cRMDataPath))
            {
                txtCRMDataPath.Text = cRMDataPath;
            }

            // The database name, user and password follow the same rule: saved non-blank values
            // override any auto-config values the handler filled.
            if (!string.IsNullOrWhiteSpace(cRMDataBaseName))
            {
                txtDBName.Text = cRMDataBaseName;
            }
            if (!string.IsNullOrWhiteSpace(dBUser))
            {
                txtPMSDBUser.Text = dBUser;
            }
            if (!string.IsNullOrWhiteSpace(dBPassword))
            {
                txtPMSDBPass.Text = dBPassword;
            }

            // Copies the saved values into the form-local model, with null turned into an empty
            // string. This overwrites the CRMName and CRMVersion the combo handlers just wrote.
            savedConfigurationModel.CRMName = SettingsData.savedConfigurationModel.CRMName ?? string.Empty;
            savedConfigurationModel.CRMVersion = SettingsData.savedConfigurationModel.CRMVersion ?? string.Empty;
            savedConfigurationModel.CRMDataPath = SettingsData.savedConfigurationModel.CRMDataPath ?? string.Empty;
            savedConfigurationModel.CRMDataBaseName = SettingsData.savedConfigurationModel.CRMDataBaseName ?? string.Empty;
            savedConfigurationModel.DatabaseUser = SettingsData.savedConfigurationModel.DatabaseUser ?? string.Empty;
            savedConfigurationModel.DatabasePassword = SettingsData.savedConfigurationModel.DatabasePassword ?? string.Empty;
            // SavedConnectionString has no control on this window, so this copy is what carries it
            // through later SaveConfiguration calls. DeltaSyncTables otherwise changes only in the
            // sync-table editor.
            savedConfigurationModel.SavedConnectionString = SettingsData.savedConfigurationModel.SavedConnectionString ?? string.Empty;
            savedConfigurationModel.DeltaSyncTables = SettingsData.savedConfigurationModel.DeltaSyncTables ?? string.Empty;
            savedConfigurationModel.SyncWindows = SettingsData.savedConfigurationModel.SyncWindows;
        }
        // Only the controls are filled here; SaveLocalConfiguration later builds the
        // savedScheduleModel field from them.
        if (SettingsData.savedScheduleModel != null)
        {
            // Safely handle null savedScheduleModel
            savedScheduleModel.LastRunTime = SettingsData.savedScheduleModel.LastRunTime;
            ckMonday.Checked = SettingsData.savedScheduleModel.isMonday;
            ckTuesday.Checked = SettingsData.savedScheduleModel.isTuesday;
            ckWednesday.Checked = SettingsData.savedScheduleModel.isWednesday;
            ckThursday.Checked = SettingsData.savedScheduleModel.isThursday;
            ckFriday.Checked = SettingsData.savedScheduleModel.isFriday;
            ckSaturday.Checked = SettingsData.savedScheduleModel.isSaturday;
            ckSunday.Checked = SettingsData.savedScheduleModel.isSunday;
            // The pickers show only the time part, because they use a custom time format with
            // up-down spinners.
            txtStartAt.Value = SettingsData.savedScheduleModel.StartTime;
            txtStopAt.Value = SettingsData.savedScheduleModel.EndTime;
            // The stored number is converted to text to pick the frequency item with the same
            // text.
            cmbDelayHours.Text = SettingsData.savedScheduleModel.FrequencyHourSetting.ToStringOrDefault();
            cmbDelayMins.Text = SettingsData.savedScheduleModel.FrequencyMinuteSetting.ToStringOrDefault();
        }
        // Load Document Sync settings
        if (SettingsData.savedDocumentSyncModel != null)
        {
            // When this value differs from the current state, it raises
            // ckbEnableDocumentSync_CheckedChanged, which writes the same value straight back to
            // the local DB.
            ckbEnableDocumentSync.Checked = SettingsData.savedDocumentSyncModel.IsDocumentSyncEnabled;
        }
    }

    /// <summary>
    /// Handles CheckedChanged event for document sync enable checkbox
    /// Saves the setting immediately when state changes
    /// </summary>
    private void ckbEnableDocumentSync_CheckedChanged(object sender, EventArgs e)
    {
        // Saves on every toggle instead of waiting for registration, so the document sync flag is
        // stored without the rest of the form.
        try
        {
            // Update local model
            if (SettingsData.savedDocumentSyncModel == null)
            {
                // Creates the model on first use so the flag has an object to be stored in.
                SettingsData.savedDocumentSyncModel = new SavedDocumentSyncModel();
            }

            SettingsData.savedDocumentSyncModel.IsDocumentSyncEnabled = ckbEnableDocumentSync.Checked;

            // Save to local DB immediately
            LightDBManager lightDBManager = new LightDBManager();
            string error;
            // Writes through a separate LightDBManager, not through
            // SettingsData.SaveConfiguration, so only the document sync setting is written.
            if (!lightDBManager.SaveDocumentSyncSettings(SettingsData.savedDocumentSyncModel, out error))
                MessageBox.Show(this, MainWindowText.DocumentSyncNotSaved + error, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        catch (Exception ex)
        {
            // Logs under the cached business and location IDs. The in-memory flag stays changed
            // even when the save throws.
            AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(), SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(), "Document Sync", "setting document sync", AppLogger.FileLogger.EventType.Error, ex.Message, true, true, AppLogger.FileLogger.LogCategory.Application);
        }
    }

    /// <summary>
    /// Handles comboBox 1 selection change event.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void cmbCRMName_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The new CRM name goes into the model before IntegrationManager is rebuilt, so the
        // data-path configuration is looked up for the CRM just chosen.
        this.savedConfigurationModel.CRMName = cmbCRMName.Text;
        this.integrationManager = new IntegrationManager(savedConfigurationModel, savedBusinessModel);
        // A null result is replaced with an empty model, so the reset of the fields below still
        // runs.
        CRMConfigurationModel cRMConfigurationModel = integrationManager.GetCRMDataPathConfig();

        // If GetCRMDataPathConfig() returns null, create a new instance
        if (cRMConfigurationModel == null)
        {
            cRMConfigurationModel = new CRMConfigurationModel();
            cRMConfigurationModel.autoConfigDetails = new AutoConfigDetails();
        }

        // Makes sure autoConfigDetails exists before its DataPath and Version are read and filled
        // in.
        if (cRMConfigurationModel.autoConfigDetails == null)
        {
            cRMConfigurationModel.autoConfigDetails = new AutoConfigDetails();
        }
        // Blank auto-detected values fall back to what is on screen. For example, an empty
        // detected DataPath takes the current text box value, so the refill at the end writes it
        // back instead of clearing it.
        if (string.IsNullOrWhiteSpace(cRMConfigurationModel.autoConfigDetails.DataPath))
        {
            cRMConfigurationModel.autoConfigDetails.DataPath = txtCRMDataPath.Text;
        }
        if (string.IsNullOrWhiteSpace(cRMConfigurationModel.autoConfigDetails.Version))
        {
            cRMConfigurationModel.autoConfigDetails.Version = cmbCRMVersion.Text;
        }
        // Clearing the version list and hiding every path field resets the form for the new CRM;
        // the settings loop then shows only the fields this CRM needs.
        cmbCRMVersion.Items.Clear();
        lblCRMDataPath.Visible = false;
        txtCRMDataPath.Visible = false;
        btnBrowseFolder.Visible = false;
        lblDBName.Visible = false;
        txtDBName.Visible = false;
        lblDBUser.Visible = false;
        txtPMSDBUser.Visible = false;
        lblPMSDBPass.Visible = false;
        txtPMSDBPass.Visible = false;

        // Rebuilds the version list from the versions the configuration lists for this CRM.
        foreach (var item in cRMConfigurationModel.SupportedVersion)
        {
            cmbCRMVersion.Items.Add(item);

        }

        // Each setting switches on its own fields. When a CRM lists several path kinds, the last
        // one processed sets pathType.
        cRMConfigurationModel.DataPathSettings.ForEach(c =>
        {
            switch (c.variable)
            {
                case DataPathConfigVariables.DataFolderPath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    btnBrowseFolder.Visible = true;
                    pathType = DataPathType.Folder;
                    break;
                case DataPathConfigVariables.DataODBCPath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    pathType = DataPathType.ODBC;
                    break;
                case DataPathConfigVariables.DataFilePath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    btnBrowseFolder.Visible = true;
                    pathType = DataPathType.File;
                    // Only this handler picks up the file filter, so a later version change keeps
                    // the pattern set here.
                    fileSearchPattern = c.CustomPattern;
                    break;
                case DataPathConfigVariables.DataSQLPath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    pathType = DataPathType.SQL;
                    break;
                // DatabaseName and PMSDBPass only add fields; pathType keeps the value from a path
                // entry or from an earlier selection.
                case DataPathConfigVariables.DatabaseName:
                    lblDBName.Visible = true;
                    txtDBName.Visible = true;
                    break;
                // One PMSDBPass setting shows both the user and the password fields.
                case DataPathConfigVariables.PMSDBPass:
                    lblPMSDBPass.Visible = true;
                    txtPMSDBPass.Visible = true;
                    lblDBUser.Visible = true;
                    txtPMSDBUser.Visible = true;
                    break;
                // Setting kinds not listed here change no controls.
                default:
                    break;
            }
        });

        // Fills the controls from the auto-config values, which now hold either detected values or
        // the on-screen fallbacks.
        if (cRMConfigurationModel.autoConfigDetails != null)
        {
            if (!string.IsNullOrWhiteSpace(cRMConfigurationModel.autoConfigDetails.Version))
            {
                // If this text matches an item of the rebuilt list, it becomes the selection and
                // fires cmbCRMVersion_SelectedIndexChanged, which runs the field visibility pass
                // again.
                cmbCRMVersion.Text = cRMConfigurationModel.autoConfigDetails.Version;
            }
            if (!string.IsNullOrWhiteSpace(cRMConfigurationModel.autoConfigDetails.DataPath))
            {
                txtCRMDataPath.Text = cRMConfigurationModel.autoConfigDetails.DataPath;
            }
            if (!string.IsNullOrWhiteSpace(cRMConfigurationModel.autoConfigDetails.DatabaseName))
            {
                txtDBName.Text = cRMConfigurationModel.autoConfigDetails.DatabaseName;
            }
            if (!string.IsNullOrWhiteSpace(cRMConfigurationModel.autoConfigDetails.DBUser))
            {
                txtPMSDBUser.Text = cRMConfigurationModel.autoConfigDetails.DBUser;
            }
            if (!string.IsNullOrWhiteSpace(cRMConfigurationModel.autoConfigDetails.DBPassword))
            {
                txtPMSDBPass.Text = cRMConfigurationModel.autoConfigDetails.DBPassword;
            }
        }
    }

    /// <summary>
    /// Repeats the field visibility pass for the chosen version. It leaves the version list, the
    /// entered values and fileSearchPattern unchanged.
    /// </summary>
    private void cmbCRMVersion_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The version goes into the model before IntegrationManager is rebuilt, so the lookup
        // combines it with the CRM name set earlier.
        this.savedConfigurationModel.CRMVersion = cmbCRMVersion.Text;
        this.integrationManager = new IntegrationManager(savedConfigurationModel, savedBusinessModel);
        CRMConfigurationModel cRMConfigurationModel = integrationManager.GetCRMDataPathConfig();
        // When no settings come back, nothing is hidden, and the fields from the previous
        // selection stay as they were.
        if(cRMConfigurationModel == null || cRMConfigurationModel.DataPathSettings == null) return;
        lblCRMDataPath.Visible = false;
        txtCRMDataPath.Visible = false;
        btnBrowseFolder.Visible = false;
        lblDBName.Visible = false;
        txtDBName.Visible = false;
        lblDBUser.Visible = false;
        txtPMSDBUser.Visible = false;
        lblPMSDBPass.Visible = false;
        txtPMSDBPass.Visible = false;
        // Uses the same mapping as the CRM name handler: path kinds set pathType and show the path
        // box, while the database entries show only their own fields.
        cRMConfigurationModel.DataPathSettings.ForEach(c =>
        {
            switch (c.variable)
            {
                case DataPathConfigVariables.DataFolderPath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    btnBrowseFolder.Visible = true;
                    pathType = DataPathType.Folder;
                    break;
                case DataPathConfigVariables.DataODBCPath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    pathType = DataPathType.ODBC;
                    break;
                case DataPathConfigVariables.DataFilePath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    btnBrowseFolder.Visible = true;
                    pathType = DataPathType.File;
                    break;
                case DataPathConfigVariables.DataSQLPath:
                    lblCRMDataPath.Visible = true;
                    txtCRMDataPath.Visible = true;
                    pathType = DataPathType.SQL;
                    break;
                case DataPathConfigVariables.DatabaseName:
                    lblDBName.Visible = true;
                    txtDBName.Visible = true;
                    break;
                case DataPathConfigVariables.PMSDBPass:
                    lblPMSDBPass.Visible = true;
                    txtPMSDBPass.Visible = true;
                    lblDBUser.Visible = true;
                    txtPMSDBUser.Visible = true;
                    break;
                default:
                    break;
            }
        });

    }

    /// <summary>
    /// Handles browse folder button click event.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void btnBrowseFolder_Click(object sender, EventArgs e)
    {
        // The outer catch swallows any failure of the dialogs themselves and leaves the path text
        // unchanged.
        try
        {
            // Only Folder and File have a picker. For ODBC and SQL this click does nothing.
            switch (pathType)
            {
                case DataPathType.Folder:
                    try
                    {
                        // Starts the dialog at the current path. The empty catch makes sure a bad
                        // path cannot keep the dialog from opening.
                        if (txtCRMDataPath.Text.Length > 0)
                        {
                            folderBrowserDialog1.SelectedPath = txtCRMDataPath.Text;
                        }
                    }
                    catch
                    {
                    }

                    // Cancel or an empty selection leaves the text box as it was.
                    if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK && folderBrowserDialog1.SelectedPath != string.Empty)
                    {
                        this.txtCRMDataPath.Text = this.folderBrowserDialog1.SelectedPath;
                    }
                    break;
                case DataPathType.File:
                    try
                    {
                        // The pattern must use OpenFileDialog filter syntax (description|pattern).
                        // An invalid one throws here, and the dialog then opens with its previous
                        // filter.
                        if (fileSearchPattern.Length > 0)
                        {
                            openFileDialog1.Filter = fileSearchPattern;
                        }
                        if (txtCRMDataPath.Text.Length > 0)
                        {
                            // Opens in the folder that holds the current file; for example, a path
                            // of C:\data\app.db starts in C:\data. A root or malformed path makes
                            // this throw, and the catch skips it.
                            openFileDialog1.InitialDirectory = Directory.GetParent(txtCRMDataPath.Text).FullName;
                        }
                    }
                    catch
                    {
                    }
                    if (this.openFileDialog1.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(openFileDialog1.FileName))
                    {
                        this.txtCRMDataPath.Text = this.openFileDialog1.FileName;
                    }
                    break;
            }
        }
        catch
        {
        }

    }

    /// <summary>
    /// Copies every control into the two form-local models. It must run before any save or
    /// registration, because those send the models, not the controls. Hidden fields are copied too,
    /// so text left in a hidden box is still saved.
    /// </summary>
    private void SaveLocalConfiguration()
    {
        savedConfigurationModel.CRMName = this.cmbCRMName.Text;
        savedConfigurationModel.CRMDataPath = this.txtCRMDataPath.Text;
        savedConfigurationModel.CRMVersion = this.cmbCRMVersion.Text;
        savedConfigurationModel.CRMDataBaseName = this.txtDBName.Text;
        savedConfigurationModel.DatabaseUser = this.txtPMSDBUser.Text;
        savedConfigurationModel.DatabasePassword = this.txtPMSDBPass.Text;
        savedScheduleModel.isMonday = this.ckMonday.Checked;
        savedScheduleModel.isTuesday = this.ckTuesday.Checked;
        savedScheduleModel.isWednesday = this.ckWednesday.Checked;
        savedScheduleModel.isThursday = this.ckThursday.Checked;
        savedScheduleModel.isFriday = this.ckFriday.Checked;
        savedScheduleModel.isSaturday = this.ckSaturday.Checked;
        savedScheduleModel.isSunday = this.ckSunday.Checked;
        savedScheduleModel.StartTime = this.txtStartAt.Value;
        savedScheduleModel.EndTime = this.txtStopAt.Value;
        // ToInt converts the combo text, so the stored schedule holds numbers while the combos
        // hold text.
        savedScheduleModel.FrequencyHourSetting = this.cmbDelayHours.Text.ToInt();
        savedScheduleModel.FrequencyMinuteSetting = this.cmbDelayMins.Text.ToInt();
    }

    /// <summary>
    /// Opens the sync-table editor with values from the cached SettingsData configuration. On OK,
    /// its results go into both the form model and the cache, and then the whole configuration is
    /// saved.
    /// </summary>
    private void btnEditSyncTables_Click(object sender, EventArgs e)
    {
        try
        {
            // A missing filter becomes an empty string, so the editor always receives a string.
            var existing = DataModels.SettingsData.savedConfigurationModel?.DeltaSyncTables;
            if (existing == null)
            {
                existing = string.Empty;
            }
            // SyncWindows is passed as it is, including null when nothing is cached.
            SyncWindowSettings syncWindows = DataModels.SettingsData.savedConfigurationModel?.SyncWindows;

            using (var form = new SyncWindowForm(existing, syncWindows))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    // Persist view settings first (from the dialog)
                    SaveLocalConfiguration();
                    // SaveLocalConfiguration has just run, so this save also carries any unsaved
                    // edits in the CRM and schedule controls; the editor's results are then
                    // applied on top.
                    if (savedConfigurationModel != null)
                    {
                        savedConfigurationModel.DeltaSyncTables = form.GetSyncTypeFilter() ?? string.Empty;
                        // A null result from GetSettings leaves the existing SyncWindows as it was
                        // instead of clearing it.
                        if (form.GetSettings() != null)
                        {
                            savedConfigurationModel.SyncWindows = form.GetSettings();
                        }
                    }
                    // Also update live settings cache
                    if (DataModels.SettingsData.savedConfigurationModel != null)
                    {
                        // Keeps the cache in step with what is saved, because the editor reads
                        // from the cache the next time it opens.
                        DataModels.SettingsData.savedConfigurationModel.DeltaSyncTables = form.GetSyncTypeFilter() ?? string.Empty;
                        if (form.GetSettings() != null)
                        {
                            DataModels.SettingsData.savedConfigurationModel.SyncWindows = form.GetSettings();
                        }
                    }
                    // Save configuration
                    if (settingsData != null && savedConfigurationModel != null && savedScheduleModel != null && savedBusinessModel != null)
                    {
                        // Saves only when all four objects exist.
                        settingsData.SaveConfiguration(savedConfigurationModel, savedScheduleModel, savedBusinessModel);
                    }
                    // Confirm to user
                    string message = string.IsNullOrEmpty(form.GetSyncTypeFilter())
                        ? MainWindowText.SyncDataItemsCleared
                        : MainWindowText.SyncDataItemsSaved + form.GetSyncTypeFilter();
                    // An empty filter is reported as cleared; otherwise the saved filter text is
                    // added to the confirmation.
                    MessageBox.Show(this, message, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, whether from the editor or from the save, shows up in this single
            // error box.
            MessageBox.Show(this, MainWindowText.ErrorOpeningSyncDataEditor + ex.Message, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void button1_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Saves the configuration first, then validates the connection and registers the connector.
    /// </summary>
    private void RegisterConnectionBtn_Click(object sender, EventArgs e)
    {
        // Controls go into the models first, and IntegrationManager is rebuilt from them, so the
        // connection test checks what is on screen.
        SaveLocalConfiguration();
        integrationManager = new IntegrationManager(savedConfigurationModel, savedBusinessModel);
        string statusInfo = string.Empty;
        // Saving and reloading before the test means the settings are stored even when the
        // connection test fails.
        settingsData.SaveConfiguration(savedConfigurationModel, savedScheduleModel, savedBusinessModel);
        settingsData.LoadConfiguration();
        // On failure, statusInfo holds the reason, which is added to the error box at the end.
        if (integrationManager.IsConnectionOK(out statusInfo))
        {
            // After a good connection the configuration is saved and reloaded again, which
            // refreshes the static SettingsData members.
            settingsData.SaveConfiguration(savedConfigurationModel, savedScheduleModel, savedBusinessModel);
            settingsData.LoadConfiguration();
            SysaRioModel.CRMIntegratorDetails cRMIntegratorDetails;
            CloudAPIHandler cloudAPIHandler = new CloudAPIHandler();
            string sQSURL;
            // The machine's hardware UUID becomes the IntegratorID, which ties the registration to
            // this computer.
            string uUID = HardWareInfo.GetUUID();
            cRMIntegratorDetails = new SysaRioModel.CRMIntegratorDetails
            {
                BusinessID = savedBusinessModel.business.BusinessID,
                CRMName = cmbCRMName.Text,
                CRMVersion = cmbCRMVersion.Text,
                IntegratorID = uUID,
                IsActive = true,
                LastSyncTime = savedScheduleModel.LastRunTime,
                LocationID = savedBusinessModel.location.LocationID,
                MachineName = Environment.MachineName,
                IsOverRider = false,
                CRMAdditionalInfo = JsonConvert.SerializeObject(savedConfigurationModel),
                ScheduleInfo = JsonConvert.SerializeObject(savedScheduleModel)
            };
            // Returns the queue URL. statusInfo is empty on success and holds the server's message
            // or the exception's otherwise.
            sQSURL = cloudAPIHandler.RegisterConnector(cRMIntegratorDetails, out statusInfo);
            // Only an already-exists reply leads to the prompt; on Yes, the same details are sent
            // again with IsOverRider set. On No, statusInfo stays non-empty and the error box
            // below appears.
            if (((statusInfo.Length > 0) && statusInfo.Contains(MainWindowText.ErrorAlreadyExists)) && MessageBox.Show(this, MainWindowText.ErrorConnectionAlreadyExists + savedConfigurationModel.CRMName + MainWindowText.ErrorOverrideConnection, SettingsData.AppBrandName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                cRMIntegratorDetails.IsOverRider = true;
                sQSURL = cloudAPIHandler.RegisterConnector(cRMIntegratorDetails, out statusInfo);
            }
            // An empty status means the registration was accepted; the returned queue URL is
            // stored with the details.
            if (string.IsNullOrEmpty(statusInfo))
            {
                cRMIntegratorDetails.SQSURL = sQSURL;
                settingsData.SaveCRMIntegrationDetails(cRMIntegratorDetails);
                MessageBox.Show(this, MainWindowText.ConnectionRegistered, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Shows the server's reply after a rejected or declined registration.
                MessageBox.Show(this, MainWindowText.ErrorValidatingSaveConnection + statusInfo, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        else
        {
            // Reached when the connection test fails; the CRM name and the reason are both
            // included in the message.
            MessageBox.Show(this, MainWindowText.ErrorCouldNotConnect + savedConfigurationModel.CRMName + MainWindowText.ErrorConnectionFailed + statusInfo, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    private void btnExit_Click(object sender, EventArgs e)
    {
        Close();
    }

    private void lblSchedule_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Background worker RunWorkerCompleted event handler
    /// </summary>
    private void Sync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Stop timer
        if (_syncButtonTimer != null)
        {
            // Runs on the UI thread after the worker ends. It tears down the per-sync timer so the
            // next click starts fresh.
            _syncButtonTimer.Stop();
            _syncButtonTimer.Dispose();
            _syncButtonTimer = null;
        }
        // Disposed only now, after DoWork has finished with its token.
        if (_cancellationTokenSource != null) {
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
        }
        // With the worker set to null, the next click on the button starts a new sync instead of
        // cancelling.
        _syncWorker = null;

        // Restore button to original state
        syncButton.Enabled = true;
        syncButton.Text = MainWindowText.SyncNow;
        // The button comes back LightSteelBlue, not the branding color applied at startup.
        syncButton.BackColor = Color.LightSteelBlue;

        // Show completion message
        if (e.Cancelled || (e.Error == null && e.Result != null && e.Result.ToString() == MainWindowText.Sync_Cancelled))
        {
            // The short-circuit order matters: when e.Cancelled is true, e.Result is never read,
            // because reading Result of a cancelled run throws InvalidOperationException.
            MessageBox.Show(MainWindowText.SyncCancelledMessage,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information);
        }
        else if (e.Error != null)
        {
            // Error holds whatever PerformSyncOperation threw, apart from cancellation.
            MessageBox.Show(MainWindowText.SyncErrorPrefix + e.Error.Message,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
        else
        {
            // Shown only for a run that ended without error or cancellation.
            MessageBox.Show(MainWindowText.SyncCompleted,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Information);
        }
    }

    /// <summary>
    /// Background worker DoWork event handler - performs the actual sync operation
    /// </summary>
    private void Sync_DoWork(object sender, DoWorkEventArgs e)
    {
        // The token comes from RunWorkerAsync's argument, so this is the token StartSync created
        // and CancelSync cancels.
        CancellationToken cancellationToken = (CancellationToken)e.Argument;

        try
        {
            // Run the complete sync operation
            PerformSyncOperation(cancellationToken);

            // The completed handler reads this only when there was neither an error nor a
            // cancellation.
            e.Result = MainWindowText.Sync_Success;
        }
        catch (OperationCanceledException)
        {
            // Setting Cancel makes e.Cancelled true in the completed handler, which therefore
            // reports cancellation without reading this Result.
            e.Cancel = true;
            e.Result = MainWindowText.Sync_Cancelled;
        }
    }

    /// <summary>
    /// Performs the actual sync operation
    /// </summary>
    private void PerformSyncOperation(CancellationToken cancellationToken)
    {
        // Runs on the worker thread. It reloads business and CRM settings from the local DB
        // instead of using the form's models, so unsaved edits on screen are not part of this
        // sync.
        try
        {
            // Log sync start
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(),
                SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(), "Data Sync", System.Reflection.MethodBase.GetCurrentMethod().Name,
                AppLogger.FileLogger.EventType.Info, "Starting API and local data sync", true, true, AppLogger.FileLogger.LogCategory.Sync);

            // Load configuration
            LightDBManager liteDB = new LightDBManager();
            // The discard ignores the load error text.
            SavedBusinessModel savedBusinessModel = liteDB.LoadSavedBusinessModel(out _);

            // Create IntegrationManager
            var integrationManager = new IntegrationManager(
                liteDB.LoadCRMSettings(out _),
                savedBusinessModel);

            // The force flag is whatever the checkbox shows at the moment the worker reaches this
            // line.
            bool forceSync = ckForceSync.Checked;

            // Perform full sync
            var (safeKeyId, safeKeyValue) = liteDB.GetSafeConfig();

            // If either part of the local key pair is missing, the server's encrypted keys are
            // saved to LiteDB for the saved business and location, then read back for this sync.
            if (safeKeyId == null || safeKeyValue == null)
            {
                var saved = liteDB.LoadSavedBusinessModel(out _);
                liteDB.SaveServerEncryptedKeysToLiteDb(saved.business.BusinessID, saved.location.LocationID);
                (safeKeyId, safeKeyValue) = liteDB.GetSafeConfig();
            }

            // Runs a full sync with the user's force flag. The token stops PerformSync when the user
            // presses Cancel; PerformSync returns quietly, so the check below reports it.
            integrationManager.PerformSync(
                IntegrationManager.SyncType.Full,
                forceSync,
                safeKeyId,
                safeKeyValue,
                null,
                null
                , cancellationToken,
                true);
            cancellationToken.ThrowIfCancellationRequested();

            // Log success
            AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(),
                SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(), "Data Sync", System.Reflection.MethodBase.GetCurrentMethod().Name,
                AppLogger.FileLogger.EventType.Info, "API and local data sync finished successfully", true, true, AppLogger.FileLogger.LogCategory.Sync);

            // Upload logs
            AppLogger.FileLogger.UploadLogs(savedBusinessModel.business.BusinessID,
                savedBusinessModel.location.LocationID, safeKeyId, safeKeyValue);


        }
        catch (OperationCanceledException)
        {
            // Log cancellation
            AppLogger.FileLogger.AppendLog(SettingsData.sysaRioBusiness.BusinessID.ToStringOrDefault(),
                SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(), "Data Sync", System.Reflection.MethodBase.GetCurrentMethod().Name,
                AppLogger.FileLogger.EventType.Warning, "Sync operation was cancelled by user", true, true, AppLogger.FileLogger.LogCategory.Sync);
            // Rethrown so Sync_DoWork marks the run as cancelled. Other exceptions are not caught
            // here and reach the completed handler as e.Error.
            throw;
        }
    }

    private void lblStopAt_Click(object sender, EventArgs e)
    {

    }

    private void txtStopAt_ValueChanged(object sender, EventArgs e)
    {

    }

    private void lblFrequency_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Shows the dialog modally, so this window waits until it closes.
    /// </summary>
    private void btnXraySettings_Click(object sender, EventArgs e)
    {
        XraySettingsForm settingsForm = new XraySettingsForm();
        settingsForm.ShowDialog();
        settingsForm.Dispose();
    }

    /// <summary>
    /// Handles click event on sync button - toggles between sync and cancel
    /// </summary>
    private void syncButton_Click(object sender, EventArgs e)
    {
        // Check if currently syncing
        if (_syncWorker != null && _syncWorker.IsBusy)
        {
            // A busy worker means the button is showing its cancel state, so the click cancels
            // instead of starting a second sync.
            CancelSync();
        }
        else
        {
            // Reached when no worker exists or the last one has finished.
            StartSync();
        }
    }

    /// <summary>
    /// Initiates sync operation: starts timer, updates button to Cancel state
    /// </summary>
    private void StartSync()
    {
        // Create new cancellation token source for this operation
        _cancellationTokenSource = new CancellationTokenSource();

        // Update button to Cancel state (red)
        syncButton.Text = MainWindowText.CancelSyncLabel;
        // Red marks the button as a cancel button while the sync runs.
        syncButton.BackColor = Color.FromArgb(220, 38, 38); // Error Red
        syncButton.Enabled = true; // Keep enabled for cancel functionality

        // Start animation timer for button text (creates cycling dots effect)
        _syncButtonTimer = new System.Windows.Forms.Timer();
        // The Forms timer ticks on the UI thread, so SyncButtonTimer_Tick can set the button text
        // directly. The first tick replaces the cancel label set above.
        _syncButtonTimer.Interval = 500; // Update every 500ms for smoother animation
        _syncButtonTimer.Tick += SyncButtonTimer_Tick;
        _syncButtonTimer.Start();

        // Create background worker for sync operation
        _syncWorker = new BackgroundWorker();
        // Cancellation actually travels through the token passed below; CancelAsync is never
        // called.
        _syncWorker.WorkerSupportsCancellation = true;
        _syncWorker.DoWork += Sync_DoWork;
        // Both handlers are attached to this new worker only; the completed handler drops it
        // again.
        _syncWorker.RunWorkerCompleted += Sync_RunWorkerCompleted;

        // Start sync operation
        _syncWorker.RunWorkerAsync(_cancellationTokenSource.Token);
    }

    /// <summary>
    /// Cancels the ongoing sync operation
    /// </summary>
    private void CancelSync()
    {
        // Guards against a second cancel request, such as a repeated click before the button is
        // disabled.
        if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
        {
            // Log cancellation request
            AppLogger.FileLogger.AppendLog(SettingsData.crmBirdgeLocation.LocationID.ToStringOrDefault(),
                SettingsData.crmBirdgeUser.UserID.ToStringOrDefault(), "Data Sync", "Cancel Sync",
                AppLogger.FileLogger.EventType.Info, "User requested sync cancellation", true, true, AppLogger.FileLogger.LogCategory.Application);

            // Cancel the operation
            _cancellationTokenSource.Cancel();

            // Update button state
            syncButton.Text = MainWindowText.CancellingLabel;
            // Stays disabled until Sync_RunWorkerCompleted enables it again, so no new sync can
            // start while the old one is still stopping.
            syncButton.Enabled = false;

            // Stop the timer (worker will complete shortly)
            if (_syncButtonTimer != null)
            {
                // Only stopped here, so no tick overwrites the cancelling text; disposing is left
                // to the completed handler.
                _syncButtonTimer.Stop();
            }
        }
    }

    /// <summary>
    /// Handles the register button click: validates the connection and registers the connector.
    /// </summary>
    private void registerButton_Click(object sender, EventArgs e)
    {
        // Same registration flow as RegisterConnectionBtn_Click, except that nothing is saved
        // before the connection test, so a failed test leaves the stored configuration unchanged.
        SaveLocalConfiguration();
        integrationManager = new IntegrationManager(savedConfigurationModel, savedBusinessModel);
        string statusInfo = string.Empty;
        // On failure, statusInfo holds the reason, which is shown in the final error box.
        if (integrationManager.IsConnectionOK(out statusInfo))
        {
            // Saved and reloaded only after the connection test passes, which refreshes the static
            // SettingsData members.
            settingsData.SaveConfiguration(savedConfigurationModel, savedScheduleModel, savedBusinessModel);
            settingsData.LoadConfiguration();
            SysaRioModel.CRMIntegratorDetails cRMIntegratorDetails;
            CloudAPIHandler cloudAPIHandler = new CloudAPIHandler();
            string sQSURL;
            // The hardware UUID is the IntegratorID for this machine.
            string uUID = HardWareInfo.GetUUID();
            cRMIntegratorDetails = new SysaRioModel.CRMIntegratorDetails
            {
                BusinessID = savedBusinessModel.business.BusinessID,
                CRMName = cmbCRMName.Text,
                CRMVersion = cmbCRMVersion.Text,
                IntegratorID = uUID,
                IsActive = true,
                LastSyncTime = savedScheduleModel.LastRunTime,
                LocationID = savedBusinessModel.location.LocationID,
                MachineName = Environment.MachineName,
                IsOverRider = false,
                CRMAdditionalInfo = JsonConvert.SerializeObject(savedConfigurationModel),
                ScheduleInfo = JsonConvert.SerializeObject(savedScheduleModel)
            };
            // Returns the queue URL and overwrites statusInfo with the server's reply; an empty
            // reply means success.
            sQSURL = cloudAPIHandler.RegisterConnector(cRMIntegratorDetails, out statusInfo);
            // Only an already-exists reply leads to the Yes/No prompt. On Yes the request is sent
            // again with IsOverRider set; on No, statusInfo stays non-empty and the failure box
            // follows.
            if (((statusInfo.Length > 0) && statusInfo.Contains(MainWindowText.ErrorAlreadyExists)) && MessageBox.Show(this, MainWindowText.ErrorConnectionAlreadyExists + savedConfigurationModel.CRMName + MainWindowText.ErrorOverrideConnection, SettingsData.AppBrandName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                cRMIntegratorDetails.IsOverRider = true;
                sQSURL = cloudAPIHandler.RegisterConnector(cRMIntegratorDetails, out statusInfo);
            }
            if (string.IsNullOrEmpty(statusInfo))
            {
                // The queue URL is attached to the details before they are stored locally.
                cRMIntegratorDetails.SQSURL = sQSURL;
                settingsData.SaveCRMIntegrationDetails(cRMIntegratorDetails);
                MessageBox.Show(this, MainWindowText.ConnectionRegistered, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // Shows the server's reply after a rejected or declined registration.
                MessageBox.Show(this, MainWindowText.ErrorValidatingSaveConnection + statusInfo, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        else
        {
            MessageBox.Show(this, MainWindowText.ErrorCouldNotConnect + savedConfigurationModel.CRMName + MainWindowText.ErrorConnectionFailed + statusInfo, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    private void lnkStart_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {

        // Starts the service from Stopped, or resumes it from Paused, and then waits for Running;
        // in any other state the click just refreshes the display.
        try
        {
            // Disable link temporarily to prevent multiple clicks
            lnkStart.Enabled = false;
            // The wait below blocks the UI thread, so the wait cursor is the only feedback while
            // it lasts.
            this.Cursor = Cursors.WaitCursor;

            // Start the service
            using (var serviceController = new ServiceController(LiveUpdateHelper.SERVICE_NAME))
            {
                if (serviceController.Status == ServiceControllerStatus.Stopped ||
                    serviceController.Status == ServiceControllerStatus.Paused)
                {
                    if (serviceController.Status == ServiceControllerStatus.Paused)
                        serviceController.Continue();
                    else
                        serviceController.Start();
                    // Waits up to 30 seconds. If Running is not reached, this throws
                    // System.ServiceProcess.TimeoutException, which is reported below as a warning
                    // rather than an error.
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                    MessageBox.Show(MainWindowText.ServiceStarted,
                                  SettingsData.AppBrandName,
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Information);
                }
            }
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            // A timeout still gets a message, because the service may finish starting after the
            // wait has ended.
            MessageBox.Show(MainWindowText.ServiceStartTimeout,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning);
        }
        catch (InvalidOperationException ex)
        {
            // InvalidOperationException covers a missing service and a refused start; the system's
            // reason is included in the message.
            MessageBox.Show(MainWindowText.FailedToStart + ex.Message + MainWindowText.PleaseTryAgain,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(MainWindowText.UnexpectedError + ex.Message,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
        finally
        {
            this.Cursor = Cursors.Default;
            // Reads the state again straight away so the links match the service without waiting
            // for the next timer tick. This also enables the link again when the new state allows
            // it.
            RefreshProcessStatus(); // Refresh status immediately
        }

    }

    private void lnkStop_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Confirm stop action
        var result = MessageBox.Show(MainWindowText.StopConfirm,
                                   SettingsData.AppBrandName,
                                   MessageBoxButtons.YesNo,
                                   MessageBoxIcon.Question);

        // Any answer other than Yes leaves the service as it is.
        if (result != DialogResult.Yes)
            return;

        try
        {
            // Disable link temporarily to prevent multiple clicks
            lnkStop.Enabled = false;
            this.Cursor = Cursors.WaitCursor;

            // Stop the service
            using (var serviceController = new ServiceController(LiveUpdateHelper.SERVICE_NAME))
            {
                // Stops the service only from Running or Paused; any other state skips straight to
                // the final refresh.
                if (serviceController.Status == ServiceControllerStatus.Running ||
                    serviceController.Status == ServiceControllerStatus.Paused)
                {
                    serviceController.Stop();
                    // Waits up to 30 seconds for Stopped; a timeout lands in the warning branch.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));

                    MessageBox.Show(MainWindowText.ServiceStopped,
                                  SettingsData.AppBrandName,
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Information);
                }
            }
        }
        catch (System.ServiceProcess.TimeoutException)
        {
            MessageBox.Show(MainWindowText.ServiceStopTimeout,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning);
        }
        catch (InvalidOperationException ex)
        {
            MessageBox.Show(MainWindowText.ServiceStopError + ex.Message + MainWindowText.PleaseTryAgain,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(MainWindowText.ServiceControlError + ex.Message,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
        finally
        {
            this.Cursor = Cursors.Default;
            // Updates the links at once rather than on the next poll.
            RefreshProcessStatus(); // Refresh status immediately
        }
    }

    /// <summary>
    /// Stops a running service and waits for Stopped, then starts it and waits for Running,
    /// allowing 30 seconds for each wait.
    /// </summary>
    private void lnkRestart_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Confirm restart action
        var result = MessageBox.Show(MainWindowText.RestartConfirm,
                                   SettingsData.AppBrandName,
                                   MessageBoxButtons.YesNo,
                                   MessageBoxIcon.Question);

        if (result != DialogResult.Yes)
            return;

        try
        {
            this.Cursor = Cursors.WaitCursor;

            // Restart the service (stop then start)
            using (var serviceController = new ServiceController(LiveUpdateHelper.SERVICE_NAME))
            {
                // Stop the service if it's running
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    // Only a Running service is stopped first; any other state goes straight to
                    // Start.
                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }

                // Start the service again
                serviceController.Start();
                // A timeout in either wait lands in the TimeoutException branch.
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));

                MessageBox.Show(MainWindowText.ServiceRestartedInfo,
                              SettingsData.AppBrandName,
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Information);
            }
        }
        catch (System.ServiceProcess.TimeoutException)
        {

            MessageBox.Show(MainWindowText.ServiceRestartedCheckInfo,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning);
        }
        catch (InvalidOperationException ex)
        {
            MessageBox.Show(MainWindowText.ServiceRestartFailed + ex.Message + MainWindowText.PleaseTryAgain,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
        catch (Exception ex)
        {
            MessageBox.Show(MainWindowText.ServiceRestartError + ex.Message,
                          SettingsData.AppBrandName,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
        finally
        {
            this.Cursor = Cursors.Default;
            // Brings the display up to date right away, whichever branch ran.
            RefreshProcessStatus(); // Refresh status immediately
        }
    }

    /// <summary>
    /// Applies the same color to all states of a LinkLabel.
    /// </summary>
    private void SetLinkColor(LinkLabel link, Color color)
    {
        // Uses one color for the normal, visited and pressed states, so clicking never shows the
        // other colors set on the link at startup.
        link.LinkColor = color;
        link.VisitedLinkColor = color;
        link.ActiveLinkColor = color;
    }

    private void CloseButton_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Handles form closing event to cleanup resources.
    /// </summary>
    /// <param name="e">The form closing event arguments.</param>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Stops and disposes the polling timer, so no further status checks start once the window
        // is closing.
        if (serviceMonitorTimer != null)
        {
            serviceMonitorTimer.Stop();
            serviceMonitorTimer.Dispose();
        }

        // Calling base makes sure FormClosing handlers still run.
        base.OnFormClosing(e);
    }

    /// <summary>
    /// Handles the check-updates button click: checks for and installs application updates.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void checkUpdatesButton_Click(object sender, EventArgs e)
    {
        // Asks first; any answer other than Yes returns before any control changes.
        if (MessageBox.Show(MainWindowText.CheckUpdatesConfirm, SettingsData.AppBrandName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;

        try
        {
            // The button stays disabled until ResetUpdateControls, so a second check cannot start
            // while one is running.
            checkUpdatesButton.Enabled = false;
            checkUpdatesButton.Text = MainWindowText.CheckingUpdatesLabel;
            this.Cursor = Cursors.WaitCursor;

            progressBarUpdate.Visible = true;
            progressBarUpdate.Style = ProgressBarStyle.Marquee;
            progressBarUpdate.MarqueeAnimationSpeed = 30;

            lblUpdateStatus.Visible = true;
            lblUpdateStatus.Text = MainWindowText.UpdateStartingStatus;
            lblUpdateStatus.ForeColor = Color.FromArgb(0, 120, 212);

            // WorkerReportsProgress has to be true, otherwise every ReportProgress call in the
            // worker throws InvalidOperationException.
            BackgroundWorker updateWorker = new BackgroundWorker { WorkerReportsProgress = true };
            updateWorker.DoWork += UpdateWorker_DoWork;
            updateWorker.ProgressChanged += UpdateWorker_ProgressChanged;
            updateWorker.RunWorkerCompleted += UpdateWorker_RunWorkerCompleted;
            updateWorker.RunWorkerAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show(MainWindowText.UpdateErrorPrefix + ex.Message, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Puts the controls back if setting up or starting the worker threw.
            ResetUpdateControls();
        }
    }

    private void UpdateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        // Runs on the UI thread. Only the message in UserState is shown; the percentage is not
        // used, since the bar runs as a marquee.
        if (e.UserState != null)
        {
            lblUpdateStatus.Text = e.UserState.ToString();
        }
    }

    private void UpdateWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        // sender is the worker that raised DoWork; it is used to report progress from this
        // background thread.
        BackgroundWorker worker = sender as BackgroundWorker;
        try
        {
            // Progress steps run 0, 10, 20 and 40 here, and 50 to 100 inside CheckAndApplyUpdates;
            // only their messages appear on screen.
            worker.ReportProgress(0, MainWindowText.UpdateInitializingStatus);
            LightDBManager liteDB = new LightDBManager();
            string error = string.Empty;

            worker.ReportProgress(10, MainWindowText.UpdateLoadingBusinessStatus);
            SavedBusinessModel businessModel = liteDB.LoadSavedBusinessModel(out error);
            // An update check needs a saved business with a non-empty ID; without one, the
            // no-business status is reported and the result is false.
            if (businessModel.business != null && !string.IsNullOrEmpty(businessModel.business.BusinessID))
            {
                worker.ReportProgress(20, MainWindowText.UpdateBusinessFoundStatus);
                // The half-second pause keeps the business-found status on screen for a moment
                // before the next message replaces it.
                Thread.Sleep(500);
                worker.ReportProgress(40, MainWindowText.UpdateConnectingStatus);
                // The result is true only when updates were found and installed.
                bool updated = CheckAndApplyUpdates(businessModel, worker);
                e.Result = updated;
            }
            else
            {
                worker.ReportProgress(100, MainWindowText.UpdateNoBusinessStatus);
                e.Result = false;
            }
        }
        catch (Exception ex)
        {
            // Any exception becomes a false result; the error text is sent as progress and written
            // to the log.
            worker.ReportProgress(100, MainWindowText.UpdateErrorStatus + ex.Message);
            e.Result = false;
            AppLogger.FileLogger.AppendLog(string.Empty, string.Empty, MainWindowText.UpdateLogModule, MainWindowText.UpdateLogAction, AppLogger.FileLogger.EventType.Error, MainWindowText.UpdateLogErrorPrefix + ex.Message, true, false, AppLogger.FileLogger.LogCategory.Application);
        }
    }

    private void UpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Error is checked first, because reading Result while Error is set throws.
        if (e.Error != null)
        {
            lblUpdateStatus.Text = MainWindowText.UpdateFailedStatus;
            lblUpdateStatus.ForeColor = Color.FromArgb(244, 67, 54);
            Thread.Sleep(1000);
            MessageBox.Show(MainWindowText.UpdateFailedMessage + e.Error.Message, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            ResetUpdateControls();
            return;
        }

        // Result is a boxed bool, and null counts as false.
        if ((bool)(e.Result ?? false))
        {
            lblUpdateStatus.Text = MainWindowText.UpdateCompletedStatus;
            lblUpdateStatus.ForeColor = Color.FromArgb(76, 175, 80);
            progressBarUpdate.Style = ProgressBarStyle.Continuous;
            progressBarUpdate.Value = 100;
            Thread.Sleep(1000);
            MessageBox.Show(MainWindowText.UpdateInstalledMessage, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            ResetUpdateControls();
            return;
        }

        // A false result covers both "no updates found" and a check that failed inside the worker.
        lblUpdateStatus.Text = MainWindowText.NoUpdatesStatus;
        lblUpdateStatus.ForeColor = Color.FromArgb(64, 64, 64);
        progressBarUpdate.Style = ProgressBarStyle.Continuous;
        progressBarUpdate.Value = 100;
        Thread.Sleep(1000);
        MessageBox.Show(MainWindowText.NoUpdatesMessage, SettingsData.AppBrandName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        ResetUpdateControls();
    }

    private void ResetUpdateControls()
    {
        // Returns the update area to its idle state; every path through the update flow ends by
        // calling this.
        checkUpdatesButton.Enabled = true;
        checkUpdatesButton.Text = MainWindowText.CheckUpdatesLabel;
        this.Cursor = Cursors.Default;
        progressBarUpdate.Visible = false;
        progressBarUpdate.Value = 0;
        lblUpdateStatus.Visible = false;
        lblUpdateStatus.Text = string.Empty;
    }

    private bool CheckAndApplyUpdates(SavedBusinessModel businessModel, BackgroundWorker worker)
    {
        // Returns true only when at least one update was found and MakeUpdates returned without
        // throwing.
        bool updated = false;
        try
        {
            INIHelper iniHelper = new INIHelper();
            try
            {
                // The INI value is lowercased before the comparison. Any read failure is
                // swallowed, and beta mode keeps its previous value.
                if (iniHelper.IniReadValue(MainWindowText.UpdateIniSection, MainWindowText.BetaIniKey).ToLower() == MainWindowText.BetaIniValue)
                {
                    // This line only ever turns beta mode on; it never turns it off.
                    SettingsData.isBeta = true;
                    worker.ReportProgress(50, MainWindowText.BetaModeStatus);
                }
            }
            catch
            {
            }

            AppLogger.FileLogger.AppendLog(businessModel.business.BusinessID.ToStringOrDefault(), businessModel.user.UserID.ToStringOrDefault(), MainWindowText.LiveUpdateLogModule, MainWindowText.LiveUpdateLogAction, AppLogger.FileLogger.EventType.Info, MainWindowText.UpdateCheckStartedLog, true, false, AppLogger.FileLogger.LogCategory.Application);

            worker.ReportProgress(60, MainWindowText.UpdateCheckingStatus);
            LiveUpdateHelper updateHelper = new LiveUpdateHelper(false);
            List<string> updates = new List<string>();
            // The out parameter replaces the empty list, and its Count decides whether anything is
            // installed.
            updateHelper.CheckUpdates(out updates);
            if (updates.Count > 0)
            {
                worker.ReportProgress(70, string.Format(MainWindowText.UpdatesFoundFormat, updates.Count));
                Thread.Sleep(500);
                worker.ReportProgress(80, MainWindowText.InstallingUpdatesStatus);
                // Before installing, the next check time is written as the current time plus one
                // day, formatted with MainWindowText.UpdateDateFormat.
                iniHelper.IniWriteValue(MainWindowText.UpdateIniSection, MainWindowText.NextUpdateCheckKey, DateTime.Now.AddDays(1).ToString(MainWindowText.UpdateDateFormat));
                updateHelper.MakeUpdates();
                worker.ReportProgress(100, MainWindowText.UpdateCompletedStatus);
                updated = true;
            }
            else
            {
                worker.ReportProgress(100, MainWindowText.UpToDateStatus);
            }

            AppLogger.FileLogger.AppendLog(businessModel.business.BusinessID.ToStringOrDefault(), businessModel.user.UserID.ToStringOrDefault(), MainWindowText.LiveUpdateLogModule, MainWindowText.LiveUpdateLogAction, AppLogger.FileLogger.EventType.Info, MainWindowText.UpdateCheckFinishedLog, true, false, AppLogger.FileLogger.LogCategory.Application);
        }
        catch (Exception ex)
        {
            // Any failure ends the check with updated still false; the message goes to both the
            // status label and the log.
            worker.ReportProgress(100, MainWindowText.UpdateErrorStatus + ex.Message);
            AppLogger.FileLogger.AppendLog(businessModel.business.BusinessID.ToStringOrDefault(), businessModel.user.UserID.ToStringOrDefault(), MainWindowText.LiveUpdateLogModule, MainWindowText.LiveUpdateLogAction, AppLogger.FileLogger.EventType.Error, MainWindowText.UpdateLogErrorPrefix + ex.Message, true, false, AppLogger.FileLogger.LogCategory.Application);
        }
        return updated;
    }

    /// <summary>
    /// Timer tick event handler - updates button text to show cycling dots animation
    /// </summary>
    private void SyncButtonTimer_Tick(object sender, EventArgs e)
    {
        // The count runs 1, 2, 3, 0, 1 and so on, so the text shows one, two, three, then no extra
        // dots before the trailing CancelHint.
        _syncButtonDotCount = (_syncButtonDotCount + 1) % 4;
        syncButton.Text = MainWindowText.SyncingLabel + new string('.', _syncButtonDotCount) + MainWindowText.CancelHint;
    }

    #endregion

    #region Windows Form Designer generated code

    private System.ComponentModel.IContainer components;
    private GroupBox grpServiceStatus;
    private Label lblEnvironmentCaption;
    private Label lblEnvironment;
    private Label lblStatusCaption;
    private Label lblStatus;
    private Label lblDescription;
    private LinkLabel lnkStart;
    private LinkLabel lnkStop;
    private LinkLabel lnkRestart;
    private GroupBox grpCRMConfiguration;
    private Label lblCRMName;
    public ComboBox cmbCRMName;
    private Label lblCRMVersion;
    public ComboBox cmbCRMVersion;
    private Label lblCRMDataPath;
    public TextBox txtCRMDataPath;
    private PictureBox btnBrowseFolder;
    private Label lblDBName;
    public TextBox txtDBName;
    private Label lblDBUser;
    public TextBox txtPMSDBUser;
    private Label lblPMSDBPass;
    public TextBox txtPMSDBPass;
    private Label lblEditSyncTables;
    private GroupBox grpSchedule;
    private CheckBox ckMonday;
    private CheckBox ckTuesday;
    private CheckBox ckWednesday;
    private CheckBox ckThursday;
    private CheckBox ckFriday;
    private CheckBox ckSaturday;
    private CheckBox ckSunday;
    private CheckBox ckbEnableDocumentSync;
    private Label lblStartAt;
    private DateTimePicker txtStartAt;
    private Label lblStopAt;
    private DateTimePicker txtStopAt;
    private Label lblFrequency;
    public ComboBox cmbDelayHours;
    private Label lblHours;
    public ComboBox cmbDelayMins;
    private Label lblMinutes;
    private Button syncButton;
    private CheckBox ckForceSync;
    private Button registerButton;
    private Button CloseButton;
    private OpenFileDialog openFileDialog1;
    private FolderBrowserDialog folderBrowserDialog1;
    private NotifyIcon notifyIcon1;
    private Button hiddenButton1;
    private Button hiddenButton2;
    private Button hiddenButton3;
    private Button checkUpdatesButton;
    private Button btnXraySettings;
    private ProgressBar progressBarUpdate;
    private Label lblUpdateStatus;

    /// <summary>
    /// Disposes the components container before the base form disposes itself and its child
    /// controls.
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
    /// Builds the three group boxes, the bottom button row and the hidden update progress controls,
    /// with texts, fonts and list items taken from MainWindowText. The constructor, branding and
    /// RefreshProcessStatus later replace several of these values.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(MainWindow));
        this.grpServiceStatus = new GroupBox();
        this.lnkStop = new LinkLabel();
        this.lnkRestart = new LinkLabel();
        this.lnkStart = new LinkLabel();
        this.lblDescription = new Label();
        this.lblStatus = new Label();
        this.lblStatusCaption = new Label();
        this.lblEnvironment = new Label();
        this.lblEnvironmentCaption = new Label();
        this.grpCRMConfiguration = new GroupBox();
        this.lblCRMName = new Label();
        this.cmbCRMName = new ComboBox();
        this.lblCRMVersion = new Label();
        this.cmbCRMVersion = new ComboBox();
        this.lblCRMDataPath = new Label();
        this.txtCRMDataPath = new TextBox();
        this.btnBrowseFolder = new PictureBox();
        this.lblDBName = new Label();
        this.txtDBName = new TextBox();
        this.lblDBUser = new Label();
        this.txtPMSDBUser = new TextBox();
        this.lblPMSDBPass = new Label();
        this.txtPMSDBPass = new TextBox();
        this.grpSchedule = new GroupBox();
        this.lblEditSyncTables = new Label();
        this.ckMonday = new CheckBox();
        this.ckTuesday = new CheckBox();
        this.ckWednesday = new CheckBox();
        this.ckThursday = new CheckBox();
        this.ckFriday = new CheckBox();
        this.ckSaturday = new CheckBox();
        this.ckSunday = new CheckBox();
        this.ckbEnableDocumentSync = new CheckBox();
        this.lblStartAt = new Label();
        this.txtStartAt = new DateTimePicker();
        this.lblStopAt = new Label();
        this.txtStopAt = new DateTimePicker();
        this.lblFrequency = new Label();
        this.cmbDelayHours = new ComboBox();
        this.lblHours = new Label();
        this.cmbDelayMins = new ComboBox();
        this.lblMinutes = new Label();
        this.syncButton = new Button();
        this.ckForceSync = new CheckBox();
        this.registerButton = new Button();
        this.CloseButton = new Button();
        this.checkUpdatesButton = new Button();
        this.btnXraySettings = new Button();
        this.openFileDialog1 = new OpenFileDialog();
        this.folderBrowserDialog1 = new FolderBrowserDialog();
        this.notifyIcon1 = new NotifyIcon();
        this.hiddenButton1 = new Button();
        this.hiddenButton2 = new Button();
        this.hiddenButton3 = new Button();
        this.progressBarUpdate = new ProgressBar();
        this.lblUpdateStatus = new Label();
        this.grpServiceStatus.SuspendLayout();
        this.grpCRMConfiguration.SuspendLayout();
        ((ISupportInitialize)this.btnBrowseFolder).BeginInit();
        this.grpSchedule.SuspendLayout();
        this.SuspendLayout();
        //
        // grpServiceStatus
        //
        this.grpServiceStatus.BackColor = Color.FromArgb(248, 249, 250);
        this.grpServiceStatus.Controls.Add(this.lnkRestart);
        this.grpServiceStatus.Controls.Add(this.lnkStop);
        this.grpServiceStatus.Controls.Add(this.lnkStart);
        this.grpServiceStatus.Controls.Add(this.lblDescription);
        this.grpServiceStatus.Controls.Add(this.lblStatus);
        this.grpServiceStatus.Controls.Add(this.lblStatusCaption);
        this.grpServiceStatus.Controls.Add(this.lblEnvironment);
        this.grpServiceStatus.Controls.Add(this.lblEnvironmentCaption);
        this.grpServiceStatus.Font = new Font(MainWindowText.UIFontName, 9F, FontStyle.Bold);
        this.grpServiceStatus.ForeColor = Color.FromArgb(0, 120, 212);
        this.grpServiceStatus.Location = new Point(12, 12);
        this.grpServiceStatus.Name = "grpServiceStatus";
        this.grpServiceStatus.Size = new Size(701, 90);
        this.grpServiceStatus.TabIndex = 0;
        this.grpServiceStatus.TabStop = false;
        this.grpServiceStatus.Text = MainWindowText.ServiceStatusGroupTitle;
        //
        // lnkRestart
        //
        this.lnkRestart.ActiveLinkColor = Color.FromArgb(0, 90, 158);
        this.lnkRestart.AutoSize = true;
        this.lnkRestart.Font = new Font(MainWindowText.UIFontName, 10F, FontStyle.Bold);
        this.lnkRestart.LinkBehavior = LinkBehavior.HoverUnderline;
        this.lnkRestart.LinkColor = Color.FromArgb(0, 120, 212);
        this.lnkRestart.Location = new Point(430, 50);
        this.lnkRestart.Name = "lnkRestart";
        this.lnkRestart.Size = new Size(62, 17);
        this.lnkRestart.TabIndex = 7;
        this.lnkRestart.TabStop = true;
        this.lnkRestart.Text = MainWindowText.RestartLinkText;
        this.lnkRestart.VisitedLinkColor = Color.FromArgb(0, 120, 212);
        this.lnkRestart.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkRestart_LinkClicked);
        //
        // lnkStop
        //
        this.lnkStop.ActiveLinkColor = Color.FromArgb(185, 28, 28);
        this.lnkStop.AutoSize = true;
        this.lnkStop.Font = new Font(MainWindowText.UIFontName, 10F, FontStyle.Bold);
        this.lnkStop.LinkBehavior = LinkBehavior.HoverUnderline;
        this.lnkStop.LinkColor = Color.FromArgb(220, 38, 38);
        this.lnkStop.Location = new Point(350, 50);
        this.lnkStop.Name = "lnkStop";
        this.lnkStop.Size = new Size(44, 17);
        this.lnkStop.TabIndex = 6;
        this.lnkStop.TabStop = true;
        this.lnkStop.Text = MainWindowText.StopLinkText;
        this.lnkStop.VisitedLinkColor = Color.FromArgb(220, 38, 38);
        this.lnkStop.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkStop_LinkClicked);
        //
        // lnkStart
        //
        this.lnkStart.ActiveLinkColor = Color.FromArgb(21, 128, 61);
        this.lnkStart.AutoSize = true;
        this.lnkStart.Font = new Font(MainWindowText.UIFontName, 10F, FontStyle.Bold);
        this.lnkStart.LinkBehavior = LinkBehavior.HoverUnderline;
        this.lnkStart.LinkColor = Color.FromArgb(22, 163, 74);
        this.lnkStart.Location = new Point(270, 50);
        this.lnkStart.Name = "lnkStart";
        this.lnkStart.Size = new Size(46, 17);
        this.lnkStart.TabIndex = 5;
        this.lnkStart.TabStop = true;
        this.lnkStart.Text = MainWindowText.StartLinkText;
        this.lnkStart.VisitedLinkColor = Color.FromArgb(22, 163, 74);
        this.lnkStart.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkStart_LinkClicked);
        //
        // lblDescription
        //
        this.lblDescription.AutoSize = true;
        this.lblDescription.Font = new Font(MainWindowText.UIFontName, 9F, FontStyle.Bold);
        this.lblDescription.ForeColor = Color.Gray;
        this.lblDescription.Location = new Point(130, 50);
        this.lblDescription.Name = "lblDescription";
        this.lblDescription.Size = new Size(69, 14);
        this.lblDescription.TabIndex = 4;
        this.lblDescription.Text = MainWindowText.StatusUnknownText;
        //
        // lblStatus
        //
        this.lblStatus.AutoSize = true;
        this.lblStatus.Font = new Font(MainWindowText.UIFontName, 14F, FontStyle.Bold);
        this.lblStatus.ForeColor = Color.Gray;
        this.lblStatus.Location = new Point(110, 46);
        this.lblStatus.Name = "lblStatus";
        this.lblStatus.Size = new Size(21, 23);
        this.lblStatus.TabIndex = 3;
        this.lblStatus.Text = MainWindowText.StatusDot;
        //
        // lblStatusCaption
        //
        this.lblStatusCaption.AutoSize = true;
        this.lblStatusCaption.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblStatusCaption.ForeColor = Color.FromArgb(51, 51, 51);
        this.lblStatusCaption.Location = new Point(15, 50);
        this.lblStatusCaption.Name = "lblStatusCaption";
        this.lblStatusCaption.Size = new Size(53, 14);
        this.lblStatusCaption.TabIndex = 2;
        this.lblStatusCaption.Text = MainWindowText.StatusCaption;
        //
        // lblEnvironment
        //
        this.lblEnvironment.AutoSize = true;
        this.lblEnvironment.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblEnvironment.ForeColor = Color.FromArgb(0, 82, 155);
        this.lblEnvironment.Location = new Point(110, 26);
        this.lblEnvironment.Name = "lblEnvironment";
        this.lblEnvironment.Size = new Size(123, 14);
        this.lblEnvironment.TabIndex = 1;
        this.lblEnvironment.Text = MainWindowText.AppEnvironment;
        //
        // lblEnvironmentCaption
        //
        this.lblEnvironmentCaption.AutoSize = true;
        this.lblEnvironmentCaption.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblEnvironmentCaption.ForeColor = Color.FromArgb(51, 51, 51);
        this.lblEnvironmentCaption.Location = new Point(15, 26);
        this.lblEnvironmentCaption.Name = "lblEnvironmentCaption";
        this.lblEnvironmentCaption.Size = new Size(57, 14);
        this.lblEnvironmentCaption.TabIndex = 0;
        this.lblEnvironmentCaption.Text = MainWindowText.EnvironmentCaption;
        //
        // grpCRMConfiguration
        //
        this.grpCRMConfiguration.BackColor = Color.WhiteSmoke;
        this.grpCRMConfiguration.Controls.Add(this.lblCRMName);
        this.grpCRMConfiguration.Controls.Add(this.cmbCRMName);
        this.grpCRMConfiguration.Controls.Add(this.lblCRMVersion);
        this.grpCRMConfiguration.Controls.Add(this.cmbCRMVersion);
        this.grpCRMConfiguration.Controls.Add(this.lblCRMDataPath);
        this.grpCRMConfiguration.Controls.Add(this.txtCRMDataPath);
        this.grpCRMConfiguration.Controls.Add(this.btnBrowseFolder);
        this.grpCRMConfiguration.Controls.Add(this.lblDBName);
        this.grpCRMConfiguration.Controls.Add(this.txtDBName);
        this.grpCRMConfiguration.Controls.Add(this.lblDBUser);
        this.grpCRMConfiguration.Controls.Add(this.txtPMSDBUser);
        this.grpCRMConfiguration.Controls.Add(this.lblPMSDBPass);
        this.grpCRMConfiguration.Controls.Add(this.txtPMSDBPass);
        this.grpCRMConfiguration.Font = new Font(MainWindowText.UIFontName, 9.75F, FontStyle.Bold);
        this.grpCRMConfiguration.Location = new Point(12, 108);
        this.grpCRMConfiguration.Name = "grpCRMConfiguration";
        this.grpCRMConfiguration.Size = new Size(701, 190);
        this.grpCRMConfiguration.TabIndex = 1;
        this.grpCRMConfiguration.TabStop = false;
        this.grpCRMConfiguration.Text = MainWindowText.CRMConfigurationGroupTitle;
        //
        // lblCRMName
        //
        this.lblCRMName.AutoSize = true;
        this.lblCRMName.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblCRMName.ForeColor = Color.Black;
        this.lblCRMName.Location = new Point(15, 30);
        this.lblCRMName.Name = "lblCRMName";
        this.lblCRMName.Size = new Size(139, 14);
        this.lblCRMName.TabIndex = 0;
        this.lblCRMName.Text = MainWindowText.CRMNameCaption;
        //
        // cmbCRMName
        //
        this.cmbCRMName.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmbCRMName.Font = new Font(MainWindowText.UIFontName, 9F);
        this.cmbCRMName.Items.AddRange(new object[] {
            MainWindowText.CRMNameOption01,
            MainWindowText.CRMNameOption02,
            MainWindowText.CRMNameOption03,
            MainWindowText.CRMNameOption04,
            MainWindowText.CRMNameOption05,
            MainWindowText.CRMNameOption06,
            MainWindowText.CRMNameOption07,
            MainWindowText.CRMNameOption08,
            MainWindowText.CRMNameOption09,
            MainWindowText.CRMNameOption10,
            MainWindowText.CRMNameOption11,
            MainWindowText.CRMNameOption12,
            MainWindowText.CRMNameOption13,
            MainWindowText.CRMNameOption14,
            MainWindowText.CRMNameOption15,
            MainWindowText.CRMNameOption16});
        this.cmbCRMName.Location = new Point(220, 27);
        this.cmbCRMName.Name = "cmbCRMName";
        this.cmbCRMName.Size = new Size(465, 22);
        this.cmbCRMName.TabIndex = 1;
        this.cmbCRMName.SelectedIndexChanged += new EventHandler(this.cmbCRMName_SelectedIndexChanged);
        //
        // lblCRMVersion
        //
        this.lblCRMVersion.AutoSize = true;
        this.lblCRMVersion.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblCRMVersion.ForeColor = Color.Black;
        this.lblCRMVersion.Location = new Point(105, 62);
        this.lblCRMVersion.Name = "lblCRMVersion";
        this.lblCRMVersion.Size = new Size(53, 14);
        this.lblCRMVersion.TabIndex = 2;
        this.lblCRMVersion.Text = MainWindowText.CRMVersionCaption;
        //
        // cmbCRMVersion
        //
        this.cmbCRMVersion.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmbCRMVersion.Font = new Font(MainWindowText.UIFontName, 9F);
        this.cmbCRMVersion.FormattingEnabled = true;
        this.cmbCRMVersion.Items.AddRange(new object[] {
            MainWindowText.DefaultCRMVersion});
        this.cmbCRMVersion.Location = new Point(220, 60);
        this.cmbCRMVersion.Name = "cmbCRMVersion";
        this.cmbCRMVersion.Size = new Size(465, 22);
        this.cmbCRMVersion.TabIndex = 3;
        this.cmbCRMVersion.SelectedIndexChanged += new EventHandler(this.cmbCRMVersion_SelectedIndexChanged);
        //
        // lblCRMDataPath
        //
        this.lblCRMDataPath.AutoSize = true;
        this.lblCRMDataPath.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblCRMDataPath.ForeColor = Color.Black;
        this.lblCRMDataPath.Location = new Point(88, 94);
        this.lblCRMDataPath.Name = "lblCRMDataPath";
        this.lblCRMDataPath.Size = new Size(70, 14);
        this.lblCRMDataPath.TabIndex = 4;
        this.lblCRMDataPath.Text = MainWindowText.DataPathCaption;
        //
        // txtCRMDataPath
        //
        this.txtCRMDataPath.BackColor = Color.White;
        this.txtCRMDataPath.BorderStyle = BorderStyle.FixedSingle;
        this.txtCRMDataPath.Font = new Font(MainWindowText.UIFontName, 9F);
        this.txtCRMDataPath.Location = new Point(220, 91);
        this.txtCRMDataPath.Name = "txtCRMDataPath";
        this.txtCRMDataPath.Size = new Size(436, 22);
        this.txtCRMDataPath.TabIndex = 5;
        //
        // btnBrowseFolder
        //
        this.btnBrowseFolder.Cursor = Cursors.Hand;
        this.btnBrowseFolder.Location = new Point(662, 91);
        this.btnBrowseFolder.Name = "btnBrowseFolder";
        this.btnBrowseFolder.Size = new Size(23, 26);
        this.btnBrowseFolder.SizeMode = PictureBoxSizeMode.Zoom;
        this.btnBrowseFolder.TabIndex = 6;
        this.btnBrowseFolder.TabStop = false;
        this.btnBrowseFolder.Click += new EventHandler(this.btnBrowseFolder_Click);
        //
        // lblDBName
        //
        this.lblDBName.AutoSize = true;
        this.lblDBName.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblDBName.ForeColor = Color.Black;
        this.lblDBName.Location = new Point(48, 126);
        this.lblDBName.Name = "lblDBName";
        this.lblDBName.Size = new Size(108, 14);
        this.lblDBName.TabIndex = 7;
        this.lblDBName.Text = MainWindowText.DatabaseNameCaption;
        this.lblDBName.Visible = false;
        //
        // txtDBName
        //
        this.txtDBName.BackColor = Color.White;
        this.txtDBName.BorderStyle = BorderStyle.FixedSingle;
        this.txtDBName.Font = new Font(MainWindowText.UIFontName, 9F);
        this.txtDBName.Location = new Point(220, 123);
        this.txtDBName.Name = "txtDBName";
        this.txtDBName.Size = new Size(465, 22);
        this.txtDBName.TabIndex = 8;
        this.txtDBName.Visible = false;
        //
        // lblDBUser
        //
        this.lblDBUser.AutoSize = true;
        this.lblDBUser.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblDBUser.ForeColor = Color.Black;
        this.lblDBUser.Location = new Point(97, 158);
        this.lblDBUser.Name = "lblDBUser";
        this.lblDBUser.Size = new Size(57, 14);
        this.lblDBUser.TabIndex = 9;
        this.lblDBUser.Text = MainWindowText.DBUserCaption;
        this.lblDBUser.Visible = false;
        //
        // txtPMSDBUser
        //
        this.txtPMSDBUser.BackColor = Color.White;
        this.txtPMSDBUser.BorderStyle = BorderStyle.FixedSingle;
        this.txtPMSDBUser.Font = new Font(MainWindowText.UIFontName, 9F);
        this.txtPMSDBUser.Location = new Point(220, 155);
        this.txtPMSDBUser.Name = "txtPMSDBUser";
        this.txtPMSDBUser.Size = new Size(150, 22);
        this.txtPMSDBUser.TabIndex = 10;
        this.txtPMSDBUser.Visible = false;
        //
        // lblPMSDBPass
        //
        this.lblPMSDBPass.AutoSize = true;
        this.lblPMSDBPass.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblPMSDBPass.ForeColor = Color.Black;
        this.lblPMSDBPass.Location = new Point(376, 158);
        this.lblPMSDBPass.Name = "lblPMSDBPass";
        this.lblPMSDBPass.Size = new Size(90, 14);
        this.lblPMSDBPass.TabIndex = 11;
        this.lblPMSDBPass.Text = MainWindowText.DBPasswordCaption;
        this.lblPMSDBPass.Visible = false;
        //
        // txtPMSDBPass
        //
        this.txtPMSDBPass.BackColor = Color.White;
        this.txtPMSDBPass.BorderStyle = BorderStyle.FixedSingle;
        this.txtPMSDBPass.Font = new Font(MainWindowText.UIFontName, 9F);
        this.txtPMSDBPass.Location = new Point(487, 155);
        this.txtPMSDBPass.Name = "txtPMSDBPass";
        this.txtPMSDBPass.PasswordChar = '*';
        this.txtPMSDBPass.Size = new Size(198, 22);
        this.txtPMSDBPass.TabIndex = 12;
        this.txtPMSDBPass.Visible = false;
        //
        // grpSchedule
        //
        this.grpSchedule.BackColor = Color.WhiteSmoke;
        this.grpSchedule.Controls.Add(this.lblEditSyncTables);
        this.grpSchedule.Controls.Add(this.ckMonday);
        this.grpSchedule.Controls.Add(this.ckTuesday);
        this.grpSchedule.Controls.Add(this.ckWednesday);
        this.grpSchedule.Controls.Add(this.ckThursday);
        this.grpSchedule.Controls.Add(this.ckFriday);
        this.grpSchedule.Controls.Add(this.ckSaturday);
        this.grpSchedule.Controls.Add(this.ckSunday);
        this.grpSchedule.Controls.Add(this.ckbEnableDocumentSync);
        this.grpSchedule.Controls.Add(this.lblStartAt);
        this.grpSchedule.Controls.Add(this.txtStartAt);
        this.grpSchedule.Controls.Add(this.lblStopAt);
        this.grpSchedule.Controls.Add(this.txtStopAt);
        this.grpSchedule.Controls.Add(this.lblFrequency);
        this.grpSchedule.Controls.Add(this.cmbDelayHours);
        this.grpSchedule.Controls.Add(this.lblHours);
        this.grpSchedule.Controls.Add(this.cmbDelayMins);
        this.grpSchedule.Controls.Add(this.lblMinutes);
        this.grpSchedule.Font = new Font(MainWindowText.UIFontName, 9.75F, FontStyle.Bold);
        this.grpSchedule.Location = new Point(12, 307);
        this.grpSchedule.Name = "grpSchedule";
        this.grpSchedule.Size = new Size(701, 180);
        this.grpSchedule.TabIndex = 2;
        this.grpSchedule.TabStop = false;
        this.grpSchedule.Text = MainWindowText.ScheduleGroupTitle;
        //
        // lblEditSyncTables
        //
        this.lblEditSyncTables.AutoSize = true;
        this.lblEditSyncTables.Cursor = Cursors.Hand;
        this.lblEditSyncTables.Font = new Font(MainWindowText.IconFontName, 14F);
        this.lblEditSyncTables.ForeColor = Color.FromArgb(100, 100, 100);
        this.lblEditSyncTables.Location = new Point(670, 0);
        this.lblEditSyncTables.Name = "lblEditSyncTables";
        this.lblEditSyncTables.Size = new Size(33, 25);
        this.lblEditSyncTables.TabIndex = 0;
        this.lblEditSyncTables.Text = MainWindowText.EditSyncTablesGlyph;
        this.lblEditSyncTables.Click += new EventHandler(this.btnEditSyncTables_Click);
        //
        // ckMonday
        //
        this.ckMonday.AutoSize = true;
        this.ckMonday.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckMonday.Location = new Point(180, 30);
        this.ckMonday.Name = "ckMonday";
        this.ckMonday.Size = new Size(52, 18);
        this.ckMonday.TabIndex = 0;
        this.ckMonday.Text = MainWindowText.MondayLabel;
        this.ckMonday.UseVisualStyleBackColor = true;
        //
        // ckTuesday
        //
        this.ckTuesday.AutoSize = true;
        this.ckTuesday.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckTuesday.Location = new Point(248, 30);
        this.ckTuesday.Name = "ckTuesday";
        this.ckTuesday.Size = new Size(48, 18);
        this.ckTuesday.TabIndex = 1;
        this.ckTuesday.Text = MainWindowText.TuesdayLabel;
        this.ckTuesday.UseVisualStyleBackColor = true;
        //
        // ckWednesday
        //
        this.ckWednesday.AutoSize = true;
        this.ckWednesday.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckWednesday.Location = new Point(311, 30);
        this.ckWednesday.Name = "ckWednesday";
        this.ckWednesday.Size = new Size(54, 18);
        this.ckWednesday.TabIndex = 2;
        this.ckWednesday.Text = MainWindowText.WednesdayLabel;
        this.ckWednesday.UseVisualStyleBackColor = true;
        //
        // ckThursday
        //
        this.ckThursday.AutoSize = true;
        this.ckThursday.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckThursday.Location = new Point(381, 30);
        this.ckThursday.Name = "ckThursday";
        this.ckThursday.Size = new Size(49, 18);
        this.ckThursday.TabIndex = 3;
        this.ckThursday.Text = MainWindowText.ThursdayLabel;
        this.ckThursday.UseVisualStyleBackColor = true;
        //
        // ckFriday
        //
        this.ckFriday.AutoSize = true;
        this.ckFriday.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckFriday.Location = new Point(446, 30);
        this.ckFriday.Name = "ckFriday";
        this.ckFriday.Size = new Size(41, 18);
        this.ckFriday.TabIndex = 4;
        this.ckFriday.Text = MainWindowText.FridayLabel;
        this.ckFriday.UseVisualStyleBackColor = true;
        //
        // ckSaturday
        //
        this.ckSaturday.AutoSize = true;
        this.ckSaturday.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckSaturday.Location = new Point(501, 30);
        this.ckSaturday.Name = "ckSaturday";
        this.ckSaturday.Size = new Size(47, 18);
        this.ckSaturday.TabIndex = 5;
        this.ckSaturday.Text = MainWindowText.SaturdayLabel;
        this.ckSaturday.UseVisualStyleBackColor = true;
        //
        // ckSunday
        //
        this.ckSunday.AutoSize = true;
        this.ckSunday.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckSunday.Location = new Point(563, 30);
        this.ckSunday.Name = "ckSunday";
        this.ckSunday.Size = new Size(50, 18);
        this.ckSunday.TabIndex = 6;
        this.ckSunday.Text = MainWindowText.SundayLabel;
        this.ckSunday.UseVisualStyleBackColor = true;
        //
        // ckbEnableDocumentSync
        //
        this.ckbEnableDocumentSync.AutoSize = true;
        this.ckbEnableDocumentSync.Font = new Font(MainWindowText.UIFontName, 9F);
        this.ckbEnableDocumentSync.Location = new Point(100, 151);
        this.ckbEnableDocumentSync.Name = "ckbEnableDocumentSync";
        this.ckbEnableDocumentSync.Size = new Size(191, 18);
        this.ckbEnableDocumentSync.TabIndex = 20;
        this.ckbEnableDocumentSync.Text = MainWindowText.EnableDocumentSyncLabel;
        this.ckbEnableDocumentSync.UseVisualStyleBackColor = true;
        this.ckbEnableDocumentSync.CheckedChanged += new EventHandler(this.ckbEnableDocumentSync_CheckedChanged);
        //
        // lblStartAt
        //
        this.lblStartAt.AutoSize = true;
        this.lblStartAt.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblStartAt.ForeColor = Color.Black;
        this.lblStartAt.Location = new Point(196, 72);
        this.lblStartAt.Name = "lblStartAt";
        this.lblStartAt.Size = new Size(63, 14);
        this.lblStartAt.TabIndex = 7;
        this.lblStartAt.Text = MainWindowText.StartAtCaption;
        //
        // txtStartAt
        //
        this.txtStartAt.CustomFormat = MainWindowText.TimeFormat;
        this.txtStartAt.Font = new Font(MainWindowText.UIFontName, 9F);
        this.txtStartAt.Format = DateTimePickerFormat.Custom;
        this.txtStartAt.Location = new Point(275, 69);
        this.txtStartAt.Name = "txtStartAt";
        this.txtStartAt.ShowUpDown = true;
        this.txtStartAt.Size = new Size(100, 22);
        this.txtStartAt.TabIndex = 8;
        //
        // lblStopAt
        //
        this.lblStopAt.AutoSize = true;
        this.lblStopAt.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblStopAt.ForeColor = Color.Black;
        this.lblStopAt.Location = new Point(381, 72);
        this.lblStopAt.Name = "lblStopAt";
        this.lblStopAt.Size = new Size(21, 14);
        this.lblStopAt.TabIndex = 9;
        this.lblStopAt.Text = MainWindowText.StopAtCaption;
        this.lblStopAt.Click += new EventHandler(this.lblStopAt_Click);
        //
        // txtStopAt
        //
        this.txtStopAt.CustomFormat = MainWindowText.TimeFormat;
        this.txtStopAt.Font = new Font(MainWindowText.UIFontName, 9F);
        this.txtStopAt.Format = DateTimePickerFormat.Custom;
        this.txtStopAt.Location = new Point(412, 69);
        this.txtStopAt.Name = "txtStopAt";
        this.txtStopAt.ShowUpDown = true;
        this.txtStopAt.Size = new Size(100, 22);
        this.txtStopAt.TabIndex = 10;
        this.txtStopAt.ValueChanged += new EventHandler(this.txtStopAt_ValueChanged);
        //
        // lblFrequency
        //
        this.lblFrequency.AutoSize = true;
        this.lblFrequency.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblFrequency.ForeColor = Color.Black;
        this.lblFrequency.Location = new Point(99, 115);
        this.lblFrequency.Name = "lblFrequency";
        this.lblFrequency.Size = new Size(111, 14);
        this.lblFrequency.TabIndex = 11;
        this.lblFrequency.Text = MainWindowText.FrequencyCaption;
        this.lblFrequency.Click += new EventHandler(this.lblFrequency_Click);
        //
        // cmbDelayHours
        //
        this.cmbDelayHours.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmbDelayHours.Font = new Font(MainWindowText.UIFontName, 9F);
        this.cmbDelayHours.Items.AddRange(new object[] {
            MainWindowText.DelayOption0,
            MainWindowText.DelayOption1,
            MainWindowText.DelayOption2,
            MainWindowText.DelayOption3,
            MainWindowText.DelayOption4,
            MainWindowText.DelayOption5,
            MainWindowText.DelayOption6,
            MainWindowText.DelayOption7,
            MainWindowText.DelayOption8,
            MainWindowText.DelayOption9,
            MainWindowText.DelayOption10,
            MainWindowText.DelayOption11,
            MainWindowText.DelayOption12,
            MainWindowText.DelayOption13,
            MainWindowText.DelayOption14,
            MainWindowText.DelayOption15,
            MainWindowText.DelayOption16,
            MainWindowText.DelayOption17,
            MainWindowText.DelayOption18,
            MainWindowText.DelayOption19,
            MainWindowText.DelayOption20,
            MainWindowText.DelayOption21,
            MainWindowText.DelayOption22,
            MainWindowText.DelayOption23,
            MainWindowText.DelayOption24});
        this.cmbDelayHours.Location = new Point(237, 112);
        this.cmbDelayHours.Name = "cmbDelayHours";
        this.cmbDelayHours.Size = new Size(110, 22);
        this.cmbDelayHours.TabIndex = 12;
        //
        // lblHours
        //
        this.lblHours.AutoSize = true;
        this.lblHours.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblHours.ForeColor = Color.Black;
        this.lblHours.Location = new Point(353, 115);
        this.lblHours.Name = "lblHours";
        this.lblHours.Size = new Size(44, 14);
        this.lblHours.TabIndex = 13;
        this.lblHours.Text = MainWindowText.HoursCaption;
        //
        // cmbDelayMins
        //
        this.cmbDelayMins.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmbDelayMins.Font = new Font(MainWindowText.UIFontName, 9F);
        this.cmbDelayMins.Items.AddRange(new object[] {
            MainWindowText.DelayOption0,
            MainWindowText.DelayOption1,
            MainWindowText.DelayOption5,
            MainWindowText.DelayOption10,
            MainWindowText.DelayOption15,
            MainWindowText.DelayOption30,
            MainWindowText.DelayOption45});
        this.cmbDelayMins.Location = new Point(411, 112);
        this.cmbDelayMins.Name = "cmbDelayMins";
        this.cmbDelayMins.Size = new Size(110, 22);
        this.cmbDelayMins.TabIndex = 14;
        //
        // lblMinutes
        //
        this.lblMinutes.AutoSize = true;
        this.lblMinutes.Font = new Font(MainWindowText.UIFontName, 9F);
        this.lblMinutes.ForeColor = Color.Black;
        this.lblMinutes.Location = new Point(527, 115);
        this.lblMinutes.Name = "lblMinutes";
        this.lblMinutes.Size = new Size(56, 14);
        this.lblMinutes.TabIndex = 15;
        this.lblMinutes.Text = MainWindowText.MinutesCaption;
        //
        // syncButton
        //
        this.syncButton.BackColor = SystemColors.Highlight;
        this.syncButton.Cursor = Cursors.Hand;
        this.syncButton.FlatAppearance.BorderColor = Color.FromArgb(56, 142, 60);
        this.syncButton.FlatStyle = FlatStyle.Flat;
        this.syncButton.Font = new Font(MainWindowText.UIFontName, 9F, FontStyle.Bold);
        this.syncButton.ForeColor = Color.White;
        this.syncButton.ImageAlign = ContentAlignment.MiddleLeft;
        this.syncButton.Location = new Point(12, 495);
        this.syncButton.Name = "syncButton";
        this.syncButton.Size = new Size(171, 38);
        this.syncButton.TabIndex = 3;
        this.syncButton.Text = MainWindowText.SyncNow;
        this.syncButton.UseVisualStyleBackColor = false;
        this.syncButton.Click += new EventHandler(this.syncButton_Click);
        //
        // ckForceSync
        //
        this.ckForceSync.AutoSize = true;
        this.ckForceSync.Font = new Font(MainWindowText.UIFontName, 8.25F);
        this.ckForceSync.Location = new Point(12, 546);
        this.ckForceSync.Name = "ckForceSync";
        this.ckForceSync.Size = new Size(118, 17);
        this.ckForceSync.TabIndex = 4;
        this.ckForceSync.Text = MainWindowText.ForceSyncLabel;
        this.ckForceSync.UseVisualStyleBackColor = true;
        //
        // registerButton
        //
        this.registerButton.BackColor = SystemColors.Highlight;
        this.registerButton.Cursor = Cursors.Hand;
        this.registerButton.FlatAppearance.BorderColor = Color.FromArgb(25, 118, 210);
        this.registerButton.FlatStyle = FlatStyle.Flat;
        this.registerButton.Font = new Font(MainWindowText.UIFontName, 9F, FontStyle.Bold);
        this.registerButton.ForeColor = Color.White;
        this.registerButton.ImageAlign = ContentAlignment.MiddleLeft;
        this.registerButton.Location = new Point(484, 495);
        this.registerButton.Name = "registerButton";
        this.registerButton.Size = new Size(108, 38);
        this.registerButton.TabIndex = 5;
        this.registerButton.Text = MainWindowText.RegisterButtonText;
        this.registerButton.UseVisualStyleBackColor = false;
        this.registerButton.Click += new EventHandler(this.registerButton_Click);
        //
        // CloseButton
        //
        this.CloseButton.BackColor = Color.FromArgb(158, 158, 158);
        this.CloseButton.Cursor = Cursors.Hand;
        this.CloseButton.FlatAppearance.BorderColor = Color.FromArgb(117, 117, 117);
        this.CloseButton.FlatStyle = FlatStyle.Flat;
        this.CloseButton.Font = new Font(MainWindowText.UIFontName, 9F, FontStyle.Bold);
        this.CloseButton.ForeColor = Color.White;
        this.CloseButton.ImageAlign = ContentAlignment.MiddleLeft;
        this.CloseButton.Location = new Point(605, 495);
        this.CloseButton.Name = "CloseButton";
        this.CloseButton.Size = new Size(108, 38);
        this.CloseButton.TabIndex = 6;
        this.CloseButton.Text = MainWindowText.CloseButtonText;
        this.CloseButton.UseVisualStyleBackColor = false;
        this.CloseButton.Click += new EventHandler(this.CloseButton_Click);
        //
        // checkUpdatesButton
        //
        this.checkUpdatesButton.BackColor = SystemColors.Highlight;
        this.checkUpdatesButton.Cursor = Cursors.Hand;
        this.checkUpdatesButton.FlatAppearance.BorderColor = Color.FromArgb(0, 100, 180);
        this.checkUpdatesButton.FlatStyle = FlatStyle.Flat;
        this.checkUpdatesButton.Font = new Font(MainWindowText.UIFontName, 9F, FontStyle.Bold);
        this.checkUpdatesButton.ForeColor = Color.White;
        this.checkUpdatesButton.ImageAlign = ContentAlignment.MiddleLeft;
        this.checkUpdatesButton.Location = new Point(189, 495);
        this.checkUpdatesButton.Name = "checkUpdatesButton";
        this.checkUpdatesButton.Size = new Size(171, 38);
        this.checkUpdatesButton.TabIndex = 11;
        this.checkUpdatesButton.Text = MainWindowText.CheckUpdatesLabel;
        this.checkUpdatesButton.UseVisualStyleBackColor = false;
        this.checkUpdatesButton.Click += new EventHandler(this.checkUpdatesButton_Click);
        this.btnXraySettings.Location = new Point(366, 495);
        this.btnXraySettings.Name = "btnXraySettings";
        this.btnXraySettings.Size = new Size(112, 38);
        this.btnXraySettings.Text = "X-ray Settings";
        this.btnXraySettings.Click += new EventHandler(this.btnXraySettings_Click);
        //
        // notifyIcon1
        //
        this.notifyIcon1.Text = MainWindowText.TrayToolTipText;
        this.notifyIcon1.Visible = true;
        //
        // hiddenButton1
        //
        this.hiddenButton1.Location = new Point(-1000, -1000);
        this.hiddenButton1.Name = "hiddenButton1";
        this.hiddenButton1.Size = new Size(1, 1);
        this.hiddenButton1.TabIndex = 8;
        this.hiddenButton1.Visible = false;
        //
        // hiddenButton2
        //
        this.hiddenButton2.Location = new Point(-1000, -1000);
        this.hiddenButton2.Name = "hiddenButton2";
        this.hiddenButton2.Size = new Size(1, 1);
        this.hiddenButton2.TabIndex = 9;
        this.hiddenButton2.Visible = false;
        //
        // hiddenButton3
        //
        this.hiddenButton3.Location = new Point(-1000, -1000);
        this.hiddenButton3.Name = "hiddenButton3";
        this.hiddenButton3.Size = new Size(1, 1);
        this.hiddenButton3.TabIndex = 10;
        this.hiddenButton3.Visible = false;
        //
        // progressBarUpdate
        //
        this.progressBarUpdate.Location = new Point(188, 544);
        this.progressBarUpdate.Name = "progressBarUpdate";
        this.progressBarUpdate.Size = new Size(171, 23);
        this.progressBarUpdate.Style = ProgressBarStyle.Marquee;
        this.progressBarUpdate.TabIndex = 12;
        this.progressBarUpdate.Visible = false;
        //
        // lblUpdateStatus
        //
        this.lblUpdateStatus.AutoSize = true;
        this.lblUpdateStatus.Font = new Font(MainWindowText.UIFontName, 8.25F);
        this.lblUpdateStatus.ForeColor = Color.FromArgb(64, 64, 64);
        this.lblUpdateStatus.Location = new Point(189, 566);
        this.lblUpdateStatus.Name = "lblUpdateStatus";
        this.lblUpdateStatus.Size = new Size(0, 13);
        this.lblUpdateStatus.TabIndex = 13;
        this.lblUpdateStatus.Visible = false;
        //
        // MainWindow
        //
        this.AutoScaleDimensions = new SizeF(7F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.BackColor = Color.White;
        this.ClientSize = new Size(725, 579);
        this.Controls.Add(this.checkUpdatesButton);
        this.Controls.Add(this.btnXraySettings);
        this.Controls.Add(this.CloseButton);
        this.Controls.Add(this.registerButton);
        this.Controls.Add(this.ckForceSync);
        this.Controls.Add(this.syncButton);
        this.Controls.Add(this.grpSchedule);
        this.Controls.Add(this.grpCRMConfiguration);
        this.Controls.Add(this.grpServiceStatus);
        this.Controls.Add(this.hiddenButton1);
        this.Controls.Add(this.hiddenButton2);
        this.Controls.Add(this.hiddenButton3);
        this.Controls.Add(this.progressBarUpdate);
        this.Controls.Add(this.lblUpdateStatus);
        this.DoubleBuffered = true;
        this.Font = new Font(MainWindowText.UIFontName, 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.Icon = ((Icon)(resources.GetObject(MainWindowText.FormIconResourceKey)));
        this.MaximizeBox = false;
        this.Name = "MainWindow";
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = MainWindowText.FormTitle;
        this.Load += new EventHandler(this.MainWindow_Load);
        this.grpServiceStatus.ResumeLayout(false);
        this.grpServiceStatus.PerformLayout();
        this.grpCRMConfiguration.ResumeLayout(false);
        this.grpCRMConfiguration.PerformLayout();
        ((ISupportInitialize)this.btnBrowseFolder).EndInit();
        this.grpSchedule.ResumeLayout(false);
        this.grpSchedule.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
