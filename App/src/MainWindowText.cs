/*
 * Captions, messages, format strings and font names of the main window. A few values decide
 * behaviour: the CRM names must be the names the PMS adapters register under, the delay options
 * parse as numbers, the INI names are those the sign-in window reads and writes, ErrorAlreadyExists
 * is looked for in the registration server's reply, and the two sync results are compared with the
 * worker's result.
 */
internal static class MainWindowText
{
    public const string FormTitle = "Connector";
    public const string FormIconResourceKey = "$this.Icon";
    public const string TrayToolTipText = "Connector";
    public const string UIFontName = "Segoe UI";
    public const string IconFontName = "Segoe MDL2 Assets";
    public const string EditSyncTablesGlyph = "\uE70F";
    public const string TimeFormat = "hh:mm tt";

    public const string ServiceStatusGroupTitle = "Service Status";
    public const string EnvironmentCaption = "Environment:";
    public const string AppEnvironment = "Production";
    public const string StatusCaption = "Status:";
    public const string StatusDot = "\u25CF";
    public const string StatusUnknownText = "Unknown";
    public const string RunningStatusText = "Running";
    public const string StoppedStatusText = "Stopped";
    public const string StartingStatusText = "Starting...";
    public const string StoppingStatusText = "Stopping...";
    public const string PausedStatusText = "Paused";
    public const string NotInstalledStatusText = "Not installed";
    public const string ErrorStatusText = "Error reading service status";
    public const string StartLinkText = "Start";
    public const string StopLinkText = "Stop";
    public const string RestartLinkText = "Restart";

    public const string CRMConfigurationGroupTitle = "PMS Configuration";
    public const string CRMNameCaption = "Practice management system:";
    public const string CRMVersionCaption = "Version:";
    public const string DataPathCaption = "Data path:";
    public const string DatabaseNameCaption = "Database name:";
    public const string DBUserCaption = "Database user:";
    public const string DBPasswordCaption = "Database password:";
    public const string DefaultCRMVersion = "Default";
    public const string CRMNameOption01 = "OpenDental";
    public const string CRMNameOption02 = "EagleSoft";
    public const string CRMNameOption03 = "Curve Dental";
    public const string CRMNameOption04 = "Dentrix";
    public const string CRMNameOption05 = "Dentrix Ascend";
    public const string CRMNameOption06 = "Dentrix Enterprise";
    public const string CRMNameOption07 = "Easy Dental";
    public const string CRMNameOption08 = "SoftDent";
    public const string CRMNameOption09 = "PracticeWorks";
    public const string CRMNameOption10 = "Denticon";
    public const string CRMNameOption11 = "Practice-Web";
    public const string CRMNameOption12 = "Cloud 9";
    public const string CRMNameOption13 = "Dolphin";
    public const string CRMNameOption14 = "Orthotrac";
    public const string CRMNameOption15 = "MacPractice";
    public const string CRMNameOption16 = "DentiMax";

    public const string ScheduleGroupTitle = "Sync Schedule";
    public const string MondayLabel = "Mon";
    public const string TuesdayLabel = "Tue";
    public const string WednesdayLabel = "Wed";
    public const string ThursdayLabel = "Thu";
    public const string FridayLabel = "Fri";
    public const string SaturdayLabel = "Sat";
    public const string SundayLabel = "Sun";
    public const string EnableDocumentSyncLabel = "Enable document sync";
    public const string StartAtCaption = "Start at:";
    public const string StopAtCaption = "Stop at:";
    public const string FrequencyCaption = "Every:";
    public const string HoursCaption = "hours";
    public const string MinutesCaption = "minutes";
    public const string DelayOption0 = "0";
    public const string DelayOption1 = "1";
    public const string DelayOption2 = "2";
    public const string DelayOption3 = "3";
    public const string DelayOption4 = "4";
    public const string DelayOption5 = "5";
    public const string DelayOption6 = "6";
    public const string DelayOption7 = "7";
    public const string DelayOption8 = "8";
    public const string DelayOption9 = "9";
    public const string DelayOption10 = "10";
    public const string DelayOption11 = "11";
    public const string DelayOption12 = "12";
    public const string DelayOption13 = "13";
    public const string DelayOption14 = "14";
    public const string DelayOption15 = "15";
    public const string DelayOption16 = "16";
    public const string DelayOption17 = "17";
    public const string DelayOption18 = "18";
    public const string DelayOption19 = "19";
    public const string DelayOption20 = "20";
    public const string DelayOption21 = "21";
    public const string DelayOption22 = "22";
    public const string DelayOption23 = "23";
    public const string DelayOption24 = "24";
    public const string DelayOption30 = "30";
    public const string DelayOption45 = "45";

