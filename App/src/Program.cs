/*
 * Allows only one running copy by using a named system mutex, then opens the sign-in window. Main
 * tries to create the mutex and take ownership of it. If another copy already created it, a
 * Yes/No/Cancel prompt chooses between KillOtherInstances followed by a fresh start,
 * ActivateExistingInstance, or exiting. LaunchApplication sets up Windows Forms, copies branding
 * into SettingsData, runs LoginForm, and releases the shared mutex field when the message loop
 * ends. Other copies are found by matching the current process name.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DataModels;

internal static class SingleInstanceStarter
{
    /// <summary>
    /// Kept for the whole life of the process; the Yes branch replaces it with a new instance, and
    /// LaunchApplication's finally block releases and disposes it.
    /// </summary>
    private static Mutex mutex;

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "IsIconic")]
    private static extern bool IsIconic(IntPtr hWnd);

    /// <summary>
    /// Call before Application.Run so the shared settings carry the app's name and support contacts.
    /// </summary>
    private static void ApplyAppBranding()
    {
        SettingsData.AppBrandName = AppBranding.GetAppName();
        SettingsData.AppSupportPhone = AppBranding.GetSupportPhone();
        SettingsData.AppSupportEmail = AppBranding.GetSupportEmail();
    }

    [STAThread]
    static void Main()
    {
        // Check if the application is already running
        string appGuid = ResourceStrings.jp(1185620576) + System.Reflection.Assembly.GetExecutingAssembly().GetType().GUID.ToString();

        bool createdNew;
        // createdNew comes back false when the named mutex already exists, which is how a second
        // copy detects the first.
        mutex = new System.Threading.Mutex(true, appGuid, out createdNew);

        // Another instance has a mutex - ask the user what to do
        if (!createdNew)
        {
            DialogResult result = MessageBox.Show(
                ResourceStrings.jp(1185620502),
                ResourceStrings.jp(1185620310),
                MessageBoxButtons.YesNoCancel,
                MessageBoxIcon.Question);

            // Yes restarts fresh and No switches to the running copy; Cancel, or closing the
            // prompt, falls to the default case.
            switch (result)
            {
                case DialogResult.Yes:
                    // 1. Kill the old process
                    KillOtherInstances();
                    // 2. Release the old mutex if it still holds it
                    try
                    {
                        mutex.ReleaseMutex();
                    }
                    catch { }
                    // Closed even when it was never held, so this copy keeps no handle to it
                    mutex.Dispose();
                    // 3. Brief wait for process cleanup
                    Thread.Sleep(500);
                    // 4. Re-acquire the mutex so the new instance can start
                    mutex = new System.Threading.Mutex(true, appGuid, out createdNew);
                    // The other copy still holds it: this one does not start beside it
                    if (!createdNew) return;
                    // 5. Proceed with normal startup
                    LaunchApplication();
                    return; // LaunchApplication handles its own mutex release

                case DialogResult.No:
                    // Activate the existing instance
                    ActivateExistingInstance();
                    return;

                default:
                    // Exit silently - no need to release mutex since we never acquired it
                    return;
            }
        }

        // This is the first instance - proceed with normal startup
        LaunchApplication();
    }

    private static void LaunchApplication()
    {
        try
        {
            // Both calls must come before any form is created; SetCompatibleTextRenderingDefault
            // throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SingleInstanceStarter.ApplyAppBranding();
            // Blocks until the sign-in form's message loop ends, so the finally block runs only
            // when the application exits or after a failure.
            Application.Run(new LoginForm());
        }
        catch (Exception ex)
        {
            // Any exception that escapes startup or the message loop is shown with its message
            // appended to the resource text, and Main then returns instead of crashing.
            MessageBox.Show(
                ResourceStrings.jp(1185620320) + ex.Message,
                ResourceStrings.jp(1185615524),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
        finally
        {
            // Always release the mutex when the application exits
            if (mutex != null)
            {
                try
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
                catch { /* Ignore errors during cleanup */ }
            }
        }
    }

    private static void KillOtherInstances()
    {
        try
        {
            Process currentProcess = Process.GetCurrentProcess();
            // Matches by process name, so any process with the same executable name is killed, not
            // only copies holding the mutex.
            foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (process.Id != currentProcess.Id)
                {
                    try
                    {
                        process.Kill();
                        // Waits up to 2000 ms per process; a failure on one process is ignored and
                        // the loop moves on to the next.
                        process.WaitForExit(2000);
                    }
                    catch { /* Intentionally empty - ignore errors when killing processes */ }
                }
            }

            // A further 500 ms pause after all the kills, before Main's own 500 ms wait.
            System.Threading.Thread.Sleep(500);
        }
        catch { /* Intentionally empty - ignore errors during process enumeration */ }
    }

    private static void ActivateExistingInstance()
    {
        try
        {
            Process currentProcess = Process.GetCurrentProcess();
            // Only the first other process with the same name is activated; the break ends the
            // loop.
            foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (process.Id != currentProcess.Id)
                {
                    IntPtr windowHandle = process.MainWindowHandle;
                    // A minimized window is restored first, because bringing it to the foreground
                    // alone would leave it minimized.
                    if (IsIconic(windowHandle))
                        ShowWindow(windowHandle, 9); // SW_RESTORE = 9
                    SetForegroundWindow(windowHandle);
                    break;
                }
            }
        }
        catch { /* Intentionally empty - ignore errors when activating existing instance */ }
    }
}
