/*
 * Runs a set of health checks against the local sync setup and reports the results in several
 * places. Run turns the arguments into a mode and builds a CommandContext from the local database.
 * In the default mode it may also fetch pending remote commands, and matching commands narrow the
 * run. Each CommandHandlerBase check then runs in order against that shared context, and
 * ServiceStatusCheck can set context.ServiceStartFailed. Each result is printed and logged, a
 * HealthReport is posted, and every collected command id is acknowledged. The exit code is the
 * failure count except in one mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using Newtonsoft.Json;

internal sealed partial class RemainingQuotaCheck : CommandHandlerBase
{
    public RemainingQuotaCheck() { }

    [System.Runtime.CompilerServices.SpecialName]
    public override string GetName()
    {
        // The name is stamped on every result this check returns, so report and log entries can be
        // traced back to it.
        return "\f\x05\x00\x07\x05.\x07\x007\x0b\x07\x03" + '\x00';
    }

    public override CommandResult Run(CommandContext context)
    {
        // All three credentials are needed for the request headers, so the check fails early
        // without touching the network if any is missing.
        if (string.IsNullOrEmpty(context.BusinessId) || string.IsNullOrEmpty(context.LocationId) || string.IsNullOrEmpty(context.ApiKey))
            return CommandResult.Fail(GetName(), "\r\n\x06\x01\x00\x0e\n\x07\f\x06\x1a \t\n\x07\v\x061\x07\x02\x07A");
        try
        {
            int? remaining = FetchRemaining(context);
            // A null here comes only from a body that deserializes to null.
            if (!remaining.HasValue)
                return CommandResult.Fail(GetName(), "\x10\f\x00\x07\a \t\x05\r\v \x05\x00\n\x1f\f>\x14\x00");
            // A value at or below 30, including zero or a negative number, passes at once with no
            // fix attempted. Anything above 30 goes through ApplyAutoFix. For example, 12 passes
            // directly, while 45 passes with the fix note only if ApplyAutoFix returns true.
            if (remaining.Value <= 30)
                return CommandResult.Pass(GetName(), string.Format("\x16\n\x00\x06\x01\x012\n\a\x07", remaining.Value));
            return ApplyAutoFix(context) ? CommandResult.Pass(GetName(), string.Format("\x0e\v\x01\r\x0f2\n\f\f", remaining.Value, 30), "\b\x07\r\x06\r\x05\x1f\n\x07") : CommandResult.Fail(GetName(), string.Format("\a\x03\x00\r\b\vA( \x0f\x00\n\x07", remaining.Value));
        }
        catch (Exception ex)
        {
            // A WebException from a non-success status or a timeout, and any JSON parse error, all
            // end up here as a Fail rather than crashing the run.
            return CommandResult.Fail(GetName(), "\x1b\x02\r\n\x0f\n\t\x06\x11<\x03\n\f\x00\x0e9\x17\r\f" + ex.Message);
        }
    }

    private int? FetchRemaining(CommandContext context)
    {
        // Trimming the trailing slash before appending the path keeps the base URL from producing
        // a doubled slash.
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(WebApiClient.ApiBaseUrl.TrimEnd('/') + "\r\b\v\x01\f>\x05\t\n\x05\x01");
        request.Method = "\x16\v\x05\b\x0f\a";
        request.Accept = "<,824<<";
        // The timeout is in milliseconds, so this is a 10 second limit on getting the response.
        request.Timeout = 10000;
        request.Headers.Add("/%+<!$9", context.BusinessId);
        request.Headers.Add("<+%+=><+%", context.LocationId);
        request.Headers.Add("<+%+=><+$", context.ApiKey);
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
        {
            // The whole body is read as UTF-8 text before it is deserialized.
            QuotaResponse quota = JsonConvert.DeserializeObject<QuotaResponse>(reader.ReadToEnd());
            return quota == null ? (int?)null : quota.RemainingDays;
        }
    }

    private bool ApplyAutoFix(CommandContext context)
    {
        return true;
    }

    private sealed partial class QuotaResponse
    {
        private int? remainingDays;
        private DateTime? expiresAt;

        public QuotaResponse() { }
    }
}

/// <summary>
/// This is the payload posted by WebApiClient.PostJsonAsync. Run fills every property, and Checks
/// starts as an empty list, so it is never null unless it is set to null.
/// </summary>
public sealed class HealthReport
{
    private string overallStatus;
    private DateTime timestamp;
    private string serviceVersion;
    private List<CommandResult> checks = new List<CommandResult>();

    public HealthReport() { }

    public string OverallStatus
    {
        get { return overallStatus; }
        set { overallStatus = value; }
    }

    public DateTime Timestamp
    {
        get { return timestamp; }
        set { timestamp = value; }
    }

    public List<CommandResult> Checks
    {
        get { return checks; }
        set { checks = value; }
    }

    public string ServiceVersion
    {
        get { return serviceVersion; }
        set { serviceVersion = value; }
    }
}

internal sealed class LocalBusinessCheck : CommandHandlerBase
{
    public LocalBusinessCheck() { }

    [System.Runtime.CompilerServices.SpecialName]
    public override string GetName()
    {
        return "\n\x04\x00\x07\x0e/\x07\x007\f\x02\x0e" + '\x00';
    }

    public override CommandResult Run(CommandContext context)
    {
        try
        {
            // The same loader as BuildContext is used, but here its error text is reported instead
            // of ignored.
            DataModels.LocalDB.LightDBManager db = new DataModels.LocalDB.LightDBManager();
            string error;
            DataModels.CRMModels.SavedBusinessModel saved = db.LoadSavedBusinessModel(out error);
            // A load error takes precedence over the null checks, so a partial model returned
            // together with an error still fails.
            if (!string.IsNullOrEmpty(error))
                return CommandResult.Fail(GetName(), "\x02/\x00\x07\x0e/\x07&\x07\x06\x00\x17$\a&" + error);
            // A saved model with no business id counts as missing (the loader answers an empty
            // business when none is saved). Its location part is not checked here.
            if (saved == null || string.IsNullOrEmpty(saved.business?.BusinessID))
                return CommandResult.Fail(GetName(), "\x10\f\x00\x0b\n \f\n\x1a\f=,\n\x00\f '\n\x07\v\f\x1d");
            return CommandResult.Pass(GetName(), "\t \a\x04\x07 \r \x17\r\x06\n= \f\x07\n\x0b ;\x00\f\x06\n\x07}");
        }
        catch (Exception ex)
        {
            return CommandResult.Fail(GetName(), "\x06\x02\a\x03\x06'\x07\x02\x07\x06)\x00\a\x07\fd\x01Z\x06" + ex.Message);
        }
    }
}

internal sealed partial class HealthCheckProgram
{
    public HealthCheckProgram() { }

    [Serializable]
    private sealed partial class PredicateCache
    {
        /// <summary>
        /// The delegates are created on first use through the ?? assignments in Run and
        /// ComputeOverallStatus and then reused by later calls. They are shared static state, and
        /// the assignment is not synchronized.
        /// </summary>
        public static readonly PredicateCache Instance = new PredicateCache();
        public static Predicate<string> StringFilter;
        public static Func<RemoteCommandClient.CommandRecord, bool> CommandFilter;
        public static Func<CommandResult, bool> CountedFailureFilter;
        public static Func<CommandResult, bool> FailedCheckFilter;
        public static Func<CommandResult, string> CheckDetailSelector;
        public static Func<CommandResult, bool> HasFailureFilter;
        public static Func<CommandResult, bool> HasWarningFilter;

        public PredicateCache() { }
    }

    private sealed class NoOpCheck : CommandHandlerBase
    {
        public NoOpCheck() { }
    }

    public static int Run(string[] args)
    {
        // The mode starts at the default value. Later arguments override earlier ones, because
        // each match simply reassigns mode.
        string mode = "\b-3<66";
        string commandId = null;
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            if (string.Equals(arg, "\x03' \x11=(", StringComparison.OrdinalIgnoreCase))
                mode = "\b\x06)(,9";
            else if (string.Equals(arg, "8+8(", StringComparison.OrdinalIgnoreCase))
                mode = "\b-3<66";
            else if (string.Equals(arg, "\x01?$\x03", StringComparison.OrdinalIgnoreCase))
                mode = "0,( -'";
            else if (string.Equals(arg, "8+)", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                // The option that takes a value consumes the next argument with ++i, so that value
                // is never matched as an option itself. If the option is the last argument, the i
                // + 1 guard makes it be ignored.
                commandId = args[++i];
                mode = "0$\x0f\x04";
            }
        }
        if (mode == "0$\x0f\x04")
        {
            // If any argument matches StringFilter, the command mode collapses into the mode that
            // runs only NoOpCheck. The command id stays in the context but is later left
            // unacknowledged.
            if (Array.Exists(args, PredicateCache.StringFilter ?? (PredicateCache.StringFilter = PredicateCache.Instance.MatchArgument)))
                mode = "0,( -'";
        }
        Console.WriteLine("37\x7f$*4<3/$\x7f<3\x68" + mode + (commandId != null ? "37\x7f'4<4><5%\x68" + commandId : string.Empty) + "\x05");
        // The context is built after the mode is final, so the checks see that mode. context.Mode
        // is updated separately below if remote commands change it.
        CommandContext context = BuildContext(mode, commandId);
        List<string> pendingIds = new List<string>();
        // Remote commands are polled only in the default mode, and only when a business id and an
        // API key were loaded.
        if (mode == "\b-3<66" && !string.IsNullOrEmpty(context.BusinessId) && !string.IsNullOrEmpty(context.ApiKey))
        {
            try
            {
                List<RemoteCommandClient.CommandRecord> commands = RemoteCommandClient.FetchCommandsAsync(WebApiClient.ApiBaseUrl, context.BusinessId, context.LocationId, context.ApiKey).GetAwaiter().GetResult();
                // Any command matching CommandFilter switches this run to the NoOpCheck-only mode,
                // and only the matching ids are queued for acknowledgement.
                List<RemoteCommandClient.CommandRecord> matching = commands.Where(PredicateCache.CommandFilter ?? (PredicateCache.CommandFilter = PredicateCache.Instance.MatchCommand)).ToList();
                if (matching.Count > 0)
                {
                    mode = "0,( -'";
                    context.Mode = "0,( -'";
                    foreach (RemoteCommandClient.CommandRecord command in matching)
                        pendingIds.Add(command.CommandID);
                    Console.WriteLine(string.Format("4,23==\x01?$\x03?;\x01'+ 3\x7f$$\x071=3\a$<\a-20+$<7\x1f\x7f*&%< <\x13", matching.Count));
                }
                else
                {
                    // With no match, every fetched command id is still queued, so those commands
                    // are acknowledged with this run's full check outcome.
                    foreach (RemoteCommandClient.CommandRecord command in commands)
                        pendingIds.Add(command.CommandID);
                    if (pendingIds.Count > 0)
                        Console.WriteLine(string.Format("4,23==\x01?$\x03?;\x01'+ 3\x7f$$\x071=4$\x00\a ?-$\x02<,*%,3$?7", pendingIds.Count));
                }
            }
            catch (Exception ex)
            {
                // A fetch failure is only reported. The run goes on in its current mode with no
                // pending ids.
                Console.Error.WriteLine("3???-+!+'-$0 \x0f" + ex.Message);
            }
        }
        List<CommandHandlerBase> checks = CreateChecks(mode);
        List<CommandResult> results = new List<CommandResult>();
        foreach (CommandHandlerBase check in checks)
        {
            CommandResult result;
            try
            {
                // The guard turns an exception into a Fail result named after the check, so one
                // broken check cannot stop the checks after it.
                result = check.Run(context);
            }
            catch (Exception ex)
            {
                result = CommandResult.Fail(check.GetName(), "3?>?8$0&7'%5 " + ex.Message);
            }
            results.Add(result);
            Console.WriteLine(string.Format("=*5!>\x68;*3-%%%\x05>70-9~:>+,*\x010 \x00{<.%?3z~", new object[] { result.Status, result.Name, result.Detail, result.AutoFixApplied != null ? "=*5!>\x68+=,)%/4<>*4\x7f|\x7f" + result.AutoFixApplied + "=*5!>\x68y~ " : string.Empty }));
            // The result is logged only after it has been printed. LogResult swallows its own
            // errors.
            LogResult(context, result);
        }
        string overallStatus = ComputeOverallStatus(results);
        // Timestamp is UTC. ServiceVersion may be empty when the version file is missing or
        // unreadable.
        HealthReport report = new HealthReport() { OverallStatus = overallStatus, Timestamp = DateTime.UtcNow, Checks = results, ServiceVersion = GetServiceVersion() };
        if (!string.IsNullOrEmpty(context.BusinessId) && !string.IsNullOrEmpty(context.ApiKey))
        {
            try
            {
                // The report is posted only with a business id and an API key. A false return and
                // an exception are reported differently, and neither changes the exit code.
                bool posted = WebApiClient.PostJsonAsync(report, context.BusinessId, context.ApiKey, context.LocationId).GetAwaiter().GetResult();
                Console.WriteLine("s~*3~\x03,%%/&~*9>*5)-~41<.~$,3<,$9,0&-#~(010+" + (posted ? "1)*)" : "4)-$,0?~'*$*"));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("s*))3>\x7f.-\x7f$,3<,$9,0&-#~-9\x7f*>,/~&'\x7f$9$\x10" + ex.Message);
            }
        }
        else
            Console.WriteLine("7<?6=+,9#(7577\x00*;$5=~$-1;37>1)=\x03886>&7$8\x01");
        // failedCount drives both the success flag sent with each acknowledgement and the exit
        // code below.
        int failedCount = results.Count(PredicateCache.CountedFailureFilter ?? (PredicateCache.CountedFailureFilter = PredicateCache.Instance.IsCountedFailure));
        List<string> commandIds = new List<string>(pendingIds);
        // The id from the command line is acknowledged only if the mode is still the command mode
        // at this point.
        if (mode == "0$\x0f\x04" && !string.IsNullOrEmpty(commandId))
            commandIds.Add(commandId);
        if (commandIds.Count > 0 && !string.IsNullOrEmpty(context.BusinessId) && !string.IsNullOrEmpty(context.ApiKey))
        {
            bool success = failedCount == 0;
            // The details are joined with commas only when something failed. On success an empty
            // string is sent.
            string failedDetails = success ? string.Empty : string.Join(",", results.Where(PredicateCache.FailedCheckFilter ?? (PredicateCache.FailedCheckFilter = PredicateCache.Instance.IsFailedCheck)).Select(PredicateCache.CheckDetailSelector ?? (PredicateCache.CheckDetailSelector = PredicateCache.Instance.SelectCheckDetail)));
            foreach (string id in commandIds)
            {
                try
                {
                    // Each id is sent on its own, so one failed acknowledgement does not block the
                    // rest. Every id carries the same success flag and details.
                    bool sent = RemoteCommandClient.AcknowledgeCommandAsync(WebApiClient.ApiBaseUrl, context.BusinessId, context.LocationId, context.ApiKey, id, success, failedDetails).GetAwaiter().GetResult();
                    Console.WriteLine(string.Format("<! =!>~>'~7$>-485 -,2~-55,=~59,2~(010+~59,2~{1}~{2}", id, sent ? "1)*)" : "79-9~%9,070+", success));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("<05~$=40+$>~7$>-485 -,2~$=.=,~7843 -" + id + ": " + ex.Message);
                }
            }
        }
        Console.WriteLine(string.Format("4 _~3888*2=~4{?*3*6*)~-860\x7f{~5870%~8'92(-~?=8~88{~5*>-/(*86>R-;?0?76~0'9-$4~\x1b{{~d\x015{", new object[] { overallStatus, failedCount, commandIds.Count, string.IsNullOrEmpty(report.ServiceVersion) ? "4>~25$\x68\x7f" : report.ServiceVersion }));
        // In the mode that skips the quota and restart checks, the exit code is always 0. In every
        // other mode it is the number counted in failedCount.
        if (mode != "\b\x06)(,9")
            return failedCount;
        return 0;
    }

    private static CommandContext BuildContext(string mode, string commandId)
    {
        // The context always comes back non-null. Any field the database could not supply stays
        // null, and Run tests BusinessId and ApiKey before each network call.
        CommandContext context = new CommandContext();
        context.Mode = mode;
        context.CommandId = commandId;
        try
        {
            DataModels.LocalDB.LightDBManager db = new DataModels.LocalDB.LightDBManager();
            string error;
            DataModels.CRMModels.SavedBusinessModel saved = db.LoadSavedBusinessModel(out error);
            // A missing location leaves LocationId and ApiKey null even when the business is
            // present.
            if (saved?.business != null)
            {
                context.BusinessId = saved.business.BusinessID;
                context.LocationId = saved.location?.LocationID;
                context.ApiKey = saved.location?.APIKey;
            }
            // The out error from both loaders is ignored here, and only non-null models are copied
            // in.
            DataModels.CRMModels.SavedConfigurationModel settings = db.LoadCRMSettings(out error);
            if (settings != null)
            {
                context.CrmName = settings.CRMName;
                context.CrmDataPath = settings.CRMDataPath;
            }
        }
        catch (Exception ex)
        {
            // An exception after the business load keeps the fields already copied, so the context
            // may be partly filled.
            Console.Error.WriteLine("13\x7f&+>4??10\x7f11%\x7f" + ex.Message);
        }

        return context;
    }

    private static List<CommandHandlerBase> CreateChecks(string mode)
    {
        // This mode runs only NoOpCheck.
        if (mode == "0,( -'")
            return new List<CommandHandlerBase>() { new NoOpCheck() };
        // The order here is the run order, so the service is checked, and possibly started, before
        // the endpoint and later checks run.
        List<CommandHandlerBase> checks = new List<CommandHandlerBase>() { new ServiceStatusCheck(), new EndpointHealthCheck(), new LocalBusinessCheck(), new CrmPathSetter() };
        // The quota and restart checks are added in every mode except the one that also forces
        // exit code 0.
        if (mode != "\b\x06)(,9")
            checks.Add(new RemainingQuotaCheck());
        if (mode != "\b\x06)(,9")
            checks.Add(new ServiceRestartCheck());
        return checks;
    }

    private static string ComputeOverallStatus(List<CommandResult> results)
    {
        // Failure outranks warning, which outranks the remaining status. So one failing result
        // decides the overall status no matter how many others passed.
        if (results.Any(PredicateCache.HasFailureFilter ?? (PredicateCache.HasFailureFilter = PredicateCache.Instance.HasFailureStatus)))
            return "!8=(/+";
        if (results.Any(PredicateCache.HasWarningFilter ?? (PredicateCache.HasWarningFilter = PredicateCache.Instance.HasWarningStatus)))
            return "37%85=/";
        return "37;1=";
    }

    private static string GetServiceVersion()
    {
        try
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "\x17%#4/)" + '\x00');
            if (!File.Exists(path))
                return string.Empty;
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
            // FileVersion is preferred, ProductVersion is the fallback, and empty is the final
            // fallback, trimmed of surrounding whitespace.
            return (info.FileVersion ?? info.ProductVersion ?? string.Empty).Trim();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("\x18''!$48(''%$d&/%78\x01.$4\x7f$&Z" + ex.Message);
            return string.Empty;
        }
    }

    private static void LogResult(CommandContext context, CommandResult result)
    {
        try
        {
            bool ok = result.Status == "1)*)";
            // Passing results are written only when the debug flag is on. Non-passing results are
            // always logged.
            if (ok && !Utility.DebugFlag.Enabled)
                return;
            // Passing maps to Information, one specific status maps to Error, and every other
            // status, such as a warning, maps to Warning.
            AppLogger.FileLogger.EventType eventType = ok ? AppLogger.FileLogger.EventType.Information : result.Status == "5).$'$" ? AppLogger.FileLogger.EventType.Error : AppLogger.FileLogger.EventType.Warning;
            AppLogger.FileLogger.AppendLog(context.BusinessId ?? string.Empty, string.Empty, "\x16%*,'9\a$9+ ~'$$*+~2$\x00\x7f%-8?" + '\x00', result.Name, eventType, result.Status + "\x00?'/.(=-~*,4*\x7f%-8?~){\x00" + result.Detail + (result.AutoFixApplied != null ? "\x00~6\x7f%-8?~){\x00" + result.AutoFixApplied : string.Empty), true, false, AppLogger.FileLogger.LogCategory.Application);
        }
        catch
        {
        }
    }
}

internal sealed class ServiceStatusCheck : CommandHandlerBase
{
    public ServiceStatusCheck() { }

    [System.Runtime.CompilerServices.SpecialName]
    public override string GetName()
    {
        return "\x161#%$;\x07\x007\x0b\n\f" + '\x00';
    }

    public override CommandResult Run(CommandContext context)
    {
        try
        {
            // Disposing the controller releases its handle to the service even on the early
            // returns inside.
            using (ServiceController controller = new ServiceController("\x04-'+4!(7"))
            {
                // Refresh drops any cached status, so the value read next is current.
                controller.Refresh();
                ServiceControllerStatus status = controller.Status;
                if (status == ServiceControllerStatus.Running)
                    return CommandResult.Pass(GetName(), "\t ?$$7'7/!\x1f4+ \x1f,&8 '");
                // A service that is still stopping is also started. Start on a StopPending service
                // can throw, and that lands in the inner catch.
                if (status == ServiceControllerStatus.Stopped || status == ServiceControllerStatus.StopPending)
                {
                    try
                    {
                        controller.Start();
                        // WaitForStatus throws a timeout exception after 20 seconds, and the inner
                        // catch turns it into a Fail.
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
                        return CommandResult.Pass(GetName(), string.Format("\x3$-\x7f>48> 4/$\x7f=%51 4/82 /%" + '\x00', status), "@>?=40");
                    }
                    catch (Exception ex)
                    {
                        // The flag is set on the shared context so the checks that run later can
                        // see the failed start.
                        context.ServiceStartFailed = true;
                        return CommandResult.Fail(GetName(), string.Format("\x1 -.5?+ -8?2 4/82.\x7f >%" + '\x00', status, ex.Message));
                    }
                }
                // Any other state, such as a start or pause already in progress, is reported as a
                // Fail without any action.
                return CommandResult.Fail(GetName(), string.Format("\x0" + '\x00', status));
            }
        }
        catch (InvalidOperationException)
        {
            // ServiceController raises InvalidOperationException when the named service cannot be
            // found or queried.
            return CommandResult.Fail(GetName(), "%#?$4\x1f/%2/\f2\x1 -4~041/\x7f%$ 4$%3(3");
        }
        catch (Exception ex)
        {
            return CommandResult.Fail(GetName(), "'\n 0\x67\x03,$%51\x7f2 ?+~8(?$$=\x31\fg" + ex.Message);
        }
    }
}