    public const string SyncNow = "Sync Now";
    public const string ForceSyncLabel = "Force full sync";
    public const string RegisterButtonText = "Register";
    public const string CloseButtonText = "Close";
    public const string CancelSyncLabel = "Cancel";
    public const string CancellingLabel = "Cancelling...";
    public const string SyncingLabel = "Syncing";
    public const string CancelHint = " (click to cancel)";
    public const string Sync_Success = "Success";
    public const string Sync_Cancelled = "Cancelled";
    public const string SyncCompleted = "Sync completed successfully.";
    public const string SyncCancelledMessage = "Sync was cancelled.";
    public const string SyncErrorPrefix = "Sync failed: ";
    public const string SyncDataItemsCleared = "Sync data items cleared: every item will be synced.";
    public const string SyncDataItemsSaved = "Sync data items saved: ";
    public const string ErrorOpeningSyncDataEditor = "Error opening the sync data editor: ";
    public const string DocumentSyncNotSaved = "The document sync setting was not saved: ";

    public const string ErrorAlreadyExists = "already exists";
    public const string ErrorConnectionAlreadyExists = "A connection for ";
    public const string ErrorOverrideConnection = " is already registered on another machine. Do you want to move it to this machine?";
    public const string ErrorValidatingSaveConnection = "Error while validating and saving the connection: ";
    public const string ConnectionRegistered = "The connection was registered successfully.";
    public const string ErrorCouldNotConnect = "Could not connect to ";
    public const string ErrorConnectionFailed = ". Connection failed: ";

    public const string ServiceStarted = "Service started successfully.";
    public const string ServiceStartTimeout = "Service is starting; it did not reach the running state within 30 seconds.";
    public const string FailedToStart = "Failed to start the service: ";
    public const string PleaseTryAgain = " Please try again.";
    public const string UnexpectedError = "Unexpected error: ";
    public const string StopConfirm = "Are you sure you want to stop the service?";
    public const string ServiceStopped = "Service stopped successfully.";
    public const string ServiceStopTimeout = "Service is stopping; it did not stop within 30 seconds.";
    public const string ServiceStopError = "Failed to stop the service: ";
    public const string ServiceControlError = "Error controlling the service: ";
    public const string RestartConfirm = "Are you sure you want to restart the service?";
    public const string ServiceRestartedInfo = "Service restarted successfully.";
    public const string ServiceRestartedCheckInfo = "Service restart is taking longer than expected. Please check its status.";
    public const string ServiceRestartFailed = "Failed to restart the service: ";
    public const string ServiceRestartError = "Error restarting the service: ";

    public const string CheckUpdatesLabel = "Check Updates";
    public const string CheckingUpdatesLabel = "Checking...";
    public const string CheckUpdatesConfirm = "Do you want to check for updates now?";
    public const string UpdateStartingStatus = "Starting update check...";
    public const string UpdateInitializingStatus = "Initializing...";
    public const string UpdateLoadingBusinessStatus = "Loading business details...";
    public const string UpdateBusinessFoundStatus = "Business details found.";
    public const string UpdateNoBusinessStatus = "No business details found. Please sign in first.";
    public const string UpdateConnectingStatus = "Connecting to the update server...";
    public const string UpdateCheckingStatus = "Checking for updates...";
    public const string UpdatesFoundFormat = "{0} update(s) found.";
    public const string InstallingUpdatesStatus = "Installing updates...";
    public const string UpdateCompletedStatus = "Update completed.";
    public const string UpToDateStatus = "You are up to date.";
    public const string UpdateErrorStatus = "Update error: ";
    public const string UpdateFailedStatus = "Update failed.";
    public const string UpdateFailedMessage = "Update failed: ";
    public const string UpdateInstalledMessage = "Updates were installed successfully.";
    public const string NoUpdatesStatus = "No updates available.";
    public const string NoUpdatesMessage = "No updates are available.";
    public const string UpdateErrorPrefix = "Error starting the update check: ";
    public const string BetaModeStatus = "Beta mode enabled.";
    public const string UpdateIniSection = "config";
    public const string NextUpdateCheckKey = "nextUpdateTime";
    public const string BetaIniKey = "IsBetaAccount";
    public const string BetaIniValue = "true";
    public const string UpdateDateFormat = "yyyy-MM-dd HH:mm:ss";
    public const string UpdateLogModule = "MainWindow";
    public const string UpdateLogAction = "UpdateWorker_DoWork";
    public const string UpdateLogErrorPrefix = "Update error: ";
    public const string LiveUpdateLogModule = "LiveUpdate";
    public const string LiveUpdateLogAction = "CheckAndApplyUpdates";
    public const string UpdateCheckStartedLog = "Update check started";
    public const string UpdateCheckFinishedLog = "Update check finished";
}
